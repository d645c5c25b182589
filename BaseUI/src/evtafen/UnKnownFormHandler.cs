/*
 * Starts an endless background loop that checks every 100 ms for a top-level window titled exactly
 * "evtafen.exe - 异常" and posts WM_CLOSE to it, so the window closes with no user action.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace evtafen
{
    /// <summary>
    /// WINFORM窗体跨进城操作类
    /// </summary>
    public class UnKnownFormHandler
    {
        public const int WM_CLOSE = 0x0010;

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// 主动关闭未知的窗体
        /// </summary>
        public static void StartFindUnKnownAndClose()
        {
            // Exceptions from each probe are swallowed, so the loop keeps running for the life of
            // the process.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        KillMessageBox();
                    }
                    catch (Exception ex)
                    {
                    }
                    Thread.Sleep(100);
                }
            });
        }

        private static void KillMessageBox()
        {
            IntPtr ptrWnd = FindWindow(null, "evtafen.exe - 异常");//对话框的标题
            // FindWindow returns zero when no such window exists. PostMessage only queues the
            // close and returns at once.
            if (ptrWnd != IntPtr.Zero)
            {
                PostMessage(ptrWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
