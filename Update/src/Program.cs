/*
 * Reads one command-line argument holding proxy settings and an update URL, stores them in the
 * static state of UpdateUtility and WebAPI, then builds the Update form and fills its version text
 * and log lines from NewUpdateInfo. The form runs only when this process is the first to create
 * the named mutex. A malformed argument, missing update info or a second instance ends the process
 * through Kill.
 */
namespace Update
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Threading;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using BaseData;

    /// <summary>
    /// 主入口类
    /// </summary>
    internal static class Program
    {
        #region MainFunction
        /// <summary>
        /// Held in a static field so the mutex stays referenced for the whole life of the process.
        /// </summary>
        private static System.Threading.Mutex mutex;
        /// <summary>
        /// 主函数
        /// </summary>
        [STAThread]
        private static void Main(string[] mainArgs)
        {

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            int proxyType = 0;
            int port = 0;
            // The argument must be "type-host-port-url"; the host and the url may themselves
            // contain '-'. Any other argument kills the process.
            Match arg = Regex.Match(mainArgs.Length == 1 ? mainArgs[0] : "", @"^(\d*)-(.*)-(\d*)-(\w+://.*)$");
            if (arg.Success)
            {
                string[] args = { arg.Groups[1].Value, arg.Groups[2].Value, arg.Groups[3].Value, arg.Groups[4].Value };
                // An empty or unparsable number leaves the value at 0.
                Int32.TryParse(args[0], out proxyType);
                Int32.TryParse(args[2], out port);

                // The proxy is set only when both a host and a nonzero port are given; the url is
                // stored either way.
                if (!string.IsNullOrWhiteSpace(args[1]) && port != 0)
                {
                    UpdateUtility.ProxyType = proxyType;
                    UpdateUtility.Proxyhost = args[1];
                    UpdateUtility.Proxyport = port;

                    WebAPI.CurrProxyClass = new ProxyClass();
                    WebAPI.CurrProxyClass.ProxyType = (ProxyType)Enum.Parse(typeof(ProxyType), proxyType.ToString());
                    WebAPI.CurrProxyClass.ProxyHost = args[1];
                    WebAPI.CurrProxyClass.ProxyPort = port;
                }

                UpdateUtility.updateurl = args[3];
            }
            else
            {
                Process.GetCurrentProcess().Kill();
            }

            Update up = new Update();
            if (up.NewUpdateInfo == null)  Process.GetCurrentProcess().Kill();
            up.Version = "Version:" + up.NewUpdateInfo.MainProgVersion;
           
            List<string> UpdateContent = new List<string>();
            // Each '\n'-separated line becomes one log entry; empty content leaves the list empty.
            if (!string.IsNullOrWhiteSpace(up.NewUpdateInfo.UpdateContent))
            {
                string[] content = up.NewUpdateInfo.UpdateContent.Split('\n');
                for (int i = 0; i < content.Length; i++)
                {
                    UpdateContent.Add(content[i]);
                }
            }

            up.UpdateLogs = UpdateContent;
            bool createNew;
            // createNew is false when another process has already created the mutex under this
            // name.
            mutex = new Mutex(true, "MdBoxUpdate", out createNew);   
            if(createNew)
            {
                // StartUpdate is called before Application.Run shows the form.
                up.StartUpdate();
                Application.Run(up);
            }
            else
            {
                Process.GetCurrentProcess().Kill();
            }
        }
    }
    #endregion
}
