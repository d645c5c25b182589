/*
 * Starts the desktop client. It sets the culture and exception logging, configures and loads the
 * embedded Chromium framework, then logs in either automatically from protocol parameters or
 * through a login dialog. The main window runs only after a successful login and update check.
 * Each fatal step logs or shows a message and then kills the current process rather than returning
 * an error.
 */
using BaseData;
using evtafen;
using NetDimension.NanUI;
using System;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using Chromium.WebBrowser.Event;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using System.Threading;
using System.Reflection;
using System.Globalization;
using BaseUI.Forms;
using System.Security.Principal;
using System.Diagnostics;

namespace BaseUI
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        /// <param name="mainArgs"></param>
        [STAThread]
        static void Main(string[] mainArgs)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
            #region 异常信息捕获
            // Called before any form is created, because Windows Forms accepts the
            // unhandled-exception mode only before the first control exists.
            CatchException();
            #endregion
            //添加Cef配置
            AddCefCommand();
            //设置请求代理
            BaseData.AppUtility.SetWebAPIProxy();
            BaseData.GlobalUser.WebVer = ApiHelper.GetWebMainVer();
            // Runs before LoadNanUIRes, so the cached browser data is removed before the framework
            // is loaded.
            ClearCache();
            //Nanui加载
            if (!LoadNanUIRes() || !ArgCanLogin(mainArgs))
            {
                // Both checks kill the process themselves on failure; ArgCanLogin runs only if the
                // framework loaded, because || stops at the first false.
                return;
            }

            //登录
            bool isCanLogin = false;
            try
            {
                // When protocol parameters ask for auto login, their token becomes the API
                // validation header before the protocol login is tried; a failure reason comes
                // back through authorMsg.
                if (evtafen.ProtocolClientHandler.proParam != null && evtafen.ProtocolClientHandler.proParam.IsAutoLogin)         //自动协议登录
                {
                    WebAPI.ValidateHead = evtafen.ProtocolClientHandler.proParam.Token;
                    string authorMsg = "";
                    if (LoginHandler.Instance.SetProtocolAutoLogin(ref authorMsg))
                    {
                        isCanLogin = true;
                    }
                    else
                    {
                        MessageBox.Show("设计宝登录失败," + authorMsg, "云图设计宝登录", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Process.GetCurrentProcess().Kill();
                    }
                }
                else
                {
                    Form log = new Forms.Login();
                    // Any result other than OK, such as closing the dialog, ends the process.
                    if (log.ShowDialog() == DialogResult.OK)
                    {
                        isCanLogin = true;
                    }
                    else
                        Process.GetCurrentProcess().Kill();
                }
            }
            catch (Exception ex)
            {
                BaseData.AppUtility.WriteLog("startmdbox", "程序启动异常," + ex.ToString());
                MessageBox.Show("启动异常," + ex.Message + ",程序无法启动!", "云图设计宝启动", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Process.GetCurrentProcess().Kill();
            }
            // Every path that leaves isCanLogin false has already killed the process, so each
            // successful login goes on to the update check and the main window.
            if (isCanLogin)
            {
                //检查更新
                if (!CheckUpdate()) return;
                Application.Run(new Main());
            }
        }
        /// <summary>
        /// 清理缓存
        /// </summary>
        static void ClearCache()
        {
            SysConfigModel config = SysConfig.GetSysConfig();
            if (config.ClearCache)
            {
                string cacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Net Dimension Studio\\NanUI\\", Application.ProductName, @"Cache");
                try
                {
                    if (Directory.Exists(cacheDir))
                    {
                        Directory.Delete(cacheDir, true);
                    }
                }
                catch (Exception ex)
                { }
                // Deletion errors are ignored and the flag is still reset and saved, so the clear
                // is attempted on only one start after it is requested.
                config.ClearCache = false;
                SysConfig.SaveSysConfig(config);
            }
        }
        /// <summary>
        /// 启动程序额外传参
        /// </summary>
        /// <param name="mainArgs"></param>
        /// <returns></returns>
        static bool ArgCanLogin(string[] mainArgs)
        {
            // Arguments are joined with commas, so a launch with a and b passes "a,b"; no
            // arguments means a normal start and returns true.
            if (mainArgs.Length > 0)
            {
                string targs = string.Join(",", mainArgs);
                if (!ProtocolClientHandler.IsCanLogin(targs))
                {
                    Process.GetCurrentProcess().Kill();
                    return false;
                }
            }
            return true;
        }
        static bool CheckUpdate()
        {
            UpdateHelper update = new UpdateHelper();
            // With no update info both checks are skipped; a failed update check shows a warning
            // first, while a failed main-program check ends the process silently.
            if (update.NewUpdateInfo != null && !update.CheckUpdate())
            {
                MessageBox.Show("设计宝检测更新异常,程序无法启动!", "云图设计宝登录", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Process.GetCurrentProcess().Kill();
                return false;
            }
            if (update.NewUpdateInfo != null && !update.CheckMainUpdate())
            {
                Process.GetCurrentProcess().Kill();
                return false;
            }
            return true;
        }

        static bool LoadNanUIRes()
        {
            var errorMsg = string.Empty;
            var frameworkDir = Path.Combine(Application.StartupPath, "fx");
            var resourcesDir = Path.Combine(Application.StartupPath, @"fx\Resources");
            var localesDir = Path.Combine(Application.StartupPath, @"fx\Resources\locales");
            string userAgent = null;
            var architecture = PlatformArch.AnyCPU;
            // Framework binaries, resources and locales are expected under the fx folder beside
            // the executable, and no custom user agent is given.
            if (Bootstrap.Load(ref errorMsg, architecture, frameworkDir, resourcesDir, localesDir, userAgent))
            {
                WebAddress.LocalDomain = "mdbox.web";
                // Embedded resources of this assembly are served under the local domain, which the
                // page address used by ProxySet also points to.
                Bootstrap.RegisterAssemblyResources(System.Reflection.Assembly.GetExecutingAssembly(), WebAddress.LocalDomain);
                return true;
            }
            else
            {
                BaseData.AppUtility.WriteLog("startmdbox", "程序启动异常," + errorMsg);
                Process.GetCurrentProcess().Kill();
                return false;
            }
        }
        static void AddCefCommand()
        {
            // Main calls this before LoadNanUIRes, so these hooks are in place when Bootstrap.Load
            // runs.
            Bootstrap.BeforeCefInitialize = (args) =>
            {
                args.Settings.AcceptLanguageList = "zh-CN; en-US";
                args.Settings.LogSeverity = CfxLogSeverity.Disable;
            };
            Bootstrap.BeforeCefCommandLineProcessing = (args) =>
            {
                // A scale factor of 1 renders pages at 100% whatever the Windows display scaling
                // is.
                args.CommandLine.AppendSwitch("disable-web-security");
                args.CommandLine.AppendSwitchWithValue("--force-device-scale-factor", "1");
            };
        }
        static void CatchException()
        {
            // In CatchException mode, UI-thread exceptions go to Application_ThreadException
            // instead of the default error dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }
        /// <summary>
        /// 捕获winform线程异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // The exception is only logged, so the message loop keeps running afterward.
            Exception ex = e.Exception;
            if (ex != null)
            {
                    BaseData.AppUtility.WriteLog("UnhandledException", ex.ToString());
            }
        }
        /// <summary>
        /// 捕获非winform线程异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // If ExceptionObject is not an Exception, nothing is logged; this handler cannot stop
            // the runtime from ending the process.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                    BaseData.AppUtility.WriteLog("UnhandledException", ex.ToString());
            }
        }
    }
}
