using BaseData;
using BaseData.HttpProc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace BaseUI
{
    /// <summary>
    /// 下载类
    /// </summary>
    public partial class FileDownloadQueue
    {
        /// <summary>
        /// Active downloads, keyed by Guid. Removing an entry cancels that download: the progress
        /// handler checks for it on every callback and cancels the client once it is gone. The
        /// list is used from several threads, always under a lock on it.
        /// </summary>
        public static List<MsgFileDownModel> DownloadList { get; internal set; } = new List<MsgFileDownModel>();

        public static event EventHandler<DownProgressEventArgs> ProcessChanged;

        /// <summary>
        /// 添加下载
        /// </summary>
        /// <param name="model"></param>
        public static void AddDownload(MsgFileDownModel model)
        {
            // A Guid that is already queued is ignored, so a repeated request never starts a
            // second download of the same file.
            lock (DownloadList)
            {
                if(DownloadList.Find(x => x.Guid == model.Guid)!=null)
                {
                    return;
                }
                DownloadList.Add(model);
            }
            // InitDownLoad blocks until the transfer ends, so each download runs on its own task.
            Task.Factory.StartNew(() => {
                try
                {
                    DownLoadFile dl = new DownLoadFile(model);
                    dl.InitDownLoad();
                }
                catch (Exception)
                {
                    // InitDownLoad reports its own errors. This catches failures outside that, such
                    // as creating the client, and frees the Guid so it can be queued again.
                    RemoveDownload(model.Guid);
                }
            });
        }

        /// <summary>
        /// 移除下载
        /// </summary>
        /// <param name="guid"></param>
        public static void RemoveDownload(string guid)
        {
            lock (DownloadList)
            {
                DownloadList.RemoveAll(x=>x.Guid==guid);
            }
        }

        internal partial class DownLoadFile
        {
            /// <summary>
            /// Throttles progress events. Every 800 ms the timer sets UpdateProgress, and the
            /// handler clears it after one report, so at most one progress event goes out per
            /// interval.
            /// </summary>
            public  System.Timers.Timer timer;
            public bool UpdateProgress;//是否可以修改进度
            public bool IsCancel;

            public MsgFileDownModel Model
            {
                get;
                set;
            }

            public WebClient Client
            {
                get;
                set;
            }

            public DownLoadFile(MsgFileDownModel model)
            {
                this.Client = WebAPI.GetClient(1800000, true);
                this.Client.DownloadProgressChanged += Client_DownloadProgressChanged;
                timer = new System.Timers.Timer();
                timer.Interval = 800;
                timer.Elapsed += Timer_Elapsed;
                UpdateProgress = true;
                IsCancel = false;
                this.Model = model;
            }

            private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
                UpdateProgress = true;
            }

            public void InitDownLoad()
            {
                //开始定时器
                timer.Start();
                string saveFile = Model.FileFullName;
                // A save directory that cannot be created is reported as an error like a failed
                // transfer, and the finally below stops the timer and frees the client.
                try
                {
                    string saveDir = Path.GetDirectoryName(saveFile);
                    if (!Directory.Exists(saveDir))
                    {
                        Directory.CreateDirectory(saveDir);
                    }
                    // The server finds the file by Model.Guid. Only the file name of the local save
                    // path is sent, not its directory, URL-encoded.
                    string url = "http://api50.partscloud.example/api/v1/File/DownLoadFile?filePath=" + Model.Guid + @"&fileName=" + System.Web.HttpUtility.UrlEncode(Path.GetFileName(saveFile));

                    Client.DownloadFile(url, saveFile);
                    // If the progress handler cancelled the client and DownloadFile still returned
                    // normally, the final event reports Cancel instead of Success.
                    if (IsCancel)
                    {
                        ProcessChanged?.Invoke(this, new DownProgressEventArgs(Model, 0, "00:00:00", 100.0, DownloadStatus.Cancel, false));
                    }
                    else
                    {
                        ProcessChanged?.Invoke(this, new DownProgressEventArgs(Model, 0, "00:00:00", 100.0, DownloadStatus.Success, true));

                    }
                }
                catch (Exception)
                {
                    // An error is reported with a fixed progress of 90 and IsComplete false,
                    // whatever the real progress was.
                    ProcessChanged?.Invoke(this, new DownProgressEventArgs(Model, 0, "00:00:00", 90, DownloadStatus.Error, false));

                }
                finally
                {
                    //停止定时器
                    timer.Stop();
                    Client.DownloadProgressChanged -= Client_DownloadProgressChanged;
                    // Runs on success, cancel and error alike, so the Guid can always be queued
                    // again afterwards.
                    FileDownloadQueue.RemoveDownload(Model.Guid);
                    Dispose();


                }

            }

            private void Client_DownloadProgressChanged(object sender, DownloadEventArgs e)
            {
                // The entry is missing only after RemoveDownload. IsCancel then blocks further
                // progress events and turns the final event into Cancel.
                bool removed;
                lock (DownloadList)
                {
                    removed = DownloadList.Find((x) => x.Guid == Model.Guid) == null;
                }
                if (removed)
                {
                    Client.Cancel();
                    IsCancel = true;
                }
                else
                {
                    // Bytes per second to MB/s, one decimal: 3,145,728 becomes 3.
                    double downSpeed = Math.Round(e.receiveSpeed / 1024 / 1024, 1);
                    string lastTime = "00:00:00";
                    // There is no speed before the first measurement, so the remaining time stays
                    // "00:00:00" instead of dividing by zero.
                    if (e.receiveSpeed != 0)
                    {
                        // Example: 10,485,760 bytes left at 1,048,576 bytes/s is 10 s, shown as
                        // "00:00:10". Only hours, minutes and seconds are shown, so whole days are
                        // dropped.
                        TimeSpan ts = TimeSpan.FromSeconds((e.totalBytes - e.bytesReceived) / e.receiveSpeed);
                        lastTime = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
                    }
                    // ReceiveProgress is treated as a fraction: 0.456 becomes 46.
                    double progress = Math.Round(e.ReceiveProgress*100, 0);
                    if (UpdateProgress&&!IsCancel)
                    {
                        UpdateProgress = false;
                        ProcessChanged?.Invoke(this, new DownProgressEventArgs(Model, downSpeed, lastTime, progress, DownloadStatus.None, false));
                    }

                }

            }
        }
        /// <summary>
        /// 消息文件下载实体
        /// </summary>
        public class MsgFileDownModel
        {
            /// <summary>
            /// Server file identifier, also the key for duplicate checks and cancellation.
            /// </summary>
            public string Guid { get; }
            /// <summary>
            /// 文件保存路径
            /// </summary>
            public string FileFullName { get; }
            /// <summary>
            /// 传输ID
            /// </summary>
            public string TransId { get; }

            public bool IsSaveAs { get; }
            

            /// <summary>
            /// 构造
            /// </summary>
            /// <param name="guid"></param>
            /// <param name="fileFullName"></param>
            /// <param name="transId"></param>
            public MsgFileDownModel(string guid,  string fileFullName, string transId,bool isSaveAs)
            {
                this.Guid = guid;
                this.FileFullName = fileFullName;
                this.TransId = transId;
                this.IsSaveAs = isSaveAs;
            }
        }

        /// <summary>
        /// 进度变化事件参数
        /// </summary>
        public class DownProgressEventArgs : EventArgs
        {
            public MsgFileDownModel MsgFileModel { get; }
            /// <summary>
            /// 速度
            /// </summary>
            public double Speed { get; }
            /// <summary>
            /// 剩余时间
            /// </summary>
            public string Time { get; }
            /// <summary>
            /// 下载进度
            /// </summary>
            public double Progress { get; }

            /// <summary>
            /// 状态
            /// </summary>
            public DownloadStatus Status { get; } = DownloadStatus.None;

            /// <summary>
            /// 是否下载完成
            /// </summary>
            public bool IsComplete { get; } = false;

            /// <summary>
            /// 构造
            /// </summary>
            /// <param name="msgFileModel"></param>
            /// <param name="speed">速度</param>
            /// <param name="time">剩余时间</param>
            /// <param name="progress">进度</param>
            /// <param name="status">当前状态</param>
            /// <param name="isComplete">是否完成</param>
            public DownProgressEventArgs(MsgFileDownModel msgFileModel, double speed, string time, double progress, DownloadStatus status, bool isComplete)
            {
                this.MsgFileModel = msgFileModel;
                this.Speed = speed;
                this.Time = time;
                this.Progress = progress;
                this.Status = status;
                this.IsComplete = isComplete;

            }

        }

        /// <summary>
        /// 状态
        /// </summary>
        public enum DownloadStatus
        {
            /// <summary>
            /// None marks in-flight progress events. Error, Success and Cancel are sent once, as
            /// the final event.
            /// </summary>
            None=0,
            Error,
            Success,
            Cancel
        }
    }
}
