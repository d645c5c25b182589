/*
 * Runs a small always-on-top ball window that paints two unread-count badges and drives the
 * separate floating panel owned by DefaultLoadForm. The mouse handlers share isDrag, isMoved and
 * dragStart. A left press arms a drag, moving relocates the ball and hides the panel, and a click
 * opens the panel only when no move happened. Leaving either the ball or the panel starts a 300 ms
 * timer, and its tick hides the panel only if the cursor is over neither. The panel must already
 * exist when the singleton is first built, because the constructor subscribes to its event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BaseData;
using evtafen;
using evtafen.Properties;
using NetDimension.NanUI;

namespace BaseUI
{
    /// <summary>
    /// 悬浮球：置顶的小窗，显示未读聊天消息数和问答消息数；可拖动，位置存于 FloatFrmLocation；
    /// 鼠标移入（FloatFrmShowType 为 0）或单击（其他值）时在旁边显示悬浮页，鼠标离开两者后隐藏；双击打开主界面
    /// </summary>
    public class BallForm : Form
    {
        private static BallForm instance;
        private int commMsgCount;
        private int questionMsgCount;
        /// <summary>
        /// Last state reported by the panel's MousePositionEvent; the hide timer reads it.
        /// </summary>
        private bool isInPanel;
        private bool isDrag;
        /// <summary>
        /// Set once the cursor moves during a press, so the click that ends a drag does not open
        /// the panel.
        /// </summary>
        private bool isMoved;
        private Point dragStart;
        /// <summary>
        /// The delay lets the cursor travel from the ball to the panel before the hide check runs.
        /// </summary>
        private readonly Timer hideTimer = new Timer { Interval = 300 };

        /// <summary>
        /// 单例（在界面线程首次取用时创建）
        /// </summary>
        public static BallForm Instance
        {
            get { return instance ?? (instance = new BallForm()); }
        }

        private BallForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            DoubleBuffered = true;
            BackColor = Color.White;
            Size = new Size(60, 60);
            // A saved location must have exactly two comma-separated parts. Anything else falls
            // back to 40 px in from the right and 120 px up from the bottom of the primary working
            // area; for example, a 1920×1040 area at the origin gives (1820, 860).
            string[] location = GlobalUser.userConfig.FloatFrmLocation.Split(',');
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = location.Length == 2
                ? new Point(MdConvert.ToInt32(location[0], 0), MdConvert.ToInt32(location[1], 0))
                : new Point(area.Right - Width - 40, area.Bottom - Height - 120);
            hideTimer.Tick += HideTimer_Tick;
            Panel.MousePositionEvent += Panel_MousePositionEvent;
        }

        /// <summary>
        /// 未读聊天消息数（右上角角标）
        /// </summary>
        public int CommMsgCount
        {
            get { return commMsgCount; }
            set
            {
                commMsgCount = value;
                // Changing a count only requests a repaint; OnPaint reads the fields and redraws
                // both badges.
                this.RequireUIThread(Invalidate);
            }
        }

        /// <summary>
        /// 未读问答消息数（左上角角标）
        /// </summary>
        public int QuestionMsgCount
        {
            get { return questionMsgCount; }
            set
            {
                questionMsgCount = value;
                this.RequireUIThread(Invalidate);
            }
        }

        private static evtafen.BallForm.FloatingWindow Panel
        {
            get { return DefaultLoadForm.Instance.floatingFrm; }
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // The 6 px inset around the 48 px image leaves the corners free for the 22×18 badges.
            g.DrawImage(Resources.ballImage, new Rectangle(6, 6, 48, 48));
            // Width - 22 puts the chat badge flush with the right edge (x = 38 on the 60 px ball);
            // the question badge sits at the top-left.
            DrawBadge(g, commMsgCount, new Point(Width - 22, 0), Color.Red);
            DrawBadge(g, questionMsgCount, new Point(0, 0), Color.Orange);
        }

        private void DrawBadge(Graphics g, int count, Point at, Color color)
        {
            // A zero or negative count draws nothing; counts above 99 are shown as 99+.
            if (count <= 0)
            {
                return;
            }
            Rectangle rect = new Rectangle(at, new Size(22, 18));
            using (Brush brush = new SolidBrush(color))
            using (Font font = new Font(Font.FontFamily, 7f))
            {
                g.FillEllipse(brush, rect);
                StringFormat center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                g.DrawString(count > 99 ? "99+" : count.ToString(), font, Brushes.White, rect, center);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Hover mode opens the panel on enter, but not while a drag is in progress.
            if (GlobalUser.userConfig.FloatFrmShowType == 0 && !isDrag)
            {
                ShowPanel();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Hiding is deferred to the timer so the cursor can cross into the panel; the tick
            // then rechecks where the cursor is.
            hideTimer.Start();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                isDrag = true;
                isMoved = false;
                // Stored in client coordinates; OnMouseMove compares against it because the form
                // moves under the cursor.
                dragStart = e.Location;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (isDrag && (e.X != dragStart.X || e.Y != dragStart.Y))
            {
                isMoved = true;
                Panel.Hide();
                // Moves the form by the cursor's offset from the press point. For example, a press
                // at (10,10) and a move to (15,12) shift the ball 5 right and 2 down, after which
                // the cursor is back at (10,10) relative to the form.
                Location = new Point(Left + e.X - dragStart.X, Top + e.Y - dragStart.Y);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            isDrag = false;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Click mode: ignored when the press turned into a drag.
            if (e.Button == MouseButtons.Left && !isMoved && GlobalUser.userConfig.FloatFrmShowType != 0)
            {
                ShowPanel();
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            SingleForm.ShowMainFrm();
        }

        /// <summary>
        /// 在悬浮球旁边（左侧放得下时在左侧，否则右侧）显示悬浮页
        /// </summary>
        private void ShowPanel()
        {
            Rectangle area = Screen.GetWorkingArea(this);
            // Prefers the left side; if the panel would cross the working area's left edge, it
            // goes against the ball's right edge instead. For example, Left 1820 and panel width
            // 300 give x = 1520.
            int left = Left - Panel.Width >= area.Left ? Left - Panel.Width : Right;
            // Clamps the panel vertically inside the working area: Top 860, height 400 and bottom
            // 1040 give min(860, 640) = 640.
            int top = Math.Max(area.Top, Math.Min(Top, area.Bottom - Panel.Height));
            Panel.Location = new Point(left, top);
            Panel.Show();
        }

        private void Panel_MousePositionEvent(object sender, EventArgs e)
        {
            // The panel passes a boxed bool as sender, telling whether the cursor is inside it.
            isInPanel = (bool)sender;
            if (!isInPanel)
            {
                hideTimer.Start();
            }
        }

        /// <summary>
        /// 鼠标既不在悬浮页也不在悬浮球上时隐藏悬浮页
        /// </summary>
        private void HideTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so each leave produces a single check.
            hideTimer.Stop();
            if (!isInPanel && !ClientRectangle.Contains(PointToClient(Cursor.Position)))
            {
                Panel.Hide();
            }
        }
    }
}
