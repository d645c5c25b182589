/*
 * Downloads a plugin package, unpacks it into a per-version folder, removes older versions,
 * launches the plugin and registers it, reporting each stage through ProcessChanged. DownloadFile
 * drives the whole path: it streams the package into ZipPluginBasePath, then calls Extract, which
 * kills MD3DToolsData processes, unzips, deletes the package, calls DeleteFiles, runs BaseFile on
 * the main form's thread and calls Plugin.AddPlugin. A one-second timer and the shared Update flag
 * limit progress events to about one per second. Status values are "" while running, "success" at
 * 100, and "exception" at 99 for a failed unzip or 90 for any other failure.
 */
using BaseControl;
using BaseData;
using BaseData.HttpProc;
using BaseData.Model;
using BaseUI.Forms;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace BaseUI
{
    public class PluginOperatorMethod
    {
        /// <summary>
        /// Packages are stored here as Name_Version.mp; both DownloadFile and Extract build the
        /// same name, so they must stay in step.
        /// </summary>
        public static string ZipPluginBasePath = AppUtility.StartupPath + "\\Temp\\PluginTemp\\";
        public static string SavePluginBasePath = AppUtility.StartupPath;

        /// <summary>
        /// Each Elapsed tick sets Update back to true, which lets the next progress callback
        /// through.
        /// </summary>
        public System.Timers.Timer timer { get; set; }
        /// <summary>
        /// Starts true so the first progress callback is always reported.
        /// </summary>
        public bool Update = true;
        /// <summary>
        /// Set by the progress handler when a cancel request is seen; DownloadFile reads it after
        /// DownloadFile returns to decide whether to discard the file or extract it.
        /// </summary>
        public bool IsCancel = false;

        public PluginOperatorMethod()
        {
            timer = new System.Timers.Timer();
            timer.Interval = 1000;
            timer.Elapsed += Timer_Elapsed;
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Update = true;
        }

        public event EventHandler<PluginDownProgressEventArgs> ProcessChanged;

        public class PluginDownProgressEventArgs : EventArgs
        {
            public int SoftId { get; set; }

            public double Speed { get; set; }

            public string Time { get; set; }

            public double Progress { get; set; }

            public string Status { get; set; }
        }

        /// <summary>
        /// 插件解压
        /// </summary>
        public bool Extract(SysPluginModel PluginInfo)
        {
            //解压前杀掉被占用的exe
            KillMD3DToolsData();

            //获取压缩包文件路径
            var zipFilePath = ZipPluginBasePath + PluginInfo.Name + "_" + PluginInfo.Version + ".mp";
            // Builds SavePluginBasePath + SavePath + SoftKey\Version\, so each version gets its
            // own folder under the plugin's SoftKey folder.
            var targetFilePath = SavePluginBasePath + PluginInfo.SavePath + PluginInfo.SoftKey + "\\" + PluginInfo.Version + "\\";
            bool IsSuccess = false;
            try
            {
                FastZip fz = new FastZip();
                fz.ExtractZip(zipFilePath, targetFilePath, "");
                IsSuccess = true;
            }
            catch (Exception ex)
            {
                ProcessChanged?.Invoke(null, new PluginDownProgressEventArgs()
                {
                    SoftId = PluginInfo.SoftId,
                    Speed = 0,
                    Time = "00:00:00",
                    Progress = 99,
                    Status = "exception"
                });
                // An unzip failure only reports and shows a message, so Extract returns false
                // without throwing.
                DownLoadList.Form().ShowMessage("文件解压异常!" + ex.Message);
            }
            finally
            {
                // The package is deleted whether or not unzipping succeeded, so a failed extract
                // needs a fresh download.
                try
                {
                    if (File.Exists(zipFilePath))
                    {
                        File.Delete(zipFilePath);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                if (IsSuccess)
                {
                    //解压成功后删除不必要文件
                    DeleteFiles(PluginInfo);

                    var openfile = targetFilePath + PluginInfo.BaseFile;
                    if (File.Exists(openfile))
                    {
                        // Running the file goes through the main form's Invoke because Extract is
                        // reached from the download call, not from the UI thread.
                        SingleForm.MainFrom.Invoke(new Action(() =>
                        {
                            ContextMenuUtility.Run(openfile, PluginInfo.SoftKey);
                        }));
                    }
                    else
                    {
                        IsSuccess = false;
                        // This exception leaves Extract without registering the plugin; when
                        // called from DownloadFile it is caught there and reported as Progress 90
                        // "exception".
                        throw new Exception("插件打开异常！");
                    }
                }
            }
            if (IsSuccess)
            {
                Plugin.AddPlugin(PluginInfo);
            }
            return IsSuccess;
        }
        /// <summary>
        /// Queries the tool-info API for SoftKey. When State is not "1" the model is returned with
        /// its defaults, so callers get an empty model instead of an error. SavePath is always
        /// "Plugin/".
        /// </summary>
        public SysPluginModel GetPluginInfo(string SoftKey)
        {
            SysPluginModel plugin = new SysPluginModel();
            string ToolInfoUrl = "http://api.example/api/v1/Tools/ToolInfo?softKey=" + SoftKey;
            var result = WebAPI.Get(ToolInfoUrl, true);
            if (result.Get("State") == "1")
            {
                var dic = result.GetList();
                var res = dic["Data"] as Dictionary<string, object>;
                plugin.BaseFile = res["BaseFile"].ToString();
                plugin.SavePath = "Plugin/";
                plugin.SoftId = MdConvert.ToInt32(res["ID"], 0);
                plugin.SoftKey = SoftKey;
                plugin.Version = res["Version"].ToString();
                plugin.Name = res["SoftName"].ToString();
            }
            return plugin;
        }
        /// <summary>
        /// Works on the SoftKey folder, which is the parent of the version folder. Every loose file
        /// there is deleted, along with every subfolder except the one named Version. For example,
        /// with Version 1.2, the folder "1.1" is removed and "1.2" is kept. A single delete that
        /// fails is skipped.
        /// </summary>
        public void DeleteFiles(SysPluginModel PluginInfo)
        {
            var sourceFilePath = SavePluginBasePath + PluginInfo.SavePath + PluginInfo.SoftKey + "\\" + PluginInfo.Version + "\\";
            DirectoryInfo dirInfo = new DirectoryInfo(sourceFilePath);
            dirInfo = dirInfo.Parent;
            FileInfo[] fileInfos = dirInfo.GetFiles();
            if (fileInfos.Length > 0)
            {
                for (int i = 0; i < fileInfos.Length; i++)
                {
                    try
                    {
                        fileInfos[i].Delete();
                    }
                    catch
                    {
                    }
                }
            }
            DirectoryInfo[] di = dirInfo.GetDirectories();
            for (int i = 0; i < di.Length; i++)
            {
                if (di[i].Name != PluginInfo.Version)
                {
                    try
                    {
                        di[i].Delete(true);
                    }
                    catch
                    {
                    }
                }
            }
        }
        public void DownloadFile(SysPluginModel pluginModel)
        {
            // The timer runs only for the duration of this call and is stopped in finally.
            var client = WebAPI.GetClient(1800000, true);
            timer.Start();
            client.DownloadProgressChanged += new WebClientDownloadEvent(delegate (object s, DownloadEventArgs e)
            {
                // The cancel request is removed from CancelDownList once it is handled, so it
                // applies to this download only.
                if (DownLoadList.CancelDownList.Contains(pluginModel.SoftKey))
                {
                    client.Cancel();
                    IsCancel = true;
                    DownLoadList.CancelDownList.Remove(pluginModel.SoftKey);
                }
                else
                {
                    var downSpeed = Math.Round((e.receiveSpeed / 1024 / 1024), 1);
                    var lastTime = "00:00:00";
                    if (e.receiveSpeed != 0)
                    {
                        // The remaining bytes divided by the speed give the seconds left. For
                        // example, 10,485,760 total, 5,242,880 received and 1,048,576 per second
                        // give 5 s, shown as "00:00:05". Only the hours part of the TimeSpan is
                        // shown, so whole days are dropped. A zero speed keeps "00:00:00" and
                        // avoids dividing by zero.
                        var ts = TimeSpan.FromSeconds((e.totalBytes - e.bytesReceived) / e.receiveSpeed);
                        lastTime = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
                    }
                    // ReceiveProgress is scaled by 100 and rounded to two places, so 0.4567
                    // becomes 45.67.
                    var progress = Math.Round(e.ReceiveProgress * 100.0, 2);
                    if (this.Update)
                    {
                        Update = false;
                        ProcessChanged?.Invoke(s, new PluginDownProgressEventArgs()
                        {
                            SoftId = pluginModel.SoftId,
                            Speed = downSpeed,
                            Time = lastTime,
                            Progress = progress,
                            Status = ""
                        });

                    }
                }
            });

            var zipFilePath = ZipPluginBasePath + pluginModel.Name + "_" + pluginModel.Version + ".mp";
            var tempPath = Path.GetDirectoryName(zipFilePath);
            if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);
            string url = "http://download.example/c29mdC9kb3dubG9hZA==_" + pluginModel.SoftId + ".mp";
            try
            {
                client.DownloadFile(url, zipFilePath);
                // A cancelled transfer leaves a partial file, which is removed here and never
                // extracted.
                if (IsCancel)
                {
                    if (File.Exists(zipFilePath))
                    {
                        File.Delete(zipFilePath);
                    }
                }
                else
                {
                    ProcessChanged?.Invoke(null, new PluginDownProgressEventArgs()
                    {
                        SoftId = pluginModel.SoftId,
                        Speed = 0,
                        Time = "00:00:00",
                        Progress = 100,
                        Status = "success"
                    });
                    Extract(pluginModel);
                }
                GlobalDelegate.Instance.RefreshPlugin();
            }
            catch (Exception)
            {
                ProcessChanged?.Invoke(null, new PluginDownProgressEventArgs()
                {
                    SoftId = pluginModel.SoftId,
                    Speed = 0,
                    Time = "00:00:00",
                    Progress = 90,
                    Status = "exception"
                });
            }
            finally
            {
                // Runs on every outcome, so the download list and the list form always release
                // this SoftKey.
                timer.Stop();
                DownLoadList.Form().DownComplete(pluginModel.SoftKey);
                DownLoadList.DownloadList.Remove(pluginModel.SoftKey);
            }
        }
        public void KillMD3DToolsData()
        {
            var processNameStr = "MD3DToolsData";

            Process[] pros = Process.GetProcesses();
            for (int i = 0; i < pros.Length; i++)
            {
                if (pros[i].ProcessName == processNameStr)
                {
                    // Every process with exactly this name is killed, not only the first match.
                    pros[i].Kill();
                }
            }
        }
    }
}
