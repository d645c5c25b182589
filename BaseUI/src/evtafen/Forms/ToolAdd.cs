/*
 * Keeps at most one 添加工具 window. ShowInstance creates it on the first call and on later calls only
 * activates the open one; the FormClosed handler clears the static reference so the next call
 * builds a fresh window.
 */
using BaseData;

namespace evtafen.Forms
{
    /// <summary>
    /// 添加工具页（单实例，用 ShowInstance 打开）
    /// </summary>
    public class ToolAdd : BaseControl.FrmNoResize
    {
        private static ToolAdd frm = null;

        private ToolAdd(string url, int width, int height) : base(url, width, height)
        {
            Text = "添加工具";
        }

        /// <summary>
        /// 单实例显示：未打开时按页面地址和大小新建，已打开时激活
        /// </summary>
        public static void ShowInstance(string url, int width, int height, bool canclose)
        {
            if (frm == null)
            {
                frm = new ToolAdd(url, width, height);
                frm.FormClosed += (s, e) =>
                {
                    frm = null;
                };
                // Applied only when the window is created; while it stays open, later calls with
                // another url, size or canclose change nothing.
                frm.IsCanClose = canclose;
            }
            SingleForm.ShowActive(frm);
        }
    }
}
