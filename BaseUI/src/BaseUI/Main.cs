/*
 * Hosts the client's main window: a Chromium page inside a NanUI form that is bridged both ways to
 * native code. The constructor sizes the window and calls RegisterEvents, which turns each
 * GlobalObject.AddFunction name into a function the page can call and subscribes to events from
 * GlobalDelegate, MessageHelper and the download queue. Page calls read their arguments by
 * position through NanUIHelper.GetValue and answer with e.SetReturnValue. Native events reach the
 * page through ExecuteJavascript or BaseFuncHandler. When the page first finishes loading, the
 * heartbeat, timers, hotkey, pipe server, LAN setup and IM login start. Incoming IM messages pass
 * through ReceiveNewMsg and ReceiveMsg, which decide on sound, flashing or shaking from the user
 * config before pushing each message to the session page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using CYDEVEX;
using CYDEVEX.Model;
using NetDimension.NanUI;
using _SCREEN_CAPTURE;
using System.Windows.Forms;
using BaseData;
using BaseControl;
using System.Threading;
using evtafen.Forms;
using System.Web;
using System.Net.Sockets;
using BaseUI.UIHandler;
using evtafen.Protocol;
using evtafen;
using evtafen.UIHandler;
using CYDEVEXDemo_CSharp;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;

namespace BaseUI
{
    public partial class Main : BaseNanUI
    {
        /// <summary>
        /// Held for the whole of ReceiveMsg, so messages arriving on different threads are handled
        /// one at a time, including the lookup and removal in the offline list.
        /// </summary>
        private object _locknewmsg = new object();
        /// <summary>
        /// Serializes OpenMsgTip, which changes the title and window state.
        /// </summary>
        private object _lockTip = new object();
        /// <summary>
        /// Set on the first GetStationConfig call for a client-type config, before the port check.
        /// Later calls therefore never repeat the check or start the proxy, even when the first
        /// attempt did not start it.
        /// </summary>
        private bool IsStartProxy = false;      //是否已经启动工作站代理服务器
        /// <summary>
        /// Records whether CaptureImg hid this window, so M_capture_FormClosed knows whether to
        /// bring it back after the capture.
        /// </summary>
        private bool _isHideFrm;
        /// <summary>
        /// Created by the first ViewImage call and reused afterwards; the web address it was built
        /// with stays that of the first call.
        /// </summary>
        private ViewPic _frmViewImg;
        /// <summary>
        /// Stays null until RegisterHotKeys runs after page load; WndProc uses a null-conditional
        /// call because messages arrive before that.
        /// </summary>
        private HotKeyHelper _hotKey;
        /// <summary>
        /// Created once in LoadHandler_OnLoadEnd; ShowMenu and Main_LocationChanged check for null
        /// because page calls can come earlier.
        /// </summary>
        private ContextMenuUtility _cxtMenu;
        /// <summary>
        /// Built by the first ShowModelType call, which also attaches SelItem once; later calls
        /// only pass new data through SetData.
        /// </summary>
        private Forms.ModelType modelType = null;
        /// <summary>
        /// Guards the one-time subscription to ltFrm.SelParms in LectoModel, so one selection
        /// raises onGetCallBack only once.
        /// </summary>
        private bool isLoadlt = false;
        /// <summary>
        /// 等待下载的插件列表
        /// </summary>
        public List<SysPluginModel> waitPluginList = new List<SysPluginModel>();
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The order matters: SingleForm.MainFrom is published before anything else runs, and
        /// InitializeComponent sets the 1000x700 client size before MainFormSizeInit replaces it
        /// with the saved or computed size. RegisterEvents is called only here; calling it again
        /// would subscribe every handler twice.
        /// </summary>
        public Main() : base(WebAddress.ReleaseSite, true)
        {
            Text = AppUtility.GetSoftName();
            SingleForm.MainFrom = this;
            InitializeComponent();
            MainFormSizeInit();
            RegisterEvents();
            new MainEvents(this);
        }
        private void LoadHandler_OnLoadError(object sender, CfxOnLoadErrorEventArgs e)
        {
        }
        /// <summary>
        /// 注册事件
        /// </summary>
        private void RegisterEvents()
        {
            // Each handler below reads e.Arguments by index, so the page must pass arguments in
            // exactly the order each handler reads them; a missing argument makes the indexer fail
            // inside that handler.
            Shown += Form_Shown;
            LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            GlobalDelegate.Instance.ExitSysEvent += ExitSys;
            // When this event is raised, SysExit saves the window positions and logs out without
            // ending the process itself.
            Process.GetCurrentProcess().Exited += SysExit;
            VisibleChanged += Main_VisibleChanged;
            SizeChanged += Main_SizeChanged;
            LocationChanged += Main_LocationChanged;
            GlobalDelegate.Instance.OpenSpecFrmEvent += OpenSpecFrmEvent;
            // The page sends the complete list of muted groups each time; GroupMsgSilenceList
            // replaces the stored list rather than merging into it.
            GlobalObject.AddFunction("GroupMsgSilenceList").Execute += GroupMsgSilenceList;
            FormClosing += Main_FormClosing;
            MessageHelper.Instance.ConnError += ConnError;
            GlobalObject.AddFunction("ShowMsgCounter").Execute +=
                ShowMsgCounter;
            GlobalObject.AddFunction("ShowQuestionCounter").Execute +=
                ShowQuestionCounter;
            // The single entry point for IM events; ReceiveNewMsg dispatches on NewMsgType.
            MessageHelper.Instance.NewMsgEvent += new MessageHelper.MsgEventHandler(ReceiveNewMsg);
            GlobalObject.AddFunction("SetMsgRead").Execute += SetMsgRead;
            GlobalObject.AddFunction("WidthDrawMsg").Execute += WithDrawMsg;
            GlobalObject.AddFunction("CaptrueImg").Execute += CaptureImg;
            GlobalObject.AddFunction("SaveFont").Execute += SaveFont;
            // Returns [family, size] by splitting the "family,size" string that SaveFont stores.
            // For example "Arial,14" gives ["Arial","14"], and no saved style gives two empty
            // strings.
            GlobalObject.AddFunction("GetFont").Execute += (sender, e) =>
            {
                CfrV8Value jsFunctionResult = CfrV8Value.CreateArray(2);
                if (!string.IsNullOrWhiteSpace(GlobalUser.userConfig.ChatFontStyle))
                {
                    jsFunctionResult.SetValue(0, GlobalUser.userConfig.ChatFontStyle.Split(',')[0]);
                    jsFunctionResult.SetValue(1, GlobalUser.userConfig.ChatFontStyle.Split(',')[1]);
                }
                else
                {
                    jsFunctionResult.SetValue(0, "");
                    jsFunctionResult.SetValue(1, "");
                }
                e.SetReturnValue(jsFunctionResult);
            };
            GlobalObject.AddFunction("PlayVoice").Execute += PlayVoice;
            // The id is passed through JavaScriptStringEncode before it goes inside single quotes,
            // so quotes or backslashes in it cannot end the script string early.
            GlobalDelegate.Instance.StopPlayVoiceEvent += e =>
            {
                ExecuteJavascript("onStopPlayVoice('" + HttpUtility.JavaScriptStringEncode(Convert.ToString(e)) + "')");
            };
            GlobalObject.AddFunction("UploadFile").Execute += UploadFile;
            // Progress for every queued download reaches the page through
            // FileDownloadQueue_ProcessChanged, which also records finished files for OpenFile and
            // AttachFileOp.
            FileDownloadQueue.ProcessChanged += FileDownloadQueue_ProcessChanged;
            GlobalObject.AddFunction("CancelDownFile").Execute += CancelDownFile;
            GlobalObject.AddFunction("OpenFile").Execute += OpenFile;
            GlobalObject.AddFunction("AttachFileOp").Execute += AttachFileOp;
            GlobalObject.AddFunction("LectoModel").Execute += LectoModel;
            GlobalObject.AddFunction("ModelType").Execute += ShowModelType;
            GlobalObject.AddFunction("GetModelType").Execute += GetCreateModelType;
            GlobalObject.AddFunction("CreateModel").Execute += CreateModel;
            GlobalObject.AddFunction("ModelPathConfig").Execute += ModelPathConfig;
            GlobalObject.AddFunction("RepairRegNotify").Execute += RepairRegNotify;
            GlobalObject.AddFunction("RepairMdReg").Execute += RepairMdReg;
            GlobalObject.AddFunction("GetStationConfig").Execute += GetStationConfig;
            GlobalObject.AddFunction("StartWorkStation").Execute += StartWorkStation;

            GlobalObject.AddFunction("GetSearchRecord").Execute += GetSearchRecord;
            GlobalObject.AddFunction("AddSearchRecord").Execute += AddSearchRecord;
            // Unlike the page functions, this delegate returns its answer directly to whoever
            // raises it.
            GlobalDelegate.Instance.LocalPluginExistsEvent += LocalPluginExistsEvent;
            GlobalObject.AddFunction("RefreshPlugin").Execute += RefreshPlugin;
            GlobalDelegate.Instance.OpenPluginEvent += OpenPlugin;
            GlobalDelegate.Instance.DownloadPluginEvent += DownloadPlugin;
            GlobalObject.AddFunction("ShowMenu").Execute += ShowMenu;
            GlobalObject.AddFunction("SaveUserVip").Execute += SaveUserVip;
            GlobalDelegate.Instance.ViewImgEvent += ViewImage;
        }
        /// <summary>
        /// 撤回消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WithDrawMsg(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Argument 0 is read with StringValue rather than NanUIHelper.GetValue, so the page
            // must pass a JS string. The page receives [result code, msgId], where msgId is the
            // out value from WithDrawMessage sent as an unsigned integer.
            int result = CYDEVEXCall.instance.WithDrawMessage(e.Arguments[0].StringValue, out var msgId);
            CfrV8Value jsFunctionResult = CfrV8Value.CreateArray(2);
            jsFunctionResult.SetValue(0, CfrV8Value.CreateInt(result));
            jsFunctionResult.SetValue(1, CfrV8Value.CreateUint(msgId));
            e.SetReturnValue(jsFunctionResult);
        }

        /// <summary>
        /// Reads "width,height" as written by ExitSys or SysExit; for example "1200,800" gives a
        /// 1200x800 window. A part that does not parse becomes 0, and WinForms then raises it to
        /// MinimumSize 940x560. With no saved size, the width is 1000 and the height is 74% of the
        /// primary screen, so a 1080-pixel-high screen gives 799 after truncation.
        /// </summary>
        private void MainFormSizeInit()
        {
            string size = GlobalUser.userConfig.MainFormSize;
            if (!string.IsNullOrWhiteSpace(size))
            {
                Width = size.Split(',')[0].ToInt32(0);
                Height = size.Split(',')[1].ToInt32(0);
            }
            else
            {
                Width = 1000;
                int screenHeight = Screen.PrimaryScreen.Bounds.Height;
                Height = (int)(screenHeight * 0.74);
            }
        }
        /// <summary>
        /// Runs each time the form is first shown. It applies the TopMost setting, sets up the tray
        /// icon and shows the floating ball. The LAN helper instance can be null, hence the
        /// null-conditional call.
        /// </summary>
        private void Form_Shown(object sender, EventArgs e)
        {
            TopMost = GlobalUser.userConfig.TopMost;
            NotifyUtility.InitializeNotify();
            BallForm.Instance.Show();
            LanMessageHelper.Instance()?.InitializeMain();
        }
        /// <summary>
        /// 加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            // Load-end can fire more than once, for example on reloads. A non-null
            // ContextMenuStrip shows that startup has already run, so everything below happens
            // only once.
            AppUtility.WriteLog("debug", "load end...");
            if (ContextMenuStrip != null)
            {
                return;
            }
            //webview加载成功后初始化上下文菜单
            _cxtMenu = new ContextMenuUtility(false);
            // Assigning ContextMenuStrip is what makes the early return above fire on later
            // load-end events; it must stay before the services start.
            ContextMenuStrip = _cxtMenu.contextMenu;
            //心跳   
            HeartBeatHandler.StartHeartBeat();
            //开启其他定时任务
            TimerHelper.StartTimer();
            //开启热键监听
            RegisterHotKeys();
            //开启进程通讯服务
            ProtocolServerHandler.Instance.StartPipeReceive();
            //接收协议
            ProtocolClientHandler.DealWithParams();
            //内网初始化
            Invoke(new Action(() =>
            {
                // Each Invoke runs its step on the form's thread and waits for it to finish, so
                // LAN setup, IM initialisation and login, and blank-form preparation happen
                // strictly in this order.
                LanMessageHelper.Instance()?.InitializeLanConfig(true);
            }));
            //登录IM，此过程可能需要时间
            Invoke(new Action(() =>
            {
                // InitializeCYDEVEX must come before LoginCYDEVEX. Login is called with false;
                // what that flag selects lives inside MessageHelper.
                MessageHelper.Instance.InitializeCYDEVEX();
                MessageHelper.Instance.LoginCYDEVEX(false);
            }));
            Invoke(new Action(() =>
            {
                PrepareBlankFrmHandler.PrepareBlankFrms(2);
            }));
        }
        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="isDirectExit">true：直接退出，不管设置的退出方式</param>
        private void ExitSys(bool isDirectExit)
        {
            // Unless a direct exit is asked for, any exit type other than ExitType.exit only hides
            // the window. This is how the close button leaves the app running.
            if (!isDirectExit && GlobalUser.userConfig.Exittype != ExitType.exit)
            {
                Hide();
                return;
            }
            try
            {
                // Shutdown order: IM logout, LAN offline, stop proxy, hide the tray icon, store
                // window sizes, save config, close plugins, kill the process. SaveConfig must come
                // before Kill, because nothing after Kill runs. If a step throws, the finally
                // block still ends the process and the remaining steps are skipped.
                CYDEVEXCall.instance.LogOutCYDEVEX();
                LanMessageHelper.Instance()?.ipmClient.OffLine();
                ProxyServerHandler.StopProxy();
                NotifyUtility.Hide();
                // Sizes and positions are stored as "a,b" strings, the same format
                // MainFormSizeInit splits on the comma.
                GlobalUser.userConfig.FloatFrmSize = DefaultLoadForm.Instance.floatingFrm.Width + "," +
                                                      DefaultLoadForm.Instance.floatingFrm.Height;//保存界面大小
                GlobalUser.userConfig.FloatFrmLocation = BallForm.Instance.Left + ","
                                                                                + BallForm.Instance.Top;
                // The size is stored only in the Normal state, so maximized or minimized
                // dimensions never become the startup size.
                if (WindowState == FormWindowState.Normal)
                    GlobalUser.userConfig.MainFormSize = Width + "," + Height;
                UserConfig.SaveConfig();
                ContextMenuUtility.CloseRunningPlugin();
                Process.GetCurrentProcess().Kill();
            }
            finally
            {
                Environment.Exit(Environment.ExitCode);// 退出链接库
            }
        }
        /// <summary>
        /// 当主程序已经关闭则强制退出
        /// 防止没有随主程序退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SysExit(object sender, EventArgs e)
        {
            // Saves the same ball position and main size as ExitSys and logs out, but does not
            // save the floating form size or end the process.
            GlobalUser.userConfig.FloatFrmLocation = BallForm.Instance.Left + ","
                                                   + BallForm.Instance.Top;
            if (WindowState == FormWindowState.Normal)
                GlobalUser.userConfig.MainFormSize = Width + "," + Height;
            UserConfig.SaveConfig();
            CYDEVEXCall.instance.LogOutCYDEVEX();
        }

        /// <summary>
        /// Resizing, including restoring from minimized, clears the unread title and the tray
        /// flashing; CloseMsgTip itself does nothing while the window is minimized.
        /// </summary>
        private void Main_SizeChanged(object sender, EventArgs e)
        {
            CloseMsgTip();
        }

        /// <summary>
        /// Showing or hiding the window also clears the unread tip, with the same minimized
        /// exception as above.
        /// </summary>
        private void Main_VisibleChanged(object sender, EventArgs e)
        {
            CloseMsgTip();
        }

        /// <summary>
        /// The context menu is opened at a point computed from the window's position in ShowMenu,
        /// so it is hidden when the window moves instead of being left behind.
        /// </summary>
        private void Main_LocationChanged(object sender, EventArgs e)
        {
            _cxtMenu?.contextMenu.Hide();
        }

        /// <summary>
        /// 关闭窗口，隐藏到最小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel is always set, so the form never closes through this path. ExitSys either
            // hides the window or ends the process.
            ExitSys(false);
            e.Cancel = true;
        }

        private void OpenSpecFrmEvent(string url, int width, int height, SpecFrmModel key, string name, bool canclose)
        {
            // The page chooses the window by key; an unknown key opens nothing.
            switch (key.Key)
            {
                case "downtips":
                    OpenDownList(url, width, height, canclose);
                    break;
                case "modelset":
                    Forms.ModelSet.ShowInstance(url, width, height, canclose);
                    break;
                case "globalsetting":
                    Forms.SysSetting.ShowInstance(url, width, height, canclose);
                    break;
                case "updatemyinfo":
                    Forms.EditUserInfo.ShowInstance(url, width, height, canclose);
                    break;
                case "modeldown":
                    Forms.DownModelList.ShowInstance(url, width, height, canclose);
                    break;
                case "uploadtools":
                    ToolsUpload.ShowInstance(url, width, height, canclose);
                    break;
                case "tool-add":
                    ToolAdd.ShowInstance(url, width, height, canclose);
                    break;
            }
        }
        /// <summary>
        /// 打开下载工具列表框
        /// </summary>
        /// <param name="url"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="canclose"></param>
        private void OpenDownList(string url, int width, int height, bool canclose)
        {
            // With an empty wait list nothing opens. The first queued plugin is handed to
            // CreateInstance, and the rest are added once the window's page has loaded.
            if (waitPluginList.Count > 0)
            {
                Forms.DownLoadList fm = Forms.DownLoadList.CreateInstance(url, width, height, waitPluginList[0]);
                // The window adds the first plugin once its page has loaded; the others follow it.
                List<SysPluginModel> others = waitPluginList.Skip(1).ToList();
                fm.LoadHandler.OnLoadEnd += (s, e) => others.ForEach(fm.AddDownItem);
                fm.IsCanClose = canclose;
                SingleForm.ShowActive(fm);
                // Clearing is safe for the handler because the remaining items were already copied
                // by Skip(1).ToList(). For example, three queued plugins give one to
                // CreateInstance and two added on load end, and the list ends up empty.
                waitPluginList.Clear();
            }
        }

        /// <summary>
        /// 获取静音群列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupMsgSilenceList(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // If argument 0 is not an array, an empty list is stored, which unmutes every group.
            // Each entry is kept as a string and compared with ReceiveId in ReceiveMsg for
            // sessions of type 1.
            List<string> groups = new List<string>();
            if (e.Arguments[0].IsArray)
            {
                for (int i = 0; i < e.Arguments[0].ArrayLength; i++)
                {
                    groups.Add(NanUIHelper.GetValue(e.Arguments[0].GetValue(i)).ToString());
                }
            }
            GlobalUser.SilenceGroupList = groups;
        }

        /// <summary>
        /// CCP服务器网络错误通知
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnError(object sender, EventArgs e)
        {
            //连接提示
            ShowInfo(sender.ToString(""), InfoState.Info);
        }

        private void ShowMsgCounter(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // A non-numeric count becomes 0. The count is stored in NoReadMsgCount, which
            // OpenMsgTip uses for the title. The tray icon flashes only when Twinkle is on and the
            // window is minimized or hidden; in every other case flashing is stopped. The floating
            // ball always gets the count.
            int count = (NanUIHelper.GetValue(e.Arguments[0])).ToInt32(0);
            MessageHelper.NoReadMsgCount = count;
            if (GlobalUser.userConfig.Twinkle &&
                (WindowState == FormWindowState.Minimized || !Visible))
            {
                NotifyUtility.TwinkleNotify(count > 0);
            }
            else
            {
                NotifyUtility.TwinkleNotify(false);
            }
            if (count > 0)
            {
                OpenMsgTip();
            }
            BallForm.Instance.CommMsgCount = count;
        }

        private void ShowQuestionCounter(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The question count only updates the floating ball; it affects no title, tray state
            // or window state.
            int count = (NanUIHelper.GetValue(e.Arguments[0])).ToInt32(0);
            BallForm.Instance.QuestionMsgCount = count;
        }
        /// <summary>
        /// 接收到消息
        /// </summary>
        /// <param name="type"></param>
        /// <param name="msgModel"></param>
        /// <param name="groupNoticeType"></param>
        private void ReceiveNewMsg(NewMsgType type, object msgModel, GroupNoticeType groupNoticeType)
        {
            // GroupMsgCallBack and any other type are ignored.
            switch (type)
            {
                case NewMsgType.NormalMsg:
                    ReceiveMsg(msgModel as MsgModel);
                    break;
                case NewMsgType.MsgFeedBack:
                    // The feedback payload must be a list of at least three items. Each item is
                    // JS-escaped and passed as a quoted string to onFailedMsg.
                    List<object> feedback = msgModel as List<object>;
                    ExecuteJavascript("onFailedMsg('" + HttpUtility.JavaScriptStringEncode(Convert.ToString(feedback[0])) + "','" + HttpUtility.JavaScriptStringEncode(Convert.ToString(feedback[1])) + "','" + HttpUtility.JavaScriptStringEncode(Convert.ToString(feedback[2])) + "')");
                    break;
                case NewMsgType.GroupMsgCallBack:
                    //暂无使用
                    break;
                case NewMsgType.GroupNotice:
                    //群通知
                    ExecuteJavascript("onGroupNotice(" + (int)groupNoticeType + " ,'" + HttpUtility.JavaScriptStringEncode(Convert.ToString(msgModel)) + "')");
                    break;
            }
        }

        /// <summary>
        /// 处理普通消息
        /// </summary>
        /// <param name="msg"></param>
        private void ReceiveMsg(MsgModel msg)
        {
            // The whole decision runs under the lock. Each branch below shows the message exactly
            // once; the branches differ only in sound, flashing and shaking.
            lock (_locknewmsg)
            {
                // MsgContent must parse as a non-empty JSON array to count as a chat message.
                // Anything else goes to PastMessageHelper on a worker task and is never shown
                // here.
                ArrayList contents = JsonObj.ParseArray(msg.MsgContent);
                if (contents == null || contents.Count == 0)
                {
                    Task.Factory.StartNew(() =>
                    {
                        PastMessageHelper.PassMsgHandle(msg.MsgContent);
                    });
                    return;
                }
                //离线消息
                bool isOffline = CYDEVEXCall.listOfflineMsg.FindIndex(x => x.msgId == msg.MsgId) > -1;
                // An offline message is removed from listOfflineMsg so the same id is not treated
                // as offline again, and it plays the sound if Voice is on. Handling then continues
                // with the checks below.
                if (isOffline)
                {
                    CYDEVEXCall.listOfflineMsg.RemoveAll(x => x.msgId == msg.MsgId);
                    if (GlobalUser.userConfig.Voice) PlaySoundHelper.PlayVoice();
                }
                //自己发送的消息
                if (msg.SendId == GlobalUser.UserInfo.UserID.ToString())
                {
                    // The user's own messages, for example ones sent from another device, are
                    // shown without any alert.
                    ShowMsg(msg, false);
                    return;
                }
                // Only a first element of 0 goes on to alerting; any other value, or one that does
                // not parse (treated as -1), is shown silently. For example [1, ...] is silent,
                // while [0, [[99]]] continues.
                if (contents[0].ToInt32(-1) != 0)
                {
                    ShowMsg(msg, false);
                    return;
                }
                //静音群
                if (msg.SessionType == 1 && GlobalUser.SilenceGroupList != null && GlobalUser.SilenceGroupList.Any(x => x == msg.ReceiveId))
                {
                    // Group messages (SessionType 1) whose receiver id is in the muted list are
                    // shown without alerts.
                    ShowMsg(msg, false);
                    return;
                }
                //窗口抖动
                bool isShake;
                try
                {
                    // A shake is marked by contents[1][0][0] equal to 99; for example [0, [[99,
                    // ...]]] is a shake. A missing nested array gives null, which converts to 0,
                    // and any exception counts as no shake.
                    isShake = MdConvert.ToInt32(((contents[1] as ArrayList)?[0] as ArrayList)?[0], 0) == 99;
                }
                catch (Exception)
                {
                    isShake = false;
                }
                if (isShake)
                {
                    // With shaking turned off the message is still shown, without the shake.
                    if (GlobalUser.userConfig.Shake)
                    {
                        // Only with Shake enabled is the window restored, shown, activated and
                        // shaken, all on the form's thread.
                        Invoke(new Action(() =>
                        {
                            if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
                            Show();
                            Activate();
                            AppUtility.ShakeWindow(this);
                        }));
                    }
                    // Shake messages are passed with isSelect true, so the session page receives 1
                    // instead of 0 as the second element.
                    ShowMsg(msg, true);
                    return;
                }
                // Messages containing this marker still reach the page but skip both the sound and
                // the taskbar flash.
                string ignoreKey = "#WITHDRAW_MSGID_";
                if (GlobalUser.userConfig.Voice && msg.MsgContent.IndexOf(ignoreKey) == -1) PlaySoundHelper.PlayVoice();
                Invoke(new Action(() =>
                {
                    if (msg.MsgContent.IndexOf(ignoreKey) == -1)
                    {
                        // The window flashes only when it is not already the foreground window.
                        if (Handle != Win32.GetForegroundWindow()) AppUtility.FlashWindow(this);
                    }
                    ShowMsg(msg, false);
                }));
            }
        }

        /// <summary>
        /// 设置消息已读
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetMsgRead(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // An empty or whitespace id returns 0 without calling SetMessageRead; otherwise the
            // page gets SetMessageRead's integer result.
            string msgId = (NanUIHelper.GetValue(e.Arguments[0])).ToString("");
            if (!string.IsNullOrWhiteSpace(msgId))
            {
                int result = CYDEVEXCall.instance.SetMessageRead(msgId);
                e.SetReturnValue(CfrV8Value.CreateInt(result));
            }
            else
            {
                e.SetReturnValue(CfrV8Value.CreateInt(0));
            }
        }

        /// <summary>
        /// 保存聊天字体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveFont(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Stored as "family,size", the format the GetFont function splits back into two
            // values.
            string fontFamily = (NanUIHelper.GetValue(e.Arguments[0])).ToString("");
            string fontSize = (NanUIHelper.GetValue(e.Arguments[1])).ToString("");
            GlobalUser.userConfig.ChatFontStyle = fontFamily + "," + fontSize;
            UserConfig.SaveConfig();
        }

        /// <summary>
        /// 播放语音消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlayVoice(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Any voice message already playing is stopped first, so only one plays at a time. The
            // arguments are time, path, msgId and a play flag.
            CYDEVEXCall.instance.stopVoiceMsg();
            string time = (NanUIHelper.GetValue(e.Arguments[0])).ToString("");
            string path = (NanUIHelper.GetValue(e.Arguments[1])).ToString("");
            string msgId = (NanUIHelper.GetValue(e.Arguments[2])).ToString("");
            bool isPlay = (NanUIHelper.GetValue(e.Arguments[3])).ToInt32(0) > 0;
            if (isPlay)
            {
                // The local copy is looked for in the receive folder for this user and time, under
                // the file name taken from path. If it is not there, MessageHelper.PlayVoice is
                // handed the request on a worker task.
                string amrDir = DirManage.Instance.ReceiveAmrDir(GlobalUser.UserInfo.Mdt, time);
                FileInfo fileInfo = new FileInfo(path);
                string localFile = amrDir + fileInfo.Name;
                if (File.Exists(localFile))
                {
                    CYDEVEXCall.instance.playVoiceMsg(localFile, msgId);
                }
                else
                {
                    Task.Factory.StartNew(() =>
                    {
                        MessageHelper.Instance.PlayVoice(time, path, msgId);
                    });
                }
            }
            else
            {
                // A play flag of 0 or below only stops playback.
                CYDEVEXCall.instance.stopVoiceMsg();
            }
        }

        /// <summary>
        /// 将消息推送到会话页
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="isSelect"></param>
        private void ShowMsg(MsgModel msg, bool isSelect)
        {
            // The session page receives the JSON array [msg, 1 or 0] through its
            // Session_ReceiveMsg function.
            ArrayList data = new ArrayList() { msg, isSelect ? 1 : 0 };
            string json = JsonConvert.SerializeObject(data);
            BaseFuncHandler.ExecuteFunc("Session_ReceiveMsg", json, null);
        }

        /// <summary>
        /// 切换在线状态
        /// </summary>
        /// <param name="state"></param>
        public void SwitchOnlineState(int state)
        {
            // The state is inserted as a bare number in the call.
            ExecuteJavascript("onSwitchOnlineState(" + state + ")");
        }

        /// <summary>
        /// 关闭提示
        /// </summary>
        private void CloseMsgTip()
        {
            // While the window is minimized the unread title is kept, so it stays until the window
            // is restored.
            if (WindowState == FormWindowState.Minimized) return;
            Text = AppUtility.GetSoftName();
            NotifyUtility.TwinkleNotify(false);
        }

        /// <summary>
        /// 打开消息提醒
        /// </summary>
        private void OpenMsgTip()
        {
            // Counts above 99 show as "99+": 5 gives "[5条新消息]…" and 120 gives "[99+条新消息]…". A
            // hidden window is shown minimized with this title and then flashed. A visible
            // minimized window gets the title and a flash. A visible restored window is left
            // alone.
            lock (_lockTip)
            {
                string msg = string.Format("[{0}条新消息]设计宝",
                        MessageHelper.NoReadMsgCount > 99 ? "99+" : MessageHelper.NoReadMsgCount.ToString());
                if (Visible == false)
                {
                    //按照用户配置来打开消息提醒
                    //程序最小化打开
                    Text = msg;
                    WindowState = FormWindowState.Minimized;
                    Show();
                    AppUtility.FlashWindow(this);
                    return;
                }
                if (WindowState == FormWindowState.Minimized)
                {
                    Text = msg;
                    AppUtility.FlashWindow(this);
                }
            }

        }

        /// <summary>
        /// 获取屏幕截图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CaptureImg(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Argument 0 above 0 hides the main window first. The capture starts on a worker
                // after 100 ms and is then moved to the form's thread through RequireUIThread,
                // which gives the hide time to take effect before the screen is grabbed.
                // Exceptions are ignored.
                _isHideFrm = (NanUIHelper.GetValue(e.Arguments[0])).ToInt32(0) > 0;
                if (_isHideFrm) Hide();
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(100);
                    this.RequireUIThread(CaptureImage);
                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 开启截图
        /// </summary>
        /// <returns></returns>
        private void CaptureImage()
        {
            // The capture form is shown without blocking, and its outcome is handled in
            // M_capture_FormClosed. The crop-line setting goes in from the config and is written
            // back when the form closes.
            FrmCapture m_capture = new FrmCapture()
            {
                CutImgLine = GlobalUser.userConfig.CutImgLine
            };
            m_capture.FormClosed += M_capture_FormClosed;
            m_capture.Show();
        }

        /// <summary>
        /// 获取截图后的处理逻辑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void M_capture_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // On OK the image is read back from the clipboard as a PNG data URL and sent to
                // onPasteImg. Base64 text contains no quotes, so it is not escaped. The crop-line
                // setting is saved whether or not the capture was confirmed.
                FrmCapture _capture = sender as FrmCapture;
                if (_capture is null) return;
                if (_capture.DialogResult == DialogResult.OK)
                {
                    //得到图片
                    string img = ImgToBase64String();
                    if (!string.IsNullOrWhiteSpace(img))
                    {
                        ExecuteJavascript("onPasteImg('" + img + "')");
                    }
                }
                GlobalUser.userConfig.CutImgLine = _capture.CutImgLine;
                UserConfig.SaveConfig();
                if (_isHideFrm)
                {
                    // The window is brought back only if CaptureImg hid it; this happens on a
                    // worker task through ReshowAfterCapture.
                    Task.Factory.StartNew(ReshowAfterCapture);
                }
                // The handler detaches itself from the closed capture form.
                _capture.FormClosed -= M_capture_FormClosed;
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// 截图的转换成base64和显示成图片
        /// </summary>
        private static string ImgToBase64String()
        {
            string base64;
            try
            {
                // Failures, including no bitmap on the clipboard (a null bitmap makes Save throw),
                // return "", which the caller treats as nothing to paste. On success the result is
                // the PNG bytes in base64 behind a "data:image/png;base64," prefix.
                IDataObject iData = Clipboard.GetDataObject(); //从系统剪切板里得到数据
                using (Bitmap bmp = (Bitmap)iData.GetData(typeof(Bitmap)))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        Byte[] arr = new Byte[ms.Length];
                        ms.Position = 0;
                        ms.Read(arr, 0, (int)ms.Length);
                        base64 = Convert.ToBase64String(arr);
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
            return "data:image/png;base64," + base64;
        }


        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void UploadFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Arguments: 0 receiver id, 1 send flag, 2 transfer id (read only when cancelling), 3
            // silent flag, 4 preselected path. Cancelling returns no value. An empty path opens a
            // file dialog, and cancelling the dialog also returns no value.
            string receiveid = NanUIHelper.GetValue(e.Arguments[0]).ToString("");
            bool isSend = (NanUIHelper.GetValue(e.Arguments[1])).ToInt32(0) > 0;
            string fileName;
            if (!isSend)//是否取消发送
            {
                string transGuid = NanUIHelper.GetValue(e.Arguments[2]).ToString("");
                FileUploadHandler.CancelUpload(transGuid);
                return;
            }
            //调用附件上传器
            var iSilent = (NanUIHelper.GetValue(e.Arguments[3])).ToInt32(0) > 0;
            var graphName = NanUIHelper.GetValue(e.Arguments[4]).ToString("");
            if (String.IsNullOrEmpty(graphName))
                fileName = SysDialog.SelectFile("选择文件", "所有文件(*.*)|*.*");
            else
                fileName = graphName;
            if (string.IsNullOrWhiteSpace(fileName)) return;
            CfrV8Value jsFunctionResult = CfrV8Value.CreateArray(2);
            try
            {
                // The size check is skipped in silent mode. Silent calls return [canSend, model
                // JSON] without starting an upload, leaving that to the page.
                bool canSend = iSilent || !MdConvert.IsTooLarge(fileName, 50, MdConvert.FileSize.MB);
                jsFunctionResult.SetValue(0, CfrV8Value.CreateInt(canSend ? 1 : 0));
                // Format "N" gives 32 hex digits without dashes. The page later sends this id back
                // as argument 2 to cancel the upload.
                string transGuid = Guid.NewGuid().ToString("N");
                FileUploadModel fileModel = new FileUploadModel()
                {
                    ReceiveId = receiveid,
                    TransGuid = transGuid,
                    FilePath = fileName,
                    FileName = Path.GetFileName(fileName),
                    FileSize = fileName.GetFileSize(),
                    ServerUrl = FileUploadHandler.ChatFile,
                    CallBack = "onUploadProgress",

                };
                jsFunctionResult.SetValue(1, CfrV8Value.CreateString(fileModel.ObjectToJSON()));
                if (iSilent)
                {
                    e.SetReturnValue(jsFunctionResult);
                    return;
                }
                // Within the limit, the upload runs on a worker task and reports through the page
                // function named in CallBack. Over the limit, the page gets [0, message] and no
                // upload starts.
                if (canSend)
                {
                    Task.Factory.StartNew(() =>
                    {
                        FileUploadHandler.UploadFile(fileModel);
                    });
                }
                else
                {
                    jsFunctionResult.SetValue(1, CfrV8Value.CreateString("发送的文件不能超过500M，请重新选择文件！"));
                }
            }
            catch (IOException)
            {
                // An IOException, such as a file locked by another program while its size is read,
                // returns [0, message] instead of the model.
                jsFunctionResult.SetValue(0, CfrV8Value.CreateInt(0));
                jsFunctionResult.SetValue(1, CfrV8Value.CreateString("文件正被其它程序占用，请关闭后重新发送."));
            }
            catch (Exception ex)
            {
                jsFunctionResult.SetValue(0, CfrV8Value.CreateInt(0));
                jsFunctionResult.SetValue(1, CfrV8Value.CreateString(ex.Message));
            }
            e.SetReturnValue(jsFunctionResult);
        }
        /// <summary>
        /// 附件文件（包括图片与文件）的相关操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AttachFileOp(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The guid arrives URL-encoded and is decoded before the FileRecord lookup. Actions: 1
            // puts the file on the clipboard, 2 calls OpenSelFile, and 0 or any other value only
            // reports success.
            int action = (NanUIHelper.GetValue(e.Arguments[0])).ToInt32(0);
            string msgFileGuid = HttpUtility.UrlDecode((NanUIHelper.GetValue(e.Arguments[1])).ToString(""));
            //查找消息文件
            string file = FileRecord.GetRecord(msgFileGuid);
            CfrV8Value jsFunctionResult = CfrV8Value.CreateArray(2);

            // Both files and folders count as present. The result is [1] when the path exists and
            // [0, message] otherwise.
            if (File.Exists(file) || Directory.Exists(file))
            {
                //0-预览,1-复制,2-另存為
                if (action == 1)
                {
                    StringCollection fileDropList = new StringCollection() { file };
                    // A file-drop list on the clipboard lets the file be pasted as a file, for
                    // example into a folder window.
                    Clipboard.SetFileDropList(fileDropList);//将文件放入剪贴板
                }
                else if (action == 2)
                {
                    AppUtility.OpenSelFile(file);
                }
                jsFunctionResult.SetValue(0, CfrV8Value.CreateInt(1));
            }
            else
            {
                jsFunctionResult.SetValue(0, CfrV8Value.CreateInt(0));
                jsFunctionResult.SetValue(1, CfrV8Value.CreateString("文件不存在或已被移除."));
            }
            e.SetReturnValue(jsFunctionResult);
        }

        private void CancelDownFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Decoded because onDownloadProgress sends the guid URL-encoded, and the page passes
            // that value back here.
            string guid = HttpUtility.UrlDecode((NanUIHelper.GetValue(e.Arguments[0])).ToString());
            FileDownloadQueue.RemoveDownload(guid);
        }
        /// <summary>
        /// 下载文件中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileDownloadQueue_ProcessChanged(object sender, FileDownloadQueue.DownProgressEventArgs e)
        {
            // The page gets onDownloadProgress(encoded guid, progress, status as integer,
            // transId). Only a finished, successful download is recorded under its guid, and it is
            // opened at once unless it was a save-as.
            ExecuteJavascript("onDownloadProgress('" + HttpUtility.UrlEncode(e.MsgFileModel.Guid) + "'," + e.Progress + "," + (int)e.Status + ",'" + e.MsgFileModel.TransId + "')");
            if (e.IsComplete && e.Status == FileDownloadQueue.DownloadStatus.Success)
            {
                FileRecord.AddRecord(new FileRecordModel()
                {
                    FileGuid = e.MsgFileModel.Guid,
                    FilePath = e.MsgFileModel.FileFullName,
                });
                if (!e.MsgFileModel.IsSaveAs)
                    AppUtility.OpenFile(e.MsgFileModel.FileFullName);
            }
        }
        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Arguments: 0 URL-encoded guid (must be a JS string), 1 save-as flag (only 1 counts),
            // 2 file name, 3 transfer id.
            string guid = HttpUtility.UrlDecode(e.Arguments[0].StringValue);
            bool isSaveAs = (NanUIHelper.GetValue(e.Arguments[1])).ToInt32(0) == 1;
            // Only the file name is kept, so a name with folder parts stays in the receive folder.
            string name = Path.GetFileName(NanUIHelper.GetValue(e.Arguments[2]).ToString());
            string transId = (NanUIHelper.GetValue(e.Arguments[3])).ToString("");
            //如果文件已下载，则直接获取该文件的本地存储地址
            string fileAddr = FileRecord.GetRecord(guid);
            if (!string.IsNullOrWhiteSpace(fileAddr))
            {
                name = Path.GetFileName(fileAddr);
            }
            // For an existing file, save-as copies it, overwriting the target, and otherwise opens
            // it. An existing folder is opened. In neither case is anything downloaded.
            if (File.Exists(fileAddr))
            {
                if (isSaveAs)
                {
                    string fileExt = Path.GetExtension(name);
                    // The dialog filter follows the extension: ".txt" gives "*.txt|*.txt", and no
                    // extension gives all files.
                    string saveFile = SysDialog.SelectSaveFile(name, string.IsNullOrWhiteSpace(fileExt) ? "所有文件(*.*)|*.*" : ("*" + fileExt + "|*" + fileExt));
                    if (!string.IsNullOrWhiteSpace(saveFile))
                    {
                        File.Copy(fileAddr, saveFile, true);
                    }
                }
                else
                {
                    AppUtility.OpenFile(fileAddr);
                }
            }
            else if (Directory.Exists(fileAddr))
            {
                AppUtility.OpenDir(fileAddr);
            }
            else
            {
                // Guids starting with "NW", in any letter case, return "0" to the page and start
                // no download.
                if (guid.ToUpper().StartsWith("NW"))//网文件
                {
                    e.SetReturnValue(CfrV8Value.CreateString("0"));
                }
                else if (isSaveAs)
                {
                    string fileExt = Path.GetExtension(name);
                    string saveFile = SysDialog.SelectSaveFile(name, string.IsNullOrWhiteSpace(fileExt) ? "所有文件(*.*)|*.*" : ("*" + fileExt + "|*" + fileExt));
                    if (!string.IsNullOrWhiteSpace(saveFile))
                    {
                        // Save-as downloads go to the path the user picked; cancelling the dialog
                        // queues nothing.
                        FileDownloadQueue.AddDownload(new FileDownloadQueue.MsgFileDownModel(guid, saveFile, transId, isSaveAs));
                    }
                }
                else
                {
                    // Normal downloads go to the user's receive folder. If that name is taken, a
                    // 14-digit yyyyMMddHHmmss timestamp is put in front of it.
                    string localFile = DirManage.Instance.ReceiveFileDir(GlobalUser.logUserModel.Mdt) + name;
                    if (File.Exists(localFile))
                        localFile = DirManage.Instance.ReceiveFileDir(GlobalUser.logUserModel.Mdt) + DateTime.Now.ToString("yyyyMMddHHmmss") + name;
                    FileDownloadQueue.AddDownload(new FileDownloadQueue.MsgFileDownModel(guid, localFile, transId, isSaveAs));
                }
            }
        }
        /// <summary>
        /// 保存会员信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveUserVip(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Calls for any other user id are ignored. UpdateUserInfo is raised only when one of
            // the two VIP states really changes.
            int userid = (NanUIHelper.GetValue(e.Arguments[0])).ToInt32(0);
            if (userid != GlobalUser.logUserModel.UserID) return;
            int uvipState = (NanUIHelper.GetValue(e.Arguments[1])).ToInt32(0);
            int cvipState = (NanUIHelper.GetValue(e.Arguments[2])).ToInt32(0);
            if (GlobalUser.UserInfo.VipState != uvipState || GlobalUser.UserInfo.CompVipState != cvipState)
            {
                GlobalUser.UserInfo.VipState = uvipState;
                GlobalUser.UserInfo.CompVipState = cvipState;
                GlobalDelegate.Instance.UpdateUserInfo();
            }
        }

        /// <summary>
        /// 配置数据中心
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartWorkStation(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The page's address is passed through IpAddressHandler.DecrptyIP and stored as
            // StationAddress; the rest of the system config is kept as loaded.
            string address = (NanUIHelper.GetValue(e.Arguments[0])).ToString("");
            SysConfigModel model = SysConfig.GetSysConfig();
            model.StationAddress = IpAddressHandler.DecrptyIP(address);
            SysConfig.SaveSysConfig(model);
        }
        /// <summary>
        /// 根据配置获取代理服务的IP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetStationConfig(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns [clientType as integer, address array, proxy address]. The defaults are an
            // empty array and "", which is what every call returns except the first one for a
            // Client config.
            SysConfigModel model = SysConfig.GetSysConfig();
            CfrV8Value jsFunctionResult = CfrV8Value.CreateArray(3);
            jsFunctionResult.SetValue(0, CfrV8Value.CreateInt((int)model.clientType));
            CfrV8Value ipListResult = CfrV8Value.CreateArray(0);
            jsFunctionResult.SetValue(1, ipListResult);
            jsFunctionResult.SetValue(2, CfrV8Value.CreateString(""));
            if (model.clientType == ClientType.Client)
            {
                string proxyAddr = "";
                if (!IsStartProxy)
                {
                    IsStartProxy = true;
                    string useproname = "";
                    //检查端口是否被占用
                    bool canStart = true;
                    // When the proxy port is busy and the owning program is named, the user
                    // chooses whether to continue; "No" prevents the start. When no name is found,
                    // the user is told to free the port and restart, and the proxy is not started.
                    if (IpAddressHandler.IsUseProxyPort(ref useproname))
                    {
                        if (!string.IsNullOrEmpty(useproname))
                        {
                            if (System.Windows.Forms.MessageBox.Show("工作站服务端口被“" + useproname + "”占用，如果需要启用工作站必须将其关闭，否则将无法启用工作站，是否立即关闭？", "工作站配置", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) !=
                                System.Windows.Forms.DialogResult.Yes)
                            {
                                canStart = false;
                            }
                        }
                        else
                        {
                            canStart = false;
                            System.Windows.Forms.MessageBox.Show(
                                "工作站服务端口被某个应用程序或服务占用，如果需要启用工作站必须将其关闭，关闭后请重启蓝桥设计宝.", "工作站配置",
                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        }
                    }
                    if (canStart)
                    {
                        //IP获取后进行排序，优先获取非本地回环地址
                        List<string> ipList = IpAddressHandler.GetOrderIp();
                        // Addresses come back already ordered by GetOrderIp, and each is passed
                        // through EncryptIP before it is handed to the page.
                        ipListResult = CfrV8Value.CreateArray(ipList.Count);
                        for (int i = 0; i < ipList.Count; i++)
                        {
                            ipListResult.SetValue(i, IpAddressHandler.EncryptIP(ipList[i]));
                        }
                        jsFunctionResult.SetValue(1, ipListResult);
                        // StartProxy's result becomes the third element. Because IsStartProxy is
                        // already set, this runs at most once per session.
                        proxyAddr = ProxyServerHandler.StartProxy();
                        jsFunctionResult.SetValue(2, proxyAddr);
                    }
                }
            }
            e.SetReturnValue(jsFunctionResult);
        }

        /// <summary>
        /// 打开图片
        /// </summary>
        /// <param name="weburl"></param>
        /// <param name="imgurl"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="list"></param>
        private void ViewImage(string weburl, string imgurl, int width, int height, List<string> list)
        {
            // One viewer form is reused. Later calls only change the image, size and list through
            // SetImgUrl.
            if (_frmViewImg is null)
            {
                _frmViewImg = new ViewPic(weburl, width, height, list);
            }
            _frmViewImg.SetImgUrl(imgurl, width, height, list);
            SingleForm.ShowActive(_frmViewImg);
        }
        /// <summary>
        /// 注册热键
        /// </summary>
        private void RegisterHotKeys()
        {
            //截图快捷键，ctrl+alt+a
            _hotKey = new HotKeyHelper();
            // Registered against this form's handle, so the hotkey message arrives in WndProc,
            // which passes it to the helper that then calls CaptureImage.
            this.RequireUIThread(() =>
            {
                _hotKey.Register(Handle, 3, Keys.A, CaptureImage);
            });
        }

        /// <summary>
        /// 消息回调
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // Every message goes to the hotkey helper before the default handling; the helper
            // decides whether the message is its hotkey.
            _hotKey?.ProcessHotKey(m);
            base.WndProc(ref m);
        }

        private void ShowMenu(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Argument 0 is a vertical offset from the window's top, argument 1 the show flag. A
            // show request while IsCheck is set closes the menu instead. Otherwise the menu opens
            // at (Left + 56, Top + offset), so Top 100 with offset 200 puts it at y = 300.
            int top = (NanUIHelper.GetValue(e.Arguments[0])).ToInt32(0);
            var isshow = (NanUIHelper.GetValue(e.Arguments[1])).ToInt32(0) > 0;
            if (_cxtMenu == null) return;
            if (isshow)
            {
                if (_cxtMenu.IsCheck)
                {
                    _cxtMenu.contextMenu.Close();
                }
                else
                {
                    top = (NanUIHelper.GetValue(e.Arguments[0])).ToInt32(0) + this.Top;
                    int left = this.Left + 56;
                    _cxtMenu.contextMenu.Show(new Point(left, top));
                    _cxtMenu.IsCheck = true;
                }
            }
            else
            {
                _cxtMenu.contextMenu.Close();
            }
        }

        private void ModelPathConfig(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // With the flag set, this stores the path and the ask-each-time choice and returns
            // nothing. Otherwise it returns 1 or 0 for whether a path has been set.
            var isset = (NanUIHelper.GetValue(e.Arguments[0])).ToInt32(0) > 0;
            if (isset)
            {
                string modelPath = (NanUIHelper.GetValue(e.Arguments[1])).ToString("");
                GlobalUser.userConfig.ModelPath = modelPath;
                GlobalUser.userConfig.IsSetModelPath = true;
                GlobalUser.userConfig.IsAskEveryTime = (NanUIHelper.GetValue(e.Arguments[2])).ToInt32(0) > 0;
                UserConfig.SaveConfig();

            }
            else
            {
                e.SetReturnValue(CfrV8Value.CreateInt(GlobalUser.userConfig.IsSetModelPath ? 1 : 0));
            }
        }
        /// <summary>
        /// 获取的下载模型方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetCreateModelType(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns the CreateType enum name as text, the same spelling CreateModel parses.
            e.SetReturnValue(CfrV8Value.CreateString(GlobalUser.userConfig.Createtype.ToString()));
        }
        private void CreateModel(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Thirteen positional arguments. Argument 0 must be an exact CreateType name or
            // Enum.Parse throws. An empty version becomes "1". Argument 3 is an array of [id,
            // name, value] triples. The download itself runs on a worker task.
            var createType = (CreateType)Enum.Parse(typeof(CreateType), e.Arguments[0].StringValue);
            var skuName = e.Arguments[1].StringValue;
            var prodId = e.Arguments[2].StringValue;
            var leItems = e.Arguments[3];
            var prodName = e.Arguments[4].StringValue;
            var compName = (NanUIHelper.GetValue(e.Arguments[5])).ToString("");
            var standard = e.Arguments[6].BoolValue;
            var mxVersion = (NanUIHelper.GetValue(e.Arguments[7])).ToString("") == "" ? "1" : (NanUIHelper.GetValue(e.Arguments[7])).ToString("");
            var hasStep = e.Arguments[8].BoolValue;
            var isNew = (NanUIHelper.GetValue(e.Arguments[9])).ToString("");
            int CompId = (NanUIHelper.GetValue(e.Arguments[10])).ToInt32(0);
            var promoteName = (NanUIHelper.GetValue(e.Arguments[11])).ToString("");
            var skuId = (NanUIHelper.GetValue(e.Arguments[12])).ToString("");
            List<Forms.LectoItem> listItem = new List<Forms.LectoItem>();
            for (int i = 0; i < leItems.ArrayLength; i++)
            {
                Forms.LectoItem item = new Forms.LectoItem();
                var leItem = leItems.GetValue(i);
                item.ID = ((NanUIHelper.GetValue(leItem.GetValue(0)))).ToInt32(0);
                item.Name = (NanUIHelper.GetValue(leItem.GetValue(1))).ToString("");
                item.Value = (NanUIHelper.GetValue(leItem.GetValue(2))).ToString("");
                listItem.Add(item);
            }
            Task.Factory.StartNew(() =>
            {
                ModelHelper.DownLoadModel(createType, skuName, prodId, prodName, compName, listItem, standard, mxVersion, hasStep, isNew, CompId, promoteName, skuId);
            });
        }
        /// <summary>
        /// 展示模块类型选择框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowModelType(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The window is placed just right of the main window. If it would pass the primary
            // screen's width, it moves inside the main window. Example: Left 1000, Width 1000,
            // width 300, left 20 on a 1920 screen gives 2300 > 1920, so x = 1000 + (1000 - 20 -
            // 300) = 1680. Its bottom is aligned with the main window's bottom.
            var url = NanUIHelper.GetValue(e.Arguments[0]).ToString();
            int width = (NanUIHelper.GetValue(e.Arguments[1])).ToInt32(0);
            int left = (NanUIHelper.GetValue(e.Arguments[2])).ToInt32(0);
            int height = (NanUIHelper.GetValue(e.Arguments[3])).ToInt32(0);
            string prodId = (NanUIHelper.GetValue(e.Arguments[4])).ToString("");
            string skuName = (NanUIHelper.GetValue(e.Arguments[5])).ToString("");
            int usable = (NanUIHelper.GetValue(e.Arguments[6])).ToInt32(0);
            if (modelType == null)
            {
                modelType = new Forms.ModelType(url, width, height, prodId, skuName, usable);
                modelType.SelItem += ModelType_SelItem;
            }
            else
            {
                modelType.SetData(prodId, skuName, usable);
            }
            int gln = this.Left + this.Width;
            if (gln + width > Screen.PrimaryScreen.Bounds.Width)
            {
                gln = this.Left + (this.Width - left - width);
            }
            modelType.Left = gln;
            modelType.Top = this.Top + (this.Height - modelType.Height);
            SingleForm.ShowActive(modelType);
        }

        private void ModelType_SelItem(object sender, EventArgs e)
        {
            // The sender carries the chosen type as text; "set" is never forwarded to the page.
            string type = sender.ToString();
            if (type != "set")
            {
                ExecuteJavascript("onGetSelectModelType('" + HttpUtility.JavaScriptStringEncode(type) + "')");
            }
        }
        /// <summary>
        /// 打开插模型页
        /// </summary>
        /// <returns></returns>
        private void LectoModel(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Argument 4 is [id, name, [values], prodId]. The vertical position is offset plus
            // Top, then kept inside the main window. Example: Top 100, Height 700, height 300,
            // offset 650 gives y = 750, and since 1050 > 800 it becomes 500. The horizontal
            // placement follows the same rule as ShowModelType.
            int positionYOffset = (NanUIHelper.GetValue(e.Arguments[0])).ToInt32(0) + Top;
            string url = (NanUIHelper.GetValue(e.Arguments[1])).ToString("");
            int width = (NanUIHelper.GetValue(e.Arguments[2])).ToInt32(0);
            int height = (NanUIHelper.GetValue(e.Arguments[3])).ToInt32(0);
            var leitem = e.Arguments[4];
            Forms.LectoItem item = new Forms.LectoItem();
            item.ID = ((NanUIHelper.GetValue(leitem.GetValue(0)))).ToInt32(0);
            item.Name = (NanUIHelper.GetValue(leitem.GetValue(1))).ToString("");
            var leItems = leitem.GetValue(2);
            for (int i = 0; i < leItems.ArrayLength; i++)
            {
                item.Values.Add((NanUIHelper.GetValue(leItems.GetValue(i))).ToString(""));
            }
            item.ProdId = (NanUIHelper.GetValue(leitem.GetValue(3))).ToString("");
            int left = (NanUIHelper.GetValue(e.Arguments[5])).ToInt32(0);
            if (!isLoadlt)
            {
                isLoadlt = true;
                DefaultLoadForm.Instance.ltFrm.SelParms += Ltfrm_SelParms;
            }
            int gln = this.Left + this.Width;
            if (gln + width > Screen.PrimaryScreen.Bounds.Width)
            {
                gln = this.Left + (this.Width - left - width);
            }
            if (this.Top > positionYOffset)
                positionYOffset = this.Top;
            if (this.Top + this.Height < positionYOffset + height)
                positionYOffset = this.Top + this.Height - height;
            // The form is sized before InitializeParams and positioned after it, then shown and
            // activated.
            DefaultLoadForm.Instance.ltFrm.Width = width;
            DefaultLoadForm.Instance.ltFrm.Height = height;
            DefaultLoadForm.Instance.ltFrm.InitializeParams(item);
            DefaultLoadForm.Instance.ltFrm.Left = gln;
            DefaultLoadForm.Instance.ltFrm.Top = positionYOffset;
            SingleForm.ShowActive(DefaultLoadForm.Instance.ltFrm);
        }
        /// <summary>
        /// 回传插入模型的数据到脚本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ltfrm_SelParms(object sender, EventArgs e)
        {
            // The sender is the selected list, sent to onGetCallBack as JSON.
            ExecuteJavascript("onGetCallBack(" + (sender as List<object>).ObjectToJSON() + ")");
        }

        public void OpenMainType(string type)
        {
            // The tab name is escaped and quoted before the main window is shown.
            ExecuteJavascript("onOpenTab('" + HttpUtility.JavaScriptStringEncode(type) + "')");
            SingleForm.ShowMainFrm();
        }

        public void OpenMyInfo()
        {
            ExecuteJavascript("onOpenMyInfo()");
        }

        /// <summary>
        /// 打开下载工具列表页
        /// </summary>
        /// <param name="pluginModel"></param>
        public void OpenDownLoadList(SysPluginModel pluginModel)
        {
            // If a download list window exists, the plugin is added to it directly. Otherwise it
            // is queued in waitPluginList, which OpenDownList empties when a "downtips" window
            // opens, and the page is told through onDownProgress.
            Forms.DownLoadList fm = Forms.DownLoadList.Form();
            if (fm != null)
            {
                SingleForm.ShowActive(fm);
                fm.AddDownItem(pluginModel);
            }
            else
            {
                waitPluginList.Add(pluginModel);
                ExecuteJavascript($"onDownProgress({pluginModel.ObjectToJSON()})");
            }
        }

        private void AddSearchRecord(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The resource type is cast to ResType without a range check, and the record is
            // stamped with the current local time.
            var restype = (NanUIHelper.GetValue(e.Arguments[0])).ToInt32(0);
            var records = (NanUIHelper.GetValue(e.Arguments[1])).ToInt32(0);
            var time = DateTime.Now;

            BaseData.UserSearchModel search = new BaseData.UserSearchModel();
            search.ResType = (BaseData.ResType)restype;
            search.SearchId = records;
            search.SearchTime = time;

            BaseData.UserSearch.AddUserSearch(search);
        }

        private void GetSearchRecord(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns the stored search list as a JSON string.
            e.SetReturnValue(CfrV8Value.CreateString(BaseData.UserSearch.GetUserSearchList().ObjectToJSON()));
        }

        /// <summary>
        /// 插件列表发生刷新事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshPlugin(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            GlobalDelegate.Instance.RefreshPlugin();
        }

        private void RepairRegNotify(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns 0 when CheckReg.IsCheckRegFull is true and 1 when it is false, so the page
            // shows its repair notice on 1.
            if (BaseData.Utility.CheckReg.IsCheckRegFull())
            {
                e.SetReturnValue(CfrV8Value.CreateInt(0));
            }
            else
            {
                e.SetReturnValue(CfrV8Value.CreateInt(1));
            }
        }

        private void RepairMdReg(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            //执行修复工具
            if (!BaseData.Utility.RepairReg.UrlProtocolReg())
            {
                // A false result from UrlProtocolReg is shown to the user as an informational
                // message.
                ShowInfo("注册表修复工具不存在!", InfoState.Info);
            }
        }

        /// <summary>
        /// 打开插件
        /// </summary>
        /// <param name="pluginModel"></param>
        private void OpenPlugin(SysPluginModel pluginModel)
        {
            // Runs the plugin's base file from its save folder with its soft key; a missing base
            // file is ignored without notice.
            string basefile = Path.Combine(pluginModel.SavePath, pluginModel.BaseFile);
            if (File.Exists(basefile))
            {
                ContextMenuUtility.Run(Path.Combine(pluginModel.SavePath, pluginModel.BaseFile), pluginModel.SoftKey);
            }
        }

        /// <summary>
        /// 下载插件
        /// </summary>
        /// <param name="pluginModel"></param>
        private void DownloadPlugin(SysPluginModel pluginModel)
        {
            // Plugin download requests go through the same path as direct download-list requests.
            OpenDownLoadList(pluginModel);
        }
        /// <summary>
        /// 插件是否存在
        /// </summary>
        /// <param name="softKey"></param>
        /// <returns>1:存在 0:不存在</returns>
        private string[] LocalPluginExistsEvent(string softKey)
        {
            // Returns ["1" or "0", model JSON]. The model is filled through the ref argument when
            // found; otherwise the empty new model is serialized.
            SysPluginModel model = new SysPluginModel();
            bool exists = ContextMenuUtility.LocalPluginExists(softKey, ref model);
            return new string[] { exists == true ? "1" : "0", model.Obj2Json<SysPluginModel>() };
        }

        /// <summary>
        /// 激活窗体
        /// </summary>
        private void ActiveMainWindow()
        {
            SingleForm.ShowActive(this);
        }

        protected override void Dispose(bool disposing)
        {
            // Releases designer components before the base form cleans up the browser resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// MinimumSize 940x560 also limits the sizes MainFormSizeInit applies afterwards, and
        /// CenterScreen sets the first position.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1000, 700);
            MinimumSize = new Size(940, 560);
            Name = "Main";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "蓝桥设计宝";
            ResumeLayout(false);
        }
    }
}
