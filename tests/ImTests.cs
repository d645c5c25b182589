using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using CYDEVEX;
using CYDEVEXDemo_CSharp;
using IMSdk;
using StubServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The IM module (CYDEVEXCall) as the program joins it, against the stand-in server started
    /// here: user 10001 through the module, user 10002 (or a second login) through a bare IM client.
    /// </summary>
    public class ImTests : IDisposable
    {
        private readonly Server server;
        private readonly string oldAddress = Environment.GetEnvironmentVariable("IMSDK_SERVER");
        private readonly ILoginInterface oldLogin = CYDEVEXCall.instance.loginInterface;
        private readonly IInstantMsgInterface oldMsg = CYDEVEXCall.instance.instantmsgInterface;
        private readonly string oldUser = CYDEVEXCall.instance.configInfo.username;
        private readonly Recorder rec = new Recorder();
        private readonly List<ImClient> peers = new List<ImClient>();
        private CYDEVEXCall im = CYDEVEXCall.instance;
        // The program's own notice handler (left by the main program's tests) is set aside meanwhile.
        private static readonly FieldInfo noticeField = typeof(CYDEVEXCall).GetField("ReceiveOpreateNoticeMessageEvent", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly object oldNotice = noticeField.GetValue(CYDEVEXCall.instance);

        public ImTests()
        {
            server = new Server(0, Path.Combine(Path.GetDirectoryName(typeof(ImTests).Assembly.Location), "..", "stubs", "Server", "data"));
            server.Start();
            Environment.SetEnvironmentVariable("IMSDK_SERVER", "127.0.0.1:" + server.Port);
            im.loginInterface = rec;
            im.instantmsgInterface = rec;
            noticeField.SetValue(im, null);
            im.ReceiveOpreateNoticeMessageEvent += rec.Notice;
        }

        public void Dispose()
        {
            im.LogOutCYDEVEX();
            peers.ForEach(p => p.Logout());
            im.SetProxy(0, "", 0, "", "");
            noticeField.SetValue(im, oldNotice);
            im.loginInterface = oldLogin;
            im.instantmsgInterface = oldMsg;
            im.configInfo.username = oldUser;
            CYDEVEXCall.listOfflineMsg.Clear();
            Environment.SetEnvironmentVariable("IMSDK_SERVER", oldAddress);
            server.Stop();
        }

        [Fact]
        public void LoginConnectsAndFailuresGiveReasonText()
        {
            Login("10001");
            rec.Expect("onConnected");

            Assert.Equal("0", Login("99999"));
            ECConnectState state = (ECConnectState)rec.Expect("onConnectError")[0];
            Assert.Equal(ECConnectStateCode.ECConnectStateError_Failed, state.code);
            Assert.Equal(520002, state.reason);
            Assert.NotEqual("", CCErrorCode.ErrorDesc(state.reason.ToString()));

            Environment.SetEnvironmentVariable("IMSDK_SERVER", "127.0.0.1:" + ClosedPort());
            Login("10001");
            state = (ECConnectState)rec.Expect("onConnectError")[0];
            Assert.Equal(ImClient.NetError, state.reason);
            Assert.NotEqual("", CCErrorCode.ErrorDesc(state.reason.ToString()));
            // A code without a text gives "", so MessageHelper shows its own.
            Assert.Equal("", CCErrorCode.ErrorDesc("123"));
        }

        [Fact]
        public void SendReachesOtherUserAndRefusalIsReported()
        {
            string text = "[0,[[1,\"你好，图纸已更新\"]]]";
            Peer b = LoginPeer("10002");
            Connect("10001");
            string time = "";
            Assert.True(im.sendInstanceTextMessage("10002", text, "2", ref time));
            ImMessage got = b.Next();
            Assert.Equal(time, got.MsgId);
            Assert.Equal("10001", got.Sender);
            Assert.Equal(text, Encoding.UTF8.GetString(got.Content));
            Assert.Equal("2", Encoding.UTF8.GetString(got.UserData));
            Assert.False(got.Offline);

            string reply = "[0,[[1,\"收到\"]]]";
            string id;
            b.Client.SendText("10001", Encoding.UTF8.GetBytes(reply), Encoding.UTF8.GetBytes("1"), out id);
            object[] a = rec.Expect("onReceiveInstanceTextMessage");
            ECMessage m = (ECMessage)a[0];
            Assert.Equal(id, m.msgId);
            Assert.Equal("10002", m.sender);
            Assert.Equal(reply, CYDEVEXCall.Utf8ByteToDefaultString(m.msgContent));
            Assert.Equal("1", CYDEVEXCall.Utf8ByteToDefaultString(m.userData));
            Assert.False((bool)a[1]);

            // A receiver the service does not know: the refusal comes back with its reason.
            Assert.True(im.sendInstanceTextMessage("99999", text, "2", ref time));
            a = rec.Expect("onSendInstanceReportMessage");
            Assert.Equal(560001, a[0]);
            Assert.Equal(time, ((ECMessage)a[1]).msgId);
            Assert.Equal("99999", ((ECMessage)a[1]).receiver);
            Assert.NotEqual("", CCErrorCode.ErrorDesc("560001"));

            im.LogOutCYDEVEX();
            Assert.False(im.sendInstanceTextMessage("10002", text, "2", ref time));
        }

        [Fact]
        public void ServerPushArrivesAsAMessage()
        {
            Connect("10001");
            string push = "{\"MT\":\"5\",\"CT\":\"{Type:'4',ProdID:'88',SkuName:'M8x20'}\"}";
            ImService.Push(10001, push);
            ECMessage m = (ECMessage)rec.Expect("onReceiveInstanceTextMessage")[0];
            Assert.Equal(push, CYDEVEXCall.Utf8ByteToDefaultString(m.msgContent));
            Assert.Equal("10001", m.receiver);
        }

        [Fact]
        public void WithdrawWithinTwoMinutesElse580033AndReadReachesSender()
        {
            Peer b = LoginPeer("10002");
            Connect("10001");
            string first = "";
            im.sendInstanceTextMessage("10002", "[0,[[1,\"a\"]]]", "2", ref first);
            Assert.Equal(first, b.Next().MsgId);
            uint key;
            Assert.Equal(0, im.WithDrawMessage(first, out key));
            object[] a = rec.Expect("onWithDrawMessage");
            Assert.Equal(key, a[0]);
            Assert.Equal(200, a[1]);
            ImMessage notice = b.Next();
            Assert.Equal(ImMessage.WithDraw, notice.Type);
            Assert.Equal(first, notice.RefMsgId);

            string second = "";
            im.sendInstanceTextMessage("10002", "[0,[[1,\"b\"]]]", "2", ref second);
            Assert.Equal(second, b.Next().MsgId);
            Assert.Equal(0, b.Client.ReadMessage(second));
            ECMessage read = (ECMessage)rec.Expect("Notice")[0];
            Assert.Equal(ECMessageType.MessageType_ReadNotice, read.msgType);
            Assert.Equal(second, read.userDataMsgId);
            Assert.Equal("10002", read.sender);

            // The service took the second message three minutes ago.
            IDictionary sent = (IDictionary)typeof(ImService).GetField("sent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object stored = sent[second];
            stored.GetType().GetField("Time").SetValue(stored, DateTime.Now.AddMinutes(-3));
            Assert.Equal(0, im.WithDrawMessage(second, out key));
            a = rec.Expect("onWithDrawMessage");
            Assert.Equal(key, a[0]);
            Assert.Equal(580033, a[1]);
            Assert.Null(b.Next(500));
        }

        [Fact]
        public void OfflineMessagesArriveOnceAtNextLogin()
        {
            Peer b = LoginPeer("10002");
            Connect("10001");
            im.LogOutCYDEVEX();
            string id1, id2, id3;
            b.Client.SendText("10001", Encoding.UTF8.GetBytes("[0,[[1,\"1\"]]]"), new byte[0], out id1);
            b.Client.SendText("10001", Encoding.UTF8.GetBytes("[0,[[1,\"2\"]]]"), new byte[0], out id2);
            Thread.Sleep(500);

            Connect("10001");
            object[] m1 = rec.Expect("onReceiveInstanceTextMessage");
            object[] m2 = rec.Expect("onReceiveInstanceTextMessage");
            Assert.Equal(new[] { id1, id2 }, new[] { ((ECMessage)m1[0]).msgId, ((ECMessage)m2[0]).msgId });
            Assert.True((bool)m1[1] && (bool)m2[1]);

            b.Client.SendText("10001", Encoding.UTF8.GetBytes("[0,[[1,\"3\"]]]"), new byte[0], out id3);
            object[] m3 = rec.Expect("onReceiveInstanceTextMessage");
            Assert.Equal(id3, ((ECMessage)m3[0]).msgId);
            Assert.False((bool)m3[1]);
            Thread.Sleep(500);
            Assert.Null(rec.Wait("onReceiveInstanceTextMessage", 0));
        }

        [Fact]
        public void LoginElsewhereReplacesTheFirstClient()
        {
            Connect("10001");
            Peer other = LoginPeer("10001");
            ECConnectState state = (ECConnectState)rec.Expect("onConnectError")[0];
            Assert.Equal(ECConnectStateCode.ECConnectStateError_Replaced, state.code);
            Assert.NotEqual("", CCErrorCode.ErrorDesc(state.reason.ToString()));
            string time = "";
            Assert.False(im.sendInstanceTextMessage("10002", "[0,[[1,\"x\"]]]", "2", ref time));
        }

        [Fact]
        public void SetProxySendsThroughTheStation()
        {
            Environment.SetEnvironmentVariable("IMSDK_SERVER", "127.0.0.1:" + ClosedPort());
            Assert.Equal(ImClient.BadProxyType, im.SetProxy(2, "127.0.0.1", server.Port, "", ""));
            Assert.Equal(0, im.SetProxy(0, "127.0.0.1", server.Port, "", ""));
            Login("10001");
            rec.Expect("onConnected");
        }

        [Fact]
        public void VoicePlaysItsLengthAndStopEndsIt()
        {
            string file = Path.Combine(Path.GetTempPath(), "imtest_" + Guid.NewGuid().ToString("N") + ".amr");
            try
            {
                File.WriteAllBytes(file, Amr(50));
                Stopwatch sw = Stopwatch.StartNew();
                im.playVoiceMsg(file, "v1");
                Assert.Equal("v1", rec.Expect("onFinishedPlaying")[0]);
                Assert.InRange(sw.ElapsedMilliseconds, 900, 5000);

                File.WriteAllBytes(file, Amr(500));
                sw.Restart();
                im.playVoiceMsg(file, "v2");
                Thread.Sleep(200);
                im.stopVoiceMsg();
                Assert.Equal("v2", rec.Expect("onFinishedPlaying")[0]);
                Assert.True(sw.ElapsedMilliseconds < 3000);
                im.stopVoiceMsg();
                Assert.Null(rec.Wait("onFinishedPlaying", 300));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// An AMR-NB file of n frames of mode 12.2 (20 ms each).
        /// </summary>
        private static byte[] Amr(int frames)
        {
            List<byte> b = new List<byte>(Encoding.ASCII.GetBytes("#!AMR\n"));
            for (int i = 0; i < frames; i++)
            {
                b.Add(0x3C);
                b.AddRange(new byte[31]);
            }
            return b.ToArray();
        }

        private string Login(string user)
        {
            im.configInfo.username = user;
            return im.LoginCYDEVEX();
        }

        private void Connect(string user)
        {
            Login(user);
            rec.Expect("onConnected");
        }

        private Peer LoginPeer(string user)
        {
            Peer p = new Peer();
            peers.Add(p.Client);
            ManualResetEvent up = new ManualResetEvent(false);
            p.Client.StateChanged += (s, r) => up.Set();
            p.Client.Login(im.configInfo.appKey, im.configInfo.appToken, user, 1, "");
            Assert.True(up.WaitOne(10000));
            return p;
        }

        private static int ClosedPort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// The other user: a bare IM client and what it fetched.
        /// </summary>
        private class Peer
        {
            public readonly ImClient Client = new ImClient();
            private readonly BlockingCollection<ImMessage> got = new BlockingCollection<ImMessage>();

            public Peer()
            {
                Client.MessageReceived += got.Add;
            }

            public ImMessage Next(int ms = 10000)
            {
                ImMessage m;
                return got.TryTake(out m, ms) ? m : null;
            }
        }

        /// <summary>
        /// What the module hands to the program's callbacks, in order; an offline text is taken out
        /// of listOfflineMsg as Main does, and its flag is recorded.
        /// </summary>
        private class Recorder : ILoginInterface, IInstantMsgInterface
        {
            private readonly List<Tuple<string, object[]>> calls = new List<Tuple<string, object[]>>();

            public object[] Expect(string name)
            {
                object[] args = Wait(name, 10000);
                Assert.True(args != null, name + " did not come");
                return args;
            }

            public object[] Wait(string name, int ms)
            {
                DateTime end = DateTime.Now.AddMilliseconds(ms);
                lock (calls)
                {
                    while (true)
                    {
                        var c = calls.FirstOrDefault(x => x.Item1 == name);
                        if (c != null)
                        {
                            calls.Remove(c);
                            return c.Item2;
                        }
                        TimeSpan left = end - DateTime.Now;
                        if (left <= TimeSpan.Zero) return null;
                        Monitor.Wait(calls, left);
                    }
                }
            }

            private void Add(string name, params object[] args)
            {
                lock (calls)
                {
                    calls.Add(Tuple.Create(name, args));
                    Monitor.PulseAll(calls);
                }
            }

            public void Notice(ECMessage m) => Add("Notice", m);
            public void onConnected() => Add("onConnected");
            public void onConnectError(ECConnectState reason) => Add("onConnectError", reason);
            public void onReceiveInstanceTextMessage(ECMessage message)
            {
                bool offline = CYDEVEXCall.listOfflineMsg.RemoveAll(x => x.msgId == message.msgId) > 0;
                Add("onReceiveInstanceTextMessage", message, offline);
            }
            public void onReceiveInstanceAttachMessage(ECMessage message) => Add("onReceiveInstanceAttachMessage", message);
            public void onSendInstanceReportMessage(int reason, ECMessage message)
            {
                if (reason != 200) Add("onSendInstanceReportMessage", reason, message);
            }
            public void onSendInstanceAttachMessage(int reason, ECMessage msg) => Add("onSendInstanceAttachMessage", reason, msg);
            public void onWithDrawMessage(uint matchKey, int reason) => Add("onWithDrawMessage", matchKey, reason);
            public void onFinishedPlaying(string VoipOrGroupid) => Add("onFinishedPlaying", VoipOrGroupid);
            public void onRecordingAmplitude(double amplitude, string VoipOrGroupid) => Add("onRecordingAmplitude", amplitude);
            public void onRecordingTimeOut(int ms, string VoipOrGroupid) => Add("onRecordingTimeOut", ms);
        }
    }
}
