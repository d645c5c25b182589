/*
 * A resizable browser form, sized by its caller, that copies the page title into its caption.
 */
using Chromium.Event;
using System;
using System.Windows.Forms;

namespace BaseControl
{
    public partial class FrmCanResize : BaseNanUI
    {
        public FrmCanResize() : base()
        {
        }
        public FrmCanResize(string url, int width, int height) : base(url, true)
        {
            InitializeComponent();

            // Set after InitializeComponent so the requested size replaces the designer's size.
            this.Width = width;
            this.Height = height;

            Chromium.DisplayHandler.OnTitleChange += DisplayHandler_OnTitleChange;
        }

        private void DisplayHandler_OnTitleChange(object sender, CfxOnTitleChangeEventArgs e)
        {
            if (!this.IsDisposed)
            {
                // Invoke runs the caption change on the form's own thread.
                this.Invoke(new Action(() =>
                {
                    this.Text = e.Title;
                }));
            }
        }
    }
}
