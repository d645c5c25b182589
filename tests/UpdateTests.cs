/*
 * Runs the update program as a separate process from a fresh copy of its files in a temp folder
 * and watches the files it leaves there. It also checks the main program's update check and update
 * start against a local test server. Each test instance gets its own server serving the data
 * folder, plus a copy of the test folder's DLLs and the updater assembly with an UpdateNote.txt
 * holding "old", so any replacement is visible. The updater's argument is 1, the proxy host, the
 * proxy port and the package address, joined by '-'. Dispose stops the server and deletes the
 * copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BaseData;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The updater LantalioUpdate.exe started as the main program starts it, from a copy of its
    /// files, against the stand-in server named as the proxy in its argument; and the main
    /// program's update check against the same server.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Bin is the folder the updater assembly is loaded from. Data is the server's data folder,
        /// found relative to it.
        /// </summary>
        static readonly string Bin = Path.GetDirectoryName(typeof(Update.Update).Assembly.Location);
        static readonly string Data = Path.Combine(Bin, "..", "stubs", "Server", "data");
        /// <summary>
        /// The server is given port 0, and the port actually in use is read back from server.Port
        /// wherever it is needed.
        /// </summary>
        readonly StubServer.Server server = new StubServer.Server(0, Data);
        /// <summary>
        /// A new GUID per test instance keeps parallel or leftover runs from sharing a folder.
        /// </summary>
        readonly string app = Path.Combine(Path.GetTempPath(), "lantalio_" + Guid.NewGuid().ToString("N"));

        public UpdateTests()
        {
            server.Start();
            Directory.CreateDirectory(app);
            foreach (string file in Directory.GetFiles(Bin, "*.dll").Concat(new[] { typeof(Update.Update).Assembly.Location }))
            {
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(app, "UpdateNote.txt"), "old");
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(app, true);
        }

        /// <summary>Starts the copied updater with the argument; the caller kills it by its id.</summary>
        Process Run(string argument)
        {
            // The copied updater runs under mono with the argument quoted as one word. The working
            // directory is the copy, so relative paths such as update/ and updateLog.txt land
            // there.
            return Process.Start(new ProcessStartInfo("mono", "LantalioUpdate.exe \"" + argument + "\"") { WorkingDirectory = app, UseShellExecute = false });
        }

        static bool WaitUntil(Func<bool> done)
        {
            // Polls every 100 ms for up to 300 rounds, about 30 seconds, then checks once more so
            // that a late success still counts.
            for (int i = 0; i < 300 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            return done();
        }

        static string Read(string path)
        {
            // A missing file reads as empty text, so polling conditions never throw before the
            // file appears.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        [Fact]
        public void UpdaterDownloadsExtractsAndCopiesThePackageOverItsFolder()
        {
            // Success means the note matches the package's copy, the unpacked update/lantalio
            // folder is gone and no log was written. The process is killed in the finally block
            // because it stays open.
            string expected = File.ReadAllText(Path.Combine(Data, "update", "main", "UpdateNote.txt"));
            using (Process updater = Run("1-127.0.0.1-" + server.Port + "-http://download.example/update/main.zip"))
            {
                try
                {
                    // The unpacked folder goes after the copy.
                    Assert.True(WaitUntil(() => Read(Path.Combine(app, "UpdateNote.txt")) == expected && !Directory.Exists(Path.Combine(app, "update", "lantalio"))));
                    Assert.False(File.Exists(Path.Combine(app, "updateLog.txt")));
                    // The window stays open to report the outcome.
                    Assert.False(updater.HasExited);
                }
                finally
                {
                    updater.Kill();
                }
            }
        }

        [Fact]
        public void MissingPackageIsLoggedAndABadArgumentEndsTheUpdater()
        {
            string log = Path.Combine(app, "updateLog.txt");
            // A package address with a '-' in it.
            using (Process updater = Run("1-127.0.0.1-" + server.Port + "-http://download.example/update/no-thing.zip"))
            {
                try
                {
                    Assert.True(WaitUntil(() => Read(log).Contains("404")));
                    Assert.False(File.Exists(Path.Combine(app, "update", "lantalio.zip")));
                    Assert.Equal("old", Read(Path.Combine(app, "UpdateNote.txt")));
                }
                finally
                {
                    updater.Kill();
                }
            }
            // An argument holding only an address makes the updater exit within 20 seconds with a
            // non-zero code, and nothing is replaced.
            using (Process updater = Run("http://download.example/update/main.zip"))
            {
                Assert.True(updater.WaitForExit(20000));
                Assert.NotEqual(0, updater.ExitCode);
            }
            Assert.Equal("old", Read(Path.Combine(app, "UpdateNote.txt")));

            // A program file that is in use and cannot be replaced fails the update.
            string unpacked = Path.Combine(app, "unpacked");
            Directory.CreateDirectory(unpacked);
            File.WriteAllText(Path.Combine(unpacked, "UpdateNote.txt"), "new");
            // Holding the note open with FileShare.None keeps the copy from overwriting it, so
            // CopyDirectory throws IOException.
            using (new FileStream(Path.Combine(app, "UpdateNote.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.Throws<IOException>(() => Update.UpdateUtility.CopyDirectory(unpacked, app));
            }
        }
        /// <summary>
        /// Runs open on the UI thread and answers the update dialog it shows: ticks "ignore this
        /// version" when asked and presses Cancel. Returns what the dialog showed.
        /// </summary>
        static string Answer(Action open, bool ignore)
        {
            string seen = null;
            Ui.Invoke(() =>
            {
                // The timer ticks every 200 ms inside the modal loop of the dialog that open
                // shows. It stops at the first tick that finds the dialog, records version, text
                // and checkbox visibility joined by '|', and then presses Cancel.
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    Update.Update dialog = Application.OpenForms.OfType<Update.Update>().FirstOrDefault();
                    if (dialog != null)
                    {
                        timer.Stop();
                        CheckBox check = dialog.Controls.OfType<CheckBox>().Single();
                        check.Checked = ignore;
                        seen = dialog.Version + "|" + dialog.Controls.OfType<TextBox>().Single().Text + "|" + check.Visible;
                        dialog.Controls.OfType<Button>().Single(b => b.DialogResult == DialogResult.Cancel).PerformClick();
                    }
                };
                timer.Start();
                open();
                // open returns once the dialog closes. If no dialog ever appears, seen stays null.
                timer.Dispose();
            });
            return seen;
        }

        [Fact]
        public void MainCheckAsksForANewerVersionUnlessIgnoredAndStartsTheUpdaterThroughTheStation()
        {
            Saved saved = new Saved();
            // The old proxy is kept and restored in the finally block. Meanwhile every WebAPI
            // request goes through the test server, which answers the update-info request.
            ProxyClass proxy = WebAPI.CurrProxyClass;
            WebAPI.CurrProxyClass = new ProxyClass { ProxyType = ProxyType.Http, ProxyHost = "127.0.0.1", ProxyPort = server.Port };
            try
            {
                var helper = new BaseUI.UpdateHelper();
                EvtafenUpdateModel info = helper.NewUpdateInfo;
                Assert.Equal("http://download.example/update/main.zip", info.MainPkgPath);
                Version exe = typeof(BaseUI.UpdateHelper).Assembly.GetName().Version;
                // When the offered version equals the assembly's own version, CheckMainUpdate
                // returns true without showing any dialog.
                info.MainProgVersion = exe.ToString();
                Assert.True(helper.CheckMainUpdate());

                // A newer version the user chose to ignore in the dialog is not asked for again...
                info.MainProgVersion = new Version(exe.Major + 1, 0, 0, 0).ToString();
                bool? result = null;
                Assert.Equal("Version:" + info.MainProgVersion + "|修复聊天文件下载中断的问题" + Environment.NewLine + "插件下载显示剩余时间|True", Answer(() =>
                {
                    var dialog = new Update.Update(info) { Version = "Version:" + info.MainProgVersion, UpdateLogs = info.UpdateContent.Split('\n').ToList() };
                    dialog.ShowDialog();
                }, true));
                Assert.Equal(info.MainProgVersion, SysConfig.GetSysConfig().IgnoreVer);
                Assert.True(helper.CheckMainUpdate());
                // ...unless the update is forced; then Cancel stops the program.
                info.IsForceUpdate = 1;
                // With IsForceUpdate 1 the checkbox is hidden, and Cancel makes the check return
                // false.
                Assert.EndsWith("|False", Answer(() => result = helper.CheckMainUpdate(), false));
                Assert.False(result);

                // Update now: the updater gets the workstation as its HTTP proxy.
                SysConfigModel sys = SysConfig.GetSysConfig();
                sys.clientType = ClientType.WorkStation;
                sys.StationAddress = "127.0.0.1:" + server.Port;
                SysConfig.SaveSysConfig(sys);
                info.MainPkgPath = "http://download.example/update/none" + server.Port + ".zip";
                helper.StartUpdate();
                string argument = "1-127.0.0.1-" + server.Port + "-" + info.MainPkgPath;
                string started = null;
                for (int i = 0; i < 100 && started == null; i++)
                {
                    Thread.Sleep(100);
                    started = Directory.GetDirectories("/proc").FirstOrDefault(d => Read(Path.Combine(d, "cmdline")).Contains(argument));
                }
                Assert.NotNull(started);
                string command = Read(Path.Combine(started, "cmdline"));
                Process.GetProcessById(int.Parse(Path.GetFileName(started))).Kill();
                Assert.Contains(Path.Combine(Bin, "LantalioUpdate.exe"), command);
            }
            finally
            {
                WebAPI.CurrProxyClass = proxy;
                saved.Dispose();
            }
        }
    }
}
