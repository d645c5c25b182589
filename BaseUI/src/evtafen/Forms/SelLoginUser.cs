/*
 * Shows one 50-pixel row per account and closes as soon as a row is clicked, leaving the chosen
 * account in SelUser for the caller that opened the dialog. Closing it any other way leaves
 * SelUser null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BaseData;
using evtafen.Controls;

namespace evtafen.Forms
{
    /// <summary>
    /// 选择账户：列出已登录的账户（每行一个 ucUserInfo），单击一行即选定并以 OK 关闭
    /// </summary>
    public class SelLoginUser : Form
    {
        /// <summary>
        /// 选定的账户
        /// </summary>
        public LoginUserModel SelUser { get; private set; }

        /// <summary>
        /// 每个账户一行（头像由调用方载入）
        /// </summary>
        public SelLoginUser(List<LoginUserModel> listUser)
        {
            Text = "选择账户";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            // Height grows by 50 per account; an empty list gives a form with no client height.
            ClientSize = new Size(231, 50 * listUser.Count);
            for (int i = 0; i < listUser.Count; i++)
            {
                // Rows are stacked at y = 50 * i, so the third account sits at y = 100.
                ucUserInfo row = new ucUserInfo(listUser[i]) { Location = new Point(0, 50 * i), Cursor = Cursors.Hand };
                row.Click += Row_Click;
                Controls.Add(row);
            }
        }

        private void Row_Click(object sender, EventArgs e)
        {
            ucUserInfo row = (ucUserInfo)sender;
            // Marks the row before the form closes.
            row.IsSelect = true;
            SelUser = row.UserModel;
            // A ShowDialog caller reads this OK result to know that SelUser was set.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
