/*
 * Shows the user list in an embedded browser page and returns the user that the page picks. The
 * list goes to the page once it has loaded, and the page's setUser call closes the dialog with OK
 * and sets SelUser.
 */
using BaseControl;
using BaseData;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NetDimension.NanUI.Browser;
using Chromium;

namespace BaseUI.Forms
{
    public class ChooseLoginUser : BaseForm
    {
        List<UserModel> listUser = null;

        public UserModel SelUser = null;

        private IContainer components = null;

        public ChooseLoginUser(List<UserModel> listUser):base("http://lantalio.web/Web/LoginUser.html")
        {
            this.listUser = listUser;
			InitializeComponent();
            // The list is stored before this handler is attached, so it is ready when the page
            // finishes loading and LoadHandler_OnLoadEnd serializes it.
            Chromium.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            GlobalObject.AddFunction("setUser").Execute += ChooseLoginUser_Execute;
            this.Width = 300;
            this.Height = 260;
        }

        void ChooseLoginUser_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            int userId = MdConvert.ToInt32(BaseData.NanUIHelper.GetValue(e.Arguments[0]), 0);

            // Find returns null when no UserID matches, so SelUser can be null even though the
            // result is OK. An argument that cannot be converted becomes 0 and is matched like any
            // other id.
            this.SelUser = listUser.Find(x=>x.UserID==userId);
            this.DialogResult = DialogResult.OK;

            this.Close();
        }

        void LoadHandler_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            // This runs only after loading ends, so the page's userCount function exists when it
            // is called with the whole list as JSON.
            this.ExecuteJavascript("userCount(" + BaseData.JsonObj.Obj2Json(listUser) + ")");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(7F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(345, 368);
            this.Margin = new Padding(3, 6, 3, 6);
            this.Name = "ChooseLoginUser";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ChooseLoginUser";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
