/*
 * Paints context and menu-strip items with a flat white theme. Backgrounds, margins and separators
 * are filled white, and the selected item gets SelectedItemBrush. Drop-down text starts at a fixed
 * left offset after the icon at x 15, and a small gray triangle marks submenus. Top-level
 * MenuStrip text is centered in its content rectangle.
 */
using System.Drawing;

using System.Windows.Forms;

namespace BaseUI
{
    public class ToolStripMenuItemColors : ToolStripProfessionalRenderer
    {
        public bool ItemTextIsCenter { get; set; } = false;
        public Color SeparatorColor = (Color)new ColorConverter().ConvertFromString("#EAEAEA");//分割线颜色

        public Color SelectedItemBrush = (Color)new ColorConverter().ConvertFromString("#f1f1f1");//选中颜色

        public System.Drawing.Brush StringColor = new System.Drawing.SolidBrush(Color.Black); //字体颜色

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            Graphics g = e.Graphics;
            //If Antialias text Is select okay
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            if (e.ToolStrip is MenuStrip)
            {
                Rectangle r = e.Item.ContentRectangle;
                Rectangle mBounds = new Rectangle(r.X, r.Y, r.Width, r.Height);
                RectangleF stringBounds = new RectangleF(
                mBounds.X,
                mBounds.Y,
                mBounds.Width,
                mBounds.Height);

                //Make the string draw
                g.DrawString(
                    e.Text,
                    e.TextFont,
                    StringColor,
                    stringBounds,
                    new StringFormat()
                    {
                        LineAlignment = StringAlignment.Center,
                        Trimming = StringTrimming.Character,
                        Alignment = StringAlignment.Center
                    }
                );
            }
            else
            {
                Rectangle itemBound = GetItemRect(e.Item);
                // Drop-down text starts at x 39, after the icon, and is 60 pixels narrower than
                // the item box. For content width 150, GetItemRect gives 154, so the text width is
                // 94. ItemTextIsCenter moves the start to x 29.
                Rectangle mBounds = new Rectangle(39, itemBound.Y, itemBound.Width - 60, itemBound.Height);
                if (ItemTextIsCenter) mBounds.X -= 10;
                RectangleF stringBounds = new RectangleF(
           mBounds.X,
           mBounds.Y,
           mBounds.Width,
           mBounds.Height);

                //Make the string draw
                StringFormat sf =new StringFormat()
                {
                    LineAlignment = StringAlignment.Center,
                    Trimming = StringTrimming.Character
                };
                g.DrawString(
                    e.Text,
                    e.TextFont,
                    StringColor,
                    stringBounds,
                    sf
                );
            }

        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            Graphics g = e.Graphics;
            // The whole item surface is cleared to white first, so edges outside itemBound never
            // keep the default renderer's colors.
            g.Clear(Color.White);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            Rectangle itemBound = GetItemRect(e.Item);
            // The highlight is used only when the item is both selected and enabled; a disabled
            // item under the mouse stays white.
            using (SolidBrush brush = e.Item.Selected && e.Item.Enabled ? new SolidBrush(SelectedItemBrush) : new SolidBrush(Color.White))
                g.FillRectangle(brush, itemBound);
        }

        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // The image is drawn at its own size at x 15 and centered vertically. For a 24-pixel
            // item and a 16-pixel image, the top is at y 4.
            e.Graphics.DrawImage(e.Image, new Rectangle(15, (e.Item.Height / 2) - (e.Image.Height / 2), e.Image.Width, e.Image.Height));
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            Graphics g = e.Graphics;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            g.FillRectangle(new SolidBrush(Color.White), new Rectangle(0, 0, e.Item.Width, e.Item.Height));
            // A single line at half the item height spans the item's full bounds.
            g.DrawLine(new Pen(SeparatorColor), new Point(e.Item.Bounds.Left, e.Item.Bounds.Height / 2), new Point(e.Item.Bounds.Right, e.Item.Bounds.Height / 2));
        }

        /// <summary>
        /// The width and height are reduced by 1 so that the right and bottom edges of the pen fall
        /// inside the affected bounds. MenuStrip borders are white, which hides them against the
        /// white background, while drop-downs get a light gray-blue outline.
        /// </summary>
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            if (e.ToolStrip is MenuStrip)
            {
                using (Pen pen = new Pen(Color.FromArgb(0xFF, 0xFF, 0xFF)))
                    g.DrawRectangle(pen, new Rectangle(e.AffectedBounds.X, e.AffectedBounds.Y, e.AffectedBounds.Width - 1, e.AffectedBounds.Height - 1));
            }
            else
            {
                using (Pen pen = new Pen(Color.FromArgb(0xFF, 0xF0, 0xF2, 0xF7)))
                    g.DrawRectangle(pen, new Rectangle(e.AffectedBounds.X, e.AffectedBounds.Y, e.AffectedBounds.Width - 1, e.AffectedBounds.Height - 1));
            }
        }
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (SolidBrush brush = new SolidBrush(Color.White))
            {
                g.FillRectangle(brush, e.AffectedBounds);
            }

        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            Graphics g = e.Graphics;

            // The arrow tip sits 20 pixels from the item's right edge, at the vertical middle of
            // the arrow rectangle.
            Point p = new Point(e.Item.Width - 20, e.ArrowRectangle.Y + (e.ArrowRectangle.Height / 2));


            SolidBrush brush = e.Item.Enabled ? new SolidBrush((Color)new ColorConverter().ConvertFromString("#999999")) : new SolidBrush((Color)new ColorConverter().ConvertFromString("#999999"));

            using (var path = new System.Drawing.Drawing2D.GraphicsPath())
            {
                // The three points form a right-pointing triangle 4 pixels deep and 8 pixels tall;
                // CloseFigure joins the last point back to the first.
                path.AddLines(new[] { new Point(p.X - 4, p.Y - 4), new Point(p.X, p.Y), new Point(p.X - 4, p.Y + 4) });
                path.CloseFigure();

                g.FillPath(brush, path);
            }
        }

        /// <summary>
        /// The rectangle is in item coordinates, starting at 0,0 and 4 pixels larger in each
        /// dimension than the content rectangle, so fills cover the item's padding too.
        /// </summary>
        private Rectangle GetItemRect(ToolStripItem item)
        {
            return new Rectangle(new Point(0, 0), new Size(item.ContentRectangle.Width + 4, item.ContentRectangle.Height + 4));
        }
        protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
        {
            System.Drawing.Graphics g = e.Graphics;
            g.FillRectangle(System.Drawing.Brushes.White, e.AffectedBounds);//重绘工具条背景为白色  
        }
    }
}
