using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace BaseControl
{
    /// <summary>
    /// Windows API: window regions, the foreground window and the user's idle time.
    /// </summary>
    public static class Win32
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        /// <summary>
        /// 创建圆角矩形区域
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int CreateRoundRectRgn(int x1, int y1, int x2, int y2, int width, int height);

        /// <summary>
        /// 设置窗体区域
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetWindowRgn(IntPtr hWnd, int hRgn, bool redraw);

        /// <summary>
        /// 释放GDI对象
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int DeleteObject(int hObject);

        /// <summary>
        /// 当前激活的窗体
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// 用户闲置时间(毫秒)：距最后一次键盘或鼠标输入的时间
        /// </summary>
        public static long GetLastInputTime()
        {
            LASTINPUTINFO info = new LASTINPUTINFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            if (!GetLastInputInfo(ref info))
            {
                throw new Win32Exception();
            }
            // Both counts wrap after 49.7 days; the unsigned difference stays right across it.
            return unchecked((uint)Environment.TickCount - info.dwTime);
        }
    }
}
