/*
 * Keeps hidden blank-page windows in a static list so they stay alive, creating them until the
 * list reaches the requested count.
 */
using System;
using System.Collections.Generic;
using BaseControl;

namespace BaseUI.UIHandler
{
    /// <summary>
    /// 预备空白网页窗体：主页面载入后预先建好几个不显示的空白页窗体，
    /// 浏览器进程提前就绪，之后打开页面窗体更快
    /// </summary>
    public static class PrepareBlankFrmHandler
    {
        private static readonly List<FrmNoResize> blankFrms = new List<FrmNoResize>();

        /// <summary>
        /// 补足 count 个空白页窗体（句柄建好即载入空白页，窗体不显示）
        /// </summary>
        public static void PrepareBlankFrms(int count)
        {
            while (blankFrms.Count < count)
            {
                FrmNoResize frm = new FrmNoResize("about:blank", 0, 0);
                // Reading Handle creates the window without showing it.
                IntPtr handle = frm.Handle;
                blankFrms.Add(frm);
            }
        }
    }
}
