using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace BaseControl
{
    /// <summary>
    /// Image effects: brightness changes and halo captions for layered controls.
    /// </summary>
    public static class ImageEffects
    {
        /// <summary>
        /// Brightness: a new copy with delta (-255..255) added to each colour channel; alpha is kept.
        /// </summary>
        public static Image BrightnessChange(int delta, Image img)
        {
            float d = delta / 255f;
            ColorMatrix matrix = new ColorMatrix(new float[][]
            {
                new float[] { 1, 0, 0, 0, 0 },
                new float[] { 0, 1, 0, 0, 0 },
                new float[] { 0, 0, 1, 0, 0 },
                new float[] { 0, 0, 0, 1, 0 },
                new float[] { d, d, d, 0, 1 }
            });
            Bitmap result = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(result))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(matrix);
                g.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, attributes);
            }
            return result;
        }

        /// <summary>
        /// Halo text: the text laid out in rect, with a glow of haloColor haloSize pixels wide around it.
        /// The bitmap is rect grown by haloSize, with the text moved by haloSize / 2, so drawing it at
        /// -haloSize / 2 puts the text where rect says.
        /// </summary>
        public static Image ImageLightEffect(string text, Font font, Color foreColor, Color haloColor, int haloSize, Rectangle rect, StringFormat format, TextRenderingHint textRenderingHint)
        {
            Bitmap result = new Bitmap(rect.Width + haloSize, rect.Height + haloSize, PixelFormat.Format32bppArgb);
            Rectangle textRect = new Rectangle(rect.X + haloSize / 2, rect.Y + haloSize / 2, rect.Width, rect.Height);
            using (Graphics g = Graphics.FromImage(result))
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddString(text, font.FontFamily, (int)font.Style, g.DpiY * font.SizeInPoints / 72f, textRect, format);
                // The glow: the outlined text drawn at 1/haloSize scale and stretched back, which blurs it.
                using (Bitmap small = new Bitmap(Math.Max(1, result.Width / haloSize), Math.Max(1, result.Height / haloSize)))
                {
                    using (Graphics sg = Graphics.FromImage(small))
                    using (Matrix scale = new Matrix(1f / haloSize, 0, 0, 1f / haloSize, 0, 0))
                    using (Pen pen = new Pen(haloColor, haloSize))
                    using (SolidBrush haloBrush = new SolidBrush(haloColor))
                    {
                        sg.SmoothingMode = SmoothingMode.AntiAlias;
                        sg.Transform = scale;
                        sg.DrawPath(pen, path);
                        sg.FillPath(haloBrush, path);
                    }
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(small, new Rectangle(0, 0, result.Width, result.Height), 0, 0, small.Width, small.Height, GraphicsUnit.Pixel);
                }
                g.TextRenderingHint = textRenderingHint;
                using (SolidBrush foreBrush = new SolidBrush(foreColor))
                {
                    g.DrawString(text, font, foreBrush, textRect, format);
                }
            }
            return result;
        }
    }
}
