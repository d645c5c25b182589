using System;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace BaseControl
{
    /// <summary>
    /// Loads the bundled msyh font from resources, or copies it into the Windows fonts folder so
    /// that other programs can use it too.
    /// </summary>
    public class FontSet
    {
        /// <summary>
        /// 把指定的字符串复制到win.ini文件的指定节中
        /// </summary>
        /// <param name="lpszSection">项</param>
        /// <param name="lpszKeyName">键名</param>
        /// <param name="lpszString">指定要添加的字符串</param>
        [DllImport("kernel32.dll", EntryPoint = "WriteProfileString", SetLastError = true)]
        private static extern int WriteProfileString(string lpszSection, string lpszKeyName, string lpszString);

        /// <summary>
        /// 发送消息 (Font Change)
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(int hWnd,          // handle to destination window
            uint Msg,       // message
            int wParam,     // first message parameter
            int lParam      // second message parameter
            );

        /// <summary>
        /// 添加字体资源
        /// </summary>
        /// <param name="lpFileName">字体文件 </param>
        [DllImport("gdi32", EntryPoint = "AddFontResource")]
        public static extern int AddFontResource(string lpFileName);

        private static PrivateFontCollection fontCollection;

        /// <summary>
        /// 获取指定字体
        /// </summary>
        /// <param name="fontsize">字体大小</param>
        /// <param name="fontstyle">字体风格</param>
        public static Font GetFont(float fontsize = 12f, FontStyle fontstyle = FontStyle.Regular)
        {
            // The first call copies the font bytes into an unmanaged block and a private
            // collection that every later call shares; AddMemoryFont needs that block to stay
            // valid while the returned Fonts are in use, so it is kept for the program's life.
            if (fontCollection == null)
            {
                byte[] fontData = Properties.Resources.msyh;
                fontCollection = new PrivateFontCollection();
                IntPtr fontPtr = Marshal.AllocHGlobal(fontData.Length);
                Marshal.Copy(fontData, 0, fontPtr, fontData.Length);
                fontCollection.AddMemoryFont(fontPtr, fontData.Length);
            }
            // Families[0] assumes the resource holds at least one font family.
            return new Font(fontCollection.Families[0], fontsize, fontstyle);
        }

        /// <summary>
        /// 安装msyh字体
        /// </summary>
        /// <returns>安装成功/失败</returns>
        public static bool InstallMSYHFont()
        {
            // Any failure, such as no write access to the temp or fonts folder, returns false
            // instead of throwing.
            try
            {
                //安装后的位置
                var destiFile = string.Format(@"{0}\fonts\{1}", System.Environment.GetEnvironmentVariable("WINDIR"), "msyh.ttf");
                //已安装则返回成功
                if (System.IO.File.Exists(destiFile))
                {
                    return true;
                }
                // The file name must stay msyh.ttf, because InstallFont reuses it for both the
                // destination file and the win.ini key.
                var desFile = BaseData.DirManage.Instance.GetTempDir() + "msyh.ttf";
                using (System.IO.FileStream stream = new System.IO.FileStream(desFile, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
                {
                    stream.Write(Properties.Resources.msyh, 0, Properties.Resources.msyh.Length);
                }
                return InstallFont(desFile);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 是否安装了字体
        /// </summary>
        public static bool IsInstallFont(string fontName)
        {
            //安装后的位置
            var destiFile = string.Format(@"{0}\fonts\{1}", System.Environment.GetEnvironmentVariable("WINDIR"), fontName);
            //字体目录下存在该文件即已安装
            if (System.IO.File.Exists(destiFile))
            {
                // Only checks that the file is in %WINDIR%\fonts, not that it is registered.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 安装某种字体
        /// </summary>
        /// <param name="fontSourcePath">安装文件源位置</param>
        /// <returns>安装成功/失败</returns>
        public static bool InstallFont(string fontSourcePath)
        {
            //安装后的位置
            var desFile = string.Format(@"{0}\fonts\{1}", System.Environment.GetEnvironmentVariable("WINDIR"), System.IO.Path.GetFileName(fontSourcePath));
            // Also returns true when the font already exists or the source file is missing; the
            // native call results are not checked, so only an exception gives false.
            try
            {
                //准备安装的字体未安装，并且字体文件存在
                if (!System.IO.File.Exists(desFile) && System.IO.File.Exists(fontSourcePath))
                {
                    // If the destination appears between the check and the copy, File.Copy throws
                    // and the method returns false.
                    System.IO.File.Copy(fontSourcePath, desFile);
                    int result;
                    //立即生效（广播发出安装了新的字体，其他程序就可以使用该字体），不需要重启windows
                    result = AddFontResource(desFile);
                    result = SendMessage(0xFFFF, 0x001D, 0, 0);
                    // win.ini文件里登记一下该字体
                    result = WriteProfileString("fonts", System.IO.Path.GetFileName(fontSourcePath) + "(TrueType)", System.IO.Path.GetFileNameWithoutExtension(fontSourcePath));

                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }
    }
}
