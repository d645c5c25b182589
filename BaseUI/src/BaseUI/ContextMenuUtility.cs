/*
 * Builds the main window's side menu, whose items call into the Main form, and manages plugin
 * programs started by this process. Run records each started process in a shared dictionary, which
 * CloseRunningPlugin kills and empties. LocalPluginExists reads the installed-plugin list.
 * OpenOrDownload combines the two: it either starts the installed matching version or hands the
 * plugin to Main's download list, marshalled onto the Main form's thread with Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BaseData;
using evtafen.Properties;

namespace BaseUI
{
    /// <summary>
    /// 主界面侧边菜单，以及插件的启动、关闭、查找和协议下载
    /// </summary>
    public class ContextMenuUtility
    {
        /// <summary>
        /// 本程序启动的插件进程，按 SoftKey
        /// </summary>
        private static readonly Dictionary<string, Process> runningPlugins = new Dictionary<string, Process>();

        /// <summary>
        /// 侧边菜单
        /// </summary>
        public ContextMenuStrip contextMenu { get; }

        /// <summary>
        /// 菜单是否正在显示（菜单关闭时复位）
        /// </summary>
        public bool IsCheck { get; set; }

        /// <summary>
        /// 建立侧边菜单：主界面各栏目、我的名片、我的文件；isTextCenter 时文字靠左居中排列
        /// </summary>
        public ContextMenuUtility(bool isTextCenter)
        {
            contextMenu = new ContextMenuStrip
            {
                RenderMode = ToolStripRenderMode.Professional,
                Renderer = new ToolStripMenuItemColors { ItemTextIsCenter = isTextCenter, SelectedItemBrush = Color.FromArgb(226, 226, 226) },
                BackColor = Color.White,
                ShowImageMargin = true,
                Font = new Font(new FontFamily("Microsoft Yahei"), 12f, FontStyle.Regular, GraphicsUnit.Pixel, 134)
            };
            AddTab("资源库", Resources.Resource, "resource");
            AddTab("标准件", Resources.standard, "standard");
            AddTab("在线选型", Resources.onlineLib, "onlinelib");
            AddTab("设计工具", Resources.DesignTool, "designtool");
            AddTab("常用工具", Resources.CommonTool, "commontool");
            AddTab("下载记录", Resources.DownLoadReport, "downloadreport");
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add("我的名片", Resources.Card, (s, e) => ((Main)SingleForm.MainFrom).OpenMyInfo());
            contextMenu.Items.Add("我的文件", Resources.Folder, (s, e) => AppUtility.OpenDir(GlobalUser.logUserModel.DataPath));
            // Clears IsCheck whenever the menu closes, however it was dismissed.
            contextMenu.Closed += (s, e) => IsCheck = false;
        }

        private void AddTab(string name, Image image, string type)
        {
            // The lambda captures the type parameter, so each item keeps its own key; for example,
            // the first tab always opens "resource".
            contextMenu.Items.Add(name, image, (s, e) => ((Main)SingleForm.MainFrom).OpenMainType(type));
        }

        /// <summary>
        /// 在插件自己的目录启动插件（打不开时记日志），记下进程以便退出时关闭
        /// </summary>
        public static void Run(string exe, string softKey)
        {
            try
            {
                // The working directory is the exe's own folder, so the plugin resolves relative
                // files there. Process.Start returns null when no new process was started, and
                // then nothing is recorded.
                Process process = Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = Path.GetDirectoryName(exe) });
                if (process != null)
                {
                    lock (runningPlugins)
                    {
                        // Keyed by softKey, so starting the same plugin again replaces the stored
                        // process and CloseRunningPlugin only sees the latest one.
                        runningPlugins[softKey] = process;
                    }
                }
            }
            catch (Win32Exception ex)
            {
                // Only Win32Exception, raised when the file cannot be started, is logged; other
                // exceptions reach the caller.
                AppUtility.WriteLog("debug", "插件启动失败," + exe + "," + ex.Message);
            }
        }

        /// <summary>
        /// 关闭本程序启动且仍在运行的插件
        /// </summary>
        public static void CloseRunningPlugin()
        {
            lock (runningPlugins)
            {
                foreach (Process process in runningPlugins.Values)
                {
                    try
                    {
                        // Each process gets its own try, so one failure to kill does not stop the
                        // rest; processes that already exited are skipped.
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                    }
                    catch (Exception ex)
                    {
                        AppUtility.WriteLog("debug", "关闭插件失败," + ex.Message);
                    }
                }
                // Cleared even if some kills failed, so a later call does not retry them.
                runningPlugins.Clear();
            }
        }

        /// <summary>
        /// 插件是否已安装（记录在且主程序文件在）；找到记录时填好 SoftKey、Version、SavePath（安装目录）、BaseFile
        /// </summary>
        public static bool LocalPluginExists(string softKey, ref SysPluginModel model)
        {
            // Each element of the parsed array is read as a dictionary with softKey, softVer,
            // softPath and baseFile; the first softKey match decides the result.
            foreach (object item in JsonObj.ParseArray(PluginHandler.GetLocalExistPlugins()))
            {
                Dictionary<string, object> plugin = item as Dictionary<string, object>;
                if (MdConvert.ToString(plugin["softKey"], "") == softKey)
                {
                    model.SoftKey = softKey;
                    model.Version = MdConvert.ToString(plugin["softVer"], "");
                    model.SavePath = MdConvert.ToString(plugin["softPath"], "");
                    model.BaseFile = MdConvert.ToString(plugin["baseFile"], "");
                    // The model is filled even when the main file is missing, and then the result
                    // is false; for example, SavePath "dir" and BaseFile "app.exe" test
                    // "dir\app.exe".
                    return File.Exists(Path.Combine(model.SavePath, model.BaseFile));
                }
            }
            return false;
        }

        /// <summary>
        /// 协议打开插件：已安装该版本则启动，否则取插件信息后交给主界面下载
        /// </summary>
        public static void OpenOrDownload(string softKey, string version)
        {
            Main main = (Main)SingleForm.MainFrom;
            SysPluginModel model = new SysPluginModel();
            // The version must match exactly as a string; an installed but different version goes
            // to the download path.
            if (LocalPluginExists(softKey, ref model) && model.Version == version)
            {
                // Invoke runs Run on the Main form's thread and waits for it to finish.
                main.Invoke(new Action(() => Run(Path.Combine(model.SavePath, model.BaseFile), softKey)));
                return;
            }
            SysPluginModel info = new PluginOperatorMethod().GetPluginInfo(softKey);
            // An empty SoftKey in the returned info means the service knows no such plugin.
            if (string.IsNullOrEmpty(info.SoftKey))
            {
                main.ShowInfo("未找到该插件！", BaseControl.BaseNanUI.InfoState.Warning);
                return;
            }
            main.Invoke(new Action(() => main.OpenDownLoadList(info)));
        }
    }
}
