using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Chromium.Event;
using NetDimension.NanUI;

namespace BaseData
{
    /// <summary>
    /// Program-wide helpers: folders, logs, opening files and links, names, JSON, proxies and
    /// window effects.
    /// </summary>
    public static class AppUtility
    {
        private static readonly object logLock = new object();

        private static bool webProxyHooked;

        private static readonly Dictionary<int, string> softNames = new Dictionary<int, string>
        {
            { 0, "设计宝" },
            { 1, "evtafen" }
        };

        [DllImport("user32.dll")]
        private static extern bool FlashWindow(IntPtr hWnd, bool bInvert);

        /// <summary>
        /// The folder of the program files (where this library sits), ending with a separator.
        /// </summary>
        public static string StartupPath
        {
            get { return Path.GetDirectoryName(typeof(AppUtility).Assembly.Location) + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// The product names by brand (SysConfig's SoftType 0, or any other).
        /// </summary>
        public static IEnumerable<KeyValuePair<int, string>> SoftNames
        {
            get { return softNames; }
        }

        /// <summary>
        /// The product name of the brand SysConfig's SoftType selects.
        /// </summary>
        public static string GetSoftName()
        {
            return softNames[SysConfig.GetSysConfig().SoftType == 0 ? 0 : 1];
        }

        /// <summary>
        /// Appends a timed line to Log/&lt;category&gt;_&lt;yyyyMMdd&gt;.log in the data folder; a
        /// log that cannot be written is skipped.
        /// </summary>
        public static void WriteLog(string category, string text)
        {
            lock (logLock)
            {
                try
                {
                    string dir = DataFile.Dir + "Log" + Path.DirectorySeparatorChar;
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(dir + category + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log",
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// Opens the link in the default browser.
        /// </summary>
        public static void OpenUrl(string url)
        {
            Start(new ProcessStartInfo(url));
        }

        /// <summary>
        /// Opens the file with its program.
        /// </summary>
        public static void OpenFile(string path)
        {
            Start(new ProcessStartInfo(path));
        }

        /// <summary>
        /// Shows the file selected in Explorer; for a file that is gone, opens its folder.
        /// </summary>
        public static void OpenSelFile(string path)
        {
            if (File.Exists(path))
            {
                Start(new ProcessStartInfo("explorer.exe", "/select,\"" + path + "\""));
            }
            else
            {
                OpenDir(Path.GetDirectoryName(path));
            }
        }

        /// <summary>
        /// Opens the folder in Explorer.
        /// </summary>
        public static void OpenDir(string dir)
        {
            Start(new ProcessStartInfo("explorer.exe", "\"" + dir + "\""));
        }

        /// <summary>
        /// Starts the program with the arguments, in its own folder.
        /// </summary>
        public static void OpenExe(string exe, string args)
        {
            Start(new ProcessStartInfo(exe, args) { WorkingDirectory = Path.GetDirectoryName(exe) });
        }

        private static void Start(ProcessStartInfo info)
        {
            try
            {
                Process.Start(info);
            }
            catch (Win32Exception ex)
            {
                WriteLog("debug", "打开失败," + info.FileName + " " + info.Arguments + "," + ex.Message);
            }
        }

        /// <summary>
        /// The IM time (milliseconds since 1970 UTC, or a date text) as local time.
        /// </summary>
        public static DateTime ConvertStringToDateTime(string time)
        {
            long ms;
            if (long.TryParse(time, out ms))
            {
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms).ToLocalTime();
            }
            return DateTime.Parse(time, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The object as JSON, as JsonObj.Obj2Json writes it.
        /// </summary>
        public static string ObjectToJSON<T>(this T obj)
        {
            return JsonObj.Obj2Json<T>(obj);
        }

        /// <summary>
        /// A base name, without extension, under which the file's folder has no such file yet:
        /// "name", else "name(1)", "name(2)"...
        /// </summary>
        public static string NewFileName(string fullPath)
        {
            fullPath = fullPath.Replace('\\', Path.DirectorySeparatorChar);
            string dir = Path.GetDirectoryName(fullPath);
            string name = Path.GetFileNameWithoutExtension(fullPath);
            string ext = Path.GetExtension(fullPath);
            string newName = name;
            for (int i = 1; File.Exists(Path.Combine(dir, newName + ext)) || Directory.Exists(Path.Combine(dir, newName + ext)); i++)
            {
                newName = name + "(" + i + ")";
            }
            return newName;
        }

        /// <summary>
        /// URL-decodes the text ("+" becomes a space).
        /// </summary>
        public static string UrlDecoder(string text)
        {
            return HttpUtility.UrlDecode(text);
        }

        /// <summary>
        /// Shakes the window from side to side and puts it back.
        /// </summary>
        public static void ShakeWindow(Form frm)
        {
            Point location = frm.Location;
            for (int i = 0; i < 12; i++)
            {
                frm.Location = new Point(location.X + (i % 2 == 0 ? 8 : -8), location.Y + (i % 4 < 2 ? 4 : -4));
                frm.Update();
                Thread.Sleep(25);
            }
            frm.Location = location;
        }

        /// <summary>
        /// Flashes the window's taskbar button.
        /// </summary>
        public static void FlashWindow(Form frm)
        {
            FlashWindow(frm.Handle, true);
        }

        /// <summary>
        /// Sends the API client's requests through the saved proxy (WebAPI.CurrProxyClass):
        /// the workstation's address for a workstation client, else SysConfig's proxy, else none.
        /// </summary>
        public static void SetWebAPIProxy()
        {
            ProxyClass proxy = GetProxy();
            if (proxy == null)
            {
                WebAPI.CurrProxyClass = null;
            }
            else
            {
                WebAPI.InitialWebAPI(proxy);
            }
        }

        /// <summary>
        /// Gives the web view the saved proxy (as for SetWebAPIProxy) as its --proxy-server
        /// switch; the browser reads it when it starts (Bootstrap.Load), so the first call must
        /// come before that, and later calls change nothing.
        /// </summary>
        public static void SetWebProxy()
        {
            if (webProxyHooked)
            {
                return;
            }
            webProxyHooked = true;
            Action<CfxOnBeforeCommandLineProcessingEventArgs> previous = Bootstrap.BeforeCefCommandLineProcessing;
            Bootstrap.BeforeCefCommandLineProcessing = args =>
            {
                previous?.Invoke(args);
                ProxyClass proxy = GetProxy();
                if (proxy != null)
                {
                    args.CommandLine.AppendSwitchWithValue("proxy-server", (proxy.ProxyType == ProxyType.Http ? "http://" : "socks5://") + proxy.ProxyHost + ":" + proxy.ProxyPort);
                }
            };
        }

        /// <summary>
        /// 系统设置里保存的代理：工作站地址（工作站客户端）或用户设置的代理；没有时为 null
        /// </summary>
        internal static ProxyClass GetProxy()
        {
            SysConfigModel config = SysConfig.GetSysConfig();
            bool station = config.clientType == ClientType.WorkStation;
            ProxyType type = station ? ProxyType.Http : config.Proxytype;
            string[] address = ((station ? config.StationAddress : config.ProxyAddress) ?? "").Split(':');
            int port;
            if (type == ProxyType.不使用代理 || address.Length < 2 || address[0] == "" || !int.TryParse(address[1], out port))
            {
                return null;
            }
            return new ProxyClass { ProxyType = type, ProxyHost = address[0], ProxyPort = port };
        }
    }
}
