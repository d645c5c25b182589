/*
 * Links a LAN messaging client (IPMClient) to the browser-hosted main window. It starts the
 * client, subscribes to host and file-transfer events, and relays them to page script as JSON
 * calls; it also exposes four functions that page script can call to check hosts and to send,
 * accept or cancel files. Instance creates the single helper lazily, and only when
 * LanConfig.IsCanUseLan is true. The constructor starts the client, and InitializeMain must then
 * bind the main form, because every page notification is skipped while MainUI is null. The static
 * listHost holds online remote hosts matched by GroupName (the user id), and listReceiveTask holds
 * incoming tasks offered by remote hosts.
 */
namespace evtafen
{
    using BaseControl;
    using BaseData;
    using BaseLanChat;
    using Chromium.Remote;
    using Chromium.Remote.Event;
    using FSLib.IPMessager;
    using FSLib.IPMessager.Core;
    using FSLib.IPMessager.Entity;
    using FSLib.IPMessager.Entity.OnlineHost;
    using IPMessagerNet.Config;
    using NetDimension.NanUI;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    public class LanMessageHelper
    {
        /// <summary>
        /// Single instance; stays null while LAN use is disabled.
        /// </summary>
        private static LanMessageHelper lanMsgHelper = null;
        /// <summary>
        /// Set once by InitializeMain; until then, page notifications are skipped and Invoke-based
        /// calls have no form to use.
        /// </summary>
        private BaseControl.BaseNanUI mainUI = null;
        public IPMClient ipmClient;
        public Config ipmClientConfig;
        /// <summary>
        /// Filled by FileTaskManager_FileReceived so that ReceiveLanFile can find an offer by
        /// PackageID. Entries leave on decline, on the sender's cancel, or on an item error;
        /// accepting an offer does not remove it.
        /// </summary>
        private List<FileTaskInfo> listReceiveTask = new List<FileTaskInfo>();
        /// <summary>
        /// Filled by LivedHost_HostOnline, which skips the local user's own id, empty ids and ids
        /// already present. LivedHost_HostOffline removes entries from it.
        /// </summary>
        public static List<Host> listHost = new List<Host>();
        /// <summary>
        /// Taken by the host online and offline handlers around their changes to listHost.
        /// </summary>
        private object objHostOnline = new object();
        /// <summary>
        /// Loaded on the first online notice that arrives while MainUI is set, then reused.
        /// </summary>
        private BaseData.SysConfigModel sysModel = null;

        /// <summary>
        /// Raised for each text message the client receives, passing on the client's sender and
        /// MessageEventArgs.
        /// </summary>
        public  static event EventHandler ReceiveLanMsg;

        /// <summary>
        /// Starting the client here means Instance returns a helper that is already online; the
        /// ReOnlineEvent subscription lets LanConfig ask for presence to be announced again later.
        /// </summary>
        private LanMessageHelper()
        {
            this.InitializeLanConfig(false);
            LanConfig.ReOnlineEvent += new LanConfig.ReOnlineEventHandler(this.ReOnline);
        }

        private void Commander_TextMessageReceived(object sender, MessageEventArgs e)
        {
            ReceiveLanMsg?.Invoke(sender,e);
        }


        private void ReOnline()
        {
            this.ipmClient.Online();
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted JavaScript string literal. Backslashes are
        /// doubled first so the escapes added afterwards are not doubled again: it's becomes it\'s,
        /// and a line break becomes \n.
        /// </summary>
        private static string EscapeJs(string value)
        {
            return (value ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private void CancelSendLanFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Script arguments are (userId, packageId); a package id that does not convert to a
            // number becomes 0.
            string userId = BaseData.NanUIHelper.GetValue(e.Arguments[0]).ToString();
            ulong packageId = (ulong)BaseData.MdConvert.ToInt64(BaseData.NanUIHelper.GetValue(e.Arguments[1]), 0L);
            this.CancelSendFile(userId, packageId);
        }

        private void ReceiveLanFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Script arguments are (action, packageId): 0 declines, 1 accepts into the user's data
            // folder, and 2 accepts after the user picks a location. An unknown package id or
            // action does nothing.
            int action = BaseData.MdConvert.ToInt32(BaseData.NanUIHelper.GetValue(e.Arguments[0]), 0);
            ulong packageId = (ulong)BaseData.MdConvert.ToInt64(BaseData.NanUIHelper.GetValue(e.Arguments[1]), 0L);
            FileTaskInfo info = this.listReceiveTask.Find(x => x.PackageID == packageId);
            if (info != null)
            {
                switch (action)
                {
                    case 0:
                        // The task is removed locally first; CancelReceiveFile then signals the
                        // sender, but it does nothing more if the sender is no longer in listHost.
                        this.listReceiveTask.Remove(info);
                        this.CancelReceiveFile(info.RemoteHost.GroupName, packageId);
                        break;

                    case 1:
                        // Only the first task item gets a target. A folder is received into
                        // DataPath itself; a file goes to DataPath followed directly by
                        // NewFileName's result for the combined path and then the original
                        // extension.
                        string receiveName = Path.GetFileName(info.TaskList[0].Name);
                        info.TaskList[0].FullPath = info.TaskList[0].IsFolder ? BaseData.GlobalUser.logUserModel.DataPath : (BaseData.GlobalUser.logUserModel.DataPath + AppUtility.NewFileName(Path.Combine(BaseData.GlobalUser.logUserModel.DataPath, receiveName)) + Path.GetExtension(receiveName));
                        this.ipmClient.Commander.FileTaskManager.AddReceiveTask(info);
                        break;

                    case 2:
                    {
                        // An empty path means the dialog was closed, so the offer stays pending in
                        // listReceiveTask.
                        string targetPath = info.TaskList[0].IsFolder ? SysDialog.SelectFolder("选择目录", "") : SysDialog.SelectSaveFile(info.TaskList[0].Name, "所有文件(*.*)|*.*");
                        if (!string.IsNullOrEmpty(targetPath))
                        {
                            info.TaskList[0].FullPath = targetPath;
                            this.ipmClient.Commander.FileTaskManager.AddReceiveTask(info);
                        }
                        break;
                    }
                    default:
                        break;
                }
            }
        }

        private void SendLanFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Script arguments are (filePath, userId, userName); the single path is wrapped into
            // the list that SendFile expects.
            string filePath = BaseData.NanUIHelper.GetValue(e.Arguments[0]).ToString();
            string userId = BaseData.NanUIHelper.GetValue(e.Arguments[1]).ToString();
            string userName = BaseData.NanUIHelper.GetValue(e.Arguments[2]).ToString();
            this.SendFile(new string[] { filePath }, userId, userName);
        }

        private void HostIsOnline(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string userId = BaseData.MdConvert.ToString(BaseData.NanUIHelper.GetValue(e.Arguments[0]), "");
            // Returns 1 when the id is in listHost and 0 otherwise, for example 0 for an empty id.
            e.SetReturnValue(CfrV8Value.CreateInt(listHost.FindIndex(x => x.GroupName == userId) > -1 ? 1 : 0));
        }

        public static LanMessageHelper Instance()
        {
            // Returns null when LAN use is disabled, so callers must check the result.
            if ((lanMsgHelper == null) && LanConfig.IsCanUseLan)
            {
                lanMsgHelper = new LanMessageHelper();
            }
            return lanMsgHelper;
        }

        public void InitializeLanConfig(bool isChangeUserId = false)
        {
            // When true, only the user id is updated and presence is announced again, so the
            // client must already have been started by an earlier call with false.
            if (isChangeUserId)
            {
                this.ipmClient.Config.GroupName = BaseData.GlobalUser.UserInfo.UserID.ToString();
                this.ipmClient.Online();
            }
            else
            {
                // The environment config has to be in place before Env.Init, which creates the
                // client read on the next line.
                IPMessagerNet.Env.ClientConfig = GetDefaultConfig();
                IPMessagerNet.Env.ClientConfig.IPMClientConfig.VersionInfo = "迈迪局域网加速服务";
                IPMessagerNet.Env.Init();
                this.ipmClient = IPMessagerNet.Env.IPMClient;
                if (this.ipmClient != null)
                {
                    // With no logged-in user the client goes online with an empty GroupName, and
                    // LivedHost_HostOnline never adds such hosts to listHost.
                    this.ipmClient.Config.GroupName = (BaseData.GlobalUser.UserInfo == null) ? "" : BaseData.GlobalUser.UserInfo.UserID.ToString();
                    this.ipmClient.Online();
                    this.ipmClient.Commander.LivedHost.HostOnline += new EventHandler<HostEventArgs>(this.LivedHost_HostOnline);
                    this.ipmClient.Commander.LivedHost.HostOffline += new EventHandler<HostEventArgs>(this.LivedHost_HostOffline);
                    this.ipmClient.FileTaskManager.SendTaskFinished += new EventHandler<FileTaskEventArgs>(this.FileTaskManager_SendTaskFinished);
                    this.ipmClient.FileTaskManager.SendTaskAdded += new EventHandler<FileTaskEventArgs>(this.FileTaskManager_SendTaskAdded);
                    this.ipmClient.FileTaskManager.SendItemStart += new EventHandler<FileTaskEventArgs>(this.FileTaskManager_SendItemStart);
                    this.ipmClient.FileTaskManager.ReleaseFileRequired += new EventHandler<FileTaskEventArgs>(this.FileTaskManager_ReleaseFileRequired);
                    this.ipmClient.Commander.TextMessageReceived += new EventHandler<MessageEventArgs>(this.Commander_TextMessageReceived);
                    this.ipmClient.FileTaskManager.FileReceived += new EventHandler<FileReceivedEventArgs>(this.FileTaskManager_FileReceived);
                    this.ipmClient.FileTaskManager.ReceiveTaskAdded += new EventHandler<FileTaskEventArgs>(this.FileTaskManager_ReceiveTaskAdded);
                    this.ipmClient.FileTaskManager.ReceiveTaskFinished += new EventHandler<FileTaskEventArgs>(this.FileTaskManager_ReceiveTaskFinished);
                    this.ipmClient.FileTaskManager.FileReceiveRequired += new EventHandler<FileReceiveRequiredEventArgs>(this.FileTaskManager_FileReceiveRequired);
                    this.ipmClient.FileTaskManager.FileReceiveRequiring += new EventHandler<FileReceiveRequiredEventArgs>(this.FileTaskManager_FileReceiveRequiring);
                    this.ipmClient.FileTaskManager.FileReceiveTaskDiscarded += new EventHandler<FileTaskEventArgs>(this.FileTaskManager_FileReceiveTaskDiscarded);
                    this.ipmClient.FileTaskManager.FileReceiveTaskReDroped += new EventHandler<FileTaskEventArgs>(this.FileTaskManager_FileReceiveTaskReDroped);
                    this.ipmClient.FileTaskManager.CancleSendFileEvent += new EventHandler<FileTaskEventArgs>(this.FileTaskManager_CancleSendFileEvent);
                    this.ipmClient.FileTaskManager.TaskItemStateChanged += new EventHandler<FileTaskEventArgs>(this.FileTaskManager_TaskItemStateChanged);
                    this.ipmClient.FileTaskManager.TaskItemProgressChanged += new EventHandler<FileTaskEventArgs>(this.FileTaskManager_TaskItemProgressChanged);
                    this.ipmClient.Commander.FileTaskModule.FileSystemOperationError += new EventHandler<FileSystemOperationErrorEventArgs>(this.FileTaskModule_FileSystemOperationError);
                }
            }
        }

        private static ClientConfig GetDefaultConfig()
        {
            // Settings for the embedded client: hosts are shown by GroupName, online and offline
            // balloon tips are enabled for all hosts, and folder sizes are calculated for shares.
            return new ClientConfig
            {
                Themes = "Default",
                IPMClientConfig = IPMClient.GetDefaultConfig(new string[0]),
                AbsenceMessage = new List<string>(new string[] { "我有事暂时不在，稍后联系你", "我吃饭去了！", "我玩游戏去了！", "还钱请电话，借钱请关机！" }),
                HostGroupConfig = new FSLib.IPMessager.Entity.SerializableDictionary<string, string>(),
                HostInfo = new HostInfoConfig {
                    DisplayStyle = HostNameDisplayStyle.GroupName,
                    HostMemo = new FSLib.IPMessager.Entity.SerializableDictionary<string, string>(),
                    HostOfflineTip = HostBallonTip.All,
                    HostOnlineTip = HostBallonTip.All,
                    OfflineTip = new List<string>(),
                    OnlineTip = new List<string>(),
                    DisableHostTipInQuite = true
                },
                ChatConfig = new ChatAreaConfig { EnableCtrlEnterShortKey = true },
                FunctionConfig = new ClientFunctionConfig { Share_CalculateFolderSize = true }
            };
        }

    

        public void InitializeMain()
        {
            // Runs its body only once. The main form must be a BaseNanUI, because its GlobalObject
            // receives the four functions under the names page script uses, including the
            // CancleSendLanFile spelling.
            if (this.mainUI == null)
            {
                this.mainUI = BaseData.SingleForm.MainFrom as BaseControl.BaseNanUI;
                this.mainUI.GlobalObject.AddFunction("HostIsOnline").Execute += new CfrV8HandlerExecuteEventHandler(this.HostIsOnline);
                this.mainUI.GlobalObject.AddFunction("SendLanFile").Execute += new CfrV8HandlerExecuteEventHandler(this.SendLanFile);
                this.mainUI.GlobalObject.AddFunction("ReceiveLanFile").Execute += new CfrV8HandlerExecuteEventHandler(this.ReceiveLanFile);
                this.mainUI.GlobalObject.AddFunction("CancleSendLanFile").Execute += new CfrV8HandlerExecuteEventHandler(this.CancelSendLanFile);
            }
        }

        public BaseControl.BaseNanUI MainUI
        {
            get
            {
                return this.mainUI;
            }
        }

        public void SendFile(string[] filelist, string userId, string userName)
        {
            // An id not found in listHost is ignored silently, with no message to the user.
            Host remoteHost = listHost.Find(x => x.GroupName == userId);
            if (remoteHost != null)
            {
                // The file list is built on a worker thread; the message box and the send itself
                // are marshalled back to the UI thread through MainUI.Invoke, so MainUI must
                // already be set.
                Task.Factory.StartNew(delegate {
                    LanChatFileBuild build = new LanChatFileBuild {
                        FileList = filelist,
                        CalculateFolder = true
                    };
                    try
                    {
                        build.BuildExtendMessage();
                        // Zero task items means no path in the list gave anything to send.
                        if (build.TaskItems.Length == 0)
                        {
                            this.MainUI.Invoke(new Action(delegate {
                                this.MainUI.ShowInfo("请选择有效的文件进行传输!", BaseControl.BaseNanUI.InfoState.Error);
                            }));
                        }
                        else
                        {
                            this.MainUI.Invoke(new Action(() =>
                            {
                                this.ipmClient.PerformSendFile(build.TaskItems, userName, false, false, remoteHost);
                            }));
                        }
                    }
                    catch (Exception exception)
                    {
                        this.MainUI.Invoke(new Action(delegate {
                            this.MainUI.ShowInfo(exception.Message, BaseControl.BaseNanUI.InfoState.Error);
                        }));
                    }
                });
            }
        }

        public void CancelSendFile(string userId, ulong packageId)
        {
            // The send task is dropped even when the host has gone offline; the cancel signal is
            // sent only if the host is still in listHost.
            this.ipmClient.FileTaskManager.SendTask.Remove(packageId);
            Host host = listHost.Find(x => x.GroupName == userId);
            if (host != null)
            {
                this.ipmClient.Commander.SendCancleSendFile(host, packageId);
            }
        }

        private void FileTaskManager_SendTaskAdded(object sender, FileTaskEventArgs e)
        {
            // The first task item stands for the whole transfer in every message sent to the page.
            LanFileModel jsonObj = new LanFileModel
            {
                FileName = e.TaskList[0].Name,
                Size = BaseData.MdConvert.FormatFileLength((long) e.TaskList[0].TotalSize),
                IsSend = true,
                Speed = "0KB/S",
                Progress = 0.0,
                MsgID = e.PackageID,
                IsComplete = false,
                TargetUser = e.Host.GroupName,
                IsFile = !e.TaskList[0].IsFolder
            };
            NetDimension.NanUI.Formium mainUI = this.MainUI;
            if (mainUI != null)
            {
                mainUI.ExecuteJavascript("onSendLanFileRequest('" + EscapeJs(BaseData.JsonObj.Obj2Json<LanFileModel>(jsonObj)) + "')");
            }
        }

        private void FileTaskManager_SendItemStart(object sender, FileTaskEventArgs e)
        {
        }

        private void FileTaskManager_SendTaskFinished(object sender, FileTaskEventArgs e)
        {
            LanFileModel jsonObj = new LanFileModel
            {
                FileName = e.TaskList[0].Name,
                Size = BaseData.MdConvert.FormatFileLength((long) e.TaskList[0].TotalSize),
                IsSend = true,
                Speed = "0KB/S",
                Progress = 100.0,
                MsgID = e.PackageID,
                IsComplete = true,
                TargetUser = e.Host.GroupName,
                IsFile = !e.TaskList[0].IsFolder
            };
            // The finished package leaves SendTask, so a later cancel for it has nothing local to
            // remove.
            this.ipmClient.FileTaskManager.SendTask.Remove(e.TaskInfo.PackageID);
            NetDimension.NanUI.Formium mainUI = this.MainUI;
            if (mainUI != null)
            {
                mainUI.ExecuteJavascript("onSendLanFileComplete('" + EscapeJs(BaseData.JsonObj.Obj2Json<LanFileModel>(jsonObj)) + "')");
            }
            // The record key is "NW" plus the package id for a file and "NWD" for a folder;
            // package 42 sent as a file gives "NW42".
            BaseData.FileRecord.AddRecord(new BaseData.FileRecordModel { FileGuid = (jsonObj.IsFile ? "NW" : "NWD") + e.PackageID, FilePath = e.TaskList[0].FullPath });
        }

        private void FileTaskManager_ReleaseFileRequired(object sender, FileTaskEventArgs e)
        {
            // The receiver has released the files, so the send task is dropped and the page
            // removes the entry.
            this.ipmClient.FileTaskManager.SendTask.Remove(e.TaskInfo.PackageID);
            NetDimension.NanUI.Formium mainUI = this.MainUI;
            if (mainUI != null)
            {
                mainUI.ExecuteJavascript("onRemoveLanFile('" + e.PackageID + "','" + EscapeJs(e.Host.GroupName) + "')");
            }
        }

        public void CancelReceiveFile(string userId, ulong packageId)
        {
            // If the host is offline, nothing is removed or deleted.
            Host host = listHost.Find(x => x.GroupName == userId);
            if (host != null)
            {
                FileTaskInfo info = this.ipmClient.FileTaskManager.ReceiveTask.Find(x => x.PackageID == packageId);
                this.ipmClient.FileTaskManager.ReceiveTask.RemoveAll(x => x.PackageID == packageId);
                this.listReceiveTask.RemoveAll(x => x.PackageID == packageId);
                this.ipmClient.Commander.SendReleaseFilesSignal(host, packageId);
                // A partly received file at the first item's target path is deleted; any error
                // from the delete is ignored.
                if (((info != null) && (info.TaskList.Count > 0)) && File.Exists(info.TaskList[0].FullPath))
                {
                    try
                    {
                        File.Delete(info.TaskList[0].FullPath);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void FileTaskManager_CancleSendFileEvent(object sender, FileTaskEventArgs e)
        {
            // The sender cancelled: the client's receive task is always dropped, but the page is
            // told, and the partial file deleted, only if the offer is still in listReceiveTask.
            this.ipmClient.FileTaskManager.ReceiveTask.RemoveAll(x => x.PackageID == e.PackageID);
            FileTaskInfo info = this.listReceiveTask.FirstOrDefault(x => x.PackageID == e.PackageID);
            if (info != null)
            {
                this.listReceiveTask.Remove(info);
                if (((info.TaskList.Count > 0) && File.Exists(info.TaskList[0].FullPath)))
                {
                    try
                    {
                        File.Delete(info.TaskList[0].FullPath);
                    }
                    catch
                    {
                    }
                }
                NetDimension.NanUI.Formium mainUI = this.MainUI;
                if (mainUI != null)
                {
                    mainUI.ExecuteJavascript("onRemoveLanFile('" + e.PackageID + "','" + EscapeJs(info.RemoteHost.GroupName) + "')");
                }
            }
        }

        private void FileTaskManager_FileReceived(object sender, FileReceivedEventArgs e)
        {
            // Recorded before the page is told, so an immediate accept or decline from script
            // finds the offer.
            this.listReceiveTask.Add(e.File);
            LanFileModel jsonObj = new LanFileModel
            {
                FileName = e.File.TaskList[0].Name,
                Size = BaseData.MdConvert.FormatFileLength((long) e.File.TaskList[0].TotalSize),
                IsSend = false,
                Speed = "0KB/S",
                Progress = 0.0,
                MsgID = e.File.PackageID,
                IsComplete = false,
                TargetUser = e.Host.GroupName,
                UserName = e.Message.NormalMsg,
                IsFile = !e.File.TaskList[0].IsFolder
            };
            NetDimension.NanUI.Formium mainUI = this.MainUI;
            if (mainUI != null)
            {
                mainUI.ExecuteJavascript("onReceiveLanFileRequest('" + EscapeJs(BaseData.JsonObj.Obj2Json<LanFileModel>(jsonObj)) + "')");
            }
        }

        private void FileTaskManager_FileReceiveTaskReDroped(object sender, FileTaskEventArgs e)
        {
        }

        private void FileTaskManager_FileReceiveTaskDiscarded(object sender, FileTaskEventArgs e)
        {
        }

        private void FileTaskManager_FileReceiveRequiring(object sender, FileReceiveRequiredEventArgs e)
        {
        }

        private void FileTaskManager_FileReceiveRequired(object sender, FileReceiveRequiredEventArgs e)
        {
        }

        private void FileTaskManager_ReceiveTaskFinished(object sender, FileTaskEventArgs e)
        {
            // Speed is left empty and Progress is 0 here; IsComplete tells the page that the
            // transfer has finished.
            LanFileModel jsonObj = new LanFileModel
            {
                FileName = e.TaskList[0].Name,
                Size = BaseData.MdConvert.FormatFileLength((long) e.TaskList[0].TotalSize),
                IsSend = false,
                Speed = "",
                Progress = 0.0,
                MsgID = e.PackageID,
                IsComplete = true,
                TargetUser = e.Host.GroupName,
                IsFile = !e.TaskList[0].IsFolder
            };
            NetDimension.NanUI.Formium mainUI = this.MainUI;
            if (mainUI != null)
            {
                mainUI.ExecuteJavascript("onReceiveLanFileComplete('" + EscapeJs(BaseData.JsonObj.Obj2Json<LanFileModel>(jsonObj)) + "')");
            }
            // For a folder, FullPath is the directory it was received into, so the record points
            // inside it: D:\in with folder docs gives D:\in\docs.
            BaseData.FileRecord.AddRecord(new BaseData.FileRecordModel { FileGuid = (jsonObj.IsFile ? "NW" : "NWD") + e.PackageID, FilePath = jsonObj.IsFile ? e.TaskList[0].FullPath : Path.Combine(e.TaskList[0].FullPath, jsonObj.FileName) });
        }

        private void FileTaskManager_ReceiveTaskAdded(object sender, FileTaskEventArgs e)
        {
        }

        private void FileTaskModule_FileSystemOperationError(object sender, FileSystemOperationErrorEventArgs e)
        {
            // Marshalled to the UI thread, so MainUI must be set. Each operation type maps to one
            // message, and other types show nothing.
            this.MainUI.Invoke(new Action(delegate {
                switch (e.OperationType)
                {
                    case FileSystemOperationType.GetFileData:
                        this.MainUI.ShowInfo("文件发送失败,无法读取文件或文件不存在!", BaseControl.BaseNanUI.InfoState.Error);
                        break;

                    case FileSystemOperationType.ReadFileData:
                        this.MainUI.ShowInfo("文件发送失败,读取目录或文件出错!", BaseControl.BaseNanUI.InfoState.Error);
                        break;

                    case FileSystemOperationType.CreateFileStructure:
                        this.MainUI.ShowInfo("文件接收失败,无权限创建目录或文件夹目录过长,请更换目录后重新操作!", BaseControl.BaseNanUI.InfoState.Error);
                        break;

                    case FileSystemOperationType.WriteDataToStream:
                        this.MainUI.ShowInfo("文件接收失败,无法创建文件或文件被占用,请更换目录后重新操作!", BaseControl.BaseNanUI.InfoState.Error);
                        break;

                    case FileSystemOperationType.SwitchTo:
                        this.MainUI.ShowInfo("文件接收失败,写入文件失败,请更换目录后重新操作!", BaseControl.BaseNanUI.InfoState.Error);
                        break;
                    default:
                        break;
                }
            }));
        }

        private void FileTaskManager_TaskItemProgressChanged(object sender, FileTaskEventArgs e)
        {
            TimeSpan elapsed;
            TimeSpan remaining;
            double bytesPerSecond;
            int percent;
            // Only the third and fourth outputs are used; a bytesPerSecond of 1048576, e.g.,
            // gives "1MB/S" if FormatFileLength uses those units.
            e.TaskItem.GetStateInfo(out elapsed, out remaining, out bytesPerSecond, out percent);
            // Direction decides which side the page updates; Progress is the integer percent from
            // GetStateInfo.
            LanFileModel jsonObj = new LanFileModel
            {
                FileName = e.TaskList[0].Name,
                Size = BaseData.MdConvert.FormatFileLength((long) e.TaskList[0].TotalSize),
                IsSend = e.Direction == FileTransferDirection.Send,
                Speed = BaseData.MdConvert.FormatFileLength((long) bytesPerSecond) + "/S",
                Progress = percent,
                MsgID = e.PackageID,
                IsComplete = false,
                TargetUser = e.Host.GroupName,
                IsFile = !e.TaskList[0].IsFolder
            };
            NetDimension.NanUI.Formium mainUI = this.MainUI;
            if (mainUI != null)
            {
                mainUI.ExecuteJavascript("onTransferLanFile('" + EscapeJs(BaseData.JsonObj.Obj2Json<LanFileModel>(jsonObj)) + "')");
            }
        }

        private void FileTaskManager_TaskItemStateChanged(object sender, FileTaskEventArgs e)
        {
            // Only the Error state is handled. The package leaves both receive lists, while
            // SendTask is left alone, and the page is told the transfer failed.
            if (e.TaskItem.State == FileTaskItemState.Error)
            {
                this.ipmClient.FileTaskManager.ReceiveTask.RemoveAll(x => x.PackageID == e.PackageID);
                this.listReceiveTask.RemoveAll(x => x.PackageID == e.PackageID);
                NetDimension.NanUI.Formium mainUI = this.MainUI;
                if (mainUI != null)
                {
                    mainUI.ExecuteJavascript($"onLanTransferFailed('{e.PackageID}','{EscapeJs(e.Host.GroupName)}')");
                }
            }
        }

        private void LivedHost_HostOffline(object sender, HostEventArgs e)
        {
            // Matches on both id and IPv4 address, so an offline notice from another machine using
            // the same id leaves the entry in place.
            // Under the same lock as the online notice, which adds to listHost.
            lock (this.objHostOnline)
            {
                listHost.RemoveAll(x => (x.GroupName == e.Host.GroupName) && (x.HostSub.Ipv4Address == e.Host.HostSub.Ipv4Address));
            }
            if (this.MainUI != null)
            {
                NetDimension.NanUI.Formium mainUI = this.MainUI;
                // Skipped while the page is still loading, so the offline state is not delivered
                // for that notice.
                if ((mainUI != null) && !mainUI.IsLoading)
                {
                    mainUI.ExecuteJavascript("onHostState('" + EscapeJs(e.Host.GroupName) + "',0)");
                }
            }
            // Only the local user's own offline notice is logged.
            if (((BaseData.GlobalUser.UserInfo != null) && (e.Host.GroupName == BaseData.GlobalUser.UserInfo.UserID.ToString())))
            {
                BaseData.AppUtility.WriteLog("局域网", "局域网本机下线!");
            }
        }

        private void LivedHost_HostOnline(object sender, HostEventArgs e)
        {
            // The whole handler runs under the same lock as the offline handler's removal.
            lock (this.objHostOnline)
            {
                Console.WriteLine(e.Host.HostSub.Ipv4Address.ToString() + "：上线,用户ID：" + e.Host.GroupName);
                if (((BaseData.GlobalUser.UserInfo != null) && (e.Host.GroupName == BaseData.GlobalUser.UserInfo.UserID.ToString())))
                {
                    BaseData.AppUtility.WriteLog("局域网", "局域网本机上线!");
                }
                string groupName = e.Host.GroupName;
                BaseData.UserModel userInfo = BaseData.GlobalUser.UserInfo;
                // The local user's own notice is neither added nor shown; with no user logged in,
                // every non-null id gets past this check.
                if (groupName != ((userInfo == null) ? null : userInfo.UserID.ToString()))
                {
                    // Empty ids and ids already present are not added, but the page is still told
                    // that the host is online.
                    if (!(string.IsNullOrEmpty(e.Host.GroupName) || listHost.Any(x => x.GroupName == e.Host.GroupName)))
                    {
                        listHost.Add(e.Host);
                    }
                    if (this.MainUI != null)
                    {
                        if (this.sysModel == null)
                        {
                            this.sysModel = BaseData.SysConfig.GetSysConfig();
                        }
                        // Only in Client mode with the proxy running, each newly online host
                        // receives this machine's local server address, encrypted, as a text
                        // message.
                        if ((this.sysModel.clientType == BaseData.ClientType.Client) && BaseUI.ProxyServerHandler.IsStartProxy)
                        {
                            this.ipmClient.SendTxtMsg(BaseData.IpAddressHandler.EncryptIP(this.sysModel.LocalServerAddress), e.Host);
                        }
                        NetDimension.NanUI.Formium mainUI = this.MainUI;
                        if ((mainUI != null) && !mainUI.IsLoading)
                        {
                            mainUI.ExecuteJavascript("onHostState('" + EscapeJs(e.Host.GroupName) + "',1)");
                        }
                    }
                }
            }
        }
    }
}
