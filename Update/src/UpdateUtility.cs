/*
 * Downloads an update archive from updateurl on a background thread, optionally through an HTTP or
 * SOCKS5 proxy, then unpacks it into a staging folder and copies the unpacked tree over the
 * application's base directory. StartUpdate sets the shared state to Running and starts a thread
 * that runs Update. Update downloads the archive, calls ReplaceMainProgram, then moves the state
 * to UpdateFull or Error. Progress and status reach callers only through the two static events,
 * raised on the worker thread with a null sender or the percentage as sender. Configuration is
 * static, so paths, proxy settings and updateurl must be set before StartUpdate. UpdateInfoNew
 * separately fetches version details into an EvtafenUpdateModel.
 */
using BaseData;
using BaseData.HttpProc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Timers;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using System.Threading;
using Starksoft.Aspen.Proxy;

namespace Update
{
    public class UpdateUtility
    {
        /// <summary>
        /// Shared by all instances and the worker thread. It is None after construction, Running
        /// from StartUpdate, then UpdateFull or Error, and StopUpdate reads it.
        /// </summary>
        private static UpdateState CurrUpdateState;
        /// <summary>
        /// 解压包路径
        /// </summary>
        public static string ExtractZipPath
        {
            // Reading the property creates the folder if it is missing, so every access also makes
            // sure the staging folder exists.
            get { if (!Directory.Exists(extractZipPath)) Directory.CreateDirectory(extractZipPath); return extractZipPath; }
            set { extractZipPath = value; }
        }
        /// <summary>
        /// 下载文件保存目录
        /// </summary>
        public static string UpdatePath
        {
            get { if (!Directory.Exists(updatePath)) Directory.CreateDirectory(updatePath); return updatePath; }
            set { updatePath = value; }
        }
        /// <summary>
        /// Zero means no proxy, 1 means an HTTP proxy, and any other positive value means SOCKS5,
        /// as chosen in Update.
        /// </summary>
        public static int ProxyType
        {
            get
            {
                return proxytype;
            }
            set
            {
                proxytype = value;
            }
        }
        public static string Proxyhost { get; set; }
        public static int Proxyport { get; set; }
        public static string Proxyusername { get; set; }
        public static string Proxypassword { get; set; }
        public static string updateurl = "";
        /// <summary>
        /// The staging folder sits inside the download folder, so both live under the application's
        /// base directory.
        /// </summary>
        private static string extractZipPath = AppDomain.CurrentDomain.BaseDirectory + "update\\lantalio";
        private static string updatePath = AppDomain.CurrentDomain.BaseDirectory + "update\\";
        /// <summary>
        /// The handler passes the percentage as the sender, boxed as a double, with an empty
        /// EventArgs.
        /// </summary>
        public static event EventHandler<EventArgs> ProgressChangedEvent;
        public static event EventHandler<UpdateStatusEventArgs> UpdateStatusEvent;

        private int m_Timeout = 500;
        public int TimeOut
        {
            get
            {
                return m_Timeout;
            }
            set
            {
                m_Timeout = value;
            }
        }

        /// <summary>
        /// Construction resets the static state to None, which affects every user of the class, not
        /// only this instance.
        /// </summary>
        public UpdateUtility()
        {
            CurrUpdateState = UpdateState.None;
        }

        public static void StartUpdate()
        {//启动线程执行更新任务
            CurrUpdateState = UpdateState.Running;
            Thread pkgDownload = new Thread(Update);
            // As a background thread it does not keep the process alive if the application exits
            // mid-download.
            pkgDownload.IsBackground = true;
            pkgDownload.Start();
        }

        /// <summary>
        /// Unpacks the downloaded archive and copies its contents over the application folder,
        /// returning true only when every step succeeded. A missing archive throws to the caller.
        /// Any failure during extraction or copying is caught instead: it sets the state to Error
        /// and raises a fail status with the exception message.
        /// </summary>
        private static bool ReplaceMainProgram()
        {
            bool rst = false;
            string Temp = UpdatePath;
            FastZip fz = new FastZip();
            if (!Directory.Exists(Temp))
            {
                Directory.CreateDirectory(Temp);
            }
            string ZipFile = UpdatePath + "lantalio.zip";
            if (File.Exists(ZipFile))
            {//文件存在
                try
                {
                    string extractPath = ExtractZipPath;
                    // Leftovers of an earlier run are removed first, so stale files are not copied
                    // over the application.
                    if (Directory.Exists(extractPath))
                    {
                        DirectoryInfo dir = new DirectoryInfo(extractPath);
                        DeleteUpdateDirectory(dir);

                    }
                    if (!Directory.Exists(ExtractZipPath)) Directory.CreateDirectory(ExtractZipPath);
                    if (UpdateStatusEvent != null) UpdateStatusEvent(null, new UpdateStatusEventArgs() { UpdateStatus = UpdateStatusEventArgs.Status.running, UpdateLog = "正在解压文件..." });
                    fz.ExtractZip(ZipFile, ExtractZipPath, "");
                    // Files with the same relative path in the application folder are overwritten,
                    // while files absent from the archive are left in place.
                    CopyDirectory(ExtractZipPath, AppDomain.CurrentDomain.BaseDirectory);
                    // The archive and staging folder are removed only after a successful copy. On
                    // failure they remain until the next run, which clears the staging folder and
                    // downloads the archive again.
                    File.Delete(ZipFile);
                    if (Directory.Exists(ExtractZipPath))
                    {
                        Directory.Delete(ExtractZipPath, true);
                    }
                    rst = true;
                    if (UpdateStatusEvent != null) UpdateStatusEvent(null, new UpdateStatusEventArgs() { UpdateStatus = UpdateStatusEventArgs.Status.success, UpdateLog = "更新成功！" });
                }
                catch (Exception ex)
                {
                    CurrUpdateState = UpdateState.Error;
                    if (UpdateStatusEvent != null) UpdateStatusEvent(null, new UpdateStatusEventArgs() { UpdateStatus = UpdateStatusEventArgs.Status.fail, UpdateLog = ex.Message });
                }
            }
            else
            {
                throw new Exception("解压文件不存在！");
            }
            return rst;
        }

        /// <summary>
        /// 更新
        /// </summary>
        private static void Update()
        {
            try
            {
                // A new client is created on every run and kept in the static field, so the
                // progress handler can reach it.
                client = WebAPI.GetClient(30000, true);
                if (ProxyType > 0)
                {

                    if (ProxyType == 1)
                    {
                        //http代理
                        if (Proxyusername != null && Proxyusername != "")
                        {
                            client.Proxy = new HttpProxyClient(Proxyhost, Proxyport, Proxyusername, Proxypassword);
                        }
                        else
                        {
                            client.Proxy = new HttpProxyClient(Proxyhost, Proxyport);
                        }
                    }
                    else
                    {
                        //sock5代理
                        if (Proxyusername != null && Proxyusername != "")
                        {
                            client.Proxy = new Socks5ProxyClient(Proxyhost, Proxyport, Proxyusername, Proxypassword);
                        }
                        else
                        {
                            client.Proxy = new Socks5ProxyClient(Proxyhost, Proxyport);
                        }
                    }
                }

                // The handler is attached before the download starts, so every progress report
                // reaches ProgressChangedEvent.
                client.DownloadProgressChanged += Client_DownloadProgressChanged;
                if (!Directory.Exists(UpdatePath))
                {
                    Directory.CreateDirectory(UpdatePath);
                }
                //云助手最新下载链接
                client.DownloadFile(updateurl, UpdatePath + "lantalio.zip");
                // The return value is not checked. Extraction failures show up through
                // CurrUpdateState, which ReplaceMainProgram sets to Error, so only an undisturbed
                // run reaches UpdateFull.
                ReplaceMainProgram();
                if (CurrUpdateState == UpdateState.Running)
                {//正常状态进度完毕
                    CurrUpdateState = UpdateState.UpdateFull;
                }
            }
            catch (Exception exc)
            {
                // Every failure caught here, including a failed download or a missing archive, is
                // appended with a timestamp to updateLog.txt in the startup folder before the
                // generic fail status is raised.
                File.AppendAllText(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "updateLog.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "：" + exc.Message + Environment.NewLine);
                CurrUpdateState = UpdateState.Error;
                if (UpdateStatusEvent != null) UpdateStatusEvent(null, new UpdateStatusEventArgs() { UpdateStatus = UpdateStatusEventArgs.Status.fail, UpdateLog = "更新文件错误，请重试！" });
            }
        }

        static BaseData.HttpProc.WebClient client = null;
        static bool isdownfull = false;
        private static int proxytype = 0;
        static System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// Turns the client's progress fraction into a percentage, for example 0.42 becomes 42.0,
        /// and reports it. When the received byte count equals the total, it sets isdownfull and
        /// calls Cancel on the client instead of reporting progress.
        /// </summary>
        private static void Client_DownloadProgressChanged(object sender, DownloadEventArgs e)
        {
            if (e.bytesReceived == e.totalBytes)
            {
                isdownfull = true;
                client.Cancel();
            }
            else
            {
                //进度条比较（缓存器量/总量）
                double Progress = e.ReceiveProgress * 100;
                if (ProgressChangedEvent != null) ProgressChangedEvent(Progress, new EventArgs());
            }
        }

        /// <summary>
        /// 提前停止更新
        /// </summary>
        public void StopUpdate()
        {
            if (CurrUpdateState == UpdateState.Running)
            {//正在升级中
            }
            else if (CurrUpdateState == UpdateState.None || CurrUpdateState == UpdateState.Error)
            {//没有任何升级或者出错
            }
            else
            {//升级成功
                Environment.Exit(0);
            }
        }

        private enum UpdateState
        {
            None,
            Running,//下载更新包
            UpdateFull,//更新包全部下载完毕
            Error//出错
        }

        /// <summary>
        /// 删除目录(并面含有文件)
        /// </summary>
        /// <param name="dir">需要删除的目录</param>
        public static void DeleteUpdateDirectory(DirectoryInfo dir)
        {
            FileInfo[] files = dir.GetFiles();
            if (files != null && files.Length != 0)
            {
                for (int i = files.Length - 1; i >= 0; i--)
                {
                    files[i].Delete();
                }
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            if (dirs != null && dirs.Length != 0)
            {
                for (int i = dirs.Length - 1; i >= 0; i--)
                {
                    DeleteUpdateDirectory(dirs[i]);
                }
            }
            dir.Delete();
        }
        /// <summary>
        /// 复制一个目录下的所有文件到另一个目录下
        /// </summary>
        /// <param name="srcDir">copy File目录就变成 srcDir\File</param>
        /// <param name="tgtDir">copy File目录就变成 tgtDir\File</param>
        public static void CopyDirectory(string srcDir, string tgtDir)
        {
            DirectoryInfo source = new DirectoryInfo(srcDir);
            DirectoryInfo target = new DirectoryInfo(tgtDir);

            // Stops when the target lies inside the source, which would make the recursion copy
            // into its own output. A source of the base directory plus update\lantalio with the
            // base directory as target passes this check, because the base directory is a prefix
            // of the source, not the reverse.
            if (target.FullName.StartsWith(source.FullName, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            // A missing source is treated as nothing to copy and returns without error.
            if (!source.Exists)
            {
                return;
            }

            if (!target.Exists)
            {
                target.Create();
            }

            FileInfo[] files = source.GetFiles();

            for (int i = 0; i < files.Length; i++)
            {
                // A file that cannot be replaced fails the update, which is then reported.
                File.Copy(files[i].FullName, target.FullName + @"\" + files[i].Name, true);
            }

            DirectoryInfo[] dirs = source.GetDirectories();

            for (int j = 0; j < dirs.Length; j++)
            {
                // Each subdirectory is recreated under the same name in the target and copied
                // recursively, rechecking the containment and existence rules at every level.
                CopyDirectory(dirs[j].FullName, target.FullName + @"\" + dirs[j].Name);
            }

        }


        /// <summary>
        /// Asks the update service for version information. When State is not 1, the model comes
        /// back with default values, so an all-default model means no data was received. A
        /// non-numeric ClientType or IsForceUpdate makes int.Parse throw, and nothing here catches
        /// it.
        /// </summary>
        public static EvtafenUpdateModel UpdateInfoNew()
        {
            EvtafenUpdateModel m = new EvtafenUpdateModel();
            var ret = WebAPI.Get("http://api50.caldalio.com/api/v1/UpdateInfo/UpdateInfoNew?clientType=1", true);
            if (ret.Get("State") == "1")
            {
                var result = ret.GetList();
                // Data must be a dictionary, since any other shape makes this cast throw, and
                // every key read below must be present.
                var data = (Dictionary<string, object>)result["Data"];
                m.ClientType =int.Parse(data["ClientType"].ToString());
                m.MainProgVersion = data["MainProgVersion"].ToString();
                m.MainPkgPath =  data["MainPkgPath"].ToString();
                m.UpdateProgVersion = data["UpdateProgVersion"].ToString();
                m.UpdatePkgPath = data["UpdatePkgPath"].ToString();
                m.IsForceUpdate = int.Parse(data["IsForceUpdate"].ToString());
                m.UpdateContent = data["UpdateContent"].ToString();
            }
            return m;
        }

        #region 结构体定义相关
        /// <summary>
        /// Carried by UpdateStatusEvent: running while extracting, success after the copy, and fail
        /// with the exception message or a generic retry message.
        /// </summary>
        public class UpdateStatusEventArgs : EventArgs
        {
            public enum Status
            {
                success = 0,
                fail = 1,
                running = 2
            }
            public Status UpdateStatus { get; set; }
            public string UpdateLog { get; set; }
        }
        #endregion
    }
}
