/*
 * Fills a rectangle with a solid or linear gradient brush and borders it, rounding the corners
 * chosen by a RadiusMode flag set. GetPath builds the outline, clamping the radius through
 * GetAdjustedCurve and joining one arc per corner. When radiusMode is None or radius is not
 * positive, DrawRadius uses FillRectangle and a ControlPaint border instead of the path.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BaseControl
{
    public static class RadiusDrawable
    {
        /// <summary>
        /// 圆角矩形
        /// </summary>
        public static void DrawRadius(Graphics g, Rectangle rect, RadiusMode radiusMode, int radius, Color c1, Color c2, GradientMode linearGradientMode, Color borderColor, int borderWidth)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The path is built from the rectangle before the zero-size correction below, so only
            // the brush and the square-cornered fill see the widened size.
            using (GraphicsPath path = GetPath(rect, radiusMode, radius))
            {
                //绘制w=0或者h=0时的直线问题
                if (rect.Width == 0)
                {
                    // LinearGradientBrush rejects a rectangle with zero width or height, so a
                    // one-pixel size keeps brush creation from throwing.
                    rect.Width += 1;
                }
                if (rect.Height == 0)
                {
                    rect.Height += 1;
                }
                //设置填充颜色
                LinearGradientBrush brush;
                if (linearGradientMode == GradientMode.None)
                {
                    // Using c1 at both ends gives a brush that paints a solid color.
                    brush = new LinearGradientBrush(rect, c1, c1, LinearGradientMode.Vertical);
                }
                else
                {
                    // The cast relies on GradientMode values matching LinearGradientMode's
                    // numbers; an empty c2 falls back to c1, which gives a flat fill.
                    brush = new LinearGradientBrush(rect, c1, (c2.IsEmpty ? c1 : c2), (LinearGradientMode)linearGradientMode);
                }
                if (radiusMode != RadiusMode.None && radius > 0)
                {
                    {
                        g.FillPath(brush, path);
                    }
                    using (Pen pen = new Pen(borderColor, borderWidth))
                    {
                        g.DrawPath(pen, path);
                        pen.Dispose();
                    }
                }
                else
                {
                    g.FillRectangle(brush, rect);
                    if (borderWidth > 0 && !borderColor.IsEmpty)
                    {
                        // This draws a one-pixel solid border; borderWidth only decides whether it
                        // is drawn at all.
                        ControlPaint.DrawBorder(g, rect, borderColor, ButtonBorderStyle.Solid);
                    }
                }
                brush.Dispose();
            }
        }

        static int GetAdjustedCurve(Rectangle rect, RadiusMode radiusMode, int radius)
        {
            int curve = 0;
            if (radiusMode != RadiusMode.None)
            {
                // Clamps the radius to half the width, then to half the height, using integer
                // halves. Example: a 100x30 rectangle with radius 20 keeps 20 after the width
                // check, then becomes 15.
                if (radius > rect.Width / 2)
                    curve = DoubleToInt(rect.Width / 2);
                else curve = radius;
                if (curve > rect.Height / 2)
                    curve = DoubleToInt(rect.Height / 2);
            }
            return curve;
        }
        /// <summary>
        /// double类型转化为int类型，而不四舍五入
        /// </summary>
        private static int DoubleToInt(System.Double value)
        {
            // Floors by printing the double and parsing it as decimal; the callers here pass int
            // halves, so the value comes back unchanged.
            return decimal.ToInt32(decimal.Floor(decimal.Parse(value.ToString())));
        }
        /// <summary>
        /// 获取带边框的圆角矩形
        /// </summary>
        static GraphicsPath GetPath(Rectangle rect, RadiusMode radiusMode, int radius)
        {
            GraphicsPath path = new GraphicsPath();
            try
            {
                int curve = GetAdjustedCurve(rect, radiusMode, radius);
                int border = 0;
                if (curve == 0)
                {
                    path.AddRectangle(Rectangle.Inflate(rect, -border, -border));
                }
                else
                {
                    // Subtracting 1 keeps the right and bottom arcs on the last pixel column and
                    // row rather than one past it.
                    int xw = rect.Width - 1 - border;
                    int yh = rect.Height - 1 - border;
                    int d = 1;
                    //右上
                    if ((radiusMode & RadiusMode.TopRight) != 0)
                        d = curve * 2;
                    else d = 1;
                    // Corners not in radiusMode get a 1-pixel arc, which is in effect square.
                    // Example: a rectangle at (0,0), 100x30, with curve 15 puts this 30x30 arc at
                    // x 69, y 0.
                    path.AddArc(xw - d + rect.X, border + rect.Y, d, d, 270, 90);
                    //右下
                    if ((radiusMode & RadiusMode.BottomRight) != 0)
                        d = curve * 2;
                    else d = 1;
                    path.AddArc(xw - d + rect.X, yh - d + rect.Y, d, d, 0, 90);
                    //左下
                    if ((radiusMode & RadiusMode.BottomLeft) != 0)
                        d = curve * 2;
                    else d = 1;
                    path.AddArc(border + rect.X, yh - d + rect.Y, d, d, 90, 90);
                    //左上
                    if ((radiusMode & RadiusMode.TopLeft) != 0)
                        d = curve * 2;
                    else d = 1;
                    path.AddArc(border + rect.X, border + rect.Y, d, d, 180, 90);
                    path.CloseFigure();
                }
            }
            catch (Exception)
            {
                // On any exception the plain rectangle is added instead, so a path is still
                // returned for the caller to draw and dispose.
                path.AddRectangle(rect);
            }
            return path;
        }
    }
}
