/*
 * Runs model jobs end to end against a local server whose data is copied into a fresh temp folder,
 * with the app's own proxy setting aimed at it. The constructor saves every global it changes in
 * readonly fields and sets the test state. Dispose restores those globals, stops the server and
 * deletes the cached archives, temp step files and folder. Tests queue jobs through Create or Link
 * or by page calls through PageConsole. Jobs run off the test thread, so each test polls the job's
 * flags with Until instead of checking them once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BaseControl;
using BaseData;
using BaseUI;
using BaseUI.Forms;
using CYDEVEX;
using evtafen;
using Galrarix;
using IMSdk;
using NetDimension.NanUI;
using SolidWorksStub;
using StubServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Models as the program makes them (ModelHelper.DownLoadModel, what the page's CreateModel runs,
    /// and the list window DownModelList that starts the jobs) against the stand-in server started
    /// here; drives go to the stand-in CAD application where a test hands it in.
    /// </summary>
    public class ModelTests : IDisposable, IClassFixture<ModelTests.SignedIn>
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and never
        /// sees another test's files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "modeltests-" + Guid.NewGuid().ToString("N"));
        private readonly string data;
        private readonly string output;
        /// <summary>
        /// A fresh model version each time keeps the cache folders, which are keyed by product and
        /// version, empty at the start; Dispose deletes exactly those folders afterwards.
        /// </summary>
        private readonly string mxVer = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly Server server;
        /// <summary>
        /// Field initializers run before the constructor body, so these fields hold the global
        /// values from before this test changed them, and Dispose puts them back.
        /// </summary>
        private readonly ProxyClass proxy = WebAPI.CurrProxyClass;
        private readonly Saved settings = new Saved();
        private readonly string token = WebAPI.ValidateHead;
        private readonly UserConfigModel cfg = GlobalUser.userConfig;
        /// <summary>
        /// The strings are copied out because cfg is the same object the constructor then changes.
        /// </summary>
        private readonly string[] cfgText = { GlobalUser.userConfig.ModelName, GlobalUser.userConfig.ModelPath };
        private readonly bool ask = GlobalUser.userConfig.IsAskEveryTime;
        private readonly CreateType createType = GlobalUser.userConfig.Createtype;
        private readonly Form mainFrom = SingleForm.MainFrom;
        private readonly int stepBuildMs = ModelApi.StepBuildMs;
        // One main window for all: the protocol handler keeps the first it sees.
        private static readonly Form main = Ui.Show(() => new BaseForm("http://x.example/main.html"));
        /// <summary>
        /// Forms a test opens itself; Dispose disposes them on the UI thread.
        /// </summary>
        private readonly List<Form> forms = new List<Form>();

        public ModelTests()
        {
            data = Path.Combine(dir, "data");
            // Ends in a separator because tests join file names straight on, as in output +
            // "8x30.step".
            output = Path.Combine(dir, "out") + Path.DirectorySeparatorChar;
            // The server data sits beside the test assembly, reached from its location.
            string src = Path.Combine(Path.GetDirectoryName(typeof(ModelTests).Assembly.Location), "..", "stubs", "Server", "data");
            Copy(Path.Combine(src, "models"), Path.Combine(data, "models"));
            File.Copy(Path.Combine(src, "users.json"), Path.Combine(data, "users.json"));
            Directory.CreateDirectory(output);
            // The proxy address and the push address below both use server.Port rather than a
            // fixed number.
            server = new Server(0, data);
            server.Start();
            // The app's own proxy setting points the servers' hosts at the stand-in; each page load applies it.
            SysConfigModel config = SysConfig.GetSysConfig();
            config.clientType = ClientType.Client;
            config.Proxytype = ProxyType.Http;
            config.ProxyAddress = "127.0.0.1:" + server.Port;
            SysConfig.SaveSysConfig(config);
            AppUtility.SetWebAPIProxy();
            // No token until a test signs in, so only the push test's login makes the server push
            // to a user.
            WebAPI.ValidateHead = null;
            cfg.ModelName = "";
            // Jobs save under output without a prompt, which the tests' path assertions rely on.
            cfg.ModelPath = output;
            cfg.IsAskEveryTime = false;
            // Kept below the 400 ms that Dispose waits before deleting the folder.
            ModelApi.StepBuildMs = 300;
            // No CAD program unless a test hands one in; the jobs then report a driving failure.
            SolidWorksSetting.swApp = null;
            SingleForm.MainFrom = main;
            // The list window is open before any job is queued; Create and Link call ShowInstance
            // again to start each job.
            Ui.Invoke(() => DownModelList.ShowInstance("http://x.example/modeldown.html", 600, 400, true));
        }

        public void Dispose()
        {
            // Emptied first so no job of this test is picked up by the next one.
            ModelHelper.listModel.Clear();
            ModelHelper.listModelDown.Clear();
            Ui.Invoke(() =>
            {
                forms.ForEach(f => f.Dispose());
                // The single-instance pages open again at the next caller's address.
                Application.OpenForms.Cast<Form>().Where(f => f is ModelSet || f is SysSetting).ToList().ForEach(f => f.Close());
            });
            SingleForm.MainFrom = mainFrom;
            SolidWorksSetting.swApp = null;
            ModelApi.StepBuildMs = stepBuildMs;
            cfg.ModelName = cfgText[0];
            cfg.ModelPath = cfgText[1];
            cfg.IsAskEveryTime = ask;
            cfg.Createtype = createType;
            // Saved after the restore, so the temporary output path never stays in the user's
            // config.
            UserConfig.SaveConfig();
            settings.Dispose();
            WebAPI.CurrProxyClass = proxy;
            WebAPI.ValidateHead = token;
            server.Stop();
            // Each product's archive cache is one folder per version under a product folder.
            foreach (string prodId in new[] { "1001", "1002", "1003" })
            {
                string zipDir = DirManage.Instance.GetSwZipDir(prodId, mxVer);
                Directory.Delete(zipDir, true);
                // GetDirectoryName of a path ending in a separator returns that same folder, so
                // the separator is trimmed first: for a\1001\v\ it gives a\1001.
                string prodDir = Path.GetDirectoryName(zipDir.TrimEnd(Path.DirectorySeparatorChar));
                // The product folder is removed only when empty, so caches of other versions stay.
                if (!Directory.EnumerateFileSystemEntries(prodDir).Any())
                {
                    Directory.Delete(prodDir);
                }
            }
            foreach (string sku in new[] { "8x30", "9x40", "6x20", "DN50" })
            {
                // Temp step files are named by SKU plus .mdstp.
                File.Delete(DirManage.Instance.GetTempDir() + sku + ".mdstp");
            }
            // The server may still be writing a step it was asked for.
            Thread.Sleep(400);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StepModelWaitsForTheServersPushThenLandsAtTheModelPath()
        {
            // The IM client raises MessageReceived on its own thread; the blocking queue hands
            // each push to the test thread.
            BlockingCollection<string> pushes = new BlockingCollection<string>();
            ImClient im = new ImClient();
            im.MessageReceived += m => pushes.Add(Encoding.UTF8.GetString(m.Content));
            string address = Environment.GetEnvironmentVariable("IMSDK_SERVER");
            // Points the IM SDK at the local server; the old value is restored in finally.
            Environment.SetEnvironmentVariable("IMSDK_SERVER", "127.0.0.1:" + server.Port);
            try
            {
                // The server tells the user whose token asked for the step.
                WebAPI.ValidateHead = ApiHelper.Login("zhangwei", "zw123456", false).Token;
                im.Login(CYDEVEXCall.instance.configInfo.appKey, CYDEVEXCall.instance.configInfo.appToken, "10001", 1, "");
                // Cleared so WaitFor below sees only lines from this job.
                PageConsole.Clear();
                // hasStep false sends the step request to the server, and the job waits for its
                // message.
                MxDownloadModel m = Create(CreateType.Step, "1001", "8x30", false, "1", "8", "30", "45");
                Until(() => m.IsWaitServerMsg);
                Assert.False(File.Exists(output + "8x30.step"));

                // The step is made on the server, which tells the user; Main hands such a message to PastMessageHelper.
                string push;
                // Pushes about other SKUs are skipped; TryTake fails the test if none comes within
                // 10 s.
                do
                {
                    Assert.True(pushes.TryTake(out push, 10000));
                }
                while (!push.Contains("8x30"));
                PastMessageHelper.PassMsgHandle(push);
                Until(() => m.IsComplete);
                Assert.True(m.IsDownNormal && m.IsDriverNormal);
                Assert.Equal(output + "8x30.step", m.SaveFileName);
                Assert.Contains("/* D1@草图1 = 8 (Length) */", File.ReadAllText(m.SaveFileName));
                // The page is told of the finished job with progress at 100.
                Assert.NotNull(PageConsole.WaitFor(l => l.StartsWith("js[DownModelList] onShowModel(") && l.Contains("\"Progress\":100.0"), 1000));
            }
            finally
            {
                im.Logout();
                Environment.SetEnvironmentVariable("IMSDK_SERVER", address);
            }
        }

        [Fact]
        public void FeatureModelsOldPacksAndPartsAreDrivenInTheCadProgram()
        {
            StubSldWorks sw = new StubSldWorks();
            SolidWorksSetting.swApp = sw;
            // Sizes are in millimetres and the angle in degrees; the saved dimensions are in
            // metres and radians: 8 → 0.008, 30 → 0.03, 45° → 45·π/180 = 0.785398.
            MxDownloadModel m = Create(CreateType.Feature, "1001", "8x30", true, "1", "8", "30", "45");
            Until(() => m.IsComplete);
            string saved = File.ReadAllText(output + "8x30.sldprt");
            foreach (string line in new[] { "dim D1@草图1=0.008", "dim D1@凸台-拉伸1=0.03", "dim D2@倒角1=0.785398", "prop 直径=8", "prop 生产厂家=恒远", "prop 规格=8x30", "prop 设计软件=设计宝" })
            {
                Assert.Contains(line, saved);
            }
            // The downloaded archive stays cached under the product and version.
            Assert.True(File.Exists(DirManage.Instance.GetSwZipDir("1001", mxVer) + "mx.mdprt"));
            string record = Path.Combine(data, "store", "models", "downloads.txt");
            // The server logs the saved path JSON-encoded, with backslashes escaped, so the path
            // is encoded the same way before matching.
            Until(() => File.Exists(record) && File.ReadAllLines(record).Any(l => l.Contains(JsonObj.Obj2Json(output + "8x30.sldprt"))));

            // The old pack: its tables set the dimensions and the suppression.
            MxDownloadModel old = Create(CreateType.Feature, "1002", "DN50", true, "0", "50");
            Until(() => old.IsComplete);
            saved = File.ReadAllText(output + "DN50.sldprt");
            foreach (string line in new[] { "dim D1@草图1=0.165", "dim D1@凸台-拉伸1=0.02", "feature 密封槽=1", "prop 规格=DN50", "prop 公称通径=50" })
            {
                Assert.Contains(line, saved);
            }

            // A part: the step is imported and saved as a part beside it.
            MxDownloadModel part = Create(CreateType.Part, "1001", "6x20", true, "1", "6", "20", "45");
            Until(() => part.IsComplete);
            Assert.Equal(output + "6x20.sldprt", part.SaveFileName);
            Assert.Contains("prop 规格=6x20", File.ReadAllText(part.SaveFileName));
        }

        [Fact]
        public void WithoutTheCadProgramTheListSaysSoAndReDriveUsesTheCachedArchive()
        {
            // With no CAD program the download succeeds but driving fails, and the text goes to
            // OpDesc.
            MxDownloadModel m = Create(CreateType.Feature, "1001", "6x20", true, "1", "6", "20", "45");
            Until(() => !m.IsDriverNormal);
            Assert.Contains("SolidWorks 没有运行", m.OpDesc);

            // A second job of the same product version takes the archive already downloaded.
            MxDownloadModel again = Create(CreateType.Feature, "1001", "8x30", true, "1", "8", "30", "45");
            Until(() => !again.IsDriverNormal);
            // Same product and mxVer, so the archive left by the first job is used and nothing is
            // downloaded.
            Assert.False(again.IsNeedDown);

            SolidWorksSetting.swApp = new StubSldWorks();
            // The page's redrive finds the job by its GUID and drives the cached archive with the
            // program now set: 6 → 0.006.
            PageConsole.Call("DownModelList.ReDriverModel(\"1001\",\"6x20\",\"Feature\",\"" + m.GUID + "\")");
            Until(() => m.IsComplete);
            Assert.Contains("dim D1@草图1=0.006", File.ReadAllText(output + "6x20.sldprt"));
        }

        [Fact]
        public void FailedDownloadLeavesNoArchiveAndReDownloadRetries()
        {
            SolidWorksSetting.swApp = new StubSldWorks();
            // Product 1003 has no data on the server, so the download gets a 404; the job still
            // ends as complete, with IsDownNormal false.
            MxDownloadModel m = Create(CreateType.Feature, "1003", "DN50", true, "0", "50");
            Until(() => m.IsComplete);
            Assert.False(m.IsDownNormal);
            Assert.Contains("404", m.OpDesc);
            // The failed download leaves no archive in the cache folder.
            Assert.False(File.Exists(DirManage.Instance.GetSwZipDir("1003", mxVer) + "mx.mdprt"));

            // Giving 1003 the data of 1002 makes the retry succeed; ReDownModel returns "1" to the
            // page.
            Copy(Path.Combine(data, "models", "1002"), Path.Combine(data, "models", "1003"));
            Assert.Equal("1", PageConsole.Call("DownModelList.ReDownModel(\"1003\",\"DN50\",\"Feature\",\"" + m.GUID + "\")"));
            Until(() => m.IsComplete);
            Assert.True(m.IsDownNormal && m.IsDriverNormal);
            Assert.Contains("feature 密封槽=1", File.ReadAllText(output + "DN50.sldprt"));
        }

        [Fact]
        public void CancelledWhileWaitingTheJobIsGoneAndThePushStartsNothing()
        {
            MxDownloadModel m = Create(CreateType.Step, "1001", "9x40", false, "1", "9", "40", "45");
            Until(() => m.IsWaitServerMsg);
            PageConsole.Call("DownModelList.CancleDown(\"1001\",\"9x40\",\"Step\",\"" + m.GUID + "\")");
            // Cancelling removes the job from both the queue and the running list.
            Assert.DoesNotContain(m, ModelHelper.listModel);
            Assert.DoesNotContain(ModelHelper.listModelDown, d => d.mxModel == m);

            // A push for the same product and SKU, as the server would send; with the job gone,
            // nothing runs, which the unchanged flag and missing file show after 500 ms.
            PastMessageHelper.PassMsgHandle("{\"MT\":\"5\",\"CT\":\"{Type:'4',ProdID:'1001',SkuName:'9x40'}\"}");
            Thread.Sleep(500);
            Assert.True(m.IsWaitServerMsg);
            Assert.False(File.Exists(output + "9x40.step"));

            // The list window the user closed opens anew when asked for again.
            DownModelList closed = DownModelList.frm;
            Ui.Invoke(() => closed.Close());
            Ui.Invoke(() => DownModelList.ShowInstance("http://x.example/modeldown.html", 600, 400, true));
            Assert.True(closed.IsDisposed);
            Assert.False(DownModelList.frm.IsDisposed);
        }

        [Fact]
        public void ProtocolLinksStartTheSameJobs()
        {
            SolidWorksSetting.swApp = new StubSldWorks();
            // The link goes through the protocol handler as when the app is opened by one; the
            // diameter 10 ends up in the part's properties.
            MxDownloadModel m = Link("md://message/?action=createmodel&modeltype=feature&skuname=10x30&prodid=1001&prodname=圆柱销&comp=恒远&ver=" + mxVer + "&remark=1:10;2:30;3:45");
            Until(() => m.IsComplete);
            Assert.Contains("prop 直径=10", File.ReadAllText(output + "10x30.sldprt"));

            // An old pack of one SKU is the finished file.
            m = Link("md://message/?action=download&modeltype=step&skuname=DN50&prodid=1002&prodname=法兰&comp=恒远&ver=" + mxVer + "&remark=&specId=50021");
            Until(() => m.IsComplete);
            Assert.True(m.IsDriverNormal);
            // The pack's file is saved as the step as it stands, which the product and SKU in its
            // header show.
            Assert.Contains("FILE_DESCRIPTION(('1002 DN50')", File.ReadAllText(output + "DN50.step"));
        }

        [Fact]
        public void ModelPagesAndTheNamingRuleOfStandardParts()
        {
            Ui.Invoke(() => ModelSet.ShowInstance("http://x.example/modelset.html", 400, 300, true));
            // SaveSet answers the page with an empty JSON string, and InitialSet returns the saved
            // rule in a list.
            Assert.Equal("\"\"", PageConsole.Call("ModelSet.SaveSet(\"标准 名称-规格\")"));
            Assert.Equal("[\"标准 名称-规格\"]", PageConsole.Call("ModelSet.InitialSet()"));
            // The rule "标准 名称-规格" joins standard, name and SKU, and the slash of the standard
            // becomes an underscore: "GB/T 119", 圆柱销, 6x20 gives "GB_T 119 圆柱销-6x20.step".
            ModelHelper.DownLoadModel(CreateType.Step, "6x20", "1001", "圆柱销", "", Items("6", "20", "45"), true, mxVer, true, "1", 0, "GB/T 119", "");
            Assert.Equal(output + "GB_T 119 圆柱销-6x20.step", ModelHelper.listModel[0].SaveFileName);

            object chosen = null;
            ModelType type = Ui.Show(() => new ModelType("http://x.example/modeltype.html", 200, 100, "1001", "6x20", 1));
            forms.Add(type);
            type.SelItem += (s, e) => chosen = s;
            PageConsole.Call("ModelType.ItemSel(\"Step\")");
            // SelItem gets the type in lower case, and the choice is also stored in the user
            // config, which Dispose restores.
            Assert.Equal("step", chosen);
            Assert.Equal(CreateType.Step, GlobalUser.userConfig.Createtype);

            Lectotype lt = Ui.Show(() => new Lectotype("http://x.example/chooseparams.html", 0, 0, null));
            forms.Add(lt);
            lt.SelParms += (s, e) => chosen = s;
            PageConsole.Call("Lectotype.SelParams([1,\"直径\",\"8\",\"1001\"])");
            // Numbers come back from the page as doubles, so they are turned into ints before
            // comparing.
            Assert.Equal(new object[] { 1, "直径", "8", "1001" }, ((List<object>)chosen).Select(x => x is double ? (object)Convert.ToInt32(x) : x));
        }

        [Fact]
        public void SettingsAddTheFoldersToTheCadProgramAndSaveTheFlags()
        {
            // Read first to prove the refused change leaves the flag as it was.
            bool hjLib = SysConfig.GetSysConfig().IsUseHJLib;
            string cwd = Directory.GetCurrentDirectory();
            Directory.CreateDirectory(Path.Combine(dir, "恒远模板"));
            File.WriteAllText(Path.Combine(dir, "恒远模板", "a.drwdot"), "prop 公司名称=\n");
            StubSldWorks sw = new StubSldWorks();
            // Preference 6 holds the template folders, separated by semicolons; the test's folder
            // must be appended to the existing entry.
            sw.Preferences[6] = @"C:\Templates";
            Ui.Invoke(() => SysSetting.ShowInstance("http://x.example/globalsetting.html", 600, 400, true));
            try
            {
                // The template folder is found from the current folder, which is process-wide and
                // so is restored in finally.
                Directory.SetCurrentDirectory(dir);
                SolidWorksSetting.swApp = sw;
                // "0" means the folder was added; the template's empty company property is filled
                // in as well.
                Assert.Equal("\"0\"", PageConsole.Call("SysSetting.UseFileTemp(true)"));
                Assert.Equal(@"C:\Templates;" + dir + @"\恒远模板", sw.Preferences[6]);
                Assert.Contains("prop 公司名称=恒远软件", File.ReadAllText(Path.Combine(dir, "恒远模板", "a.drwdot")));
                Assert.True(SysConfig.GetSysConfig().IsUseFileTemp);

                // No CAD program running: the page gets "1" and the flag stays.
                SolidWorksSetting.swApp = null;
                Assert.Equal("\"1\"", PageConsole.Call("SysSetting.UseHJLib(true)"));
                Assert.Equal(hjLib, SysConfig.GetSysConfig().IsUseHJLib);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        /// <summary>
        /// Queues a model as the page's CreateModel does and shows the list window, which starts it.
        /// </summary>
        private MxDownloadModel Create(CreateType type, string prodId, string sku, bool hasStep, string isNew, params string[] values)
        {
            // The empty standard leaves the saved file named by SKU alone, as the tests expect.
            ModelHelper.DownLoadModel(type, sku, prodId, "圆柱销", "恒远", Items(values), false, mxVer, hasStep, isNew, 0, "", "50021");
            // The newest job is at index 0, which this and Link rely on.
            MxDownloadModel m = ModelHelper.listModel[0];
            // Showing the open list window again starts the queued job.
            Ui.Invoke(() => DownModelList.ShowInstance("http://x.example/modeldown.html", 600, 400, true));
            return m;
        }

        private MxDownloadModel Link(string url)
        {
            // The handler adds the job off the test thread, so the count taken first tells when
            // the new one has arrived.
            int count = ModelHelper.listModel.Count;
            ProtocolClientHandler.proParam = new BaseProtocolParamModel(url);
            ProtocolClientHandler.DealWithParams();
            Until(() => ModelHelper.listModel.Count > count);
            Ui.Invoke(() => DownModelList.ShowInstance("http://x.example/modeldown.html", 600, 400, true));
            return ModelHelper.listModel[0];
        }

        private static List<LectoItem> Items(params string[] values)
        {
            // A single value names the one size of an old pack; otherwise up to three values are
            // named in order, so a fourth would fall outside names.
            string[] names = values.Length == 1 ? new[] { "公称通径" } : new[] { "直径", "长度", "倒角角度" };
            return values.Select((v, i) => new LectoItem { ID = i + 1, Name = names[i], Value = v }).ToList();
        }

        private static void Until(Func<bool> done)
        {
            // Polls every 50 ms for up to 20 s; the final assert checks once more, so a condition
            // met at the deadline still passes.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
            Assert.True(done());
        }

        private static void Copy(string from, string to)
        {
            // Copies a folder tree recursively; File.Copy throws if a target file exists, so the
            // target must be new or hold no same-named files.
            Directory.CreateDirectory(to);
            foreach (string d in Directory.GetDirectories(from))
            {
                Copy(d, Path.Combine(to, Path.GetFileName(d)));
            }
            foreach (string f in Directory.GetFiles(from))
            {
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            }
        }

        /// <summary>
        /// The model jobs run for a signed-in user: a blank one when no earlier test made one current.
        /// </summary>
        public sealed class SignedIn
        {
            public SignedIn()
            {
                // An existing user is kept, so only a run with no user gets the blank one.
                if (GlobalUser.UserInfo == null) GlobalUser.InitializeGlobalUser(new UserModel());
            }
        }
    }
}
