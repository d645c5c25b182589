/*
 * Gives a Form a non-rectangular outline in one of three ways: a Win32 rounded region, a fixed
 * stepped polygon, or a path of four arcs. Each shape is computed from the form's Width and Height
 * at call time, so a later resize keeps the old outline until one of these is called again.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BaseControl
{
    /// <summary>
    /// 绘制圆角窗体帮助类
    /// </summary>
    public static class RenderHelper
    {
        public static void SetFormRoundRectRgn(Form form, int rgnRadius)
        {
            // The two rgnRadius arguments are the width and height of the corner ellipse, so the
            // visible corner radius is about half of rgnRadius.
            int hRgn = Win32.CreateRoundRectRgn(0, 0, form.Width, form.Height, rgnRadius, rgnRadius);
            // Once set, the region belongs to the system; it is deleted here only when setting fails.
            if (Win32.SetWindowRgn(form.Handle, hRgn, true) == 0)
                Win32.DeleteObject(hRgn);
        }

        public static void PaintRadius(this Form form)
        {
            List<Point> points = new List<Point>();

            int width = form.Width;
            int height = form.Height;

            // Each corner is a staircase cutting about five pixels off, traced clockwise; the
            // top-left one runs (0,5), (1,5), (1,3), (2,3), (2,2), (3,2), (3,1), (5,1), (5,0). The
            // other corners mirror it against width and height, so a form under about 10 pixels
            // wide or high makes the edges cross.
            points.Add(new Point(0, 5));
            points.Add(new Point(1, 5));
            points.Add(new Point(1, 3));
            points.Add(new Point(2, 3));
            points.Add(new Point(2, 2));
            points.Add(new Point(3, 2));
            points.Add(new Point(3, 1));
            points.Add(new Point(5, 1));
            points.Add(new Point(5, 0));
            // Example: width 200 runs the top edge from (5,0) to (195,0).
            points.Add(new Point(width - 5, 0));

            points.Add(new Point(width - 5, 1));
            points.Add(new Point(width - 3, 1));
            points.Add(new Point(width - 3, 2));
            points.Add(new Point(width - 2, 2));
            points.Add(new Point(width - 2, 3));
            points.Add(new Point(width - 1, 3));
            points.Add(new Point(width - 1, 5));
            points.Add(new Point(width, 5));
            points.Add(new Point(width, height - 5));

            points.Add(new Point(width - 1, height - 5));
            points.Add(new Point(width - 1, height - 3));
            points.Add(new Point(width - 2, height - 3));
            points.Add(new Point(width - 2, height - 2));
            points.Add(new Point(width - 3, height - 2));
            points.Add(new Point(width - 3, height - 1));
            points.Add(new Point(width - 5, height - 1));
            points.Add(new Point(width - 5, height));

            points.Add(new Point(5, height));
            points.Add(new Point(5, height - 1));
            points.Add(new Point(3, height - 1));
            points.Add(new Point(3, height - 2));
            points.Add(new Point(2, height - 2));
            points.Add(new Point(2, height - 3));
            points.Add(new Point(1, height - 3));
            points.Add(new Point(1, height - 5));
            points.Add(new Point(0, height - 5));


            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddPolygon(points.ToArray());
                form.Region = new Region(path);
            }
        }

        public static void SetWindowRegion(this Form form, int Radius)
        {
            Rectangle rect = new Rectangle(0, 0, form.Width, form.Height);

            using (GraphicsPath FormPath = GetRoundedRectPath(rect, Radius))
                form.Region = new Region(FormPath);
        }

        private static GraphicsPath GetRoundedRectPath(Rectangle rect, int radius)
        {
            // The radius argument is used as the arc box size, so Radius 20 draws 20x20 arcs with
            // a 10-pixel corner radius.
            int diameter = radius;
            Rectangle arcRect = new Rectangle(rect.Location, new Size(diameter, diameter));
            GraphicsPath path = new GraphicsPath();

            //左上角   
            path.AddArc(arcRect, 180, 90);
            //右上角 
            arcRect.X = rect.Right - diameter;
            // Moving arcRect to rect.Right minus diameter places the top-right arc; for width 300
            // and diameter 20 that is x 280.
            path.AddArc(arcRect, 270, 90);

            //右下角   

            arcRect.Y = rect.Bottom - diameter;
            // Only Y moves here, so the bottom-right arc reuses the right-hand X.
            path.AddArc(arcRect, 0, 90);
            //左下角   

            arcRect.X = rect.Left;
            // Arcs run clockwise from top-left, and CloseFigure adds the last straight edge back
            // to the start.
            path.AddArc(arcRect, 90, 90);
            path.CloseFigure();
            return path;
        }
    }
}
