using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BaseData;
using BaseUI;
using CYDEVEX;
using CYDEVEXDemo_CSharp;
using IMSdk;
using NetDimension.NanUI;
using Newtonsoft.Json.Linq;
using StubServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The IM module as the main window joins it (MessageHelper, signed in as 10001 to the IM
    /// service of the main-program session's server): what the page sees of the login, of messages
    /// to and from another user (10002 through a bare IM client) and of group messages.
    /// </summary>
    [Collection("MainProgram")]
    public class ImTests : IDisposable
    {
        private readonly MainSession session;
        private readonly ImClient peer = new ImClient();
        private readonly BlockingCollection<ImMessage> got = new BlockingCollection<ImMessage>();

        public ImTests(MainSession session)
        {
            this.session = session;
            session.EnsureMain();
            peer.MessageReceived += got.Add;
            ManualResetEvent up = new ManualResetEvent(false);
            peer.StateChanged += (s, r) => up.Set();
            peer.Login(CYDEVEXCall.instance.configInfo.appKey, CYDEVEXCall.instance.configInfo.appToken, "10002", 1, "");
            Assert.True(up.WaitOne(10000));
            PageConsole.Clear();
        }

        public void Dispose()
        {
            peer.Logout();
        }

        [Fact]
        public void TheLoginsOutcomeReachesThePageAndAWorkstationLogsInThroughItsStation()
        {
            string address = Environment.GetEnvironmentVariable("IMSDK_SERVER");
            Environment.SetEnvironmentVariable("IMSDK_SERVER", "127.0.0.1:1");
            Saved saved = new Saved();
            try
            {
                MessageHelper.Instance.LoginCYDEVEX();
                MainSession.Wait("js[Main] onSwitchOnlineState(0)");
                Assert.Equal("js[Main] onShowInfo('" + CCErrorCode.ErrorDesc(ImClient.NetError.ToString()) + "')", MainSession.Wait("js[Main] onShowInfo("));
                Assert.False(GlobalUser.IsOnline);

                // A workstation's IM goes through its station (here the server, as the proxy).
                SysConfigModel sys = SysConfig.GetSysConfig();
                sys.clientType = ClientType.WorkStation;
                sys.StationAddress = "127.0.0.1:" + session.Server.Port;
                MessageHelper.Instance.InitializeCYDEVEX();
                MessageHelper.Instance.LoginCYDEVEX();
                MainSession.Wait("js[Main] onSwitchOnlineState(1)");
                Assert.True(GlobalUser.IsOnline);
            }
            finally
            {
                saved.Dispose();
                CYDEVEXCall.instance.SetProxy(0, "", 0, "", "");
                Environment.SetEnvironmentVariable("IMSDK_SERVER", address);
            }
        }

        [Fact]
        public void MessagesAndTheirWithdrawalReachThePageAndTheOtherUser()
        {
            // From the page: the other user gets it; an unknown receiver comes back as a failed message.
            string id = Send("10002", "[0,[[1,\"hi\"]]]");
            Assert.Equal("[0,[[1,\"hi\"]]]", Encoding.UTF8.GetString(Next(id).Content));
            string lost = Send("99999", "[0,[[1,\"x\"]]]");
            MainSession.Wait("js[Main] onFailedMsg('" + lost + "','" + CCErrorCode.ErrorDesc("560001") + "','99999')");

            // Withdrawn in time, and too late.
            MainSession.Wait("js[Main] onWithDrawMsg(" + WithDraw(id) + ",1,");
            Assert.Equal(ImMessage.WithDraw, Next(null).Type);
            TimeSpan window = ImService.WithDrawWindow;
            ImService.WithDrawWindow = TimeSpan.Zero;
            try
            {
                string late = Send("10002", "[0,[[1,\"late\"]]]");
                Next(late);
                uint key = WithDraw(late);
                Assert.Equal("js[Main] onWithDrawMsg(" + key + ",0,'撤回消息失败,只能撤回2分钟之内的消息')", MainSession.Wait("js[Main] onWithDrawMsg(" + key + ","));
            }
            finally
            {
                ImService.WithDrawWindow = window;
            }

            // From the other user: a card reaches the page; the page's read receipt reaches the
            // sender, and the sender's withdrawal reaches the page.
            string card;
            peer.SendText("10001", Encoding.UTF8.GetBytes("[1,[[1,\"card\"]]]"), Encoding.UTF8.GetBytes("1"), out card);
            Assert.Contains("\"MsgId\":\"" + card + "\"", MainSession.Wait("js[Main] onTaskTransfer('Session_ReceiveMsg'"));
            Assert.Equal("0", PageConsole.Call("Main.SetMsgRead(\"" + card + "\")"));
            Assert.Equal(card, Next(null).RefMsgId);
            uint cardKey;
            peer.WithDraw(card, out cardKey);
            string notice = MainSession.Wait("js[Main] onReceiveOperateNoticeMsg(");
            Assert.Contains("\"MsgId\":\"" + card + "\"", notice);
            Assert.Contains("\"MsgType\":3", notice);
        }

        [Fact]
        public void GroupMessagesReachTheOtherMembersAndOnlySilencedGroupsSkipTheAlert()
        {
            List<string> silenced = GlobalUser.SilenceGroupList;
            bool voice = GlobalUser.userConfig.Voice;
            GlobalUser.userConfig.Voice = false;
            TextWriter error = Console.Error;
            StringWriter errors = new StringWriter();
            try
            {
                string id = Send("30001", "[0,[[1,\"all\"]]]");
                ImMessage m = Next(id);
                Assert.Equal(new object[] { "30001", 1 }, new object[] { m.Receiver, m.SessionType });

                PageConsole.Call("Main.GroupMsgSilenceList([\"30001\"])");
                string quiet;
                peer.SendText("30001", Encoding.UTF8.GetBytes("[0,[[1,\"quiet\"]]]"), new byte[0], out quiet);
                string shown = MainSession.Wait("js[Main] onTaskTransfer('Session_ReceiveMsg'");
                Assert.Contains("\"MsgId\":\"" + quiet + "\",\"SessionType\":1", shown);
                Assert.EndsWith(",0]')", shown);

                // Another group's message alerts first: the foreground-window check needs user32,
                // which Mono lacks, so the page gets nothing and the program runs on.
                Console.SetError(errors);
                PageConsole.Call("Main.GroupMsgSilenceList([])");
                string loud;
                peer.SendText("30001", Encoding.UTF8.GetBytes("[0,[[1,\"loud\"]]]"), new byte[0], out loud);
                Assert.True(SpinWait.SpinUntil(() => errors.ToString().Contains("GetForegroundWindow"), 10000));
                Assert.DoesNotContain(PageConsole.Lines, l => l.Contains(loud));
            }
            finally
            {
                Console.SetError(error);
                GlobalUser.SilenceGroupList = silenced;
                GlobalUser.userConfig.Voice = voice;
            }
        }

        [Fact]
        public void AVoiceMessageIsFetchedIntoTheVoiceFolderAndItsEndReachesThePage()
        {
            // A voice of 15 frames (300 ms) the server has, and a key it lacks, for the same time.
            byte[] voice = new byte[6 + 15 * 32];
            Encoding.ASCII.GetBytes("#!AMR\n").CopyTo(voice, 0);
            for (int i = 6; i < voice.Length; i += 32)
            {
                voice[i] = 0x3C;
            }
            Directory.CreateDirectory(session.Store("files"));
            File.WriteAllBytes(session.Store("files", "v1.amr"), voice);
            string time = DateTime.Now.Ticks.ToString();
            PageConsole.Call("Main.PlayVoice(\"" + time + "\",\"lost.amr\",\"m0\",1)");
            PageConsole.Call("Main.PlayVoice(\"" + time + "\",\"v1.amr\",\"m1\",1)");
            MainSession.Wait("js[Main] onStopPlayVoice('m1')");
            string dir = DirManage.Instance.ReceiveAmrDir(GlobalUser.UserInfo.Mdt, time);
            Assert.Equal(new[] { dir + "v1.amr" }, Directory.GetFiles(dir));
            Assert.Equal(voice, File.ReadAllBytes(dir + "v1.amr"));
        }

        /// <summary>
        /// Sends a text from the page; returns the message's id.
        /// </summary>
        private static string Send(string to, string text)
        {
            JArray result = JArray.Parse(PageConsole.Call("Main.SendMsg(\"" + to + "\"," + JValue.CreateString(text).ToString(Newtonsoft.Json.Formatting.None) + ",\"2\",\"\")"));
            Assert.Equal(1, (int)result[0]);
            return (string)result[1];
        }

        private static uint WithDraw(string id)
        {
            JArray result = JArray.Parse(PageConsole.Call("Main.WidthDrawMsg(\"" + id + "\")"));
            Assert.Equal(0, (int)result[0]);
            return (uint)result[1];
        }

        /// <summary>
        /// The next message the other user fetched (with the given id, when one is given).
        /// </summary>
        private ImMessage Next(string id)
        {
            return MainProgramTests.Next(got, m => id == null || m.MsgId == id);
        }
    }
}
