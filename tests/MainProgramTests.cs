/*
 * Runs the program's login and main windows inside the test process against a local Server, and
 * starts separate copies of the program where a test needs one to exit or to act as a LAN host.
 * MainSession is shared by every test in the MainProgram collection. It copies the server's data,
 * points the program's proxy at that server, and signs in only on the first EnsureMain, so later
 * tests reuse one main window. Tests talk to pages through PageConsole and to child processes
 * through standard input and output. Dispose undoes the windows, event handlers, static fields,
 * variables, data folder and server state the run changed.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BaseControl;
using BaseData;
using BaseUI;
using BaseUI.Forms;
using BaseUI.UIHandler;
using evtafen;
using evtafen.Forms;
using IMSdk;
using Microsoft.Win32;
using NetDimension.NanUI;
using Starksoft.Aspen.Proxy;
using StubServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit gives every test class marked Collection("MainProgram") the same MainSession and runs
    /// those tests one after another.
    /// </summary>
    [CollectionDefinition("MainProgram")]
    public class MainProgramCollection : ICollectionFixture<MainSession>
    {
    }

    /// <summary>
    /// One run of the main program for the main-program tests: the stand-in server (a copy of its
    /// data), the program's own proxy setting pointed at it, and, once a test asks, zhangwei signed
    /// in through the login window and the main window loaded. On Dispose the windows go, the
    /// handlers the main window hung on shared events are taken off, and the data folder, proxy,
    /// token and current user are put back.
    /// </summary>
    public sealed class MainSession : IDisposable
    {
        /// <summary>
        /// The per-user data folder the program writes to. Dispose puts it back as it was found.
        /// </summary>
        public static readonly string DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "evtafen");
        /// <summary>
        /// The folder holding the test assembly, which is also where StartProgram finds the
        /// program.
        /// </summary>
        public static readonly string BinDir = Path.GetDirectoryName(typeof(MainSession).Assembly.Location);
        public readonly string Temp = Path.Combine(Path.GetTempPath(), "maintests-" + Guid.NewGuid().ToString("N"));
        public readonly Server Server;
        public Main Main;
        /// <summary>
        /// Every entry in DataDir at start. Dispose deletes anything that is not in this set.
        /// </summary>
        private readonly HashSet<string> before;
        /// <summary>
        /// The bytes of every .json and .txt file at start, written back in Dispose so settings the
        /// tests change return to their old values.
        /// </summary>
        private readonly Dictionary<string, byte[]> files;
        /// <summary>
        /// Field initializers run before the constructor body, so these captures see the values
        /// from before the proxy setting below.
        /// </summary>
        private readonly ProxyClass proxy = WebAPI.CurrProxyClass;
        private readonly string token = WebAPI.ValidateHead;
        private readonly UserModel user = GlobalUser.UserInfo;
        private readonly Form mainFrom = SingleForm.MainFrom;
        /// <summary>
        /// The forms open before the session, which Dispose leaves alone.
        /// </summary>
        private readonly List<Form> forms = Ui.Invoke(() => Application.OpenForms.Cast<Form>().ToList());
        /// <summary>
        /// TimerHelper's private static serverTime field, read through reflection and restored
        /// after the main window's clock has run.
        /// </summary>
        private static readonly FieldInfo clock = typeof(TimerHelper).GetField("serverTime", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly object serverTime = clock.GetValue(null);
        private static readonly FieldInfo linkMain = typeof(ProtocolClientHandler).GetField("mainUI", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Holds the link handler's window from before EnsureMain cleared it.
        /// </summary>
        private object linkWindow;
        private static readonly string[] variables = { "IPMSG_BINDIP", "IPMSG_BROADCAST", "IPMSG_PORT", "IMSDK_SERVER" };
        private readonly string[] values = variables.Select(Environment.GetEnvironmentVariable).ToArray();

        public MainSession()
        {
            Directory.CreateDirectory(DataDir);
            before = new HashSet<string>(Directory.GetFileSystemEntries(DataDir, "*", SearchOption.AllDirectories));
            // Saves the content of the .json and .txt files in the snapshot; the method group
            // reads each one.
            files = before.Where(f => f.EndsWith(".json") || f.EndsWith(".txt")).ToDictionary(f => f, File.ReadAllBytes);
            string src = Path.Combine(BinDir, "..", "stubs", "Server", "data");
            // Paths containing "store" are skipped, so the server's store starts empty; Store
            // builds paths into it.
            foreach (string file in Directory.GetFiles(src, "*", SearchOption.AllDirectories).Where(f => !f.Contains("store")))
            {
                // Cutting the source root and one separator keeps the relative path under
                // Temp/data.
                string to = Path.Combine(Temp, "data", file.Substring(src.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            // Port 0 is passed here, and the port in use is read back through Server.Port.
            Server = new Server(0, Path.Combine(Temp, "data"));
            Server.Start();
            // The login's LAN client stays on loopback.
            Environment.SetEnvironmentVariable("IPMSG_BINDIP", "127.0.0.2");
            Environment.SetEnvironmentVariable("IPMSG_BROADCAST", "127.255.255.255");
            TcpListener free = new TcpListener(System.Net.IPAddress.Parse("127.0.0.2"), 0);
            free.Start();
            Environment.SetEnvironmentVariable("IPMSG_PORT", ((System.Net.IPEndPoint)free.LocalEndpoint).Port.ToString());
            free.Stop();
            // The IM module reaches the server's IM service.
            Environment.SetEnvironmentVariable("IMSDK_SERVER", "127.0.0.1:" + Server.Port);
            // An Http proxy at the server's port routes the program's web calls to the server;
            // SetWebAPIProxy applies the saved setting.
            SysConfig.SaveSysConfig(new SysConfigModel { Proxytype = ProxyType.Http, ProxyAddress = "127.0.0.1:" + Server.Port });
            AppUtility.SetWebAPIProxy();
        }

        public string Store(params string[] path)
        {
            // For example, Store("heartbeat", "10001.txt") gives
            // Temp/data/store/heartbeat/10001.txt.
            return Path.Combine(new[] { Temp, "data", "store" }.Concat(path).ToArray());
        }

        /// <summary>
        /// A new login window, once its page has the account list.
        /// </summary>
        public Login OpenLogin()
        {
            // Clearing first ensures the wait below matches this window's list line and not one
            // from an earlier window.
            PageConsole.Clear();
            Login login = Ui.Show(() => new Login());
            Assert.NotNull(PageConsole.WaitFor(l => l.StartsWith("js[Login] loadUserListAndConfig("), 10000));
            return login;
        }

        /// <summary>
        /// Calls the page function and returns what it hands the callback fn:name.
        /// </summary>
        public static string CallBack(string line, string name)
        {
            PageConsole.Call(line);
            // Callback results appear as lines "fn:name(...)". The 15 s allows for sign-ins that
            // go through the server.
            return PageConsole.WaitFor(l => l.StartsWith("fn:" + name + "("), 15000);
        }

        /// <summary>
        /// The first page line since the last Clear that starts with start; fails after timeoutMs.
        /// </summary>
        public static string Wait(string start, int timeoutMs = 10000)
        {
            string line = PageConsole.WaitFor(l => l.StartsWith(start), timeoutMs);
            Assert.True(line != null, "no line " + start);
            return line;
        }

        /// <summary>
        /// The main window as Program opens it after the login window (zhangwei, remembered, auto
        /// login), with the window size, the ball's place and the model folder of an earlier run, once
        /// it is signed in to the IM service.
        /// </summary>
        public Main EnsureMain()
        {
            // Only the first call signs in; later calls return the same window.
            if (Main == null)
            {
                Login login = OpenLogin();
                // Signs account 10001 in through the page's own call. On success the login window
                // disposes itself, which the next line checks.
                CallBack("Login.showMain(0,\"zhangwei\",\"zw123456\",\"1\",\"1\",0,\"\",fn:signin)", "signin");
                Assert.True(Ui.Invoke(() => login.IsDisposed));
                // These act as the settings of an earlier run: width 1010 and the ball at 30,40,
                // both checked by later tests.
                GlobalUser.userConfig.MainFormSize = "1010,700";
                GlobalUser.userConfig.FloatFrmLocation = "30,40";
                GlobalUser.userConfig.ModelPath = Temp + Path.DirectorySeparatorChar;
                // The link handler keeps the first main window it saw; this run's is the one.
                linkWindow = linkMain.GetValue(null);
                // The link handler keeps the first main window it sees, so it is cleared here to
                // take this run's window, and restored in Dispose.
                linkMain.SetValue(null, null);
                Main = Ui.Show(() => new Main());
                // Waits in turn for the main page load, the FrmNoResize blank page and
                // onSwitchOnlineState(1), up to 20 s each.
                Assert.NotNull(PageConsole.WaitFor(l => l.StartsWith("load[Main] http://"), 20000));
                Assert.NotNull(PageConsole.WaitFor(l => l == "load[FrmNoResize] about:blank", 20000));
                // Signed in to the IM service too.
                Assert.NotNull(PageConsole.WaitFor(l => l == "js[Main] onSwitchOnlineState(1)", 20000));
            }
            return Main;
        }

        public void Dispose()
        {
            // The proxy stops and the IM service is logged out before any window goes.
            ProxyServerHandler.StopProxy();
            CYDEVEX.CYDEVEXCall.instance.LogOutCYDEVEX();
            if (Main != null)
            {
                // Every window the program opened goes, so none is left for Application.Exit elsewhere.
                Ui.Invoke(() =>
                {
                    NotifyUtility.Hide();
                    // Except(forms) spares the forms from before the session. The ball and the two
                    // DefaultLoadForm forms are named outright, so they are closed as well.
                    Application.OpenForms.Cast<Form>().Except(forms).Concat(new Form[] { BallForm.Instance, DefaultLoadForm.Instance.floatingFrm, DefaultLoadForm.Instance.ltFrm }).ToList().ForEach(f =>
                    {
                        // Closing first lets single-window forms (SysSetting) forget theirs.
                        f.Close();
                        f.Dispose();
                    });
                    // Runs inside Ui.Invoke, on the thread that owns the message queues.
                    StopClock();
                });
                clock.SetValue(null, serverTime);
                linkMain.SetValue(null, linkWindow);
                // GlobalDelegate and MessageHelper hold instance events; FileDownloadQueue and
                // SysSetting hold static ones, so no owner is passed for them.
                Unhook(GlobalDelegate.Instance, typeof(GlobalDelegate));
                Unhook(MessageHelper.Instance, typeof(MessageHelper));
                Unhook(null, typeof(FileDownloadQueue));
                Unhook(null, typeof(SysSetting));
            }
            for (int i = 0; i < variables.Length; i++)
            {
                Environment.SetEnvironmentVariable(variables[i], values[i]);
            }
            SingleForm.MainFrom = mainFrom;
            WebAPI.CurrProxyClass = proxy;
            WebAPI.ValidateHead = token;
            if (user != null) GlobalUser.InitializeGlobalUser(user);
            // Longer paths go first, so children are removed before parents. The Exists checks
            // skip entries already gone with a parent.
            foreach (string entry in Directory.GetFileSystemEntries(DataDir, "*", SearchOption.AllDirectories).Where(e => !before.Contains(e)).OrderByDescending(e => e.Length))
            {
                if (Directory.Exists(entry)) Directory.Delete(entry, true);
                else if (File.Exists(entry)) File.Delete(entry);
            }
            foreach (var file in files) File.WriteAllBytes(file.Key, file.Value);
            // The server serves from Temp/data, so it stops before Temp is deleted.
            Server.Stop();
            Directory.Delete(Temp, true);
        }

        /// <summary>
        /// Stops the server clock's timer the main window started (TimerHelper keeps no handle to
        /// it); under Mono's X11 driver the running WinForms timers sit in the message queues.
        /// </summary>
        private static void StopClock()
        {
            Type x11 = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            // The type and field lookups return null off the X11 driver. queues is then null, the
            // loop runs over an empty array, and nothing is stopped.
            Hashtable queues = x11?.GetField("MessageQueues", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as Hashtable;
            foreach (object queue in queues?.Values ?? new object[0])
            {
                ArrayList timers = (ArrayList)queue.GetType().GetField("timer_list", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(queue);
                // Walks a copy of the list, so stopping a timer cannot disturb the iteration.
                foreach (System.Windows.Forms.Timer timer in timers.ToArray())
                {
                    // Reads the Tick event's backing field. Only timers with a handler declared in
                    // TimerHelper are stopped; other timers keep running.
                    EventHandler tick = (EventHandler)typeof(System.Windows.Forms.Timer).GetField("Tick", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(timer);
                    if (tick != null && tick.GetInvocationList().Any(h => h.Method.DeclaringType == typeof(TimerHelper))) timer.Stop();
                }
            }
        }

        /// <summary>
        /// Takes the handlers of the main window (and of what it made) off the events of owner.
        /// </summary>
        private void Unhook(object owner, Type type)
        {
            // Non-public fields of delegate type are the backing stores of the type's events.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
            {
                // A static field is read and written with a null target; an instance field uses
                // owner.
                object holder = field.IsStatic ? null : owner;
                Delegate handlers = (Delegate)field.GetValue(holder);
                foreach (Delegate h in handlers?.GetInvocationList() ?? new Delegate[0])
                {
                    // A handler goes when its target is the Main window, a MainEvents object, or
                    // an object of a type declared inside Main.
                    if (h.Target == Main || h.Target is MainEvents || h.Target?.GetType().DeclaringType == typeof(Main))
                    {
                        // Delegate.Remove returns a new delegate, or null when the last handler
                        // goes. The result is written back below.
                        handlers = Delegate.Remove(handlers, h);
                    }
                }
                field.SetValue(holder, handlers);
            }
        }
    }

    /// <summary>
    /// The main program's jobs (issue 11): sign-in, proxy settings, auto-login, links, the main
    /// window's services, closing.
    /// </summary>
    [Collection("MainProgram")]
    public class MainProgramTests
    {
        private readonly MainSession session;

        public MainProgramTests(MainSession session)
        {
            this.session = session;
        }

        [Fact]
        public void SignInOpensTheMainWindowAndRefusesWrongPasswordsAndPrivateStations()
        {
            session.EnsureMain();
            // The width comes from MainFormSize set in EnsureMain.
            Assert.Equal(1010, session.Main.Width);
            Login login = session.OpenLogin();
            Assert.Contains("\"LoginName\":\"zhangwei\"", PageConsole.Lines.First(l => l.StartsWith("js[Login] loadUserListAndConfig(")));
            // A wrong password makes the page's callback receive an error text instead of signing
            // in.
            Assert.Equal("fn:bad(\"用户名或密码错误\")", MainSession.CallBack("Login.showMain(0,\"zhangwei\",\"nope\",\"0\",\"0\",0,\"\",fn:bad)", "bad"));
            // A station out of reach: the failure comes back to the page as a message.
            ProxyClass proxy = WebAPI.CurrProxyClass;
            string off = MainSession.CallBack("Login.showMain(0,\"lina\",\"ln123456\",\"0\",\"0\",1,\"127.0.0.1:1\",fn:off)", "off");
            WebAPI.CurrProxyClass = proxy;
            // Any non-empty message passes, since the failure text depends on the connection
            // error.
            Assert.Matches("^fn:off\\(\".+\"\\)$", off);
            // Account 10001 signing in with the server's own port as station is refused with a
            // message, and the client type stays Client.
            Assert.Equal("fn:st(\"工作站只允许企业用户使用！\")", MainSession.CallBack("Login.showMain(0,\"zhangwei\",\"zw123456\",\"0\",\"0\",1,\"127.0.0.1:" + session.Server.Port + "\",fn:st)", "st"));
            Assert.Equal(ClientType.Client, SysConfig.GetSysConfig().clientType);
            // getStationAddress returns the saved StationAddress in encrypted form, as a JSON
            // string.
            Assert.Equal("\"" + IpAddressHandler.EncryptIP(SysConfig.GetSysConfig().StationAddress) + "\"", PageConsole.Call("Login.getStationAddress()"));

            // The global user is saved before getPwd and set again after it.
            UserModel user = GlobalUser.UserInfo;
            Assert.Equal("\"zw123456\"", PageConsole.Call("Login.getPwd(\"md10001\",10001)"));
            GlobalUser.InitializeGlobalUser(user);
            // The account record is saved so it can be added back after delUser removes it.
            LoginUserModel record = LoginUser.GetLoggUser(10001);
            PageConsole.Call("Login.delUser(10001)");
            Assert.Null(LoginUser.GetLoggUser(10001));
            LoginUser.AddLoggUser(record);

            string cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Net Dimension Studio", "NanUI", Application.ProductName, "Cache");
            // Creating the cache folder makes its removal observable.
            Directory.CreateDirectory(cache);
            PageConsole.Call("Login.clearCache()");
            // Program's private static ClearCache runs after the page call. The folder must then
            // be gone and the ClearCache setting reset to false.
            typeof(BaseUI.Main).Assembly.GetType("BaseUI.Program").GetMethod("ClearCache", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Assert.False(Directory.Exists(cache));
            Assert.False(SysConfig.GetSysConfig().ClearCache);
            Ui.Invoke(() => login.Dispose());
        }

        [Fact]
        public void ProxySettingsAreSavedAndTestedFromTheLoginWindow()
        {
            Login login = session.OpenLogin();
            PageConsole.Call("Login.openSetting()");
            Assert.NotNull(PageConsole.WaitFor(l => l.StartsWith("js[ProxySet] loadProxy({"), 5000));
            // A "socks" type is refused with a reply other than undefined. Type "1" is accepted
            // and saved as Http, as the next lines check.
            Assert.NotEqual("undefined", PageConsole.Call("ProxySet.saveProxy(\"socks\",\"127.0.0.1\",\"1\")"));
            PageConsole.Clear();
            Assert.Equal("undefined", PageConsole.Call("ProxySet.saveProxy(\"1\",\"127.0.0.1\",\"" + session.Server.Port + "\")"));
            Assert.Equal("127.0.0.1:" + session.Server.Port, SysConfig.GetSysConfig().ProxyAddress);
            Assert.Equal(ProxyType.Http, SysConfig.GetSysConfig().Proxytype);
            // A successful save reloads the login page's account list.
            Assert.NotNull(PageConsole.WaitFor(l => l.StartsWith("js[Login] loadUserListAndConfig("), 5000));
            // testProxy hands its callback an empty string on success and a message when the port
            // is unreachable.
            Assert.Equal("fn:ok(\"\")", MainSession.CallBack("ProxySet.testProxy(fn:ok,\"1\",\"127.0.0.1\",\"" + session.Server.Port + "\")", "ok"));
            Assert.Equal("fn:shut(\"代理测试失败！\")", MainSession.CallBack("ProxySet.testProxy(fn:shut,\"1\",\"127.0.0.1\",\"1\")", "shut"));
            PageConsole.Call("ProxySet.explain()");
            Assert.NotNull(PageConsole.WaitFor(l => l == "load[PropxySetDesc] http://mdbox.web/Web/open-iframe.html", 5000));
            Ui.Invoke(() => login.Hide());
        }

        [Fact]
        public void ARememberedAccountWithAutoLoginSignsInByItself()
        {
            session.EnsureMain();
            Login login = session.OpenLogin();
            // For a remembered account with auto-login, the page gets logInAuto with the id,
            // account and password.
            Assert.NotNull(PageConsole.WaitFor(l => l == "js[Login] logInAuto('10001','zhangwei','zw123456')", 5000));
            Ui.Invoke(() => login.Dispose());
            LoginUser.UpdateLogUser(10001, "RememberPassword", false);
            login = session.OpenLogin();
            // The setting is restored at once; the check below only reads PageConsole.Lines from
            // the window already opened.
            LoginUser.UpdateLogUser(10001, "RememberPassword", true);
            Assert.DoesNotContain(PageConsole.Lines, l => l.Contains("logInAuto"));
            Ui.Invoke(() => login.Dispose());
        }

        [Fact]
        public void ALinkSignsInByTokenOrGoesThroughThePipeToTheRunningAccount()
        {
            session.EnsureMain();
            string token = WebAPI.ValidateHead, msg = "";
            // An unknown token fails with a message. Restoring the real token signs user 10001 in
            // again.
            WebAPI.ValidateHead = "no-such-token";
            Assert.False(LoginHandler.Instance.SetProtocolAutoLogin(ref msg));
            Assert.Equal("登录已失效，请重新登录", msg);
            WebAPI.ValidateHead = token;
            Assert.True(LoginHandler.Instance.SetProtocolAutoLogin(ref msg));
            Assert.Equal(10001, GlobalUser.UserInfo.UserID);

            PageConsole.Clear();
            // A link for the user already signed in is not a new login: IsCanLogin returns false
            // and the page gets onProtocolMsg(2,7). A link for user 10003 allows a login.
            Assert.False(ProtocolClientHandler.IsCanLogin("md://message/?action=talk&compid=7&userid=10001&token=x"));
            Assert.NotNull(PageConsole.WaitFor(l => l == "js[Main] onProtocolMsg(2,7)", 5000));
            Assert.True(ProtocolClientHandler.IsCanLogin("md://message/?action=talk&compid=7&userid=10003"));

            // Two accounts run: the chooser lists both and the link goes to the one clicked.
            List<LoginUserModel> list = LoginUser.GetLoggUserList();
            LoginUser.AddLoggUser(new LoginUserModel { UserID = 10002, Mdt = "md10002", RealName = "李娜" });
            // Holding the mutex named MutexBefore plus 10002 makes account 10002 count as running,
            // so the program sees two accounts.
            using (Mutex running = new Mutex(true, GlobalUser.MutexBefore + 10002))
            {
                int rows = 0;
                Assert.False(Ui.Invoke(() =>
                {
                    // The chooser appears during the IsCanLogin call below, so a UI timer started
                    // first polls every 200 ms, counts its rows and clicks the row for 10001
                    // through Control.OnClick.
                    System.Windows.Forms.Timer pick = new System.Windows.Forms.Timer { Interval = 200 };
                    pick.Tick += (s, e) =>
                    {
                        SelLoginUser sel = Application.OpenForms.OfType<SelLoginUser>().FirstOrDefault();
                        if (sel == null) return;
                        pick.Dispose();
                        rows = sel.Controls.Count;
                        Control row = sel.Controls.Cast<evtafen.Controls.ucUserInfo>().First(r => r.UserModel.UserID == 10001);
                        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(row, new object[] { EventArgs.Empty });
                    };
                    pick.Start();
                    return ProtocolClientHandler.IsCanLogin("md://message/?action=resource&compid=8");
                }));
                // One row for each running account.
                Assert.Equal(2, rows);
                string error = "";
                // A local sign-in of 10002 is refused with a message while its mutex is held.
                Assert.False(LoginHandler.Instance.LoginLocal(new UserModel { UserID = 10002, Mdt = "md10002" }, false, ClientType.Client, "", "lina", "", false, ref error));
                Assert.Equal("该账号已经登录！", error);
            }
            // After the click the link reaches the page as onProtocolMsg(1,8).
            Assert.NotNull(PageConsole.WaitFor(l => l == "js[Main] onProtocolMsg(1,8)", 5000));
            LoginUser.DelLoggUser(10002);
            LoginUser.AddLoggUser(list.First(u => u.UserID == 10001));
        }

        [Fact]
        public void ReceivedMessagesReachThePagesAndOwnOrNonChatOnesRaiseNoAlert()
        {
            Main main = session.EnsureMain();
            bool voice = GlobalUser.userConfig.Voice, shake = GlobalUser.userConfig.Shake;
            // Voice is off and Shake is on for the test; finally restores both.
            GlobalUser.userConfig.Voice = false;
            GlobalUser.userConfig.Shake = true;
            try
            {
                // What the IM module hands the program's message handler, as its SDK raises it.
                Func<string, string, int, string, string> receive = (from, to, session, content) =>
                {
                    // A unique msgId lets the wait match this message's line alone; it returns
                    // null after 3 s.
                    string id = Guid.NewGuid().ToString("N");
                    PageConsole.Clear();
                    // Calls the SDK's receive callback directly with the built message.
                    CYDEVEX.CYDEVEXCall.instance.instantmsgInterface.onReceiveInstanceTextMessage(new CYDEVEXDemo_CSharp.ECMessage
                    {
                        sender = from, receiver = to, sessionType = session, msgId = id, dateCreated = "1765000000000",
                        msgContent = Encoding.UTF8.GetBytes(content), userData = Encoding.UTF8.GetBytes("1")
                    });
                    return PageConsole.WaitFor(l => l.StartsWith("js[Main] onTaskTransfer('Session_ReceiveMsg'") && l.Contains(id), 3000);
                };
                // Own messages and other kinds than chat are shown, unselected;
                // a plain chat from someone else would alert through user32, which Mono lacks.
                Assert.EndsWith(",0]')", receive("10001", "10002", 0, "[0,[[1,\"hi\"]]]"));
                Assert.EndsWith(",0]')", receive("10002", "10001", 0, "[1,[[1,\"card\"]]]"));
                // A shake is shown selected; text that is not an array is a server push, not a message.
                Assert.EndsWith(",1]')", receive("10002", "10001", 0, "[0,[[99]]]"));
                // Content that is a JSON object, not an array, yields no Session_ReceiveMsg line.
                Assert.Null(receive("system", "10001", 0, "{\"MT\":\"9\",\"CT\":\"{}\"}"));
            }
            finally
            {
                GlobalUser.userConfig.Voice = voice;
                GlobalUser.userConfig.Shake = shake;
            }
        }

        [Fact]
        public void TheMainWindowRunsItsMenuTrayBallAndRecords()
        {
            Main main = session.EnsureMain();
            PageConsole.Clear();
            // The main window's private _cxtMenu field.
            ContextMenuUtility menu = (ContextMenuUtility)typeof(Main).GetField("_cxtMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
            // ShowMenu with 1 shows the menu and sets IsCheck; a click on an item opens its tab;
            // ShowMenu with 0 clears IsCheck.
            PageConsole.Call("Main.ShowMenu(40,1)");
            Assert.True(menu.IsCheck && Ui.Invoke(() => menu.contextMenu.Visible));
            Ui.Invoke(() => menu.contextMenu.Items.Cast<ToolStripItem>().First(i => i.Text == "资源库").PerformClick());
            Assert.NotNull(PageConsole.WaitFor(l => l == "js[Main] onOpenTab('resource')", 3000));
            PageConsole.Call("Main.ShowMenu(40,0)");
            Assert.False(menu.IsCheck);

            // NotifyUtility's private static notify field. The empty text in the expected list is
            // the separator, and item 1 opens the global settings.
            NotifyIcon tray = (NotifyIcon)typeof(NotifyUtility).GetField("notify", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(new[] { "打开主界面", "设置", "", "退出程序" }, Ui.Invoke(() => tray.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
            Ui.Invoke(() => tray.ContextMenuStrip.Items[1].PerformClick());
            Assert.NotNull(PageConsole.WaitFor(l => l == "js[Main] onOpenGlobalSet()", 3000));

            // The ball: the page's counters become its badges; hovering shows the panel beside it,
            // and the panel goes when the page says the mouse left it.
            PageConsole.Call("Main.ShowMsgCounter(3)");
            PageConsole.Call("Main.ShowQuestionCounter(2)");
            BallForm ball = BallForm.Instance;
            // The badges take the page's counters. The place 30,40 comes from FloatFrmLocation set
            // in EnsureMain.
            Assert.Equal(new[] { 3, 2, 30, 40 }, new[] { ball.CommMsgCount, ball.QuestionMsgCount, ball.Left, ball.Top });
            Form panel = DefaultLoadForm.Instance.floatingFrm;
            // OnMouseEnter is invoked through reflection, since no real mouse is there.
            Ui.Invoke(() => typeof(BallForm).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ball, new object[] { EventArgs.Empty }));
            Assert.True(Ui.Invoke(() => panel.Visible));
            Assert.NotNull(PageConsole.WaitFor(l => l.StartsWith("load[FloatingWindow] "), 3000));
            PageConsole.Call("FloatingWindow.MouseState(1)");
            PageConsole.Call("FloatingWindow.MouseState(0)");
            // Gives the panel 800 ms to hide after the page reports the mouse left.
            Thread.Sleep(800);
            Assert.False(Ui.Invoke(() => panel.Visible));

            PageConsole.Call("Main.AddSearchRecord(2,77)");
            // The record comes back as JSON inside a string, so its quotes are escaped.
            Assert.Contains("\\\"SearchId\\\":77", PageConsole.Call("Main.GetSearchRecord()"));
            // The VIP call for another user's id leaves the signed-in user's CompVipState at 0.
            // The call for 10001 sets it and sends UpdateUserInfo to the page.
            PageConsole.Call("Main.SaveUserVip(10002,1,1)");
            Assert.Equal(0, GlobalUser.UserInfo.CompVipState);
            PageConsole.Call("Main.SaveUserVip(10001,1,1)");
            Assert.Equal(1, GlobalUser.UserInfo.CompVipState);
            Assert.NotNull(PageConsole.WaitFor(l => l.StartsWith("js[Main] onTaskTransfer('UpdateUserInfo','{\"UserID\":10001"), 3000));
            GlobalUser.UserInfo.VipState = GlobalUser.UserInfo.CompVipState = 0;
        }

        [Fact]
        public void AWorkstationStartsItsProxyAndPassesALanClientsRequests()
        {
            session.EnsureMain();
            // Connections of an earlier run keep the port busy for a while (TIME_WAIT).
            string owner = "";
            // Waits up to 90 s for the port to free up; owner receives the name of whatever holds
            // it.
            SpinWait.SpinUntil(() => !IpAddressHandler.IsUseProxyPort(ref owner), 90000);
            // Where the port is taken the page's call asks in a message box; closed here, it stays unanswered.
            System.Windows.Forms.Timer closer = Ui.AnswerMessageBoxes(box => box.Close());
            string reply = PageConsole.Call("Main.GetStationConfig()");
            Ui.Invoke(() => closer.Dispose());
            // The first call starts the proxy and returns state 0 with one address ending in
            // ProxyPort. A second call, with the proxy running, returns an empty list.
            Assert.StartsWith("[0,[\"", reply);
            Assert.EndsWith(":" + IpAddressHandler.ProxyPort + "\"]", reply);
            Assert.True(ProxyServerHandler.IsStartProxy);
            Assert.Equal("[0,[],\"\"]", PageConsole.Call("Main.GetStationConfig()"));

            // A LAN client whose station is this machine: its requests go through the proxy here,
            // tunnelled or plain; a target out of reach gets a 502.
            using (TcpClient lan = new HttpProxyClient("127.0.0.1", IpAddressHandler.ProxyPort).CreateConnection("api50.partscloud.example", 80))
            {
                Assert.Contains("\"State\":\"1\"", Get(lan.GetStream(), "/api/v1/Time/ServerTime"));
            }
            using (TcpClient lan = new TcpClient("127.0.0.1", IpAddressHandler.ProxyPort))
            {
                Assert.Contains("\"State\":\"1\"", Get(lan.GetStream(), "http://api50.partscloud.example/api/v1/Web/WebMainVer"));
            }
            ProxyClass upstream = WebAPI.CurrProxyClass;
            // With no upstream proxy, the workstation connects directly. A CONNECT to port 1 finds
            // nothing listening and gets 502 as its first line.
            WebAPI.CurrProxyClass = null;
            try
            {
                using (TcpClient lan = new TcpClient("127.0.0.1", IpAddressHandler.ProxyPort))
                {
                    byte[] connect = Encoding.ASCII.GetBytes("CONNECT 127.0.0.1:1 HTTP/1.1\r\nHost: 127.0.0.1:1\r\n\r\n");
                    lan.GetStream().Write(connect, 0, connect.Length);
                    Assert.StartsWith("HTTP/1.1 502", new StreamReader(lan.GetStream()).ReadLine());
                }
            }
            finally
            {
                WebAPI.CurrProxyClass = upstream;
            }
            // StartWorkStation takes the address in encrypted form and saves it decrypted as
            // StationAddress.
            PageConsole.Call("Main.StartWorkStation(\"" + IpAddressHandler.EncryptIP("192.0.2.7:8866") + "\")");
            Assert.Equal("192.0.2.7:8866", SysConfig.GetSysConfig().StationAddress);
        }

        private static string Get(NetworkStream stream, string target)
        {
            // Connection: close makes the server end the stream, so ReadToEnd returns.
            byte[] request = Encoding.ASCII.GetBytes("GET " + target + " HTTP/1.1\r\nHost: api50.partscloud.example\r\nConnection: close\r\n\r\n");
            stream.Write(request, 0, request.Length);
            return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
        }

        [Fact]
        public void RegistryCheckTellsWhetherTheLinkProtocolPointsHereAndHeartbeatsNeedTheIdleTime()
        {
            session.EnsureMain();
            // Records whether the key existed, so the cleanup below either restores the old
            // command or removes the whole tree.
            bool hadKey = Registry.ClassesRoot.OpenSubKey("md") != null;
            RegistryKey command = Registry.ClassesRoot.CreateSubKey(@"md\shell\open\command");
            object old = command.GetValue("");
            Registry.ClassesRoot.CreateSubKey("md").SetValue("URL Protocol", "");
            // A command pointing at this program's startup path makes RepairRegNotify return "0";
            // any other path returns "1".
            command.SetValue("", "\"" + AppUtility.StartupPath + "evtafen.exe\" \"%1\"");
            Assert.Equal("0", PageConsole.Call("Main.RepairRegNotify()"));
            command.SetValue("", "\"C:\\other\\evtafen.exe\" \"%1\"");
            Assert.Equal("1", PageConsole.Call("Main.RepairRegNotify()"));
            if (hadKey) command.SetValue("", old ?? "");
            else Registry.ClassesRoot.DeleteSubKeyTree("md");

            // The heartbeat needs the idle time from user32: where that can't be read (Mono), no
            // beat is sent, online or not.
            Assert.ThrowsAny<Exception>(() => Win32.GetLastInputTime());
            bool online = GlobalUser.IsOnline;
            GlobalUser.IsOnline = true;
            // With IsOnline forced true, no heartbeat file may appear in the server's store within
            // 1.5 s.
            HeartBeatHandler.StartHeartBeat();
            Thread.Sleep(1500);
            GlobalUser.IsOnline = online;
            Assert.False(File.Exists(session.Store("heartbeat", "10001.txt")));
        }

        [Fact]
        public void CloseHidesOrExitsAsSetAndTheNextStartRestoresWhatExitSaved()
        {
            Main main = session.EnsureMain();
            // With Exittype MinSize, closeWindow hides the window, and ShowMainFrm shows it again.
            GlobalUser.userConfig.Exittype = ExitType.MinSize;
            PageConsole.Call("Main.closeWindow()");
            Assert.False(Ui.Invoke(() => main.Visible));
            Ui.Invoke(() => SingleForm.ShowMainFrm());
            Assert.True(Ui.Invoke(() => main.Visible));

            // exitSys in a program started as the user starts it: it ends, saving the sizes and the
            // ball's place.
            string file = Path.Combine(MainSession.DataDir, "User", "10002", "UserConfig.json");
            RunAsLina((program, output) => program.StandardInput.WriteLine("Main.exitSys()"));
            string saved = File.ReadAllText(file);
            // exitSys saves the window size as two numbers, and Exittype as 2.
            Assert.Matches("\"MainFormSize\": \"\\d+,\\d+\"", saved);
            Assert.Contains("\"Exittype\": 2", saved);

            // The next start takes what was saved (set apart here); a login elsewhere ends it after
            // its warning, and it saves them again.
            string[] sizes = { "\"MainFormSize\": \"1100,720\"", "\"FloatFrmSize\": \"428,547\"", "\"FloatFrmLocation\": \"70,80\"" };
            foreach (string size in sizes)
            {
                // size.Split(':')[0] is the quoted key. For example, "MainFormSize": "1010,700"
                // becomes "MainFormSize": "1100,720".
                saved = Regex.Replace(saved, size.Split(':')[0] + ": \"[^\"]*\"", size);
            }
            File.WriteAllText(file, saved);
            RunAsLina((program, output) =>
            {
                // A second client signs account 10002 in with the program's own app key and token.
                // The program then shows KickOffMessage, and SelectedExitWay(0) makes it exit.
                ImClient elsewhere = new ImClient();
                elsewhere.Login(CYDEVEX.CYDEVEXCall.instance.configInfo.appKey, CYDEVEX.CYDEVEXCall.instance.configInfo.appToken, "10002", 1, "");
                WaitLine(output, "load[KickOffMessage] ");
                program.StandardInput.WriteLine("KickOffMessage.SelectedExitWay(0)");
                Assert.True(program.WaitForExit(20000));
                elsewhere.Logout();
            });
            saved = File.ReadAllText(file);
            // The set-apart values survive the exit, so the program loaded them at start and saved
            // them back.
            Assert.All(sizes, size => Assert.Contains(size, saved));
        }

        /// <summary>
        /// Starts evtafen.exe as the user starts it, signs lina in and, once her IM login is
        /// through, hands the program and its output lines to end; it must end within 20 s.
        /// </summary>
        private void RunAsLina(Action<Process, BlockingCollection<string>> end)
        {
            BlockingCollection<string> output = new BlockingCollection<string>();
            // IMSDK_SERVER points the child's IM module at the server.
            using (Process program = StartProgram(output, "IMSDK_SERVER=127.0.0.1:" + session.Server.Port))
            {
                try
                {
                    WaitLine(output, "js[Login] loadUserListAndConfig(");
                    program.StandardInput.WriteLine("Login.showMain(0,\"lina\",\"ln123456\",\"0\",\"0\",0,\"\",fn:cb)");
                    WaitLine(output, "js[Main] onSwitchOnlineState(1)");
                    end(program, output);
                    // Checked after end returns, so end needs no wait of its own.
                    Assert.True(program.WaitForExit(20000));
                }
                finally
                {
                    if (!program.HasExited) program.Kill();
                }
            }
        }

        /// <summary>
        /// Starts evtafen.exe as the user starts it, with the given "NAME=value" environment
        /// variables; its output lines go into output.
        /// </summary>
        internal static Process StartProgram(BlockingCollection<string> output, params string[] variables)
        {
            // The program runs under mono with its path quoted. UseShellExecute must be false for
            // the redirects and environment variables to apply.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(MainSession.BinDir, "evtafen.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = MainSession.BinDir
            };
            // MONO_IOMAP=all is always added; each entry is split at '=' into a name and a value.
            foreach (string variable in variables.Concat(new[] { "MONO_IOMAP=all" }))
            {
                info.EnvironmentVariables[variable.Split('=')[0]] = variable.Split('=')[1];
            }
            Process program = Process.Start(info);
            // A null Data marks the end of the stream and is stored as an empty line.
            program.OutputDataReceived += (s, e) => output.Add(e.Data ?? "");
            program.BeginOutputReadLine();
            return program;
        }

        internal static string WaitLine(BlockingCollection<string> output, string start)
        {
            // Waits up to 30 s for the next line that starts with start.
            return Next(output, l => l.StartsWith(start), 30000);
        }

        /// <summary>
        /// The next item that matches, dropping the others; fails when none comes for timeoutMs.
        /// </summary>
        internal static T Next<T>(BlockingCollection<T> items, Func<T, bool> match, int timeoutMs = 10000)
        {
            T item;
            // Each TryTake waits up to timeoutMs, so the timeout restarts after every item. Items
            // that don't match are consumed and lost.
            while (items.TryTake(out item, timeoutMs))
            {
                if (match(item))
                {
                    return item;
                }
            }
            throw new TimeoutException("nothing that matched in " + timeoutMs + " ms");
        }

        [Fact]
        public void HotKeysCallTheirCallbackOnlyForTheirOwnKeys()
        {
            HotKeyHelper hotKeys = new HotKeyHelper();
            int calls = 0;
            hotKeys.Register(IntPtr.Zero, 3, Keys.A, () => calls++);
            // The key sits in the high word and the id 3 in the low word. Only this first message
            // matches id, key and message code; the second has key B, and the third a different
            // message code.
            hotKeys.ProcessHotKey(Message.Create(IntPtr.Zero, 0x0312, IntPtr.Zero, (IntPtr)(((int)Keys.A << 16) | 3)));
            hotKeys.ProcessHotKey(Message.Create(IntPtr.Zero, 0x0312, IntPtr.Zero, (IntPtr)(((int)Keys.B << 16) | 3)));
            hotKeys.ProcessHotKey(Message.Create(IntPtr.Zero, 0x0100, IntPtr.Zero, (IntPtr)(((int)Keys.A << 16) | 3)));
            Assert.Equal(1, calls);
        }

        [Fact]
        public void LinksKeepTokensWholeAndPlusSignsAndRejectOtherText()
        {
            // With compid given twice, the first value 5 is kept. The token keeps its plus sign
            // and "==", and the bare "junk" part is ignored without error.
            BaseProtocolParamModel link = new BaseProtocolParamModel("md://message/?action=talk&compid=5&token=a+b==&compid=6&junk");
            Assert.Equal(UrlProtocolType.talk, link.ProtocolType);
            Assert.Equal("a+b==", link.Token);
            Assert.Equal("5", link.DicParams["compid"]);
            // The action match is case-sensitive, so "Talk" gives None; an http link is not a
            // protocol link at all.
            Assert.Equal(UrlProtocolType.None, new BaseProtocolParamModel("md://message/?action=Talk").ProtocolType);
            Assert.False(new BaseProtocolParamModel("http://message/?action=talk").IsUrlProtocolParam);
        }
    }
}
