/*
 * Runs the browser-hosted sign-in window: it fills the page with saved accounts and settings,
 * answers the page's function calls, and closes with DialogResult.OK once a login succeeds.
 * RegisterEvents wires page functions, page load and key events. LoadHandler_OnLoadEnd pushes the
 * account list and may start auto-login, and OpenMain performs the login on a worker task and
 * reports any error to the page's callback. On Shown, LanPortCheck may subscribe to LAN messages,
 * whose text becomes the station address that getStationAddress prefers over the saved one.
 */
using BaseControl;
using BaseData;
using BaseLanChat;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using FSLib.IPMessager.Entity;
using evtafen;
using NetDimension.NanUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

namespace BaseUI.Forms
{
    public partial class Login : BaseForm
    {
        public Login()
            : base("http://mdbox.web/Web/Login.html")
        {
            this.SplashImageLayout = ImageLayout.Zoom;
            this.InitializeComponent();
            this.RegisterEvents();
            this.Width = 430;
            this.Height = 330;
            this.HideContextMenu = true;
        }

        #region 私有属性和方法
        //大写锁定判断
        [DllImport("user32.dll")]
        public static extern int GetKeyboardState(byte[] pbKeyState);

        /// <summary>
        /// 获取大写锁定状态
        /// </summary>
        public static bool CapsLockStatus
        {
            get
            {
                byte[] currentState = new byte[256];
                GetKeyboardState(currentState);
                // The low bit is the toggle state; the high bit only says the key is held down.
                return (currentState[20] & 1) == 1;
            }
        }
        #region 私有方法
        /// <summary>
        /// 注册事件
        /// </summary>
        private void RegisterEvents()
        {
            this.Shown += new EventHandler(this.Login_Shown);
            GlobalObject.AddFunction("getbackpsw").Execute += new EventHandler<CfrV8HandlerExecuteEventArgs>(this.Getbackpsw);
            GlobalObject.AddFunction("register").Execute += new EventHandler<CfrV8HandlerExecuteEventArgs>(this.Register);
            GlobalObject.AddFunction("openSetting").Execute += new EventHandler<CfrV8HandlerExecuteEventArgs>(this.OpenProxy);
            GlobalObject.AddFunction("showMain").Execute += new EventHandler<CfrV8HandlerExecuteEventArgs>(this.OpenMain);
            GlobalObject.AddFunction("getPwd").Execute += new EventHandler<CfrV8HandlerExecuteEventArgs>(this.GetSelPwd);
            GlobalObject.AddFunction("delUser").Execute += new EventHandler<CfrV8HandlerExecuteEventArgs>(this.DelLoggUser);
            GlobalObject.AddFunction("getStationAddress").Execute += new EventHandler<CfrV8HandlerExecuteEventArgs>(getStationAddress);
            GlobalObject.AddFunction("clearCache").Execute += new EventHandler<CfrV8HandlerExecuteEventArgs>(clearCache);
            // Load-end and key events come from the hosted browser, so they fire for page loads
            // and for keys typed into the page.
            Chromium.LoadHandler.OnLoadEnd += new CfxOnLoadEndEventHandler(this.LoadHandler_OnLoadEnd);
            KeyboardHandler.OnKeyEvent += new CfxOnKeyEventEventHandler(this.KeyboardHandler_OnKeyEvent);
        }
        /// <summary>
        /// 清理缓存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearCache(object sender, CfrV8HandlerExecuteEventArgs e)
        {

            // Only the ClearCache flag is set and saved here; this handler deletes nothing itself.
            SysConfigModel model = SysConfig.GetSysConfig();
            model.ClearCache = true;
            SysConfig.SaveSysConfig(model);
        }

        private void KeyboardHandler_OnKeyEvent(object sender, CfxOnKeyEventEventArgs e)
        {
            // 0x14 equals index 20, the entry read by CapsLockStatus, so the page's message is
            // refreshed whenever that key produces a key event.
            if (e.Event.WindowsKeyCode == 0x14)
            {
                if (Login.CapsLockStatus)
                {
                    ExecuteJavascript("showMsg('大写锁定已打开')");
                }
                else
                {
                    ExecuteJavascript("closeMsg()");
                }
            }
        }


        private void getStationAddress(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // A station address received over the LAN wins. The saved one, passed through
            // IpAddressHandler.EncryptIP, is returned only when none has arrived.
            if (!string.IsNullOrEmpty(MsgStationServerAddress))
            {
                e.SetReturnValue(CfrV8Value.CreateString(MsgStationServerAddress));
                return;
            }
            SysConfigModel config = SysConfig.GetSysConfig();
            e.SetReturnValue(CfrV8Value.CreateString(MdConvert.ToString(IpAddressHandler.EncryptIP(config.StationAddress), "")));
        }
        private void Login_Shown(object sender, EventArgs e)
        {
            LanPortCheck();
        }
        /// <summary>
        /// 删除用户
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DelLoggUser(object sender, CfrV8HandlerExecuteEventArgs e)
        {

            // An id that does not convert becomes 0 and is ignored. The page gets a message only
            // when deletion fails, and no return value on success.
            int userId = MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[0]), 0);
            if (userId != 0)
            {
                if (!LoginUser.DelLoggUser(userId))
                {
                    e.SetReturnValue(CfrV8Value.CreateString("删除失败"));
                }
            }
        }
        /// <summary>
        /// 获取选择登陆过的密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetSelPwd(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Argument 0 is the Mdt and 1 the user id. The global user is initialized with them
            // first, and only then is UserConfig.LoginPassword read and returned to the page.
            GlobalDelegate.Instance.SwitchUser();
            string mdtId = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), "");
            int userId = MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[1]), 0);
            UserModel userModel = new UserModel();
            userModel.Mdt = mdtId;
            userModel.UserID = userId;
            GlobalUser.InitializeGlobalUser(userModel);

            e.SetReturnValue(CfrV8Value.CreateString(UserConfig.LoginPassword));
        }
        /// <summary>
        /// 加载登陆用户列表和用户配置信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            SysConfigModel configModel = SysConfig.GetSysConfig();
            List<LoginUserModel> list = LoginUser.GetLoggUserList();
            if (list != null)
            {
                ExecuteJavascript("loadUserListAndConfig(" + JsonObj.Obj2Json<List<LoginUserModel>>(list) + ","
                    + ((int)configModel.clientType) + ",'" + HttpUtility.JavaScriptStringEncode(MdConvert.ToString(IpAddressHandler.EncryptIP(configModel.StationAddress), "")) + "')");
            }
            if (configModel != null && configModel.AutoLogin)
            {
                // Auto-login needs three things: AutoLogin in the system config, a first saved
                // account with RememberPassword, and a non-blank saved password for it. Only the
                // first entry in the list is ever tried.
                if (list != null && list.Count > 0 && list[0].RememberPassword)
                {
                    UserModel uModel = new UserModel();
                    uModel.Mdt = list[0].Mdt;
                    uModel.UserID = list[0].UserID;
                    GlobalUser.InitializeGlobalUser(uModel);
                    if (!string.IsNullOrWhiteSpace(UserConfig.LoginPassword))
                    {
                        // JavaScriptStringEncode escapes quotes and backslashes so the name and
                        // password can sit inside the single-quoted literals of the script.
                        ExecuteJavascript("logInAuto('" + list[0].UserID + "','" + HttpUtility.JavaScriptStringEncode(list[0].LoginName) + "','" + HttpUtility.JavaScriptStringEncode(UserConfig.LoginPassword) + "')");

                    }
                }
            }

            //键盘事件
            if (Login.CapsLockStatus)
            {
                // Repeats the Caps Lock warning at load, because no key event has arrived yet to
                // trigger it.
                ExecuteJavascript("showMsg('大写锁定已打开')");
            }
        }




        /// <summary>
        /// 进入注册界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Register(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            System.Diagnostics.Process.Start("http://portal.example/join/join.htm");
        }
        /// <summary>
        /// 进入找回密码页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Getbackpsw(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            System.Diagnostics.Process.Start("http://portal.example/user/ForgetPassWord.htm");
        }



        /// <summary>
        /// 进入主程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OpenMain(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            // Page arguments by position: 1 user name, 2 password, 3 remember flag and 4
            // auto-login flag ("1" means on), 5 client type, 6 station address. All are copied to
            // fields before the worker task starts.
            var username = NanUIHelper.GetValue(e.Arguments[1]).ToString();
            var password = NanUIHelper.GetValue(e.Arguments[2]).ToString();
            this.username = username;
            this.password = password;
            this.isRemember = NanUIHelper.GetValue(e.Arguments[3]).ToString().Equals("1");
            this.isAutoLogin = NanUIHelper.GetValue(e.Arguments[4]).ToString().Equals("1");
            // An empty client type becomes "0". Otherwise Enum.Parse takes the text as a member
            // name or number; for example, "1" gives the member whose value is 1. Text that parses
            // to neither throws here, before the try block.
            this.clientType = (ClientType)Enum.Parse(typeof(ClientType),
                (MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[5]), "") == "" ? "0" : MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[5]), "")));
            this.stationAddress = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[6]), "");

            string error = "";

            // The current V8 context and the first function argument are captured now, on the
            // calling thread, so the error can be sent back to that callback once the worker
            // finishes.
            var v8Context = CfrV8Context.GetCurrentContext();
            var callback = e.Arguments.FirstOrDefault(p => p.IsFunction);
            await Task.Factory.StartNew(() =>
            {
                try
                {

                    if (this.clientType == ClientType.WorkStation)
                    {
                        // A station address containing ":" is used as host:port text; otherwise it
                        // is decrypted first. Example: "host:8080" gives ProxyHost "host" and
                        // ProxyPort 8080.
                        this.stationAddress = this.stationAddress.Contains(":")
                      ? this.stationAddress : IpAddressHandler.DecrptyIP(this.stationAddress);
                        ProxyClass proxyClass = new ProxyClass()
                        {
                            ProxyType = ProxyType.Http,
                            ProxyHost = this.stationAddress.Split(':')[0],
                            ProxyPort = MdConvert.ToInt32(this.stationAddress.Split(':')[1], 0)
                        };
                        WebAPI.InitialWebAPI(proxyClass);
                    }
                    else
                    {
                        // Any other client type clears the proxy, so one set by an earlier
                        // workstation attempt is not carried into this login.
                        WebAPI.CurrProxyClass = null;//重置代理
                    }
                    //登录账户
                    UserModel userModel = ApiHelper.Login(username, HttpUtility.UrlEncode(password), false);

                    WebAPI.ValidateHead = userModel.Token;

                    // Every client type other than Client requires a company account. CompID 0
                    // throws, and the catch turns the message into the error sent to the page.
                    if (clientType != ClientType.Client)
                    {
                        if (userModel.CompID == 0)
                        {
                            throw new Exception("工作站只允许企业用户使用！");
                        }
                    }

                    // LoginLocal can fill error through its ref parameter when it returns false;
                    // that text also reaches the page callback.
                    if (LoginHandler.Instance.LoginLocal(userModel, isAutoLogin, clientType, stationAddress, username, password, isRemember, ref error))
                    {
                        this.RequireUIThread(() =>
                        {
                            DialogResult = System.Windows.Forms.DialogResult.OK;
                            this.Close();
                            // callback is nulled inside the UI-thread action, and the check after
                            // the await sends nothing to the page when it is null.
                            callback = null;
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the proxy setup, ApiHelper.Login or the company check end
                    // here, and their message becomes the text passed to the page's callback.
                    error = ex.Message;
                }
            });

            if (callback != null)
            {
                // The callback is run by a CfrTask posted to the captured context's task runner.
                // The task enters that context, calls the page function with the error string as
                // its only argument, and exits.
                var callbackContext = callback.CreateRemoteCallContext();
                callbackContext.Enter();
                var task = new CfrTask();
                task.Execute += (b, taskArgs) =>
                {
                    v8Context.Enter();
                    var errorMessage = CfrV8Value.CreateString(error);
                    callback.ExecuteFunction(null, new[] { errorMessage, });
                    v8Context.Exit();
                    lock (task)
                    {
                        Monitor.PulseAll(task);
                    }
                };
                lock (task)
                {
                    v8Context.TaskRunner.PostTask(task);
                }
                callbackContext.Exit();
                // GC.KeepAlive keeps the task object reachable until after it has been posted.
                GC.KeepAlive(task);
            }
        }
        /// <summary>
        ///代理面板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenProxy(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            // The proxy window and its RefreshLogin subscription are created once. Later calls
            // only show it again, so the reload handler is attached a single time.
            if (this.proxySet == null)
            {
                this.proxySet = ProxySet.ShowInstance(this);
                this.proxySet.RefreshLogin += (s, se) => { Chromium.Browser.Reload(); };
            }
            else
            {
                ProxySet.ShowInstance(this);
            }
        }
        /// <summary>
        /// 局域网端口检查
        /// </summary>
        private void LanPortCheck()
        {
            // LAN is enabled only if LanConfig.LanPort is free. When the port is taken, a log line
            // is written and no LAN message handler is attached.
            bool canUseLan = true;
            if (IpAddressHandler.IsUsePort(LanConfig.LanPort))
            {
                canUseLan = false;
                AppUtility.WriteLog("局域网", "局域网启用失败，端口被占用!");
            }

            if (canUseLan)
            {
                AppUtility.WriteLog("局域网", "局域网启用成功!");
                LanConfig.IsCanUseLan = true;
                LanMessageHelper.ReceiveLanMsg += Login_ReceiveLanMsg;
                LanMessageHelper helper = LanMessageHelper.Instance();
            }

        }
        private void Login_ReceiveLanMsg(object sender, EventArgs e)
        {
            FSLib.IPMessager.Entity.MessageEventArgs me = (e as FSLib.IPMessager.Entity.MessageEventArgs);
            // The message's NormalMsg text becomes the station address that getStationAddress
            // returns from now on.
            MsgStationServerAddress = me.Message.NormalMsg;
        }
        #endregion
        #endregion;
        private string MsgStationServerAddress = null;
        private string username = "",
                        password = "";
        private Boolean isRemember = false,
                        isAutoLogin = false;
        private ClientType clientType = ClientType.Client;
        private string stationAddress = "";
        private ProxySet proxySet = null;
    }
}
