/*
 * Hosts a Chromium page in a NanUI Formium window and connects that page to the desktop client.
 * The (url, bool) constructor wires the browser handlers and registers named functions on the
 * page's global object. Each handler reads its V8 arguments, calls shared services such as
 * GlobalUser, SysConfig, PluginHandler or GlobalDelegate, and sets a V8 return value, often an
 * array whose first slot is a 1/0 success flag. Going the other way, window events and ShowInfo
 * call page functions such as onChangeState and onShowError through ExecuteJavascript, so the
 * loaded page is expected to define them. Little state is kept between calls: the dragged-file
 * list filled on drag enter and drained by GetDragFiles, the last non-minimized window state, and
 * the reload counters checked when a page load ends.
 */
using BaseControl.Properties;
using BaseData;
using Chromium;
using Chromium.Event;
using Chromium.Handler;
using Chromium.Remote;
using Chromium.Remote.Event;
using CYDEVEX;
using Newtonsoft.Json;
using NetDimension.NanUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

using Formium = NetDimension.NanUI.Formium;

namespace BaseControl
{
    /// <summary>
    /// Formium window whose page can call back into the host through the registered global
    /// functions. Derived windows such as FrmCanResize and FrmNoResize are built from it by
    /// OpenForm.
    /// </summary>
    public class BaseNanUI: Formium
    {
        /// <summary>
        /// Written by BaseNanUI_SizeChanged only when the window is not minimized, so it holds the
        /// last Normal or Maximized state and never Minimized.
        /// </summary>
        public FormWindowState FormState { get; set; }
        /// <summary>
        /// 是否隐藏右键菜单
        /// </summary>
        public bool HideContextMenu { get; set; } = false;
        /// <summary>
        /// 是否能关闭
        /// </summary>
        public bool IsCanClose { get; set; } = true;
        /// <summary>
        /// 是否点了关闭
        /// </summary>
        private bool isClose = false;
        /// <summary>
        /// 拖动的文件
        /// </summary>
        private List<string> ListDragFiles { get; set; } = new List<string>();
        /// <summary>
        /// 记录刷新的次数
        /// </summary>
        public int RefreshCount { get; private set; } = 1;
        /// <summary>
        /// 最大刷新次数
        /// </summary>
        public int MaxRefreshCount { get; set; } = 3;
        /// <summary>
        /// 重要的资源类型
        /// </summary>
        private string[] importantMimeType = new string[] { "text/html", "application/javascript" };
        /// <summary>
        /// Read in LoadHandler_OnLoadEnd, which reloads the page only while this is true, and
        /// resets it to false after each reload it triggers.
        /// </summary>
        private bool isNeedReload = false;
        private bool isUseNanUI = false;
        /// <summary>
        /// 实例化
        /// </summary>
        /// <param name="url"></param>
        /// <param name="isenablednanui"></param>
        public BaseNanUI(string url, bool isenablednanui) : base(url, isenablednanui)
        {
            isUseNanUI = isenablednanui;
            // InitializeComponent runs first so the base window and splash defaults exist before
            // InitializeEvents attaches handlers to the browser and adds the page's global
            // functions.
            InitializeComponent();
            InitializeEvents();
            //设置拦截新窗体弹出
            this.LifeSpanHandler.OnBeforePopup += LifeSpanHandler_OnBeforePopup;
            //拖过获取路径
            this.DragHandler.OnDragEnter += DragHandler_OnDragEnter;
            //尝试设置图片
            this.Load += (s, e) =>
            {
                // Runs on Load rather than in the constructor, so FormWaitBg.SetBg and the width
                // check in SetWaitBg see the form's final size.
                SetWaitBg();
            };
        }

        /// <summary>
        /// Runs only InitializeComponent, so no browser handlers, page functions, close handling or
        /// splash image are set up for instances built this way.
        /// </summary>
        public BaseNanUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Like the parameterless constructor, this runs only InitializeComponent and registers
        /// none of the handlers set up by the (url, bool) constructor.
        /// </summary>
        public BaseNanUI(string initialUrl)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each drag enter replaces the list with a fresh one, so only the latest drag is kept. A
        /// drag that carries no files leaves the list empty.
        /// </summary>
        private void DragHandler_OnDragEnter(object sender, Chromium.Event.CfxOnDragEnterEventArgs e)
        {
            ListDragFiles = new List<string>();
            if (e.DragData.IsFile)
            {
                e.DragData.GetFileNames(ListDragFiles);
            }
        }

        /// <summary>
        /// 获取拖过来的文件
        /// </summary>
        /// <returns></returns>
        public List<string> GetDragFiles()
        {
            // Copies the list and then clears it, so each drag's files are handed out once. A
            // second call before the next drag enter returns an empty list.
            List<string> files = new List<string>();
            this.ListDragFiles.ForEach(file => {
                files.Add(file);
            });
            this.ListDragFiles.Clear();
            return files;
        }
        /// <summary>
        /// 在js中window.open会打开一个新窗体，这里改为用外部浏览器打开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LifeSpanHandler_OnBeforePopup(object sender, Chromium.Event.CfxOnBeforePopupEventArgs e)
        {
            // Sends the target address to AppUtility.OpenUrl. Returning true from the CEF popup
            // callback cancels the popup, so no new browser window is created.
            AppUtility.OpenUrl(e.TargetUrl);
            e.SetReturnValue(true);
        }

        /// <summary>
        /// 等待背景图
        /// </summary>
        private void SetWaitBg()
        {
            // The runtime type name is used, so a derived window like FrmCanResize looks up its
            // own background rather than the base class's. When SetBg returns true, nothing else
            // is done here.
            var name = this.GetType().Name;
            if (FormWaitBg.SetBg(name, this, 1, 1))
            {

            }
            else
            {
                try
                {
                    // Falls back to a built-in splash image: SoftType 0 picks Resources.logo, any
                    // other value picks Resources.evtafenBg. Any exception from reading the config
                    // or the resources is swallowed, which leaves the centered white splash set in
                    // InitializeComponent.
                    if (SysConfig.GetSysConfig().SoftType ==0)
                    {
                        this.SplashImage = Resources.logo;
                    }
                    else
                    {
                        this.SplashImage = Resources.evtafenBg;
                    }
                    if (Resources.logo.Width > this.Width )
                    {
                        // Zoom replaces the Center layout from InitializeComponent only when the
                        // logo is wider than the form. For example, a 400-pixel logo on a
                        // 300-pixel-wide form is scaled down to fit.
                        SplashImageLayout = ImageLayout.Zoom;
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// 初始化更换前端函数
        /// </summary>
        private void InitializeEvents()
        {
            // Double buffering plus user painting lets the form paint its own background in one
            // pass while the browser is still loading.
            this.DoubleBuffered = true;
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            UpdateStyles();
            //加载的事件--必须用这个，页面载入时，如果主窗口
            this.LoadHandler.OnLoadStart += LoadHandler_OnLoadStart;
            // The resource-complete handler attached here currently has an empty body, so hooking
            // it has no effect on loading.
            this.RequestHandler.OnResourceLoadComplete += RequestHandler_OnResourceLoadComplete;
            // OnLoadEnd resets the zoom level and drives the limited automatic reload in
            // LoadHandler_OnLoadEnd.
            this.Chromium.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;

            //设置右键菜单
            this.ContextMenuHandler.OnBeforeContextMenu += ContextMenuHandler_OnBeforeContextMenu;
            //设置F12事件
            this.Chromium.KeyboardHandler.OnKeyEvent += KeyboardHandler_OnKeyEvent;
            //设置前端函数
            //执行前端代码
            this.GlobalObject.AddFunction("closeWindow").Execute += CloseForm;
            //打开窗体--使用location.href打开也可以，js打开
            this.GlobalObject.AddFunction("openFrm").Execute += OpenForm;
            //退出--js调用
            this.GlobalObject.AddFunction("exitSys").Execute += ExitSys;
            //隐藏窗体--js调用
            this.GlobalObject.AddFunction("hideFrm").Execute += HideFrm;
            //获取用户信息--js调用
            this.GlobalObject.AddFunction("getInfo").Execute += GetInfo;
            //获取系统配置项信息
            this.GlobalObject.AddFunction("GetSysConfig").Execute += GetSysConfig;
            //最小化窗体--js调用
            this.GlobalObject.AddFunction("minFrm").Execute += MinFrm;
            //设置窗体最大化--js调用
            this.GlobalObject.AddFunction("maxFrm").Execute += MaxFrm;
            //设置窗体正常大小--js调用
            this.GlobalObject.AddFunction("normalFrm").Execute += NormalFrm;
            //执行js函数--直接在js中触发事件
            this.GlobalObject.AddFunction("executeFun").Execute += ExecuteFrm;
            //获取剪贴板文件路径
            this.GlobalObject.AddFunction("GetClipperPath").Execute += GetClipperPath;
            //触发js内的事件
            this.GlobalObject.AddFunction("emit").Execute += emit;
            //获取是否在线
            this.GlobalObject.AddFunction("GetOnline").Execute += (s, e) =>
            {
                // The online state is given to the page as the integer 1 or 0, not as a JavaScript
                // boolean.
                e.SetReturnValue(CfrV8Value.CreateInt(GlobalUser.IsOnline ? 1 : 0));
            };
            //粘贴板
            this.GlobalObject.AddFunction("PasteClipboard").Execute += PasteClipboard;
            //保存剪贴板
            this.GlobalObject.AddFunction("SaveClipboard").Execute += SaveClipboard;

            //获取个人配置
            this.GlobalObject.AddFunction("GetPersonalConfig").Execute += GetPersonalConfig;
            //设置个人配置
            this.GlobalObject.AddFunction("SetPersonalConfig").Execute += SetPersonalConfig;

            //选择文件
            this.GlobalObject.AddFunction("SelectFile").Execute += SelectFile;
            //选择文件夹
            this.GlobalObject.AddFunction("SelectDir").Execute += SelectDir;

            //查看文件，没有则下载
            this.GlobalObject.AddFunction("ViewFile").Execute += ViewFile;
            //查看文件，没有则下载
            this.GlobalObject.AddFunction("ViewFileByKey").Execute += ViewFileByKey;
            //聊天文件
            this.GlobalObject.AddFunction("SendMsg").Execute += SendMessage;
            //另存为
            this.GlobalObject.AddFunction("SaveAsFile").Execute += SaveAsFile;
            //检测消息是否可以发送
            this.GlobalObject.AddFunction("MsgIsCanSend").Execute += MsgIsCanSend;

            //设置调试状态
            this.GlobalObject.AddFunction("SetDebug").Execute += SetDebug;
            //查看图片
            this.GlobalObject.AddFunction("ViewImg").Execute += ViewImage;
            //客户端页面渲染完成
            this.GlobalObject.AddFunction("Rendered").Execute += Rendered;

            //异步获取旧插件列表
            this.GlobalObject.AddFunction("AsyncOldPlugins").Execute += AsyncOldPlugins;
            //打开插件，下载插件
            this.GlobalObject.AddFunction("OpenPlugin").Execute += OpenPlugin;
            // Each AddFunction call exposes a function on the page's global object under the given
            // name. What the handler passes to SetReturnValue becomes the JavaScript result; a
            // handler that sets nothing gives the page undefined.
            this.GlobalObject.AddFunction("downloadPlugin").Execute += downloadPlugin;
            this.GlobalObject.AddFunction("LocalPluginExists").Execute += LocalPluginExists;
            this.GlobalObject.AddFunction("OpenLocalPlugin").Execute += OpenLocalPlugin;
            this.GlobalObject.AddFunction("GetLocalPlugin").Execute += GetLocalPlugin;
            this.GlobalObject.AddFunction("IsDownLoadFile").Execute += IsDownLoadFile;
            // These window events are hooked only by the (url, bool) constructor, so only windows
            // built that way report their state to the page and obey IsCanClose.
            this.FormClosing += BaseNanUI_FormClosing;
            this.SizeChanged += BaseNanUI_SizeChanged;
            this.VisibleChanged += BaseNanUI_VisibleChanged;

            //获取剪贴板信息
            this.GlobalObject.AddFunction("GetClipboardInfo").Execute += GetClipboardInfo;
        }

        /// <summary>
        /// Takes no arguments and returns nothing to the page. It sends a Ctrl+V keystroke to the
        /// focused control, and Invoke runs SendWait on the thread that owns the form's handle.
        /// </summary>
        private void GetClipboardInfo(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.Invoke(new Action(() =>
            {
                SendKeys.SendWait("^v");
            }));
        }
        /// <summary>
        /// Returns the whole SysConfig object to the page as a JSON string, not as a JavaScript
        /// object, so the page has to parse it.
        /// </summary>
        private void GetSysConfig(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            e.SetReturnValue((CfrV8Value)JsonConvert.SerializeObject(SysConfig.GetSysConfig()));
        }
        /// <summary>
        /// The first argument is URL-decoded before lookup, so an escaped key such as "a%20b" is
        /// looked up as "a b". The result is 1 only when FileRecord knows a path for the key and
        /// that file still exists on disk; otherwise it is 0.
        /// </summary>
        private void IsDownLoadFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string guid = HttpUtility.UrlDecode(e.Arguments[0].StringValue);
            string file = FileRecord.GetRecord(guid);
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                e.SetReturnValue((CfrV8Value)1);
            }
            else
            {
                e.SetReturnValue((CfrV8Value)0);
            }
        }
        /// <summary>
        /// 查看文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The argument is used directly as a local path. An existing file is opened, and any
            // other path is passed to AppUtility.OpenSelFile.
            string file = e.Arguments[0].StringValue;
            if (File.Exists(file))
            {
                AppUtility.OpenFile(file);
            }
            else
            {
                AppUtility.OpenSelFile(file);
            }
        }/// <summary>
         /// 根据记录查看文件
         /// </summary>
         /// <param name="sender"></param>
         /// <param name="e"></param>
        private void ViewFileByKey(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The argument is a record key, not a path. FileRecord.GetRecord maps it to a local
            // path, and an unknown key (empty result) does nothing at all.
            string link = e.Arguments[0].StringValue;
            string file = FileRecord.GetRecord(link);
            if (!string.IsNullOrEmpty(file))
            {
                if (File.Exists(file))
                {
                    AppUtility.OpenFile(file);
                }
                else
                {
                    AppUtility.OpenSelFile(file);
                }
            }
        }
        /// <summary>
        /// 资源加载完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RequestHandler_OnResourceLoadComplete(object sender, Chromium.Event.CfxOnResourceLoadCompleteEventArgs e)
        {
        }
        /// <summary>
        /// 选择文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns the chosen path, or an empty string when the dialog is cancelled or closed.
            OpenFileDialog OpenFileDlg = new OpenFileDialog();
            string fileName = "";
            if (OpenFileDlg.ShowDialog() == DialogResult.OK)
            {
                fileName = OpenFileDlg.FileName;
            }
            e.SetReturnValue(CfrV8Value.CreateString(fileName));
        }
        /// <summary>
        /// 选择文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectDir(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The optional first argument is passed as the starting folder. With no argument the
            // dialog gets an empty string, and the page receives whatever SysDialog.SelectFolder
            // returns.
            string str = "";
            if (e.Arguments.Length > 0)
            {
                str = NanUIHelper.GetValue(e.Arguments[0]).ToString("");
            }
            str = SysDialog.SelectFolder("选择目录", str);
            e.SetReturnValue(CfrV8Value.CreateString(str));
        }

        /// <summary>
        /// 页面载入事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadHandler_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            // Every finished load resets the zoom to level 0, so a zoom change the user made does
            // not carry over to the next page.
            this.Chromium.BrowserHost.ZoomLevel = 0;
            // A reload happens only when isNeedReload is set and RefreshCount has not passed
            // MaxRefreshCount. With the defaults 1 and 3, reloads are allowed at counts 1, 2 and
            // 3, and the check fails once the count reaches 4.
            if (isNeedReload && !(this.RefreshCount > this.MaxRefreshCount))
            {
                e.Browser.Reload();
                RefreshCount += 1;
                isNeedReload = false;
            }
        }

        /// <summary>
        /// String-visitor callback that reloads the browser whenever HtmlHelper.IsLoadNormal
        /// rejects the visited page source.
        /// </summary>
        private void Vs_Visit(object sender, Chromium.Event.CfxStringVisitorVisitEventArgs e)
        {
            if (!HtmlHelper.IsLoadNormal(e.String))
            {
                this.Chromium.Browser.Reload();
            }
        }

        private void SaveClipboard(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string text = NanUIHelper.GetValue(e.Arguments[0]).ToString("");
            // SetText refuses empty text; saving "" empties the clipboard.
            if (text == "") Clipboard.Clear(); else Clipboard.SetText(text);
        }
        /// <summary>
        /// 获取剪贴板文件路径
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetClipperPath(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns the copied file paths joined by commas; for example, two copied files give
            // "C:\a.txt,C:\b.txt". When the clipboard holds no file list, the result is an empty
            // string.
            if (Clipboard.ContainsFileDropList())
            {
                e.SetReturnValue(CfrV8Value.CreateString(string.Join(",", Clipboard.GetFileDropList().Cast<string>())));
            }
            else
            {
                e.SetReturnValue(CfrV8Value.CreateString(""));
            }
        }
        /// <summary>
        /// 赋值剪贴板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PasteClipboard(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The result is a two-slot array: [1] on success, or [0, error message] on failure.
            // Slot 1 is left unset on success. Because Clipboard.SetText rejects empty text, an
            // empty argument takes the failure path.
            CfrV8Value result = CfrV8Value.CreateArray(2);
            try
            {
                string str = NanUIHelper.GetValue(e.Arguments[0]).ToString("");
                Clipboard.SetText(str);
                result.SetValue(0, CfrV8Value.CreateInt(1));

            }
            catch (Exception ex)
            {
                result.SetValue(0, CfrV8Value.CreateInt(0));
                result.SetValue(1, CfrV8Value.CreateString(ex.Message));
            }
            e.SetReturnValue(result);
        }
        /// <summary>
        /// 页面开始载入事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadHandler_OnLoadStart(object sender, CfxOnLoadStartEventArgs e)
        {
            // Both proxies are set again at the start of every page load, before any requests that
            // the new page makes.
            AppUtility.SetWebProxy();
            AppUtility.SetWebAPIProxy();
        }
        /// <summary>
        /// 异步获取旧插件列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AsyncOldPlugins(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns [flag, list]. The flag is 0 when GetCurrUserOldPlugins returns null or an
            // empty string and 1 otherwise, and slot 1 holds that string unchanged.
            var plugins = OldPluginHandler.GetCurrUserOldPlugins(true);
            CfrV8Value result = CfrV8Value.CreateArray(2);
            result.SetValue(0, CfrV8Value.CreateInt(string.IsNullOrEmpty(plugins) ? 0 : 1));
            result.SetValue(1, CfrV8Value.CreateString(plugins));
            e.SetReturnValue(result);
        }
        /// <summary>
        /// 设置个人配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetPersonalConfig(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Only keys that match a property name of UserConfigModel are copied, so unknown keys
            // from the page are ignored. The match uses the exact property names ReflectPro
            // returns.
            CfrV8Value data = e.Arguments[0];
            Dictionary<string, object> dicInfo = new Dictionary<string, object>();
            List<string> names = ReflectPro.GetModelProperty(new UserConfigModel());
            names.ForEach(str =>
            {
                if (data.HasValue(str))
                {
                    dicInfo.Add(str, NanUIHelper.GetValue(data.GetValue(str)));
                }
            });
            // UpdateConfig is skipped when no key matched, so an empty or unrelated object from
            // the page changes nothing.
            if (dicInfo.Count > 0)
            {
                UserConfig.UpdateConfig(dicInfo);
            }
        }
        /// <summary>
        /// 获取个人配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetPersonalConfig(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Builds a read-only JavaScript object from GlobalUser.userConfig. Enums and flags are
            // changed into page-friendly types: Exittype becomes its integer value, Createtype
            // becomes its name string, and EscShow becomes 1 or 0 instead of a boolean.
            CfrV8Value result = CfrV8Value.CreateObject(new CfrV8Accessor());
            result.SetValue("ModelName", CfrV8Value.CreateString(GlobalUser.userConfig.ModelName), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("CreateModelType", CfrV8Value.CreateString(GlobalUser.userConfig.Createtype.ToString()), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("Exittype", CfrV8Value.CreateInt((int)GlobalUser.userConfig.Exittype), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("ChatFontStyle", CfrV8Value.CreateString(GlobalUser.userConfig.ChatFontStyle), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("FloatFrmLocation", CfrV8Value.CreateString(GlobalUser.userConfig.FloatFrmLocation), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("TopMost", CfrV8Value.CreateBool(GlobalUser.userConfig.TopMost), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("Twinkle", CfrV8Value.CreateBool(GlobalUser.userConfig.Twinkle), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("Voice", CfrV8Value.CreateBool(GlobalUser.userConfig.Voice), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("Shake", CfrV8Value.CreateBool(GlobalUser.userConfig.Shake), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("MainFormSize", CfrV8Value.CreateString(GlobalUser.userConfig.MainFormSize), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("EscShow", CfrV8Value.CreateInt(GlobalUser.userConfig.EscShow ? 1 : 0), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("OpenNewTab", CfrV8Value.CreateInt(GlobalUser.userConfig.OpenNewTab), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("ResCompViewType", CfrV8Value.CreateInt(GlobalUser.userConfig.ResCompViewType), CfxV8PropertyAttribute.ReadOnly);
            e.SetReturnValue(result);
        }
        /// <summary>
        /// 查看图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewImage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The arguments are read by position: current image, size string, width, height, and
            // an optional array of image entries.
            string curr = NanUIHelper.GetValue(e.Arguments[0]).ToString("");
            string size = NanUIHelper.GetValue(e.Arguments[1]).ToString("");
            int width = NanUIHelper.GetValue(e.Arguments[2]).ToInt32(0);
            int height = NanUIHelper.GetValue(e.Arguments[3]).ToInt32(0);
            List<string> lists = new List<string>();
            // When the fifth argument is not an array, the image list is passed on empty instead
            // of raising an error.
            if (e.Arguments[4].IsArray)
            {
                //转换class为array
                CfrV8Value arr = e.Arguments[4];
                for (int i = 0; i < arr.ArrayLength; i++)
                {
                    lists.Add(NanUIHelper.GetValue(arr.GetValue(i)).ToString(""));
                }
            }
            GlobalDelegate.Instance.ViewImg(curr, size, width, height, lists);
        }

        /// <summary>
        /// 设置调试状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetDebug(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // This only turns debugging on; nothing in this class turns it off again. Once set,
            // KeyboardHandler_OnKeyEvent also allows F5 to reload the page.
            GlobalUser.IsCanDebug = true;
        }

        /// <summary>
        /// 检测消息是否可以发送
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MsgIsCanSend(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string str = NanUIHelper.GetValue(e.Arguments[0]).ToString("");
            // The limit is 2000 bytes in Encoding.Default, not 2000 characters. With two bytes per
            // character, 1000 characters (2000 bytes) return 1, while 1001 characters (2002 bytes)
            // return 0.
            if (Encoding.Default.GetByteCount(str) > 2000)
            {
                e.SetReturnValue(CfrV8Value.CreateInt(0));
            }
            else
            {
                e.SetReturnValue(CfrV8Value.CreateInt(1));
            }
        }

        /// <summary>
        /// 可见性事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseNanUI_VisibleChanged(object sender, EventArgs e)
        {
            // Hiding the window always tells the page through onChangeState('hide'). Showing it
            // sends nothing here; the size handler reports the other states.
            if (!this.Visible)
            {
                this.ExecuteJavascript("onChangeState('hide')");
            }
            // A window that cannot close is only hidden, so each time it reappears it is centered
            // in the primary screen's working area. For example, a 1920x1040 area and an 800x600
            // form give Left 560 and Top 220.
            if (this.Visible && !IsCanClose)
            {
                Size workingAreaSize = Screen.PrimaryScreen.WorkingArea.Size;
                this.Left = (workingAreaSize.Width - this.Width) / 2;
                this.Top = (workingAreaSize.Height - this.Height) / 2;
            }
        }

        /// <summary>
        /// 聊天记录另存为
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveAsFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The name is passed through SpecChar.ReplaceSpecChar and the extension argument is
            // given a leading dot, so "txt" becomes ".txt".
            string fileName = SpecChar.ReplaceSpecChar(NanUIHelper.GetValue(e.Arguments[0]).ToString(""));
            string extension = "." + NanUIHelper.GetValue(e.Arguments[1]).ToString("");
            if (string.IsNullOrWhiteSpace(fileName))
            {
                // When no usable name is left, a name is built from the "mdbox_" prefix and the
                // current time down to ten-thousandths of a second, for example
                // mdbox_202401011230450123.txt.
                fileName = "mdbox_" + DateTime.Now.ToString("yyyyMMddHHmmssffff") + extension;
            }
            else
            {
                fileName += extension;
            }
            string url = NanUIHelper.GetValue(e.Arguments[2]).ToString("");
            // The suggested name is only a default. The user's choice in the save dialog replaces
            // it, and cancelling returns before any download starts.
            fileName = SysDialog.SelectSaveFile(fileName, "所有文件(*.*)|*.*");
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }
            // The user may type a name without an extension, so the requested one is added again.
            // A chosen "notes" becomes "notes.txt".
            if (string.IsNullOrWhiteSpace(Path.GetExtension(fileName)))
            {
                fileName += extension;
            }
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                // The download runs on a background task so the page's call returns at once. Its
                // timeout is 30 * 60 * 1000 = 1,800,000 ms, which is 30 minutes.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        WebAPI.GetClient(30 * 60 * 1000, true).DownloadFile(url, fileName);
                        if (File.Exists(fileName))
                        {
                            AppUtility.OpenSelFile(fileName);
                        }
                    }
                    catch (Exception error)
                    {
                        // A failure is shown to the user through the page's onShowError function,
                        // because the page's original call has already returned.
                        ShowInfo("文件保存失败, " + error.Message, InfoState.Error);
                    }
                });
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SendMessage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            //发送消息
            string toAccID = NanUIHelper.GetValue(e.Arguments[0]).ToString("");
            // Arguments are read by position: target account, text, message state, and file link.
            // The file link is not sent; it is only copied into the result.
            string txt = NanUIHelper.GetValue(e.Arguments[1]).ToString("");
            string msgState = NanUIHelper.GetValue(e.Arguments[2]).ToString("");
            string fileLink = NanUIHelper.GetValue(e.Arguments[3]).ToString("");
            string time = "";
            // The time filled in through the ref parameter comes from the send call, while slot 2
            // of the result is a separate local time from TimerHelper.GetTime.
            bool isSuccess = CYDEVEXCall.instance.sendInstanceTextMessage(toAccID, txt, msgState, ref time);
            // The result is a four-slot array: [1 or 0 for success, the send call's time, the
            // local time as yyyy-MM-dd HH:mm:ss, the file link passed in].
            CfrV8Value result = CfrV8Value.CreateArray(4);
            result.SetValue(0, CfrV8Value.CreateInt(isSuccess ? 1 : 0));
            result.SetValue(1, CfrV8Value.CreateString(time));
            result.SetValue(2, CfrV8Value.CreateString(TimerHelper.GetTime.ToString("yyyy-MM-dd HH:mm:ss")));
            result.SetValue(3, CfrV8Value.CreateString(fileLink));
            e.SetReturnValue(result);
        }

        /// <summary>
        /// 窗体状态改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseNanUI_SizeChanged(object sender, EventArgs e)
        {
            if (this.WindowState != FormWindowState.Minimized)
            {
                FormState = this.WindowState;
            }

            // Every size change reports the current state to the page, including plain resizes
            // while the window stays Normal.
            switch (WindowState)
            {
                case FormWindowState.Normal:
                    ExecuteJavascript("onChangeState('normal')");
                    break;
                case FormWindowState.Minimized:
                    ExecuteJavascript("onChangeState('min')");
                    break;

                case FormWindowState.Maximized:
                    ExecuteJavascript("onChangeState('max')");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 窗体关闭时是否能关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseNanUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When IsCanClose is false, the close is cancelled and the window is only hidden, so
            // the form and its browser stay alive for the next show.
            isClose = true;
            if (!IsCanClose)
            {
                this.Hide();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Forwards a function name and one text argument from the page to
        /// BaseFuncHandler.ExecuteFunc, with null as the third argument.
        /// </summary>
        private void emit(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string funname = NanUIHelper.GetValue(e.Arguments[0]).ToString("");
            string txt = NanUIHelper.GetValue(e.Arguments[1]).ToString("");
            BaseFuncHandler.ExecuteFunc(funname, txt, null);
        }

        private void ExecuteFrm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The first argument may be an array or a single value. Either way it becomes a list
            // of strings, so a single value "x" is passed on as ["x"].
            List<string> strs = new List<string>();
            if (e.Arguments[0].IsArray)
            {
                //转换class为array
                CfrV8Value arr = e.Arguments[0];
                for (int i = 0; i < arr.ArrayLength; i++)
                {
                    CfrV8Value cur = arr.GetValue(i);
                    strs.Add(NanUIHelper.GetValue(cur).ToString(""));
                }
            }
            else
            {
                strs.Add(NanUIHelper.GetValue(e.Arguments[0]).ToString(""));
            }

            // The second and third arguments name the source and the function that
            // BaseFuncHandler.ExecuteFormJs should run with the argument list.
            string sourceName = NanUIHelper.GetValue(e.Arguments[1]).ToString("");
            string funName = NanUIHelper.GetValue(e.Arguments[2]).ToString("");
            BaseFuncHandler.ExecuteFormJs(sourceName, funName, strs);
        }

        /// <summary>
        /// 设置窗体正常状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NormalFrm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Changing WindowState in a way that resizes the form raises SizeChanged, and that
            // handler reports the new state to the page.
            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// 设置窗体最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaxFrm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.WindowState = FormWindowState.Maximized;
        }
        /// <summary>
        /// 最小化窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinFrm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }



        /// <summary>
        /// 获取会话基本信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetInfo(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns a read-only snapshot of GlobalUser.UserInfo, including the session token.
            // The RanGuid key carries GlobalUser.WebVer rather than a field of UserInfo.
            CfrV8Value result = CfrV8Value.CreateObject(new CfrV8Accessor());
            result.SetValue("UserID", CfrV8Value.CreateInt(GlobalUser.UserInfo.UserID), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("Token", CfrV8Value.CreateString(GlobalUser.UserInfo.Token), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("CompID", CfrV8Value.CreateInt(GlobalUser.UserInfo.CompID), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("ViewName", CfrV8Value.CreateString(GlobalUser.UserInfo.ViewName), CfxV8PropertyAttribute.ReadOnly);

            result.SetValue("RealName", CfrV8Value.CreateString(GlobalUser.UserInfo.RealName), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("UserName", CfrV8Value.CreateString(GlobalUser.UserInfo.UserName), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("Mdt", CfrV8Value.CreateString(GlobalUser.UserInfo.Mdt), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("CompName", CfrV8Value.CreateString(GlobalUser.UserInfo.CompName), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("UserType", CfrV8Value.CreateInt(GlobalUser.UserInfo.UserType), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("Signature", CfrV8Value.CreateString(GlobalUser.UserInfo.Signature), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("CompMdt", CfrV8Value.CreateString(GlobalUser.UserInfo.CompMdt), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("Phone", CfrV8Value.CreateString(GlobalUser.UserInfo.Phone), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("Email", CfrV8Value.CreateString(GlobalUser.UserInfo.Email), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("RanGuid", CfrV8Value.CreateString(GlobalUser.WebVer), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("VipState", CfrV8Value.CreateInt(GlobalUser.UserInfo.VipState), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("CompJoinLevel", CfrV8Value.CreateInt(GlobalUser.UserInfo.CompJoinLevel), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("CompAuthState", CfrV8Value.CreateInt(GlobalUser.UserInfo.CompAuthState), CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("AuthState", CfrV8Value.CreateInt(GlobalUser.UserInfo.AuthState), CfxV8PropertyAttribute.ReadOnly);

            // The Auth array has exactly UserAuth.Count entries, each turned into a string, so a
            // user with no entries gets an empty array.
            CfrV8Value auth = CfrV8Value.CreateArray(GlobalUser.UserInfo.UserAuth.Count);
            for (int i = 0; i < GlobalUser.UserInfo.UserAuth.Count; i++)
            {
                auth.SetValue(i, CfrV8Value.CreateString(GlobalUser.UserInfo.UserAuth[i].ToString("")));
            }
            result.SetValue("Auth", auth, CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("CompVipState", CfrV8Value.CreateInt(GlobalUser.UserInfo.CompVipState), CfxV8PropertyAttribute.ReadOnly);
            e.SetReturnValue(result);
        }

        /// <summary>
        /// 隐藏窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HideFrm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// 退出系统
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExitSys(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The exit type is saved to the config before the global exit request, so the setting
            // is already stored when the application starts shutting down.
            GlobalUser.userConfig.Exittype = ExitType.exit;
            UserConfig.SaveConfig();
            GlobalDelegate.Instance.ExitSys(true);
        }

        /// <summary>
        /// 打开窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenForm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            
            //设置一个窗体
            //url width height canresize name canclose
            string url = NanUIHelper.GetValue(e.Arguments[0]).ToString("");
            // Arguments are read by position: url, width, height, canresize, name, canclose. A
            // resize or close flag counts as true only when it converts to an integer above 0.
            int width = NanUIHelper.GetValue(e.Arguments[1]).ToInt32(0);
            int height = NanUIHelper.GetValue(e.Arguments[2]).ToInt32(0);
            bool canresize = NanUIHelper.GetValue(e.Arguments[3]).ToInt32(0) > 0;
            var name = NanUIHelper.GetValue(e.Arguments[4]).ToString("");
            bool canclose = NanUIHelper.GetValue(e.Arguments[5]).ToInt32(0) >0;
            // Factory for a new window. canresize picks FrmCanResize or FrmNoResize, and the size,
            // close rule and name are then written onto the form, with the name stored in Tag.
            Func<BaseNanUI> act = () =>
              {
                  BaseNanUI frm=null;
                  if (canresize)
                  {
                      frm= new FrmCanResize(url, width, height);
                  }
                  else
                  {
                      frm = new FrmNoResize(url, width, height);
                  }
                  if (frm.IsLoading)
                  {
                      // Loads the address once, after the first page load ends.
                      CfxOnLoadEndEventHandler reload = null;
                      reload = (s1, e1) =>
                      {
                          // The handler removes itself before loading, so the LoadUrl call it
                          // makes does not start the same handler again when that load ends.
                          frm.LoadHandler.OnLoadEnd -= reload;
                          frm.LoadUrl(url);
                      };
                      frm.LoadHandler.OnLoadEnd += reload;
                  }
                  else
                  {
                      frm.LoadUrl(url);
                  }


                  frm.Width = width;
                  frm.Height = height;
                  frm.IsCanClose = canclose;
                  frm.Tag = name;
                  return frm;
              };

            // A named request opens at most one window. The name "main" (compared in lower case)
            // shows the main window, a special name goes to GlobalDelegate.OpenSpecFrm, and any
            // other name creates a form only when SingleForm has none open under that name.
            if (!string.IsNullOrWhiteSpace(name))
            {
                if (name.ToLower() == "main")
                {
                    SingleForm.ShowMainFrm();
                }
                else if (SingleForm.IsSpecFrm(name) != null)
                {
                    GlobalDelegate.Instance.OpenSpecFrm(url, width, height, SingleForm.IsSpecFrm(name), name, canclose);
                }
                else
                {
                    if (!SingleForm.IsOpened(name))
                    {
                        // This branch hands the new form to SingleForm.AddSingleFrm and does not
                        // call Show here.
                        var frm = act();
                        SingleForm.AddSingleFrm(name, frm);
                    }

                }
            }
            else
            {
                //打开一个页面
                var frm = act();
                // Each unnamed request creates and shows a new window, even if the same address is
                // already open.
                frm.Show();
            }
        }

        /// <summary>
        /// 渲染完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rendered(object sender, CfrV8HandlerExecuteEventArgs e)
        {
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseForm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Close raises FormClosing, so a window with IsCanClose false is hidden instead of
            // closed.
            this.Close();
        }

        /// <summary>
        /// 监听键盘事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyboardHandler_OnKeyEvent(object sender, Chromium.Event.CfxOnKeyEventEventArgs e)
        {
            //F12
            if (e.Event.WindowsKeyCode == 123)
            {
                Chromium.ShowDevTools();
            }
            // F5 reloading needs debug mode: either GlobalUser.IsCanDebug, which the page sets
            // through SetDebug, or an attached debugger.
            if (GlobalUser.IsCanDebug || Debugger.IsAttached)
            {
                if (e.Event.WindowsKeyCode == 123)//F12显示调试器
                {
                    Chromium.ShowDevTools();
                }
                if (e.Event.WindowsKeyCode == 116)//F5刷新
                {
                    Chromium.Browser.Reload();
                }
            }
        }

        /// <summary>
        /// 自定义右键菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenuHandler_OnBeforeContextMenu(object sender, Chromium.Event.CfxOnBeforeContextMenuEventArgs e)
        {
            //清空菜单
            if (this.HideContextMenu)
            {
                // Clearing the model leaves Chromium nothing to show, so no context menu appears.
                e.Model.Clear();
            }
            //忽略iframe的菜单判断
            if (!e.Frame.IsMain)
            {
                // Menus inside iframes are always cleared, whatever HideContextMenu is set to;
                // only the main frame can show a menu.
                e.Model.Clear();
            }
        }
        /// <summary>
        /// 公开方法来显示消息
        /// </summary>
        /// <param name="info"></param>
        public void ShowInfo(string info, InfoState state)
        {
            // The message is escaped for use inside a JavaScript string literal, so quotes or line
            // breaks in it cannot end the single-quoted argument early. An InfoState value outside
            // the four cases runs no script.
            string text = HttpUtility.JavaScriptStringEncode(info);
            switch (state)
            {
                case InfoState.Info:
                    ExecuteJavascript("onShowInfo('" + text + "')");
                    break;
                case InfoState.Error:
                    ExecuteJavascript("onShowError('" + text + "')");
                    break;
                case InfoState.Success:
                    ExecuteJavascript("onShowSuccess('" + text + "')");
                    break;
                case InfoState.Warning:
                    ExecuteJavascript("onShowWarning('" + text + "')");
                    break;
            }
        }

        /// <summary>
        /// Returns PluginHandler's list of local plugins unchanged as a string; OpenPlugin parses
        /// the same list as a JSON array.
        /// </summary>
        private void GetLocalPlugin(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            e.SetReturnValue(CfrV8Value.CreateString(PluginHandler.GetLocalExistPlugins()));
        }

        /// <summary>
        /// 打开插件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenPlugin(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The first argument must be an object with BaseFile, SoftKey and Version fields,
            // which are copied into a SysPluginModel.
            var json = e.Arguments[0];

            SysPluginModel plugin = new SysPluginModel()
            {
                BaseFile = NanUIHelper.GetValue(json.GetValue("BaseFile")).ToString(),
                SoftKey = NanUIHelper.GetValue(json.GetValue("SoftKey")).ToString(),
                Version = NanUIHelper.GetValue(json.GetValue("Version")).ToString()
            };
            //是否有本地相关插件
            var localPlugins = PluginHandler.GetLocalExistPlugins();
            var lists= JsonObj.ParseArray(localPlugins);
            // Return codes: 1 means no local plugin has this softKey, 2 means it exists with
            // another version, and 0 means both key and version match. For example, with local
            // A/1.0, a request for A/1.0 gives 0, A/2.0 gives 2, and B gives 1.
            int isUpdate = 1;
            foreach (var m in lists)
            {
                var localPlugin = m as Dictionary<string,object>;
                if(MdConvert.ToString(localPlugin["softKey"], "").Equals(plugin.SoftKey))
                {
                    //相同插件
                    isUpdate = 2;
                    if (MdConvert.ToString(localPlugin["softVer"], "").Equals(plugin.Version))
                    {
                        isUpdate = 0;
                    }
                    //更新使用旧路径
                    plugin.SavePath = localPlugin["softPath"].ToString();
                    break;
                }
            }

            // The code is returned before the plugin is started, and only an exact match (0) opens
            // it here. Codes 1 and 2 leave installing or updating to the page.
            e.SetReturnValue(CfrV8Value.CreateInt(isUpdate));
            if (isUpdate == 0)
            {
                GlobalDelegate.Instance.OpenPlugin(plugin);
            }
        }

        /// <summary>
        /// NanUIData.GetPlugin builds the plugin model from the call's arguments, and
        /// GlobalDelegate carries out the download.
        /// </summary>
        private void downloadPlugin(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            SysPluginModel plugin = NanUIData.GetPlugin(e);
            GlobalDelegate.Instance.DownloadPlugin(plugin);
        }

        private void LocalPluginExists(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string softkey = NanUIHelper.GetValue(e.Arguments[0]).ToString();
            // The delegate returns two entries. The first is turned into a string and then an
            // integer, and the second is passed through as a string, giving the page [number,
            // text].
            var localPlugin = GlobalDelegate.Instance.LocalPluginExists(softkey);
            CfrV8Value result = CfrV8Value.CreateArray(2);
            result.SetValue(0, CfrV8Value.CreateInt((localPlugin[0] + "").ToInt32(0)));
            result.SetValue(1, CfrV8Value.CreateString(localPlugin[1]));
            e.SetReturnValue(result);
        }

        /// <summary>
        /// 打开本地插件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenLocalPlugin(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string path = NanUIHelper.GetValue(e.Arguments[0]).ToString("");
            CfrV8Value result = CfrV8Value.CreateArray(2);
            // A '|' separates an executable from its arguments. "C:\x\a.exe|-s" runs a.exe with
            // "-s", and for "a|b|c" only "b" is passed, because later parts are dropped.
            if (path.Contains("|"))
            {
                var arrs = path.Split('|');
                string p = arrs[0];
                string arg = arrs[1];
                // Both branches return [1, ""] when the target exists, or [0, message] when it
                // does not exist or has been deleted.
                if (File.Exists(p))
                {
                    AppUtility.OpenExe(p, arg);
                    result.SetValue(0, CfrV8Value.CreateInt(1));
                    result.SetValue(1, CfrV8Value.CreateString(""));
                }
                else
                {
                    result.SetValue(0, CfrV8Value.CreateInt(0));
                    result.SetValue(1, CfrV8Value.CreateString("文件不存在或已被删除."));
                }
            }
            else
            {
                // A path without '|' is opened through AppUtility.OpenFile rather than started as
                // a program with arguments.
                if (File.Exists(path))
                {
                    AppUtility.OpenFile(path);
                    result.SetValue(0, CfrV8Value.CreateInt(1));
                    result.SetValue(1, CfrV8Value.CreateString(""));
                }
                else
                {
                    result.SetValue(0, CfrV8Value.CreateInt(0));
                    result.SetValue(1, CfrV8Value.CreateString("文件不存在或已被删除."));
                }
            }
            e.SetReturnValue(result);
        }






        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit Dispose, not during
            // finalization. The base class then releases the window and browser.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseNanUI));
            SuspendLayout();

            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BorderSize = 0;
            ChromiumWebBrowser.RegisterExtension(new Chromium.Extension("Chromium.Framework", Resources.Framework));
            ClientSize = new System.Drawing.Size(284, 261);
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            Location = new System.Drawing.Point(0, 0);
            Name = "BaseNanUI";
            SplashBackColor = System.Drawing.Color.White;
            SplashImageLayout = System.Windows.Forms.ImageLayout.Center;
            Text = "BaseNanUI";
            ResumeLayout(false);
        }
        

        #endregion
        /// <summary>
        /// Chooses which page function ShowInfo calls: onShowInfo, onShowError, onShowSuccess or
        /// onShowWarning.
        /// </summary>
        public enum InfoState
        {
            Info = 0,
            Error = 1,
            Success = 2,
            Warning = 3
        }
    }
}
