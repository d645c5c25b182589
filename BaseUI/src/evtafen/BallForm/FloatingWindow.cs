/*
 * Hosts a web page in a resizable, always-on-top window and reports whether the pointer is over it
 * through MousePositionEvent. That state comes from two sources that raise the same event: the
 * form's native MouseEnter and MouseLeave, and a MouseState function the page can call from
 * script. A subscriber therefore sees the latest report from either source. The window style is
 * adjusted in CreateParams, and TopMost is set again once the form is first shown.
 */
using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using Chromium.Remote.Event;
using NetDimension.NanUI;
using System;
using System.Drawing;
using System.Windows.Forms;
using static BaseControl.BaseNanUI;
using BaseData;

namespace evtafen.BallForm
{
    public class FloatingWindow : BaseControl.FrmCanResize
    {
        private bool IsLoad = false;
        private System.ComponentModel.IContainer components;
        public FloatingWindow(string url, int width, int height) : base(url, width, height)
        {
            this.components = null;
            this.InitializeComponent();
            this.Size = new Size(width, height);
            this.StartPosition = FormStartPosition.Manual;
            this.TopMost = true;
            // Script calls MouseState(n) on the global object, and any n above zero means the
            // pointer is inside.
            this.GlobalObject.AddFunction("MouseState").Execute += MouseState;
            this.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            // The event's sender is a boxed bool, true on enter and false on leave, not the form
            // itself.
            this.MouseEnter += (s, e) => { this.MousePositionEvent?.Invoke(true, EventArgs.Empty); };
            this.MouseLeave += (s, e) => { this.MousePositionEvent?.Invoke(false, EventArgs.Empty); };
            // The constructor arguments set the initial Size, and this minimum only limits later
            // resizing.
            this.MinimumSize = new Size(295, 330);
            this.Text = "";
            this.Shown += FloatingWindow_Shown;
        }

        private void FloatingWindow_Shown(object sender, EventArgs e)
        {
            this.TopMost = true;
        }

        private void MouseState(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            // Only the first script argument is read, so the page must pass at least one. For
            // example, 1 gives true, and 0 or a negative value gives false.
            Int32 state = BaseData.MdConvert.ToInt32(BaseData.NanUIHelper.GetValue(e.Arguments[0]));
            this.MousePositionEvent?.Invoke(state > 0, EventArgs.Empty);
        }

        private void LoadHandler_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            IsLoad = true;
        }
        public event EventHandler MousePositionEvent;

        private void FloatingWindow_Deactivate(object sender, EventArgs e)
        {
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // The extended style is changed here so it applies every time the window handle is
                // created: bit 0x40000 is cleared and bit 0x8 is set.
                cp.ExStyle &= ~0x40000;
                cp.ExStyle |= 0x8;
                return cp;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(295, 400);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "FloatingWindow";
            this.Text = "FloatingWindow";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
