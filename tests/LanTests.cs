/*
 * Runs the program's LAN messaging end to end inside the test process. A fixture starts the
 * program's LanMessageHelper on a shown page as user 900001, and a bare IPMClient as user 900002;
 * both sit on loopback addresses and share a free port given through environment variables. Each
 * test acts on one side and checks the other. The page side is reached through PageConsole: Call
 * evaluates a LanPage function and returns its printed result, and Js waits for the js[LanPage]
 * line the helper prints when it calls into the page. The peer side reports through blocking
 * queues that the fixture fills from its events, and MainProgramTests.Next reads them.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using BaseControl;
using BaseData;
using BaseLanChat;
using BaseUI;
using evtafen;
using FSLib.IPMessager;
using FSLib.IPMessager.Core;
using FSLib.IPMessager.Entity;
using NetDimension.NanUI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// LAN messaging as the program joins it: LanMessageHelper with its functions on a page, as user
    /// 900001 on 127.0.0.2, and a bare library client on 127.0.0.3 as user 900002 (both on a free
    /// port, broadcasting on 127.255.255.255).
    /// </summary>
    public class LanTests : IClassFixture<LanTests.Lan>
    {
        /// <summary>
        /// The peer's group name. The helper tells hosts apart by group name, so the page functions
        /// take this value as the host id.
        /// </summary>
        private const string PeerId = "900002";
        private readonly Lan lan;

        public LanTests(Lan lan)
        {
            this.lan = lan;
            // Drops queued peer events from earlier tests, so a Next call below can only return
            // something this test caused.
            lan.Drain();
            // Going online again undoes tests that leave the peer offline. The wait needs both
            // sides: the page reports the peer online, and the peer has seen the helper, because
            // HelperHost is the target of every peer send.
            lan.Peer.Online();
            Assert.True(SpinWait.SpinUntil(() => Call("HostIsOnline", PeerId) == "1" && lan.HelperHost != null, 10000));
            // Clearing after the handshake keeps its presence lines away from the Js and WaitFor
            // calls of the test.
            PageConsole.Clear();
        }

        [Fact]
        public void Presence_ReachesThePage()
        {
            lan.Peer.OffLine();
            // The peer going offline must reach the page as onHostState with state 0, and
            // HostIsOnline must then return "0".
            Js("onHostState('" + PeerId + "',0)");
            Assert.Equal("0", Call("HostIsOnline", PeerId));
            PageConsole.Clear();
            lan.Peer.Online();
            Js("onHostState('" + PeerId + "',1)");
            Assert.Equal("1", Call("HostIsOnline", PeerId));
        }

        [Fact]
        public void OfferedFile_IsSavedIntoTheUsersFolderAndRecorded()
        {
            // Writes 300000 patterned bytes, which are compared byte for byte once saved.
            string source = lan.NewFile("report.txt", 300000);
            // Build turns the path into the task items PerformSendFile offers to the helper's
            // host.
            lan.Peer.PerformSendFile(Build(source), "Bob", false, false, lan.HelperHost);
            string offer = Js("onReceiveLanFileRequest(");
            Assert.Contains("\"UserName\":\"Bob\"", offer);
            // The offer line carries the package id as MsgID in its JSON. Every later page call
            // and record key for this transfer uses that id.
            string pkg = MsgId(offer);
            // The first argument 1 accepts the offer. The file lands under the user's DataPath,
            // which the fixture points into Dir.
            Call("ReceiveLanFile", 1, pkg);
            Js("onReceiveLanFileComplete(", pkg);
            Assert.NotNull(PageConsole.WaitFor(l => l.Contains("onTransferLanFile(") && l.Contains(pkg), 1000));
            string saved = Path.Combine(GlobalUser.logUserModel.DataPath, "report.txt");
            // A received file is recorded under "NW" plus the package id, with the saved path as
            // its value. The record can be written after the page line, so the check is polled.
            Assert.True(SpinWait.SpinUntil(() => FileRecord.GetRecord("NW" + pkg) == saved, 10000));
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(saved));
            // The sender side must also finish the same package, as reported by the peer's
            // SendTaskFinished.
            Assert.Equal(ulong.Parse(pkg), MainProgramTests.Next(lan.SendFinished, p => true));
        }

        [Fact]
        public void SendLanFile_SendsAFolder()
        {
            string folder = Path.Combine(lan.Dir, "drawings");
            // Besides the two files, the folder holds an empty nested directory, so the structure
            // is checked as well as the files. The sizes give 6 + 100000 = 100006 bytes, checked
            // below as TotalSize.
            Directory.CreateDirectory(Path.Combine(folder, "sub", "empty"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "part A");
            File.WriteAllBytes(Path.Combine(folder, "sub", "b.bin"), new byte[100000]);
            // The arguments are the path, the host id and a name; the name arrives at the peer as
            // the offer's NormalMsg.
            Call("SendLanFile", folder, PeerId, "Alice");
            FileReceivedEventArgs offer = MainProgramTests.Next(lan.Offers, o => true);
            Assert.Equal("Alice", offer.Message.NormalMsg);
            // A folder travels as a single task item marked IsFolder and named after the folder
            // alone.
            FileTaskItem item = offer.File.TaskList.Single();
            Assert.True(item.IsFolder);
            Assert.Equal("drawings", item.Name);
            Assert.Equal(100006UL, item.TotalSize);
            Js("onSendLanFileRequest(", offer.File.PackageID.ToString());
            string target = Directory.CreateDirectory(Path.Combine(lan.Dir, "peer")).FullName;
            // FullPath set before AddReceiveTask decides where the peer writes. The folder arrives
            // under target with its own name.
            item.FullPath = target;
            lan.Peer.FileTaskManager.AddReceiveTask(offer.File);
            Js("onSendLanFileComplete(", offer.File.PackageID.ToString());
            // A sent folder is recorded under "NWD" plus the package id, with the source folder as
            // its value.
            Assert.True(SpinWait.SpinUntil(() => FileRecord.GetRecord("NWD" + offer.File.PackageID) == folder, 10000));
            Assert.Equal("part A", File.ReadAllText(Path.Combine(target, "drawings", "a.txt")));
            Assert.Equal(100000, new FileInfo(Path.Combine(target, "drawings", "sub", "b.bin")).Length);
            Assert.True(Directory.Exists(Path.Combine(target, "drawings", "sub", "empty")));
        }

        [Fact]
        public void SendLanFile_RefusesEmptyFilesAndHostsNotOnline()
        {
            string empty = lan.NewFile("empty.txt", 0);
            // Host 900099 never came online, so this send is refused.
            Call("SendLanFile", lan.NewFile("x.txt", 10), "900099", "Alice");
            // A zero-byte file is refused, and the page gets onShowError.
            Call("SendLanFile", empty, PeerId, "Alice");
            Js("onShowError(");
            Call("SendLanFile", lan.NewFile("y.txt", 10), PeerId, "Alice");
            // Next returns the first offer the peer got, so this shows that neither refused call
            // reached the peer.
            Assert.Equal("y.txt", MainProgramTests.Next(lan.Offers, o => true).File.TaskList[0].Name);
            Assert.Equal("0", Call("HostIsOnline", "900099"));
        }

        [Fact]
        public void Cancel_BySenderStopsTheTransferOnBothSides()
        {
            // The peer, sending, cancels at its first block as the program's CancelSendFile does.
            EventHandler<FileTaskEventArgs> cancel = (s, e) =>
            {
                // Remove succeeds only for the first progress event of the package, so the cancel
                // signal goes out once although progress is raised per block.
                if (e.Direction == FileTransferDirection.Send && lan.Peer.FileTaskManager.SendTask.Remove(e.PackageID))
                {
                    lan.Peer.Commander.SendCancleSendFile(lan.HelperHost, e.PackageID);
                }
            };
            lan.Peer.FileTaskManager.TaskItemProgressChanged += cancel;
            try
            {
                // The file is 30000000 bytes, so the transfer is still running when the first
                // progress event cancels it.
                lan.Peer.PerformSendFile(Build(lan.NewFile("big.bin", 30000000)), "Bob", false, false, lan.HelperHost);
                string pkg = MsgId(Js("onReceiveLanFileRequest("));
                Call("ReceiveLanFile", 1, pkg);
                // The page learns of the sender's cancel through onRemoveLanFile with the package
                // id and host id.
                Js("onRemoveLanFile('" + pkg + "','" + PeerId + "')");
            }
            finally
            {
                // Unhooked in finally, so the cancelling handler never reaches the second half or
                // later tests.
                lan.Peer.FileTaskManager.TaskItemProgressChanged -= cancel;
            }
            Assert.False(File.Exists(Path.Combine(GlobalUser.logUserModel.DataPath, "big.bin")));

            // The page cancels its own send while the peer receives (the peer holds its first block).
            var hold = new ManualResetEvent(false);
            // The progress handler blocks the peer's receive until hold is set, so its task stays
            // Processing while the page cancels. The 10 s bound keeps a failed run from hanging.
            EventHandler<FileTaskEventArgs> wait = (s, e) => hold.WaitOne(10000);
            lan.Peer.FileTaskManager.TaskItemProgressChanged += wait;
            try
            {
                // Sends the 30 MB file written in the first half.
                Call("SendLanFile", Path.Combine(lan.Dir, "big.bin"), PeerId, "Alice");
                FileReceivedEventArgs offer = MainProgramTests.Next(lan.Offers, o => true);
                // The peer writes inside Dir, which Dispose deletes.
                offer.File.TaskList[0].FullPath = Path.Combine(lan.Dir, "peer-big.bin");
                lan.Peer.FileTaskManager.AddReceiveTask(offer.File);
                Js("onSendLanFileRequest(");
                // Cancelling only once the peer is mid-transfer tests a cancel during the
                // transfer, not before it.
                Assert.True(SpinWait.SpinUntil(() => offer.File.TaskList[0].State == FileTaskItemState.Processing, 10000));
                Call("CancleSendLanFile", PeerId, offer.File.PackageID.ToString());
                // Releasing the peer lets it see the cancel; its CancleSendFileEvent puts the
                // package id on Cancelled.
                hold.Set();
                Assert.Equal(offer.File.PackageID, MainProgramTests.Next(lan.Cancelled, p => p == offer.File.PackageID));
            }
            finally
            {
                // Set again in finally, so a failed assertion never leaves the peer's thread
                // blocked.
                hold.Set();
                lan.Peer.FileTaskManager.TaskItemProgressChanged -= wait;
            }
            // A cancelled send must end without onLanTransferFailed or onSendLanFileComplete;
            // WaitFor returns null once a second passes with neither.
            Assert.Null(PageConsole.WaitFor(l => l.Contains("onLanTransferFailed") || l.Contains("onSendLanFileComplete"), 1000));
        }

        [Fact]
        public void Decline_ByReceiverReachesTheSender()
        {
            lan.Peer.PerformSendFile(Build(lan.NewFile("offer.txt", 100)), "Bob", false, false, lan.HelperHost);
            string pkg = MsgId(Js("onReceiveLanFileRequest("));
            // The first argument 0 declines the offer. The peer's ReleaseFileRequired reports the
            // package back.
            Call("ReceiveLanFile", 0, pkg);
            Assert.Equal(ulong.Parse(pkg), MainProgramTests.Next(lan.Released, p => true));

            Call("SendLanFile", lan.NewFile("offer2.txt", 100), PeerId, "Alice");
            FileReceivedEventArgs offer = MainProgramTests.Next(lan.Offers, o => true);
            // The other way round: the peer declines the helper's offer with a release signal, and
            // the page drops the offer through onRemoveLanFile.
            lan.Peer.Commander.SendReleaseFilesSignal(lan.HelperHost, offer.File.PackageID);
            Js("onRemoveLanFile('" + offer.File.PackageID + "','" + PeerId + "')");
        }

        [Fact]
        public void StationAddress_ReachesANewcomerAsText()
        {
            // Going offline and back makes the peer a newcomer to the helper. The helper answers
            // with a text holding the encrypted LocalServerAddress, and that text lands in Texts.
            lan.Peer.OffLine();
            Js("onHostState('" + PeerId + "',0)");
            lan.Peer.Online();
            string expected = IpAddressHandler.EncryptIP(SysConfig.GetSysConfig().LocalServerAddress);
            // Guards against comparing two empty texts.
            Assert.NotEmpty(expected);
            Assert.Equal(expected, MainProgramTests.Next(lan.Texts, t => true));

            string received = null;
            // ReceiveLanMsg is a plain EventHandler, so the args are cast to MessageEventArgs to
            // read the text.
            EventHandler handler = (s, e) => received = ((MessageEventArgs)e).Message.NormalMsg;
            LanMessageHelper.ReceiveLanMsg += handler;
            lan.Peer.SendTxtMsg("hello", lan.HelperHost);
            Assert.True(SpinWait.SpinUntil(() => received == "hello", 10000));
            LanMessageHelper.ReceiveLanMsg -= handler;
        }

        [Fact]
        public void ALoginWindowAnnouncesNoUserAndOffersTheStationAddressItIsSent()
        {
            // The program at its login window on 127.0.0.4, on a port of its own so its port check passes.
            TcpListener free = new TcpListener(IPAddress.Parse("127.0.0.4"), 0);
            // Binding port 0 on that address picks a free port, which is released so the program
            // can bind it.
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            BlockingCollection<string> output = new BlockingCollection<string>();
            // The environment variables give the program's LAN client this port and address.
            using (Process program = MainProgramTests.StartProgram(output, "IPMSG_PORT=" + port, "IPMSG_BINDIP=127.0.0.4"))
            {
                IPMClient station = null;
                try
                {
                    MainProgramTests.WaitLine(output, "js[Login] loadUserListAndConfig(");
                    // The station goes online only after the program holds the port, so the
                    // program is there to see its announcement.
                    Assert.True(SpinWait.SpinUntil(() => IpAddressHandler.IsUsePort(port), 10000));
                    Config config = IPMClient.GetDefaultConfig(new string[0]);
                    // The station is a bare client on a neighbouring loopback address with the
                    // same port, under group name 900003.
                    config.BindedIP = IPAddress.Parse("127.0.0.5");
                    config.Port = port;
                    config.GroupName = "900003";
                    station = new IPMClient(config);
                    BlockingCollection<Host> hosts = new BlockingCollection<Host>();
                    station.Commander.LivedHost.HostOnline += (s, e) => hosts.Add(e.Host);
                    station.Online();
                    // Next skips every host but the one at the program's address.
                    Host login = MainProgramTests.Next(hosts, h => h.HostSub.Ipv4Address.Address.Equals(IPAddress.Parse("127.0.0.4")));
                    // The login window announces itself with an empty group name, because no user
                    // is signed in yet.
                    Assert.Equal("", login.GroupName);

                    string address = IpAddressHandler.EncryptIP("127.0.0.1:8888");
                    station.SendTxtMsg(address, login);
                    // Each try writes the page call to the program's input and reads the next "=>
                    // " result line. Retrying covers a text that arrives after the first query.
                    Assert.True(SpinWait.SpinUntil(() =>
                    {
                        program.StandardInput.WriteLine("Login.getStationAddress()");
                        return MainProgramTests.WaitLine(output, "=> ") == "=> \"" + address + "\"";
                    }, 10000));
                }
                finally
                {
                    // Runs even when an assertion fails, so no station or program is left running.
                    station?.OffLine();
                    if (!program.HasExited) program.Kill();
                }
            }
        }

        private static FileTaskItem[] Build(string path)
        {
            // CalculateFolder is set, so a folder path yields one item with the summed size, as
            // the folder test checks.
            LanChatFileBuild build = new LanChatFileBuild { FileList = new[] { path }, CalculateFolder = true };
            build.BuildExtendMessage();
            return build.TaskItems;
        }

        private static string MsgId(string line)
        {
            // The digits after "MsgID": in the page's JSON, or an empty string when there are
            // none.
            return Regex.Match(line, "\"MsgID\":(\\d+)").Groups[1].Value;
        }

        private static string Js(string start, string contains = "")
        {
            // contains narrows the match, for example to one package id. Only lines since the last
            // Clear are seen.
            string line = PageConsole.WaitFor(l => l.StartsWith("js[LanPage] " + start) && l.Contains(contains), 10000);
            Assert.True(line != null, "no " + start + " " + contains);
            return line;
        }

        private static string Call(string function, params object[] args)
        {
            // Strings become quoted JavaScript literals and everything else goes through ToString.
            // For example, Call("ReceiveLanFile", 1, "42") evaluates LanPage.ReceiveLanFile(1,
            // "42").
            return PageConsole.Call("LanPage." + function + "(" + string.Join(", ", args.Select(a => a is string ? HttpUtility.JavaScriptStringEncode((string)a, true) : a.ToString())) + ")");
        }

        /// <summary>
        /// The page that hosts LanMessageHelper's functions.
        /// </summary>
        public class LanPage : BaseNanUI
        {
        }

        /// <summary>
        /// The two clients, the user, the page and the workstation proxy, set up once for the class
        /// and put back afterwards.
        /// </summary>
        public class Lan : IDisposable
        {
            public readonly IPMClient Peer;
            /// <summary>
            /// A unique folder per fixture holds every test file and the received files; Dispose
            /// deletes it.
            /// </summary>
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "lantests-" + Guid.NewGuid().ToString("N"));
            public readonly BlockingCollection<FileReceivedEventArgs> Offers = new BlockingCollection<FileReceivedEventArgs>();
            public readonly BlockingCollection<ulong> Released = new BlockingCollection<ulong>();
            public readonly BlockingCollection<ulong> Cancelled = new BlockingCollection<ulong>();
            public readonly BlockingCollection<ulong> SendFinished = new BlockingCollection<ulong>();
            public readonly BlockingCollection<string> Texts = new BlockingCollection<string>();
            /// <summary>
            /// Written on the peer's event thread and read by test threads, so it is volatile.
            /// </summary>
            public volatile Host HelperHost;
            /// <summary>
            /// These variables are read in the constructor before being overwritten, and restored
            /// in Dispose.
            /// </summary>
            private readonly string[] variables = { "IPMSG_PORT", "IPMSG_BINDIP", "IPMSG_BROADCAST" };
            private readonly string[] oldVariables;
            private readonly Saved saved = new Saved(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "evtafen", "FileRecord.json"));
            /// <summary>
            /// Captured when the fixture is built, before the constructor signs in user 900001, and
            /// restored in Dispose.
            /// </summary>
            private readonly UserModel oldUser = GlobalUser.UserInfo;
            private readonly System.Windows.Forms.Form oldMain = SingleForm.MainFrom;
            private readonly LanPage page;

            public Lan()
            {
                oldVariables = variables.Select(Environment.GetEnvironmentVariable).ToArray();
                // The port is chosen as in the login test: bind port 0, read the port, release it.
                TcpListener free = new TcpListener(IPAddress.Parse("127.0.0.2"), 0);
                free.Start();
                Environment.SetEnvironmentVariable("IPMSG_PORT", ((IPEndPoint)free.LocalEndpoint).Port.ToString());
                free.Stop();
                Environment.SetEnvironmentVariable("IPMSG_BINDIP", "127.0.0.2");
                Environment.SetEnvironmentVariable("IPMSG_BROADCAST", "127.255.255.255");
                SysConfig.SaveSysConfig(new SysConfigModel { clientType = ClientType.Client });
                // DataPath ends with a separator and points into Dir, so received files land in
                // Dir/received.
                GlobalUser.InitializeGlobalUser(new UserModel { UserID = 900001, Mdt = "lantest" });
                GlobalUser.logUserModel.DataPath = Directory.CreateDirectory(Path.Combine(Dir, "received")).FullName + Path.DirectorySeparatorChar;
                // The page is built and shown on the UI thread; Ui.Invoke returns it.
                page = Ui.Invoke(() =>
                {
                    LanPage p = new LanPage();
                    p.Show();
                    return p;
                });
                SingleForm.MainFrom = page;
                LanConfig.IsCanUseLan = true;
                // A LAN client made by an earlier test's login goes first, so this one binds as set above.
                FieldInfo single = typeof(LanMessageHelper).GetField("lanMsgHelper", BindingFlags.NonPublic | BindingFlags.Static);
                (single.GetValue(null) as LanMessageHelper)?.ipmClient.OffLine();
                // With the static field cleared, Instance builds a new helper that reads the
                // variables set above.
                single.SetValue(null, null);
                // Made on the UI thread, as the login window makes it.
                LanMessageHelper helper = Ui.Invoke(() => LanMessageHelper.Instance());
                // Confirms the new helper bound the address from IPMSG_BINDIP.
                Assert.Equal(IPAddress.Parse("127.0.0.2"), helper.ipmClient.Config.BindedIP);
                Ui.Invoke(() => helper.InitializeMain());

                Config config = IPMClient.GetDefaultConfig(new string[0]);
                config.BindedIP = IPAddress.Parse("127.0.0.3");
                config.GroupName = PeerId;
                Peer = new IPMClient(config);
                // The ternary keeps the earlier HelperHost when some other group comes online.
                Peer.Commander.LivedHost.HostOnline += (s, e) => HelperHost = e.Host.GroupName == "900001" ? e.Host : HelperHost;
                Peer.Commander.TextMessageReceived += (s, e) => Texts.Add(e.Message.NormalMsg);
                Peer.FileTaskManager.FileReceived += (s, e) => Offers.Add(e);
                Peer.FileTaskManager.ReleaseFileRequired += (s, e) => Released.Add(e.PackageID);
                Peer.FileTaskManager.CancleSendFileEvent += (s, e) => Cancelled.Add(e.PackageID);
                Peer.FileTaskManager.SendTaskFinished += (s, e) => SendFinished.Add(e.PackageID);
                // As in the program: the helper runs and has seen a colleague before the proxy starts.
                Peer.Online();
                // listHost is read on the UI thread, where the helper was built.
                Assert.True(SpinWait.SpinUntil(() => Ui.Invoke(() => LanMessageHelper.listHost.Any(h => h.GroupName == PeerId)), 10000));
                ProxyServerHandler.StartProxy();
            }

            public void Drain()
            {
                FileReceivedEventArgs offer;
                ulong pkg;
                string text;
                // Each pass takes at most one item because || stops at the first success. The loop
                // ends only when all five queues are empty.
                while (Offers.TryTake(out offer) || Released.TryTake(out pkg) || Cancelled.TryTake(out pkg) || SendFinished.TryTake(out pkg) || Texts.TryTake(out text))
                {
                }
            }

            public string NewFile(string name, int size)
            {
                string path = Path.Combine(Directory.CreateDirectory(Dir).FullName, name);
                // Byte i is i*7 cut to a byte, so the content varies along the file and a
                // misplaced block fails the comparison. A size of 0 writes an empty file.
                File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
                return path;
            }

            public void Dispose()
            {
                // Both clients go offline before the proxy stops and the page closes. The
                // environment is restored next, and Dir is deleted last.
                Peer.OffLine();
                LanMessageHelper.Instance().ipmClient.OffLine();
                LanConfig.IsCanUseLan = false;
                ProxyServerHandler.StopProxy();
                SingleForm.MainFrom = oldMain;
                Ui.Invoke(() => page.Close());
                // A null oldUser means nobody was signed in, and the global user is then left as
                // the tests set it.
                if (oldUser != null) GlobalUser.InitializeGlobalUser(oldUser);
                for (int i = 0; i < variables.Length; i++)
                {
                    Environment.SetEnvironmentVariable(variables[i], oldVariables[i]);
                }
                saved.Dispose();
                Directory.Delete(Dir, true);
            }
        }
    }
}
