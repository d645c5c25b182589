/*
 * Downloads a file for a web page and reports progress by calling a named JavaScript function with
 * the serialized FileDownLoadModel. The constructor registers its client in the static dicClient
 * under the model's GUID and runs the whole download synchronously. A 500 ms timer pushes the
 * current model to the page while DownloadProgressChanged keeps the model updated. Cancel stops
 * the client and removes its entry, and Start tells a cancelled download from a finished one by
 * checking whether that entry is still there after DownloadFile returns.
 */
using BaseData.HttpProc;
using Newtonsoft.Json;
using NetDimension.NanUI;
using System.Collections.Generic;
using System.IO;
using System.Timers;

namespace evtafen.UIHandler
{
    public class FileDownLoad
    {
        /// <summary>
        /// 当前正在下载客户端
        /// </summary>
        public static Dictionary<string, WebClient> dicClient = new Dictionary<string, WebClient>();

        /// <summary>
        /// 下载文件模型
        /// </summary>
        public FileDownLoadModel FileDownModel { get; }
        /// <summary>
        /// 下载器
        /// </summary>
        public WebClient DownClient { get; }
        /// <summary>
        /// 宿主窗口，网页展示
        /// </summary>
        public Formium HostForm { get; }

        /// <summary>
        /// 开始下载文件
        /// </summary>
        /// <param name="model"></param>
        /// <param name="formium"></param>
        public static void Down(FileDownLoadModel model, Formium formium)
        {
            // Blocks until the download ends, because the constructor calls Start directly.
            new FileDownLoad(model, formium);
        }

        /// <summary>
        /// 取消下载文件
        /// </summary>
        public static void Cancel(string key)
        {
            // Unknown or already-removed keys are ignored, so the Cancel call at the end of Start
            // does nothing after a user cancel.
            if (dicClient.ContainsKey(key))
            {
                dicClient[key].Cancel();
                dicClient.Remove(key);
            }
        }

        System.Timers.Timer timerSpeed = null;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="model"></param>
        /// <param name="formium"></param>
        public FileDownLoad(FileDownLoadModel model, Formium formium)
        {
            this.FileDownModel = model;
            this.HostForm = formium;

            timerSpeed = new System.Timers.Timer();
            // The progress event only updates the model, so the page learns of progress through
            // this timer and the final notice.
            timerSpeed.Interval = 500;
            timerSpeed.Elapsed += CalculateSpeed;

            DownClient = new WebClient(true);//使用全局编码类型
            // Keyed by GUID, so a second download with the same GUID replaces the earlier entry.
            dicClient[model.GUID] = DownClient;
            Start();
        }

        /// <summary>
        /// 定时CalculateSpeed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalculateSpeed(object sender, ElapsedEventArgs e)
        {
            //Notice Web
            NoticeWeb();
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        void Start()
        {
            try
            {
                timerSpeed.Start();

                // Replaces the file-name part with AppUtility.NewFileName of the requested path,
                // keeping the folder and the extension.
                FileDownModel.LocalPath = Path.Combine(Path.GetDirectoryName(FileDownModel.LocalPath),
                    BaseData.AppUtility.NewFileName(FileDownModel.LocalPath) + Path.GetExtension(FileDownModel.LocalPath));

                DownClient.DownloadProgressChanged += DownClient_DownloadProgressChanged;
                DownClient.DownloadFile(FileDownModel.ServerPath, FileDownModel.LocalPath);

                // The entry still being present means no Cancel ran during the transfer, so
                // Progress becomes 100 and the file is recorded under Key. Otherwise the partial
                // file is deleted, and any delete error is ignored.
                if (dicClient.ContainsKey(FileDownModel.GUID))
                {
                    FileDownModel.Progress = 100;
                    BaseData.FileRecord.AddRecord(new BaseData.FileRecordModel() { FileGuid = FileDownModel.Key, FilePath = FileDownModel.LocalPath });
                }
                else
                {
                    try
                    {
                        File.Delete(FileDownModel.LocalPath);
                    }
                    catch (System.Exception ex)
                    {

                    }
                }

            }
            catch (System.Exception ex)
            {
                // The message reaches the page through DownDesc in the final notice.
                FileDownModel.DownDesc = ex.Message;
            }
            finally
            {
                // Runs on success, failure and cancel alike. The timer stops, IsComplete is set
                // before the last notice, and the entry is removed.
                timerSpeed.Stop();
                timerSpeed.Dispose();
                FileDownModel.IsComplete = true;
                NoticeWeb();//通知窗体下载状态
                Cancel(FileDownModel.GUID);
            }
        }

        /// <summary>
        /// 通知下载进度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownClient_DownloadProgressChanged(object sender, DownloadEventArgs e)
        {
            // ReceiveProgress is treated as a fraction, so 0.375 gives Progress 37 after
            // truncation.
            FileDownModel.Progress = (int)(e.ReceiveProgress * 100);
            FileDownModel.ReceiveSize = e.bytesReceived;
            FileDownModel.TotalSize = e.totalBytes;
            FileDownModel.Speed = (long)e.receiveSpeed;
        }

        /// <summary>
        /// 通知网页，下载状态模型
        /// </summary>
        void NoticeWeb()
        {
            // The callback name is taken from the model unchanged. For example, CallBack "onDown"
            // runs onDown({...}) with the model's JSON as the argument.
            HostForm.ExecuteJavascript(FileDownModel.CallBack + "(" + JsonConvert.SerializeObject(FileDownModel) + ")");
        }
    }

    /// <summary>
    /// 下载文件模型
    /// </summary>
    public class FileDownLoadModel
    {
        public string GUID { get; set; }
        public string Key { get; set; }
        public string ServerPath { get; set; }
        public string LocalPath { get; set; }

        public int Progress { get; set; }
        public long Speed { get; set; }
        public long TotalSize { get; set; }
        public string CallBack { get; set; }
        public bool IsComplete { get; set; }
        public string DownDesc { get; set; }
        public long ReceiveSize { get; set; }
        public bool IsAddRecord { get; set; }

        public string UserData { get; set; }
    }
}
