// Stand-in for _SCREEN_CAPTURE.FrmCapture, the region screen-capture form: a full-screen window
// over a picture of the screen; the user drags a region and double-clicks (or presses Enter) to
// put it on the clipboard as a Bitmap and close with DialogResult.OK; Esc or a right click drops
// the region, or closes with Cancel when there is none. L switches the guide lines.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace _SCREEN_CAPTURE
{
    /// <summary>
    /// 截图窗体
    /// </summary>
    public class FrmCapture : Form
    {
        private Bitmap screen;
        private Point start;
        private Point mouse;
        private Rectangle region = Rectangle.Empty;
        private bool selecting;

        /// <summary>
        /// 截图窗体：覆盖整个屏幕
        /// </summary>
        public FrmCapture()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = Screen.PrimaryScreen.Bounds;
            ShowInTaskbar = false;
            TopMost = true;
            DoubleBuffered = true;
            KeyPreview = true;
            Cursor = Cursors.Cross;
        }

        /// <summary>
        /// 是否显示鼠标位置的十字辅助线
        /// </summary>
        public bool CutImgLine { get; set; }

        /// <summary>
        /// 先截下整个屏幕，再显示窗体
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            screen = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(screen))
            {
                g.CopyFromScreen(Left, Top, 0, 0, Size);
            }
            base.OnLoad(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && !region.Contains(e.Location))
            {
                selecting = true;
                start = e.Location;
                region = Rectangle.Empty;
            }
            else if (e.Button == MouseButtons.Right)
            {
                Back();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            mouse = e.Location;
            if (selecting && e.Button == MouseButtons.Left)
            {
                region = Rectangle.FromLTRB(Math.Min(start.X, e.X), Math.Min(start.Y, e.Y), Math.Max(start.X, e.X), Math.Max(start.Y, e.Y));
            }
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            selecting = false;
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button == MouseButtons.Left)
            {
                Finish();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Enter:
                    Finish();
                    break;
                case Keys.Escape:
                    Back();
                    break;
                case Keys.L:
                    CutImgLine = !CutImgLine;
                    Invalidate();
                    break;
            }
        }

        /// <summary>
        /// 屏幕图，选区外变暗，选区加框；辅助线打开时画过鼠标的十字线
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.DrawImage(screen, 0, 0);
            using (Region dark = new Region(ClientRectangle))
            using (Brush shade = new SolidBrush(Color.FromArgb(120, Color.Black)))
            {
                dark.Exclude(region);
                g.FillRegion(shade, dark);
            }
            if (region.Width > 0 && region.Height > 0)
            {
                g.DrawRectangle(Pens.DeepSkyBlue, region);
            }
            if (CutImgLine)
            {
                g.DrawLine(Pens.DeepSkyBlue, 0, mouse.Y, Width, mouse.Y);
                g.DrawLine(Pens.DeepSkyBlue, mouse.X, 0, mouse.X, Height);
            }
        }

        /// <summary>
        /// 选区（无选区时为整个屏幕）放入剪贴板，以 OK 关闭
        /// </summary>
        private void Finish()
        {
            Rectangle cut = region.Width > 0 && region.Height > 0 ? region : ClientRectangle;
            Clipboard.SetData(typeof(Bitmap).FullName, screen.Clone(cut, screen.PixelFormat));
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// 有选区时取消选区，否则以 Cancel 关闭
        /// </summary>
        private void Back()
        {
            if (region != Rectangle.Empty)
            {
                region = Rectangle.Empty;
                Invalidate();
                return;
            }
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && screen != null)
            {
                screen.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
