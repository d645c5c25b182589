/*
 * Draws one user entry, 231 by 50 pixels, entirely by hand. It paints a background chosen from the
 * selection and hover state, a 40 by 40 logo on the left, the user's name with a second line of
 * text beside it, and a divider along the bottom. Mouse enter and leave toggle IsOver, while the
 * owner sets IsSelect. Each setter invalidates the control, so the next paint reflects the change.
 */
using BaseData;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace evtafen.Controls
{
    public class ucUserInfo : UserControl
    {
        public LoginUserModel UserModel { get; set; }

        private IContainer components = null;

        /// <summary>
        /// The model must not be null, because OnPaint reads its fields without a check.
        /// </summary>
        public ucUserInfo(LoginUserModel user)
        {
            this.UserModel = user;
            InitializeComponent();
            this.MouseEnter += UcUserInfo_MouseEnter;
            this.MouseLeave += UcUserInfo_MouseLeave;
            // User painting with double buffering lets OnPaint fill every pixel itself without
            // flicker.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }

        public bool IsSelect
        {
            get
            {
                return _isSelect;
            }
            set
            {
                _isSelect = value;
                this.Invalidate();
            }
        }

        public bool IsOver
        {
            get
            {
                return _isOver;
            }
            set
            {
                _isOver = value;
                this.Invalidate();
            }
        }
        private bool _isSelect;
        private bool _isOver;

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;

            // Selection wins over hover, so a selected entry stays light blue even under the
            // pointer.
            if (IsSelect || IsOver)
            {
                if (IsSelect)
                    g.FillRectangle(Brushes.LightBlue, this.ClientRectangle);
                else
                    using (SolidBrush hover = new SolidBrush(Color.FromArgb(242, 242, 242)))
                        g.FillRectangle(hover, this.ClientRectangle);
            }
            else
            {
                g.FillRectangle(Brushes.White, this.ClientRectangle);
            }


            // This 10-point font is for the smaller second line; it is created on every paint and
            // disposed right after drawing.
            Font mdtFont = new Font(this.Font.FontFamily, 10);
            // Text starts at x 50 so it clears the logo, which spans x 5 to 45.
            g.DrawString(UserModel.RealName, this.Font, Brushes.Black, new PointF(50, 8));
            g.DrawString(UserModel.Mdt, mdtFont, Brushes.Gray, new PointF(50, 28));
            mdtFont.Dispose();

            // The divider is drawn at y 49, the last pixel row of the 50-pixel-high control.
            g.DrawLine(Pens.LightGray, new Point(0, 49), new Point(this.Width, 49));

            // An error while drawing the logo is caught and ignored, so the background and text
            // already drawn stay on screen.
            try
            {
                if (UserModel.Logo != null)
                {
                    g.DrawImage(UserModel.Logo, new Rectangle(new Point(5, 5), new Size(40, 40)));
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void UcUserInfo_MouseLeave(object sender, EventArgs e)
        {
            this.IsOver = false;
        }

        private void UcUserInfo_MouseEnter(object sender, EventArgs e)
        {
            this.IsOver = true;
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
            this.Font = new System.Drawing.Font("宋体", 9F);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ucUserInfo";
            this.Size = new System.Drawing.Size(231, 50);
            this.ResumeLayout(false);
        }
    }
}
