/*
 * Returns a bitmap of the file's associated icon; the new Bitmap stays valid after the Icon is
 * disposed, and the caller owns it.
 */
using System.Drawing;

namespace BaseData.UploadFileHelper
{
    /// <summary>
    /// 取程序图标
    /// </summary>
    public static class ExtractExeIcon
    {
        /// <summary>
        /// 程序文件的关联图标
        /// </summary>
        public static Image ExtractIcon(string exePath)
        {
            using (Icon icon = Icon.ExtractAssociatedIcon(exePath))
            {
                return icon.ToBitmap();
            }
        }
    }
}
