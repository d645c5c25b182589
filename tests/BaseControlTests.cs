/*
 * Drives the web-view windows the way a page would: it sends calls through PageConsole and waits
 * for the lines they log, and it checks the drawing helpers by reading pixels and regions. The
 * field initializers run before the constructor body, so the previous user, the previous main form
 * and the list of open forms are all captured before the constructor makes the fixed test user
 * current. Each test opens its windows through Ui.Show or Ui.Invoke. Dispose closes every form
 * that is not in that list, restores the main form and the earlier user, and deletes the folders
 * written under the test user.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BaseControl;
using BaseData;
using NetDimension.NanUI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// BaseControl: the page functions every web-view window registers, called as the page calls
    /// them through the page console, and the library's drawing helpers. Each test closes the
    /// windows it opened and makes the earlier user current again.
    /// </summary>
    public class BaseControlTests : IDisposable
    {
        /// <summary>
        /// Dispose deletes the User folder named by this ID under DataDir, so anything stored for
        /// this ID is removed after each test.
        /// </summary>
        const int TestUser = 990101;
        /// <summary>
        /// The evtafen folder under the roaming application data folder; Dispose and the plugin
        /// test work only on paths beneath it.
        /// </summary>
        static readonly string DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "evtafen");
        readonly UserModel user = GlobalUser.UserInfo;
        readonly Form mainFrom = SingleForm.MainFrom;
        /// <summary>
        /// Forms already open before the test; Dispose closes and disposes only the forms that are
        /// not in this list.
        /// </summary>
        readonly List<Form> before = Ui.Invoke(() => Application.OpenForms.Cast<Form>().ToList());

        public BaseControlTests()
        {
            // The Mdt value names the ReceiveFile folder that Dispose deletes; Token tk, the ID
            // and the A1 right are what getInfo is checked for later.
            GlobalUser.InitializeGlobalUser(new UserModel { UserID = TestUser, Mdt = "ef990101", RealName = "测试", Token = "tk", UserAuth = new List<string> { "A1" } });
            // Cleared so that a line logged by an earlier test cannot satisfy Has.
            PageConsole.Clear();
        }

        public void Dispose()
        {
            Ui.Invoke(() =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Except(before).ToList())
                {
                    // IsCanClose is set first because the plain-window test shows a BaseNanUI with
                    // it false only hides on Close instead of going away.
                    if (f is BaseNanUI)
                    {
                        ((BaseNanUI)f).IsCanClose = true;
                    }
                    f.Close();
                    f.Dispose();
                }
                SingleForm.MainFrom = mainFrom;
            });
            // The earlier user is restored only if one was current; with none, the test user stays
            // current.
            if (user != null) GlobalUser.InitializeGlobalUser(user);
            // Removes the test user's User folder and the ReceiveFile folder named by its Mdt,
            // with everything the test wrote into them.
            foreach (string dir in new[] { Path.Combine(DataDir, "User", TestUser.ToString()), Path.Combine(DataDir, "ReceiveFile", "ef990101") })
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        static bool Has(string line)
        {
            // True once PageConsole logs exactly this line within WaitFor's limit of 3000; a null
            // from WaitFor means the line never came.
            return PageConsole.WaitFor(l => l == line, 3000) != null;
        }

        [Fact]
        public void OpenFrmOpensNamedSpecialAndPlainWindowsThatTheWindowFunctionsDrive()
        {
            Ui.Show(() => new FrmNoResize("http://mdbox.web/Web/host.html", 400, 300));
            SpecFrmModel spec = null;
            // Records the key raised for a special window name; the handler is removed in finally
            // so that later tests do not set spec.
            GlobalDelegate.OpenSpecFrmHandler onSpec = (url, w, h, key, name, canClose) => spec = key;
            GlobalDelegate.Instance.OpenSpecFrmEvent += onSpec;
            try
            {
                // A named window opens once and is registered; a special name goes to its own form.
                PageConsole.Call("FrmNoResize.openFrm(\"http://x.example/a.html\", 300, 200, 1, \"efNamed\", 1)");
                PageConsole.Call("FrmNoResize.openFrm(\"http://x.example/a.html\", 300, 200, 1, \"efNamed\", 1)");
                PageConsole.Call("FrmNoResize.openFrm(\"http://x.example/m.html\", 300, 200, 1, \"modelset\", 1)");
                Form named = SingleForm.dicForms["efNamed"];
                // Read in one Ui.Invoke: the named form is a visible FrmCanResize at the requested
                // width of 300, and exactly one new FrmCanResize exists.
                Assert.Equal(new object[] { typeof(FrmCanResize), true, 300, 1 }, Ui.Invoke(() => new object[] { named.GetType(), named.Visible, named.Width, Application.OpenForms.OfType<FrmCanResize>().Except(before).Count() }));
                Assert.True(Has("load[FrmCanResize] http://x.example/a.html"));
                Assert.Equal("modelset", spec.Key);
                // A special name raises OpenSpecFrmEvent and is never added to dicForms.
                Assert.False(SingleForm.dicForms.ContainsKey("modelset"));

                // No name: a plain window, here one that only hides when closed.
                PageConsole.Call("FrmNoResize.openFrm(\"http://x.example/b.html\", 320, 240, 0, \"\", 0)");
                // OpenForms lists forms in the order they opened, so Last gives the plain window
                // rather than the host opened first.
                FrmNoResize plain = Ui.Invoke(() => Application.OpenForms.OfType<FrmNoResize>().Last());
                Assert.Equal(new object[] { true, 320, false }, Ui.Invoke(() => new object[] { plain.Visible, plain.Width, plain.IsCanClose }));
                PageConsole.Call("FrmNoResize.closeWindow()");
                // With IsCanClose false, closeWindow only hides the window, which stays undisposed
                // and tells its page onChangeState('hide').
                Assert.Equal(new object[] { false, false }, Ui.Invoke(() => new object[] { plain.Visible, plain.IsDisposed }));
                Assert.True(Has("js[FrmNoResize] onChangeState('hide')"));

                PageConsole.Call("FrmCanResize.closeWindow()");
                // Closing the named window through its own page removes its key from dicForms.
                Assert.False(SingleForm.dicForms.ContainsKey("efNamed"));
            }
            finally
            {
                GlobalDelegate.Instance.OpenSpecFrmEvent -= onSpec;
            }
        }
        [Fact]
        public void PersonalConfigSetByThePageIsSavedAndTheUserFunctionsAnswer()
        {
            Ui.Show(() => new FrmCanResize("http://x.example/c.html", 300, 200));
            string info = PageConsole.Call("FrmCanResize.getInfo()");
            Assert.Contains("\"UserID\":990101,\"Token\":\"tk\"", info);
            Assert.Contains("\"Auth\":[\"A1\"]", info);

            // Unknown is not a config name; the reads below show the known names are saved anyway.
            PageConsole.Call("FrmCanResize.SetPersonalConfig({\"ModelName\":\"efModel\",\"TopMost\":true,\"EscShow\":1,\"Unknown\":2})");
            // Re-initialising the same user loads its config again, so the reads below prove the
            // values were stored and not just held in memory.
            GlobalUser.InitializeGlobalUser(GlobalUser.UserInfo);
            string config = PageConsole.Call("FrmCanResize.GetPersonalConfig()");
            Assert.Contains("\"ModelName\":\"efModel\"", config);
            Assert.Contains("\"TopMost\":true", config);
            Assert.Contains("\"EscShow\":1", config);

            // A message may take 2000 bytes.
            Assert.Equal("1", PageConsole.Call("FrmCanResize.MsgIsCanSend(\"" + new string('a', 2000) + "\")"));
            Assert.Equal("0", PageConsole.Call("FrmCanResize.MsgIsCanSend(\"" + new string('a', 2001) + "\")"));

            // Stays null unless ExitSysEvent fires, so the later assert fails if exitSys never
            // raised it.
            bool? direct = null;
            Action<bool> onExit = d => direct = d;
            GlobalDelegate.Instance.ExitSysEvent += onExit;
            PageConsole.Call("FrmCanResize.exitSys()");
            GlobalDelegate.Instance.ExitSysEvent -= onExit;
            // Reloaded again so the Exittype check proves exitSys saved exit.
            GlobalUser.InitializeGlobalUser(GlobalUser.UserInfo);
            Assert.Equal(ExitType.exit, GlobalUser.userConfig.Exittype);
            Assert.True(direct);
        }

        [Fact]
        public void ExecuteFunAndEmitReachTheChosenWindows()
        {
            // Registered as SingleForm.MainFrom, which is the window the name "main" in executeFun
            // reaches.
            SingleForm.MainFrom = Ui.Show(() => new BaseForm("http://x.example/main.html"));
            Ui.Invoke(() =>
            {
                SingleForm.AddSingleFrm("efA", new FrmCanResize("http://x.example/a.html", 200, 100));
                SingleForm.AddSingleFrm("efB", new FrmNoResize("http://x.example/b.html", 200, 100));
            });
            // executeFun(windows, function, argument): "main" is the main window.
            PageConsole.Call("BaseForm.executeFun([\"main\",\"efB\",\"efNone\"], \"onGet\", \"it's\")");
            // The apostrophe arrives escaped as \' because the argument is written into a
            // single-quoted JavaScript call.
            Assert.True(Has(@"js[BaseForm] onGet('it\'s')") && Has(@"js[FrmNoResize] onGet('it\'s')"));
            // This is checked against the lines already logged, with no wait.
            Assert.DoesNotContain(@"js[FrmCanResize] onGet('it\'s')", PageConsole.Lines);
            // One blank name: every window; a blank argument: no argument.
            PageConsole.Call("BaseForm.executeFun(\"\", \"onAll\", \"\")");
            Assert.True(Has("js[BaseForm] onAll()") && Has("js[FrmCanResize] onAll()") && Has("js[FrmNoResize] onAll()"));
            // To the page the argument is a, a backslash, b, a newline and c; the logged call
            // shows emit escapes the backslash and the newline again when it writes
            // onTaskTransfer.
            PageConsole.Call(@"BaseForm.emit(""refresh"", ""a\\b\nc"")");
            Assert.True(Has(@"js[BaseForm] onTaskTransfer('refresh','a\\b\nc')") && Has(@"js[FrmNoResize] onTaskTransfer('refresh','a\\b\nc')"));
            PageConsole.Call(@"BaseForm.emit(""clear"", """")");
            // An empty emit argument reaches the page as the quoted text "", unlike executeFun,
            // where a blank argument means no argument.
            Assert.True(Has(@"js[FrmCanResize] onTaskTransfer('clear','""""')"));
        }

        [Fact]
        public void OpenPluginAnswersByTheInstalledVersion()
        {
            Saved saved = new Saved(Path.Combine(DataDir, "Plugin.json"));
            // The installed folder is SavePath under StartupPath, then the SoftKey, then the
            // Version; for example EfPluginTest, efTool, 1.2.
            string root = AppUtility.StartupPath + "EfPluginTest" + Path.DirectorySeparatorChar;
            string dir = Path.Combine(root, "efTool", "1.2") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            SysPluginModel opened = null;
            Action<SysPluginModel> onOpen = m => opened = m;
            // Answers "1" and "{}" only for efTool; LocalPluginExists hands them to the page as
            // [1,"{}"].
            Func<string, string[]> onExists = key => new[] { key == "efTool" ? "1" : "0", "{}" };
            GlobalDelegate.Instance.OpenPluginEvent += onOpen;
            GlobalDelegate.Instance.LocalPluginExistsEvent += onExists;
            try
            {
                Plugin.AddPlugin(new SysPluginModel { SoftKey = "efTool", Version = "1.2", SavePath = "EfPluginTest" + Path.DirectorySeparatorChar, BaseFile = "tool.exe" });
                Ui.Show(() => new FrmCanResize("http://x.example/p.html", 300, 200));
                Assert.Contains("efTool", PageConsole.Call("FrmCanResize.GetLocalPlugin()"));
                // 1 not installed, 2 another version, 0 this version, which opens.
                Assert.Equal("1", PageConsole.Call("FrmCanResize.OpenPlugin({\"BaseFile\":\"tool.exe\",\"SoftKey\":\"efOther\",\"Version\":\"1.2\"})"));
                Assert.Equal("2", PageConsole.Call("FrmCanResize.OpenPlugin({\"BaseFile\":\"tool.exe\",\"SoftKey\":\"efTool\",\"Version\":\"1.1\"})"));
                // A wrong version answers 2 and must not raise OpenPluginEvent.
                Assert.Null(opened);
                Assert.Equal("0", PageConsole.Call("FrmCanResize.OpenPlugin({\"BaseFile\":\"tool.exe\",\"SoftKey\":\"efTool\",\"Version\":\"1.2\"})"));
                // The opened model carries the full versioned folder as its SavePath, not the
                // relative path it was added with.
                Assert.Equal(new[] { "efTool", dir }, new[] { opened.SoftKey, opened.SavePath });
                Assert.Equal("[1,\"{}\"]", PageConsole.Call("FrmCanResize.LocalPluginExists(\"efTool\")"));
                // root plus none.exe names no file, so the answer is 0 with a message instead of a
                // launch.
                Assert.Equal("[0,\"文件不存在或已被删除.\"]", PageConsole.Call("FrmCanResize.OpenLocalPlugin(\"" + root + "none.exe|-a\")"));
            }
            finally
            {
                GlobalDelegate.Instance.OpenPluginEvent -= onOpen;
                GlobalDelegate.Instance.LocalPluginExistsEvent -= onExists;
                // Deletes the whole EfPluginTest tree created above.
                Directory.Delete(root, true);
                saved.Dispose();
            }
        }

        [Fact]
        public void LayeredButtonPaintsItsStatesAndHaloCaption()
        {
            Color[] pixels = Ui.Invoke(() =>
            {
                Bitmap normal = new Bitmap(60, 24);
                using (Graphics g = Graphics.FromImage(normal))
                {
                    g.Clear(Color.FromArgb(100, 100, 100));
                }
                var button = new LayeredButton { NormalImage = normal };
                Func<ControlStates, Bitmap> paint = state =>
                {
                    button.ControlState = state;
                    var bmp = new Bitmap(60, 24);
                    button.DrawToBitmap(bmp, new Rectangle(0, 0, 60, 24));
                    return bmp;
                };
                // Pixel (1,1) shows the image drawn for each state; the assert expects 100, 120
                // and 80, that is, hover adds 20 and pressed takes 20 away on this grey.
                var states = new[] { ControlStates.Normal, ControlStates.Hover, ControlStates.Pressed }.Select(st => paint(st).GetPixel(1, 1)).ToList();
                // A new normal image brightens and darkens anew.
                Bitmap light = new Bitmap(60, 24);
                using (Graphics g = Graphics.FromImage(light))
                {
                    g.Clear(Color.FromArgb(200, 200, 200));
                }
                // A new NormalImage must rebuild the derived images: on grey 200 the assert
                // expects 220 for hover and 180 for pressed.
                button.NormalImage = light;
                states.AddRange(new[] { ControlStates.Hover, ControlStates.Pressed }.Select(st => paint(st).GetPixel(1, 1)));
                button.NormalImage = normal;
                button.ForeColor = Color.Black;
                button.Text = "WWW";
                Bitmap caption = paint(ControlStates.Normal);
                var all = Enumerable.Range(0, 60 * 24).Select(i => caption.GetPixel(i % 60, i / 60)).ToList();
                // The caption's darkest and lightest pixels: the text and its white halo.
                states.Add(all.OrderBy(c => c.R).First());
                states.Add(all.OrderBy(c => c.R).Last());
                // The size travels in the R and G of a Color so that one array carries every
                // result; the assert shows the button took the image's 60 by 24.
                states.Add(Color.FromArgb(button.Width, button.Height, 0));
                return states.ToArray();
            });
            Assert.Equal(new[] { 100, 120, 80, 220, 180 }, pixels.Take(5).Select(c => (int)c.R));
            Assert.True(pixels[5].R < 60 && pixels[6].R > 160);
            Assert.Equal(new[] { 60, 24 }, new[] { (int)pixels[7].R, (int)pixels[7].G });
        }

        [Fact]
        public void RadiusDrawingAndWindowRegionsRoundOnlyTheirCorners()
        {
            using (var bmp = new Bitmap(40, 20))
            using (var gradient = new Bitmap(10, 40))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // Only TopLeft and BottomRight are rounded, with radius 8, so the pixels at
                    // (1,1) and (38,18) stay transparent while the other two corners and the
                    // centre are filled.
                    RadiusDrawable.DrawRadius(g, new Rectangle(0, 0, 40, 20), RadiusMode.TopLeft | RadiusMode.BottomRight, 8, Color.Red, Color.Empty, GradientMode.None, Color.Red, 1);
                }
                Assert.Equal(new[] { 0, 255, 255, 0, 255 }, new[] { bmp.GetPixel(1, 1), bmp.GetPixel(38, 1), bmp.GetPixel(1, 18), bmp.GetPixel(38, 18), bmp.GetPixel(20, 10) }.Select(c => (int)c.A));
                using (Graphics g = Graphics.FromImage(gradient))
                {
                    // No rounding, with a vertical red-to-blue gradient: the top row must be
                    // mostly red and the bottom row mostly blue.
                    RadiusDrawable.DrawRadius(g, new Rectangle(0, 0, 10, 40), RadiusMode.None, 0, Color.Red, Color.Blue, GradientMode.Vertical, Color.Empty, 0);
                }
                Assert.True(gradient.GetPixel(5, 1).R > 200 && gradient.GetPixel(5, 38).B > 200);
            }
            bool[] inside = Ui.Invoke(() =>
            {
                using (var frm = new Form { Size = new Size(100, 60) })
                {
                    // With radius 20, (0,0) and a point near the top-right corner fall outside the
                    // region, while the centre and the left edge's midpoint are inside.
                    frm.SetWindowRegion(20);
                    var round = new[] { frm.Region.IsVisible(0, 0), frm.Region.IsVisible(frm.Width - 2, 1), frm.Region.IsVisible(50, 30), frm.Region.IsVisible(0, 30) };
                    // PaintRadius replaces the region: afterwards (0,0), (1,1) and the
                    // bottom-right pixel are outside, but (2,4) is inside, so its rounding is much
                    // smaller than 20.
                    frm.PaintRadius();
                    return round.Concat(new[] { frm.Region.IsVisible(0, 0), frm.Region.IsVisible(1, 1), frm.Region.IsVisible(2, 4), frm.Region.IsVisible(frm.Width - 1, frm.Height - 1) }).ToArray();
                }
            });
            Assert.Equal(new[] { false, false, true, true, false, false, true, false }, inside);
        }

        [Fact]
        public void TimerHelperKeepsTheServerClock()
        {
            // Port 0 is passed here, and the port actually used is read back from server.Port for
            // the proxy.
            var server = new StubServer.Server(0, Path.Combine(AppUtility.StartupPath, "..", "stubs", "Server", "data"));
            // The saved proxy is kept so that finally can put it back.
            ProxyClass proxy = WebAPI.CurrProxyClass;
            server.Start();
            SingleForm.MainFrom = Ui.Show(() => new BaseForm("http://x.example/main.html"));
            // Each page load sets the saved proxy again, so the test's proxy comes after the load.
            Assert.True(Has("load[BaseForm] http://x.example/main.html"));
            Ui.Invoke(() => { });
            // From here on, web requests go through the stub server as an HTTP proxy.
            WebAPI.CurrProxyClass = new ProxyClass { ProxyType = ProxyType.Http, ProxyHost = "127.0.0.1", ProxyPort = server.Port };
            try
            {
                TimerHelper.StartTimer();
                // Until the server's reply arrives, GetTime answers the local time.
                DateTime first = TimerHelper.GetTime;
                // Polls up to 100 times, sleeping 100 between polls, until a time with zero
                // milliseconds shows the server's reply has arrived.
                for (int i = 0; i < 100 && first.Millisecond != 0; i++)
                {
                    Thread.Sleep(100);
                    first = TimerHelper.GetTime;
                }
                // A 2200 wait covers two one-second ticks.
                Thread.Sleep(2200);
                TimeSpan passed = TimerHelper.GetTime - first;
                // The server sends whole seconds, and the clock moves a second a tick.
                Assert.Equal(0, first.Millisecond);
                // At least two seconds have passed and the milliseconds are still zero, so the
                // clock moved in whole seconds from the server's time.
                Assert.True(passed.TotalSeconds >= 2 && passed.Milliseconds == 0);
            }
            finally
            {
                WebAPI.CurrProxyClass = proxy;
                server.Stop();
            }
        }
    }
}
