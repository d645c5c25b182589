/*
 * Drives the signed-in main window's page bridge through PageConsole calls and checks three
 * things: the replies, the console lines the pages hear, and the files, clipboard and settings
 * left behind. All tests share the MainSession fixture of the MainProgram collection, whose main
 * window is made once. Raise and Modal do their work on the UI thread through Ui.Invoke. Modal
 * starts a WinForms timer before showing a blocking dialog, so that the close action runs from
 * that thread's modal message loop once the dialog is up. Tests that change global user, login or
 * system settings put them back before they end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using _SCREEN_CAPTURE;
using BaseData;
using BaseUI;
using BaseUI.Forms;
using evtafen.Forms;
using NetDimension.NanUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The main program's page jobs (issue 12): chat files, screenshots, font, settings, profile,
    /// plugins, tools upload, pictures and the two dialogs, on the signed-in main window of the
    /// main-program session.
    /// </summary>
    [Collection("MainProgram")]
    public class PageJobsTests
    {
        private readonly MainSession session;
        private readonly Main main;

        /// <summary>
        /// EnsureMain hands back the fixture's main window. Clearing the console here means each
        /// test's waits and its Single or DoesNotContain checks see only lines written during that
        /// test.
        /// </summary>
        public PageJobsTests(MainSession session)
        {
            this.session = session;
            main = session.EnsureMain();
            PageConsole.Clear();
        }

        /// <summary>
        /// Calls a protected Control handler such as OnMouseDown or OnKeyDown by reflection on the
        /// UI thread, so the control reacts as though Windows had sent the event. The name must
        /// match a non-public instance method of Control, or GetMethod yields null and the call
        /// throws.
        /// </summary>
        private static void Raise(Control control, string method, EventArgs e)
        {
            Ui.Invoke(() => typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e }));
        }

        /// <summary>
        /// Runs a modal dialog on the UI thread; close is called on the UI thread once the dialog is up.
        /// </summary>
        private static T Modal<T>(Func<T> show, Func<bool> isUp, Action close)
        {
            return Ui.Invoke(() =>
            {
                // The timer is made and started before show because show blocks until the dialog
                // closes. Its ticks are then delivered by the dialog's own modal loop every 100
                // ms.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // Until isUp sees the dialog, each tick returns and the timer keeps running.
                    if (!isUp()) return;
                    // Disposing before close stops further ticks, so close runs once even if it
                    // pumps messages itself.
                    timer.Dispose();
                    close();
                };
                timer.Start();
                // Returns only after close has ended the dialog; if isUp never becomes true, the
                // call does not return.
                return show();
            });
        }

        /// <summary>
        /// Modal for a file dialog. Where it has no folder to open in, it opens in the Desktop
        /// folder, which every Windows account has; without it the dialog stops on a message box.
        /// The folder is made for the call and removed again if it was not there.
        /// </summary>
        private static T FileDialog<T>(Func<T> show, Func<bool> isUp, Action close)
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // hadDesktop lets the finally block remove only a folder that this call created;
            // Directory.Delete without recursion needs that folder to be empty again.
            bool hadDesktop = Directory.Exists(desktop);
            Directory.CreateDirectory(desktop);
            try
            {
                return Modal(show, isUp, close);
            }
            finally
            {
                if (!hadDesktop) Directory.Delete(desktop);
            }
        }

        [Fact]
        public void ChatFilesGoUpAndComeDownIntoTheReceiveFolder()
        {
            string dir = Path.Combine(session.Temp, "chat");
            Directory.CreateDirectory(dir);
            // Both files live in the session's temp folder, so nothing outside the test area is
            // written.
            string small = Path.Combine(dir, "drawing.txt"), big = Path.Combine(dir, "big.bin");
            File.WriteAllText(small, "part list");
            // SetLength makes a 51 MB file without writing its bytes. The upload call refuses it
            // at once with a [0, message] reply, while the small file is accepted with a [1, ...]
            // reply.
            using (FileStream f = File.Create(big)) f.SetLength(51L * 1024 * 1024);
            Assert.StartsWith("[0,\"发送的文件不能超过500M", PageConsole.Call("Main.UploadFile(\"10002\",1,\"\",0,\"" + big + "\")"));
            Assert.StartsWith("[1,", PageConsole.Call("Main.UploadFile(\"10002\",1,\"\",0,\"" + small + "\")"));
            // The guid is cut from the completion line: split at "FileGuid":" and keep up to the
            // next quote, so ..."FileGuid":"ab12",... gives ab12. FileRecord maps that guid to the
            // local path the file was sent from.
            string done = PageConsole.WaitFor(l => l.StartsWith("js[Main] onUploadProgress(") && l.Contains("\"IsComplete\":true"), 10000);
            string guid = done.Split(new[] { "\"FileGuid\":\"" }, StringSplitOptions.None)[1].Split('"')[0];
            Assert.Equal(small, FileRecord.GetRecord(guid));

            // An upload cancelled by its transfer id while it runs: the page hears no more of it.
            using (FileStream f = File.Create(big)) f.SetLength(49L * 1024 * 1024);
            // The reply is a JSON array whose second element is itself a JSON string. Its
            // TransGuid is the transfer id; calling UploadFile with mode 0 and that id cancels the
            // upload. The 2-second wait then expects no completion line.
            string transfer = (string)JObject.Parse((string)JArray.Parse(PageConsole.Call("Main.UploadFile(\"10002\",1,\"\",0,\"" + big + "\")"))[1])["TransGuid"];
            Assert.NotNull(PageConsole.WaitFor(l => l.StartsWith("js[Main] onUploadProgress(") && l.Contains(transfer), 10000));
            Assert.Equal("undefined", PageConsole.Call("Main.UploadFile(\"10002\",0,\"" + transfer + "\")"));
            Assert.Null(PageConsole.WaitFor(l => l.Contains(transfer) && l.Contains("\"IsComplete\":true"), 2000));

            // The sent file is gone here: opening it downloads it into the receive folder.
            File.Delete(small);
            // With the sent file deleted, mode 0 has to fetch the guid from the server. Progress
            // 100 with state 2 marks the end, after which the record points into the account's
            // receive folder instead of the old path.
            Assert.Equal("undefined", PageConsole.Call("Main.OpenFile(\"" + guid + "\",0,\"drawing.txt\",\"t1\")"));
            MainSession.Wait("js[Main] onDownloadProgress('" + guid + "',100,2,'t1')");
            Assert.True(SpinWait.SpinUntil(() => FileRecord.GetRecord(guid) != small, 3000));
            string received = FileRecord.GetRecord(guid);
            Assert.StartsWith(DirManage.Instance.ReceiveFileDir("md10001"), received);
            Assert.EndsWith("drawing.txt", received);
            Assert.Equal("part list", File.ReadAllText(received));
            // A key the client has no record of gets the string "0" back at once.
            Assert.Equal("\"0\"", PageConsole.Call("Main.OpenFile(\"NW123\",0,\"a.txt\",\"t2\")"));
            // A name with folder parts is saved in the receive folder under its own name.
            File.WriteAllText(session.Store("files", "up1"), "named");
            // The content written for up1 is what the download must bring back. The "../" part is
            // dropped, so the file lands directly at the receive folder plus up.txt.
            PageConsole.Call("Main.OpenFile(\"up1\",0,\"../up.txt\",\"t4\")");
            MainSession.Wait("js[Main] onDownloadProgress('up1',100,2,'t4')");
            Assert.Equal("named", File.ReadAllText(DirManage.Instance.ReceiveFileDir("md10001") + "up.txt"));
            // Save As over a file the user agrees to replace.
            string saved = Path.Combine(dir, "saved.txt");
            File.WriteAllText(saved, "old");
            string shown = Path.GetFileName(received);
            // The save dialog is found by the ComboBox that shows the suggested name. Every
            // message box meanwhile gets its first button clicked, which answers the replace
            // question; that timer is disposed on the UI thread afterwards.
            Func<Form> dialog = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Controls.OfType<ComboBox>().Any(c => c.Text == shown));
            System.Windows.Forms.Timer replace = Ui.AnswerMessageBoxes(box => box.Controls.OfType<Button>().First().PerformClick());
            // Mode 1 is Save As. The close step types the target path over the suggested name and
            // presses Save, and the old content of saved.txt is expected to be replaced.
            FileDialog(() => PageConsole.Call("Main.OpenFile(\"" + guid + "\",1,\"" + shown + "\",\"t5\")"), () => dialog() != null, () =>
            {
                Form save = dialog();
                save.Controls.OfType<ComboBox>().Single(c => c.Text == shown).Text = saved;
                save.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
            });
            Ui.Invoke(() => replace.Dispose());
            Assert.Equal("part list", File.ReadAllText(saved));
            // A key the server lacks: the page hears of the error, no progress, and no file is left.
            PageConsole.Call("Main.OpenFile(\"lost1\",0,\"lost.txt\",\"t3\")");
            // The first progress line for lost1 must already be the error report (90, state 1),
            // with no earlier progress.
            Assert.Equal("js[Main] onDownloadProgress('lost1',90,1,'t3')", MainSession.Wait("js[Main] onDownloadProgress('lost1'"));
            Assert.False(File.Exists(DirManage.Instance.ReceiveFileDir("md10001") + "lost.txt"));

            // AttachFileOp with 1 puts the received file on the clipboard as a file-drop list; an
            // unknown guid gets a [0, message] reply instead.
            Assert.StartsWith("[1,", PageConsole.Call("Main.AttachFileOp(1,\"" + guid + "\")"));
            Assert.Equal(received, Ui.Invoke(() => Clipboard.GetFileDropList()[0]));
            Assert.Equal("[0,\"文件不存在或已被移除.\"]", PageConsole.Call("Main.AttachFileOp(1,\"nosuch\")"));

            // A download the page starts itself, reported to its callback.
            string model = "{\\\"ServerPath\\\":\\\"http://127.0.0.1:" + session.Server.Port + "/api/v1/File/DownLoadFile?filePath=" + guid + "\\\",\\\"LocalPath\\\":\\\"copy.txt\\\",\\\"Key\\\":\\\"k-" + guid + "\\\",\\\"CallBack\\\":\\\"onFileDown\\\"}";
            Assert.Contains("\"State\":1", PageConsole.Call("Main.FileDownLoad(\"" + model + "\")"));
            Assert.NotNull(PageConsole.WaitFor(l => l.StartsWith("js[Main] onFileDown({") && l.Contains("\"IsComplete\":true,\"DownDesc\":null"), 10000));
            Assert.Equal("part list", File.ReadAllText(FileRecord.GetRecord("k-" + guid)));
            // Text that does not parse as JSON is answered with State 0 rather than an exception.
            Assert.Contains("\"State\":0", PageConsole.Call("Main.FileDownLoad(\"{not json\")"));
        }

        [Fact]
        public void TheCapturedRegionReachesThePageAndEscapeSendsNothing()
        {
            // The guide-line setting is kept so the end of the test can restore it after the L key
            // changes it.
            bool lines = GlobalUser.userConfig.CutImgLine;
            // Starting a capture hides the main window; the capture form then appears within up to
            // 5 seconds.
            PageConsole.Call("Main.CaptrueImg(1)");
            Assert.False(Ui.Invoke(() => main.Visible));
            FrmCapture capture = null;
            SpinWait.SpinUntil(() => (capture = Ui.Invoke(() => Application.OpenForms.OfType<FrmCapture>().FirstOrDefault())) != null, 5000);
            // Dragging from (10,10) to (60,40) selects a 50×30 region, which is the image size
            // checked below. Enter then accepts the selection.
            Raise(capture, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
            Raise(capture, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 60, 40, 0));
            Raise(capture, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 60, 40, 0));
            Raise(capture, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            // The page receives a data URL. The text after its comma is the base64 PNG, with the
            // trailing quote and parenthesis trimmed off.
            string png = MainSession.Wait("js[Main] onPasteImg('data:image/png;base64,").Split(',')[1].TrimEnd('\'', ')');
            using (Image image = Image.FromStream(new MemoryStream(Convert.FromBase64String(png))))
            {
                Assert.Equal(new Size(50, 30), image.Size);
            }
            Assert.True(SpinWait.SpinUntil(() => Ui.Invoke(() => main.Visible), 3000));

            // Ctrl+Alt+A: L switches the guide lines (kept for the next capture), Esc cancels.
            PageConsole.Clear();
            // 0x0312 is the Windows hot-key message. Its lParam carries the modifiers in the low
            // word (3 is Alt plus Control) and the key in the high word. Calling WndProc directly
            // acts as if the registered hot key was pressed.
            Ui.Invoke(() => typeof(Main).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { Message.Create(main.Handle, 0x0312, IntPtr.Zero, (IntPtr)(((int)Keys.A << 16) | 3)) }));
            capture = Ui.Invoke(() => Application.OpenForms.OfType<FrmCapture>().Single());
            Assert.Equal(lines, capture.CutImgLine);
            Raise(capture, "OnKeyDown", new KeyEventArgs(Keys.L));
            Raise(capture, "OnKeyDown", new KeyEventArgs(Keys.Escape));
            // The toggled guide-line setting is saved even though Escape cancels. No onPasteImg
            // line may appear for a cancelled capture.
            Assert.True(SpinWait.SpinUntil(() => GlobalUser.userConfig.CutImgLine != lines, 3000));
            Assert.DoesNotContain(PageConsole.Lines, l => l.Contains("onPasteImg"));
            GlobalUser.userConfig.CutImgLine = lines;
        }

        [Fact]
        public void SettingsAreSavedReadBackAndApplied()
        {
            // The font is stored and read back as a two-element array holding the name and the
            // size text.
            PageConsole.Call("Main.SaveFont(\"宋体\",\"14\")");
            Assert.Equal("[\"宋体\",\"14\"]", PageConsole.Call("Main.GetFont()"));

            // The serialized config and the login DataPath are kept so the end of the test can
            // restore both.
            string config = JsonConvert.SerializeObject(GlobalUser.userConfig), dataPath = GlobalUser.logUserModel.DataPath;
            Saved saved = new Saved();
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            bool hadDesktop = Directory.Exists(desktop);
            // openFrm opens the settings page in a form registered as SysSetting; its load line
            // must appear before the SaveUserConfig calls can reach it.
            PageConsole.Call("Main.openFrm(\"http://mdbox.web/Web/setting.html\",600,420,0,\"globalsetting\",1)");
            MainSession.Wait("load[SysSetting] http://mdbox.web/Web/setting.html");
            // Each entry is the key and value arguments for one SaveUserConfig call. ModelPath
            // takes an extra third argument.
            string[] saves =
            {
                "\"autoLogin\",\"false\"", "\"closeType\",\"2\"", "\"topMost\",\"true\"", "\"twinkle\",\"false\"", "\"voice\",\"false\"",
                "\"shake\",\"false\"", "\"docPath\",\"" + session.Temp + "\"", "\"OpenNewTab\",2", "\"FloatFrmShowType\",1",
                "\"ModelNameRule\",\"名称-规格\"", "\"ModelPath\",\"" + session.Temp + "\",1", "\"SoftType\",1"
            };
            foreach (string save in saves)
            {
                Assert.Equal("1", PageConsole.Call("SysSetting.SaveUserConfig(" + save + ")"));
            }
            // Every known key answers "1"; an unknown key answers "0".
            Assert.Equal("0", PageConsole.Call("SysSetting.SaveUserConfig(\"nosuch\",1)"));
            string read = PageConsole.Call("SysSetting.LoadConfig()");
            // LoadConfig reports booleans as 0 or 1, so "false" for autoLogin comes back as 0 and
            // "true" for topMost as 1. The third ModelPath argument appears as ModelPathAsk 1.
            foreach (string part in new[] { "\"autoLogin\":0", "\"closeType\":2", "\"topMost\":1", "\"twinkle\":0", "\"voice\":0", "\"shake\":0", "\"OpenNewTab\":2", "\"FloatFrmShowType\":1", "\"ModelNameRule\":\"名称-规格\"", "\"ModelPathAsk\":1", "\"SoftType\":1" })
            {
                Assert.Contains(part, read);
            }
            // docPath becomes the login record's DataPath with a trailing backslash. topMost is
            // applied to the live window at once.
            Assert.Equal(session.Temp + "\\", LoginUser.GetLoggUser(10001).DataPath);
            Assert.True(Ui.Invoke(() => main.TopMost));
            // SoftType 1 is passed on to the main page and puts one shortcut on the desktop.
            // Saving SoftType 0 removes it and leaves the other shortcut, whose first byte and
            // embedded program path are then checked before it is deleted.
            MainSession.Wait("js[Main] onTaskTransfer('ChangeSoftType','1')");
            Assert.True(File.Exists(Path.Combine(desktop, "evtafen.lnk")));
            Assert.Equal("1", PageConsole.Call("SysSetting.SaveUserConfig(\"SoftType\",0)"));
            Assert.False(File.Exists(Path.Combine(desktop, "evtafen.lnk")));
            byte[] link = File.ReadAllBytes(Path.Combine(desktop, "设计宝.lnk"));
            Assert.Equal(0x4C, link[0]);
            Assert.Contains(Path.Combine(AppUtility.StartupPath, "evtafen.exe"), System.Text.Encoding.Default.GetString(link));
            File.Delete(Path.Combine(desktop, "设计宝.lnk"));
            if (!hadDesktop) Directory.Delete(desktop);

            // With no repair file present, RepairSw reports the error to the settings page.
            PageConsole.Call("SysSetting.RepairSw()");
            MainSession.Wait("js[SysSetting] onShowError('修复文件不存在");
            // Restoring in this order writes the old config back to disk before Saved is disposed.
            // It then resets DataPath in both the login history and memory, and drops TopMost.
            JsonConvert.PopulateObject(config, GlobalUser.userConfig);
            UserConfig.SaveConfig();
            saved.Dispose();
            LoginUser.UpdateLogUser(10001, "DataPath", dataPath);
            GlobalUser.logUserModel.DataPath = dataPath;
            Ui.Invoke(() => main.TopMost = false);
        }

        [Fact]
        public void TheProfileChangesTheNamesInMemoryAndInTheLoginHistory()
        {
            // user is the live signed-in object, and record is a copy of the login-history entry
            // used to restore it afterwards.
            UserModel user = GlobalUser.UserInfo;
            LoginUserModel record = LoginUser.GetLoggUser(10001);
            PageConsole.Call("Main.openFrm(\"http://mdbox.web/Web/myinfo.html\",500,400,0,\"updatemyinfo\",1)");
            MainSession.Wait("load[EditUserInfo]");
            // Saving a profile for another user id (10002) leaves the signed-in user's names
            // untouched.
            PageConsole.Call("EditUserInfo.SaveUserInfo(10002,\"别人\",0,\"other\",\"\")");
            Assert.Equal("张伟", user.RealName);
            // Saving for the signed-in id updates the real name, user name and signature in
            // memory, and the real and login names in the login history. It also tells the main
            // page through onTaskTransfer.
            PageConsole.Call("EditUserInfo.SaveUserInfo(10001,\"张伟伟\",0,\"zhangww\",\"签名\")");
            Assert.Equal(new[] { "张伟伟", "zhangww", "签名" }, new[] { user.RealName, user.UserName, user.Signature });
            LoginUserModel changed = LoginUser.GetLoggUser(10001);
            Assert.Equal(new[] { "张伟伟", "zhangww" }, new[] { changed.RealName, changed.LoginName });
            MainSession.Wait("js[Main] onTaskTransfer('UpdateUserInfo','{\"UserID\":10001");
            // Puts the in-memory names back; AddLoggUser writes the saved record over the changed
            // one.
            user.RealName = "张伟";
            user.UserName = "zhangwei";
            user.Signature = "机械设计";
            LoginUser.AddLoggUser(record);
        }

        [Fact]
        public void APluginIsDownloadedUnpackedRecordedAndFoundAgain()
        {
            // SavePath, SoftKey, Version and BaseFile together place the unpacked file at
            // Plugin/PartsCalc/1.2.0/PartsCalc.txt under the startup folder.
            string plugin = "{\"SoftId\":101,\"SoftKey\":\"PartsCalc\",\"Name\":\"零件计算器\",\"Version\":\"1.2.0\",\"BaseFile\":\"PartsCalc.txt\",\"SavePath\":\"Plugin/\",\"SoftSize\":\"1KB\"}";
            Assert.StartsWith("[0,", PageConsole.Call("Main.LocalPluginExists(\"PartsCalc\")"));
            PageConsole.Call("Main.downloadPlugin(" + plugin + ")");
            MainSession.Wait("js[Main] onDownProgress({");
            // The download list page is opened after the download has started. It is still
            // expected to receive the item, its finished progress and its completion.
            PageConsole.Call("Main.openFrm(\"http://mdbox.web/Web/downtips.html\",500,400,0,\"downtips\",1)");
            MainSession.Wait("js[DownLoadList] onAddDownloadItem('101','PartsCalc','零件计算器','1KB')");
            MainSession.Wait("js[DownLoadList] onShowProgress('101','0','00:00:00','100','success')");
            MainSession.Wait("js[DownLoadList] onDownComplate('PartsCalc')");
            string installed = Path.Combine(AppUtility.StartupPath, "Plugin", "PartsCalc", "1.2.0", "PartsCalc.txt");
            try
            {
                Assert.True(File.Exists(installed));
                Assert.StartsWith("[1,", PageConsole.Call("Main.LocalPluginExists(\"PartsCalc\")"));
                Assert.Contains("PartsCalc", PageConsole.Call("Main.GetLocalPlugin()"));
                // OpenPlugin answers "0" for the installed version and "2" for a version that is
                // not installed.
                Assert.Equal("0", PageConsole.Call("Main.OpenPlugin({\"BaseFile\":\"PartsCalc.txt\",\"SoftKey\":\"PartsCalc\",\"Version\":\"1.2.0\"})"));
                Assert.Equal("2", PageConsole.Call("Main.OpenPlugin({\"BaseFile\":\"PartsCalc.txt\",\"SoftKey\":\"PartsCalc\",\"Version\":\"9.0\"})"));
            }
            finally
            {
                // The finally block removes both the install folder and the zip folder, even when
                // an assertion fails, so later runs start with no plugin.
                Directory.Delete(Path.Combine(AppUtility.StartupPath, "Plugin"), true);
                Directory.Delete(PluginOperatorMethod.ZipPluginBasePath, true);
            }
        }

        [Fact]
        public void ToolsAreZippedAndUploadedOnlyUpTo600MB()
        {
            PageConsole.Call("Main.openFrm(\"http://mdbox.web/Web/uploadtools.html\",500,400,0,\"uploadtools\",1)");
            MainSession.Wait("load[ToolsUpload]");
            string dir = Path.Combine(session.Temp, "tool");
            Directory.CreateDirectory(Path.Combine(dir, "lib"));
            File.WriteAllText(Path.Combine(dir, "calc.exe"), "MZ");
            File.WriteAllText(Path.Combine(dir, "lib", "data.ini"), "a=1");
            // The tool is chosen in the file dialog, its path typed in as a user does.
            Func<Form> dialog = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "选择文件");
            string chosen = FileDialog(() => PageConsole.Call("ToolsUpload.chooseFile()"), () => dialog() != null, () =>
            {
                dialog().Controls.OfType<ComboBox>().Single(c => c.Text == "").Text = Path.Combine(dir, "calc.exe");
                dialog().Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
            });
            // The reply lists the chosen file first and then the folder's other entries; the lib
            // folder appears with Type 0.
            Assert.StartsWith("[\"calc.exe\",", chosen);
            Assert.Contains("{\"Type\":0,\"Name\":\"lib\"}", chosen);
            // The zip and upload replies are checked as the text that reaches the page callbacks
            // named zip and up. A finished upload is reported as progress 100 with an empty
            // message.
            Assert.StartsWith("fn:zip([1,\"zip\",", MainSession.CallBack("ToolsUpload.zipFile(fn:zip,[{\"Name\":\"calc.exe\"},{\"Name\":\"lib\"}])", "zip"));
            Assert.Equal("fn:up(\"\")", MainSession.CallBack("ToolsUpload.uploadFile(fn:up,101)", "up"));
            MainSession.Wait("js[ToolsUpload] onToolsUploadProgress(1,100,'')");
            // A 601 MB file passes the 600 MB limit, so zipping it fails with a [0, message]
            // reply.
            using (FileStream f = File.Create(Path.Combine(dir, "huge.bin"))) f.SetLength(601L * 1024 * 1024);
            Assert.StartsWith("fn:big([0,\"压缩文件失败,文件大小不能超过600MB.\"", MainSession.CallBack("ToolsUpload.zipFile(fn:big,[{\"Name\":\"huge.bin\"}])", "big"));
            Ui.Invoke(() => ToolsUpload.frm.Close());

            PageConsole.Call("Main.openFrm(\"http://mdbox.web/Web/tooladd.html\",400,300,0,\"tool-add\",1)");
            MainSession.Wait("load[ToolAdd] http://mdbox.web/Web/tooladd.html");
            // Opening the same tool-add form a second time must not load its page again. The 300
            // ms pause gives a second load time to show before the count is checked.
            PageConsole.Call("Main.openFrm(\"http://mdbox.web/Web/tooladd.html\",400,300,0,\"tool-add\",1)");
            Thread.Sleep(300);
            Assert.Single(PageConsole.Lines, l => l == "load[ToolAdd] http://mdbox.web/Web/tooladd.html");
        }

        [Fact]
        public void PicturesOpenInOneViewer()
        {
            // The first ViewImg opens the viewer and sends it the shown picture together with the
            // whole list, which includes b.jpg.
            PageConsole.Call("Main.ViewImg(\"http://mdbox.web/Web/viewpic.html\",\"http://pic.example/a.jpg\",600,450,[\"http://pic.example/a.jpg\",\"http://pic.example/b.jpg\"])");
            MainSession.Wait("load[ViewPic] http://mdbox.web/Web/viewpic.html");
            Assert.Contains("b.jpg", MainSession.Wait("js[ViewPic] onReceiveImg('http://pic.example/a.jpg'", 3000));
            // The second call, with other sizes and another picture, reuses the open viewer: one
            // load line in total, but two onReceiveImg lines.
            PageConsole.Call("Main.ViewImg(\"http://mdbox.web/Web/viewpic.html\",\"http://pic.example/b.jpg\",700,500,[\"http://pic.example/b.jpg\"])");
            MainSession.Wait("js[ViewPic] onReceiveImg('http://pic.example/b.jpg'", 3000);
            Assert.Single(PageConsole.Lines, l => l.StartsWith("load[ViewPic]"));
            Assert.Equal(2, PageConsole.Lines.Count(l => l.StartsWith("js[ViewPic] onReceiveImg(")));
        }

        [Fact]
        public void TheQuestionAndAccountDialogsAnswerFromTheirPages()
        {
            // asked is true once the question page has received its text. The console is cleared
            // between the two questions so that the second Modal waits for its own page.
            Func<bool> asked = () => PageConsole.Lines.Any(l => l.StartsWith("js[MsgQuestion] loadConfirm('删除这个文件？'"));
            // The page's sure call closes the dialog with OK, and its cancel call closes it with
            // Cancel.
            Assert.Equal(DialogResult.OK, Modal(() => MsgQuestion.ShowQuestion("删除这个文件？"), asked, () => PageConsole.Call("MsgQuestion.sure()")));
            PageConsole.Clear();
            Assert.Equal(DialogResult.Cancel, Modal(() => MsgQuestion.ShowQuestion("删除这个文件？"), asked, () => PageConsole.Call("MsgQuestion.cancel()")));

            List<UserModel> users = new List<UserModel> { new UserModel { UserID = 10001, Mdt = "md10001" }, new UserModel { UserID = 10002, Mdt = "md10002" } };
            // The dialog is built on the UI thread. Once the page has received the user count,
            // setUser(10002) picks the second user and closes the dialog with OK.
            ChooseLoginUser choose = Ui.Invoke(() => new ChooseLoginUser(users));
            Assert.Equal(DialogResult.OK, Modal(() => choose.ShowDialog(), () => PageConsole.Lines.Any(l => l.StartsWith("js[ChooseLoginUser] userCount([")), () => PageConsole.Call("ChooseLoginUser.setUser(10002)")));
            Assert.Equal("md10002", choose.SelUser.Mdt);
        }
    }
}
