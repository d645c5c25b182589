/*
 * A layered button that paints either a state-specific image or a rounded default body, then
 * overlays pre-rendered text. The mouse overrides set the control state and invalidate.
 * OnLayeredPaint picks the image for that state; when no hover or pressed image is set, it builds
 * one from the normal image by a brightness change and caches it until NormalImage changes.
 * DrawString renders Text once into a bitmap whenever text, font, size or text style changes, so
 * painting only copies it. LayeredEventArgs carries the Graphics and Region handed to
 * OnLayeredPaint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.ComponentModel;

namespace BaseControl
{
	[ToolboxItem(true)]
	public class LayeredButton : LayeredBaseControl
	{
		/// <summary>
		/// Rounded outline filled and stroked by DrawDefaultControl; ResizeControl rebuilds it on
		/// every size or font change.
		/// </summary>
		private GraphicsPath graphicsPath;
		private Image _NormalImage;
		private Image _HoverImage;
		private Image _PressedImage;
		/// <summary>
		/// Brightness-shifted copies of NormalImage, built lazily during painting; the NormalImage
		/// setter clears them.
		/// </summary>
		private Image derivedHoverImage, derivedPressedImage;
		private ControlStates controlStates;
		private bool _AdaptImage;
		private StringFormat stringFormat;
		private TextRenderingHint textRenderingHint;
		/// <summary>
		/// Cached rendering of Text; it is null when Text is empty or DrawString has not yet run
		/// with a nonzero size.
		/// </summary>
		private Image textImage;
		private Color haloColor;
		/// <summary>
		/// Halo width in pixels; the HaloSize setter keeps it above zero.
		/// </summary>
		private int haloSize;
		private TextShowModes textShowMode;
		private Point _TextLocationOffset;
		private Color _BaseColor;
		public LayeredButton()
		{
			this.graphicsPath = new GraphicsPath();
			this._AdaptImage = true;
			this.textRenderingHint = TextRenderingHint.AntiAlias;
			this.haloColor = Color.White;
			this.haloSize = 5;
			this.textShowMode = TextShowModes.Halo;
			this._TextLocationOffset = Point.Empty;
			this._BaseColor = Color.Wheat;

			this.stringFormat = new StringFormat();
			this.stringFormat.Alignment = StringAlignment.Center;
			this.stringFormat.LineAlignment = StringAlignment.Center;
		}

		[Description("正常状态下的按钮图像")]
		public virtual Image NormalImage
		{
			get
			{
				return this._NormalImage;
			}
			set
			{
				if ((this._NormalImage != value))
				{
					this._NormalImage = value;
					// Clearing the derived images makes the next hover or pressed paint rebuild
					// them from the new image.
					this.derivedHoverImage = this.derivedPressedImage = null;
					// With AdaptImage on, the control takes the image's size, and that size change
					// runs OnSizeChanged, which rebuilds the path and the text bitmap.
					this.SetControlSize();
					this.Invalidate();
				}
			}
		}
		[Description("鼠标移入时的按钮图像")]
		public virtual Image HoverImage
		{
			get
			{
				return this._HoverImage;
			}
			set
			{
				// Unlike NormalImage, this setter does not invalidate, so the new image shows only
				// on the next repaint.
				this._HoverImage = value;
			}
		}
		[Description("鼠标按下时的按钮图像")]
		public virtual Image PressedImage
		{
			get
			{
				return this._PressedImage;
			}
			set
			{
				this._PressedImage = value;
			}
		}
		[Browsable(false)]
		public ControlStates ControlState
		{
			get
			{
				return this.controlStates;
			}
			set
			{
				if ((this.controlStates != value))
				{
					this.controlStates = value;
					this.Invalidate();
				}
			}
		}
		[Description("控件适应图片大小，否则图片将缩放以适应控件")]
		public virtual bool AdaptImage
		{
			get
			{
				return this._AdaptImage;
			}
			set
			{
				if ((this._AdaptImage != value))
				{
					this._AdaptImage = value;
					// Only a repaint happens here; the size is not adapted until NormalImage, the
					// size or the font changes.
					this.Invalidate();
				}
			}
		}
		[Description("文字渲染模式")]
		public virtual TextRenderingHint TextRenderingHint
		{
			get
			{
				return this.textRenderingHint;
			}
			set
			{
				if ((this.textRenderingHint != value))
				{
					this.textRenderingHint = value;
					this.DrawString();
					this.Invalidate();
				}
			}
		}
		[Description("标题文字光圈颜色")]
		public virtual Color HaloColor
		{
			get
			{
				return this.haloColor;
			}
			set
			{
				if ((this.haloColor != value))
				{
					this.haloColor = value;
					this.DrawString();
					this.Invalidate();
				}
			}
		}
		[Description("标题文字光圈大小")]
		public virtual int HaloSize
		{
			get
			{
				return this.haloSize;
			}
			set
			{
				// Zero and negative values are ignored, so the previous halo size stays.
				if (((this.haloSize != value)
							&& (value > 0)))
				{
					this.haloSize = value;
					this.DrawString();
					this.Invalidate();
				}
			}
		}
		[Description("文字显示模式")]
		public virtual TextShowModes TextShowMode
		{
			get
			{
				return this.textShowMode;
			}
			set
			{
				if ((this.textShowMode != value))
				{
					this.textShowMode = value;
					this.DrawString();
					this.Invalidate();
				}
			}
		}
		[Description("文本位置偏移量")]
		public virtual Point TextLocationOffset
		{
			get
			{
				return this._TextLocationOffset;
			}
			set
			{
				if ((this._TextLocationOffset != value))
				{
					this._TextLocationOffset = value;
					this.Invalidate();
				}
			}
		}
		[Description("底色")]
		public Color BaseColor
		{
			get
			{
				return this._BaseColor;
			}
			set
			{
				if ((this._BaseColor != value))
				{
					this._BaseColor = value;
					this.Invalidate();
				}
			}
		}
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				if ((base.Text != value))
				{
					base.Text = value;
					this.DrawString();
					this.Invalidate();
				}
			}
		}
		protected override void OnMouseLeave(EventArgs e)
		{
			// The state is set before the base call, so MouseLeave handlers already see Normal.
			this.controlStates = ControlStates.Normal;
			base.OnMouseLeave(e);
			this.Invalidate();
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			this.controlStates = ControlStates.Hover;
			base.OnMouseEnter(e);
			this.Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Only the left button enters Pressed; other buttons just repaint in the current
			// state.
			if ((e.Button == MouseButtons.Left))
			{
				this.controlStates = ControlStates.Pressed;
			}
			this.Invalidate();
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Releasing always returns to Hover; OnMouseLeave resets the state to Normal once the
			// pointer leaves.
			this.controlStates = ControlStates.Hover;
			base.OnMouseUp(e);
			this.Invalidate();
		}
		protected override void OnSizeChanged(EventArgs e)
		{
			this.SetControlSize();
			// The right and bottom edges are Width-1 and Height-1, so the outline lies on the last
			// pixel column and row. The corner value is 10.
			this.ResizeControl(0, 0, (this.Width - 1), (this.Height - 1), 10);
			this.DrawString();
			base.OnSizeChanged(e);
		}
		protected override void OnFontChanged(EventArgs e)
		{
			this.SetControlSize();
			this.ResizeControl(0, 0, (this.Width - 1), (this.Height - 1), 10);
			this.DrawString();
			base.OnFontChanged(e);
			this.Invalidate();
		}

		protected override void OnLayeredPaint(LayeredEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			if ((this._NormalImage != null))
			{
				switch (this.controlStates)
				{
					case ControlStates.Normal:
						// The image is stretched to the control size; with AdaptImage on, the
						// sizes match and nothing is scaled.
						g.DrawImage(this._NormalImage, new Rectangle(new Point(), this.Size));
						break;
					case ControlStates.Hover:
						if ((this._HoverImage != null))
						{
							g.DrawImage(this._HoverImage, new Rectangle(new Point(), this.Size));
						}
						else
						{
							// The derived image is kept until NormalImage changes, so later paints
							// reuse it instead of building it again.
							if (this.derivedHoverImage == null) this.derivedHoverImage = ImageEffects.BrightnessChange(20, this._NormalImage);
							g.DrawImage(this.derivedHoverImage, new Rectangle(new Point(), this.Size));
						}
						break;
					case ControlStates.Pressed:
						if ((this._PressedImage != null))
						{
							g.DrawImage(this._PressedImage, new Rectangle(new Point(), this.Size));
						}
						else
						{
							// Pressed uses -20, the darker counterpart of the +20 used for hover.
							if (this.derivedPressedImage == null) this.derivedPressedImage = ImageEffects.BrightnessChange(-20, this._NormalImage);
							g.DrawImage(this.derivedPressedImage, new Rectangle(new Point(), this.Size));
						}
						break;
				}
			}
			else
			{
				this.DrawDefaultControl(g);
			}
			if (textImage != null)
			{
				// The text bitmap is copied without scaling, so the faster quality settings are
				// used.
				g.SmoothingMode = SmoothingMode.HighSpeed;
				g.CompositingQuality = CompositingQuality.HighSpeed;
				switch (textShowMode)
				{
					case TextShowModes.Ordinary:
						g.DrawImage(textImage, _TextLocationOffset);
						break;
					case TextShowModes.Halo:
						// The halo bitmap is shifted up and left by half the halo size using
						// integer division. For example, haloSize 5 gives -2, so with no offset it
						// is drawn at (-2, -2).
						g.DrawImage(textImage, -haloSize / 2 + _TextLocationOffset.X, -haloSize / 2 + _TextLocationOffset.Y);

						break;
				}
			}
			base.OnLayeredPaint(e);
		}

		private void DrawString()
		{
			// A Bitmap cannot have a zero dimension, so nothing is rebuilt then, and any earlier
			// text bitmap is kept.
			if (Width > 0 && Height > 0)
			{
				if (textImage != null)
				{
					// The old bitmap is released first, so empty text leaves textImage null and no
					// text is drawn.
					textImage.Dispose();
					textImage = null;
				}
				if (string.IsNullOrEmpty(Text))
				{
					return;
				}
				switch (textShowMode)
				{
					case TextShowModes.Ordinary:

						// The bitmap covers the whole control, and the center/center StringFormat
						// places the text in its middle.
						textImage = new Bitmap(Width, Height);
						using (Graphics g = Graphics.FromImage(textImage))
						using (SolidBrush brush = new SolidBrush(ForeColor))
						{
							g.TextRenderingHint = TextRenderingHint;
							g.DrawString(Text, Font, brush, new Rectangle(0, 0, Width, Height), stringFormat);
						}

						break;
					case TextShowModes.Halo:
						textImage = ImageEffects.ImageLightEffect(Text, Font, ForeColor, haloColor, haloSize, new Rectangle(0, 0, Width, Height), stringFormat, textRenderingHint);
						break;
				}
			}
		}
		private void SetControlSize()
		{
			// The equality check stops the loop that setting Size would start: OnSizeChanged calls
			// back here, finds the sizes equal, and does nothing.
			if (this._NormalImage != null && this._AdaptImage)
			{
				if (this.Size != this._NormalImage.Size)
				{
					this.Size = this._NormalImage.Size;
				}
			}
		}
		private void DrawDefaultControl(Graphics graphics)
		{
			// The base color is filled first; a translucent gradient for each state is laid over
			// it.
			using (SolidBrush brush = new SolidBrush(this._BaseColor))
			{
				graphics.FillPath(brush, this.graphicsPath);
			}
			switch (this.controlStates)
			{
				case ControlStates.Normal:
					// The gradient axis runs from half the height to one and a half times the
					// height. For example, Height 30 gives an axis from y 15 to y 45.
					using (LinearGradientBrush darkerBrush = new LinearGradientBrush(new Point(0, (this.Height / 2)), new Point(0, (this.Height + (this.Height / 2))), Color.FromArgb(160, 210, 210, 210), Color.FromArgb(120, 220, 220, 220)))
					{
						graphics.FillPath(darkerBrush, this.graphicsPath);
						using (Pen overlay = new Pen(Color.FromArgb(100, 100, 100), 1f))
						{
							graphics.DrawPath(overlay, this.graphicsPath);
						}
					}
					break;
				case ControlStates.Hover:
					using (LinearGradientBrush darkerBrush = new LinearGradientBrush(new Point(0, (this.Height / 2)), new Point(0, (this.Height + (this.Height / 2))), Color.FromArgb(160, 220, 220, 220), Color.FromArgb(120, 230, 230, 230)))
					{
						graphics.FillPath(darkerBrush, this.graphicsPath);
						// The border thickens with the state: 1 px when normal, 2 px on hover and
						// 3 px when pressed.
						using (Pen overlay = new Pen(Color.FromArgb(100, 100, 100), 2f))
						{
							graphics.DrawPath(overlay, this.graphicsPath);
						}
					}
					break;
				case ControlStates.Pressed:
					using (LinearGradientBrush darkerBrush = new LinearGradientBrush(new Point(0, (this.Height / 2)), new Point(0, (this.Height + (this.Height / 2))), Color.FromArgb(160, 190, 190, 200), Color.FromArgb(120, 200, 200, 200)))
					{
						graphics.FillPath(darkerBrush, this.graphicsPath);
						using (Pen overlay = new Pen(Color.Gray, 3f))
						{
							graphics.DrawPath(overlay, this.graphicsPath);
						}
					}
					break;
				case ControlStates.Focused:
					// Focused keeps only the base color fill, with no gradient and no border.
					return;
			}
		}
		private void ResizeControl(int x, int y, int right, int bottom, int radius)
		{
			// Four arcs, clockwise from top-left, each in a radius-by-radius box, are joined by
			// CloseAllFigures with straight edges. Because the box is radius wide, the corner
			// curve radius is radius/2. For example, right 99, bottom 39 and radius 10 put the
			// boxes at (0,0), (89,0), (89,29) and (0,29).
			this.graphicsPath.Reset();
			this.graphicsPath.AddArc(x, y, radius, radius, 180, 90);
			this.graphicsPath.AddArc((right - radius), y, radius, radius, 270, 90);
			this.graphicsPath.AddArc((right - radius), (bottom - radius), radius, radius, 0, 90);
			this.graphicsPath.AddArc(x, (bottom - radius), radius, radius, 90, 90);
			this.graphicsPath.CloseAllFigures();
		}
	}

	/// <summary>
	/// Holds the drawing surface and region passed to OnLayeredPaint; both can be replaced through
	/// their setters.
	/// </summary>
	public class LayeredEventArgs : EventArgs
	{
		private Graphics graphics;
		private Region region;
		public Graphics Graphics
		{
			get
			{
				return this.graphics;
			}
			set
			{
				this.graphics = value;
			}
		}
		public Region Region
		{
			get
			{
				return this.region;
			}
			set
			{
				this.region = value;
			}
		}

		public LayeredEventArgs(Graphics g, Region r)
		{
			this.graphics = g;
			this.region = r;
		}
	}
}
