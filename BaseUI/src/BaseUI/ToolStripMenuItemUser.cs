/*
 * Draws a user entry in a menu from the MenuItemModel held in Tag. The name is drawn in black,
 * followed by "(Mdt)" in gray. When UserType is 2, CompName is drawn on a second gray line. The
 * tooltip is set to the same text, so a truncated entry can still be read in full.
 */
using BaseData.Model;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BaseUI
{
    public class ToolStripMenuItemUser : ToolStripMenuItem
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            // The base paint runs first, so its background and image sit under the text drawn
            // here.
            base.OnPaint(e);
            this.AutoToolTip = true;

            Graphics gfs = e.Graphics;
            // Tag must hold a MenuItemModel; anything else leaves tempModel null and the next line
            // fails.
            MenuItemModel tempModel = this.Tag as MenuItemModel;
            SizeF stringSize = gfs.MeasureString(tempModel.Name, this.Font);

            //字体的起始X轴坐标点。
            float startX = 40;

            //创建要显示的文字的矩形区域。
            RectangleF mrTemp = new RectangleF(40, 0, this.ContentRectangle.Width - 39, this.ContentRectangle.Height);

            if (tempModel.UserType != 2)  //不是域用户
            {
                //构建文字显示的矩形区域
                RectangleF newRec1 = new RectangleF(startX, (this.Height - stringSize.Height) / 2, mrTemp.Width, stringSize.Height);

                //绘制文字
                gfs.DrawString(tempModel.Name, this.Font, Brushes.Black, newRec1);

                //构建文字显示的矩形区域
                RectangleF newRec2 = new RectangleF(startX + stringSize.Width - 2, (this.Height - stringSize.Height) / 2, newRec1.Width - stringSize.Width - 4, stringSize.Height);

                //绘制文字
                gfs.DrawString("(" + tempModel.Mdt + ")", this.Font, Brushes.Gray, newRec2);
                this.ToolTipText = tempModel.Name + "(" + tempModel.Mdt + ")";
            }
            else   //域用户
            {
                var stringSize2 = gfs.MeasureString(tempModel.CompName, this.Font);
                // The margin centers the two lines, plus a 2-pixel gap, vertically. For a 44-pixel
                // item and two 17-pixel lines, it is (44 - 17 - 17 - 2) / 2 = 4. The second line
                // is placed at margin + line height + 5, so it ends slightly lower than the
                // centered block.
                var margin = (this.Height - stringSize.Height - stringSize2.Height - 2) / 2;

                //构建文字显示的矩形区域
                RectangleF newRec1 = new RectangleF(startX, margin, stringSize.Width, stringSize.Height);

                //绘制文字
                gfs.DrawString(tempModel.Name, this.Font, Brushes.Black, newRec1);

                //构建文字显示的矩形区域
                RectangleF newRec2 = new RectangleF(startX + stringSize.Width - 2, margin, mrTemp.Width - stringSize.Width + 2, stringSize.Height);

                //绘制文字
                gfs.DrawString("(" + tempModel.Mdt + ")", this.Font, Brushes.Gray, newRec2);


                //构建文字显示的矩形区域
                RectangleF newRec3 = new RectangleF(startX, margin + stringSize2.Height + 5, mrTemp.Width, stringSize2.Height);

                //绘制文字
                gfs.DrawString(tempModel.CompName, this.Font, Brushes.Gray, newRec3);
                this.ToolTipText = tempModel.Name + "(" + tempModel.Mdt + ")" + Environment.NewLine + tempModel.CompName;
            }
        }
    }
}
