/*
 * Registers system-wide hot keys with RegisterHotKey and keeps a map from modifier and key to
 * callback. The owning window must pass its messages to ProcessHotKey, which decodes WM_HOTKEY and
 * runs the matching callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BaseData;

namespace BaseUI.UIHandler
{
    /// <summary>
    /// 全局热键：注册到窗口，窗口消息里的 WM_HOTKEY 交给 ProcessHotKey
    /// </summary>
    public class HotKeyHelper
    {
        private const int WM_HOTKEY = 0x0312;

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, Keys vk);

        /// <summary>
        /// 已注册的热键：(修饰键, 键) → 回调
        /// </summary>
        private readonly Dictionary<KeyValuePair<int, Keys>, Action> hotKeys = new Dictionary<KeyValuePair<int, Keys>, Action>();

        /// <summary>
        /// 注册热键，modifiers：1 Alt、2 Ctrl、4 Shift（3 为 Ctrl+Alt）
        /// </summary>
        public void Register(IntPtr hWnd, int modifiers, Keys key, Action callback)
        {
            // Stored before the API call, so a later registration of the same combination replaces
            // the callback; the id passed is the map size after adding.
            hotKeys[new KeyValuePair<int, Keys>(modifiers, key)] = callback;
            try
            {
                if (!RegisterHotKey(hWnd, hotKeys.Count, modifiers, key))
                {
                    AppUtility.WriteLog("debug", "热键已被占用:" + modifiers + "+" + key);
                }
            }
            catch (Exception ex)
            {
                // 没有 user32 的系统上不会有热键消息
                AppUtility.WriteLog("debug", "热键注册失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 处理窗口消息：WM_HOTKEY 的 LParam 低位为修饰键、高位为键
        /// </summary>
        public void ProcessHotKey(Message m)
        {
            if (m.Msg != WM_HOTKEY)
            {
                return;
            }
            long lParam = m.LParam.ToInt64();
            Action callback;
            // The low word is the modifiers and the high word is the key. For example, Ctrl+Alt+A
            // arrives as 0x00410003, giving (3, Keys.A); the pair must equal the one registered.
            if (hotKeys.TryGetValue(new KeyValuePair<int, Keys>((int)(lParam & 0xFFFF), (Keys)((lParam >> 16) & 0xFFFF)), out callback))
            {
                callback();
            }
        }
    }
}
