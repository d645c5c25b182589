using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BaseData
{
    /// <summary>
    /// The open windows: the main window and the named ones, one window a name.
    /// </summary>
    public static class SingleForm
    {
        private static readonly string[] specKeys = { "downtips", "modelset", "globalsetting", "updatemyinfo", "modeldown", "uploadtools", "tool-add" };

        /// <summary>
        /// The main window.
        /// </summary>
        public static Form MainFrom { get; set; }

        /// <summary>
        /// The named windows; a window leaves when it closes.
        /// </summary>
        public static Dictionary<string, Form> dicForms { get; } = new Dictionary<string, Form>();

        /// <summary>
        /// Shows and activates the main window.
        /// </summary>
        public static void ShowMainFrm()
        {
            ShowActive(MainFrom);
        }

        /// <summary>
        /// Shows the window, restored when minimised, and activates it.
        /// </summary>
        public static void ShowActive(Form frm)
        {
            if (frm.WindowState == FormWindowState.Minimized)
            {
                frm.WindowState = FormWindowState.Normal;
            }
            frm.Show();
            frm.Activate();
        }

        /// <summary>
        /// The key of a window the main window opens itself; null for other names.
        /// </summary>
        public static SpecFrmModel IsSpecFrm(string name)
        {
            return Array.IndexOf(specKeys, name) >= 0 ? new SpecFrmModel { Key = name } : null;
        }

        /// <summary>
        /// Whether a window of the name is open; if so it is brought to the front.
        /// </summary>
        public static bool IsOpened(string name)
        {
            Form frm;
            if (!dicForms.TryGetValue(name, out frm))
            {
                return false;
            }
            ShowActive(frm);
            return true;
        }

        /// <summary>
        /// Registers the window under the name and shows it.
        /// </summary>
        public static void AddSingleFrm(string name, Form frm)
        {
            OnlyAddFrm(name, frm);
            frm.Show();
        }

        /// <summary>
        /// Registers the window under the name without showing it.
        /// </summary>
        public static void OnlyAddFrm(string name, Form frm)
        {
            dicForms[name] = frm;
            frm.FormClosed += (s, e) =>
            {
                Form current;
                if (dicForms.TryGetValue(name, out current) && current == frm)
                {
                    dicForms.Remove(name);
                }
            };
        }
    }
}
