/*
 * A browser form with a size set by its caller that copies the page title into its caption; it
 * passes an activation message on only while the form has focus.
 */
using Chromium.Event;
using NetDimension.Windows.Imports;
using System;
using System.Windows.Forms;

namespace BaseControl
{
    public partial class FrmNoResize : BaseForm
    {
        public FrmNoResize() : base()
        {
        }

        public FrmNoResize(string url, int width, int height) : base(url)
        {
            InitializeComponent();

            // Set after InitializeComponent so these values override the designer's 548 by 398
            // client size.
            this.Width = width;
            this.Height = height;

            Chromium.DisplayHandler.OnTitleChange += DisplayHandler_OnTitleChange;
        }

        private void DisplayHandler_OnTitleChange(object sender, CfxOnTitleChangeEventArgs e)
        {
            if (!this.IsDisposed)
            {
                this.Invoke(new Action(() =>
                {
                    this.Text = e.Title;
                }));
            }
        }
        #region 禁用窗体动作
        /// <summary>
        /// 禁用窗体动作
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            var msgId = (WindowsMessages)m.Msg;
            // Every other message reaches the base handler unchanged; an activation message that
            // arrives while the form is unfocused is dropped, so the base form never sees it.
            switch (msgId)
            {
                case WindowsMessages.ACTIVATE://当form被激活或者失去激活时
                    if (this.Focused)//取得焦点时
                    {
                        base.WndProc(ref m);
                    }
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }
        #endregion
    }
}
