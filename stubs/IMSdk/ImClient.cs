// Stands in for the IM cloud service's client SDK (the vendor library the IM module wraps): logs a
// user in to the IM service, sends, fetches (by polling, the service holding a fetch), withdraws and reads messages over HTTP,
// "plays" voice files (a device: reported as played and finished), and raises the results as
// events on its own threads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IMSdk
{
    /// <summary>
    /// Connection states raised by <see cref="ImClient.StateChanged"/>.
    /// </summary>
    public enum ImConnectState
    {
        Connected,
        Failed,
        Replaced
    }

    /// <summary>
    /// One client of the IM service. The service is the host im.example, reached at the address in
    /// the environment variable IMSDK_SERVER ("host:port"; unset: im.example:80), or through the
    /// HTTP proxy given to <see cref="SetProxy"/>.
    /// </summary>
    public class ImClient
    {
        /// <summary>The service could not be reached.</summary>
        public const int NetError = 171100;
        /// <summary>The call needs a logged-in user.</summary>
        public const int NotLoggedIn = 171101;
        /// <summary>Only HTTP proxies (type 0) are supported.</summary>
        public const int BadProxyType = 171102;
        /// <summary>The service's reason for a session taken over by a login elsewhere.</summary>
        public const int Replaced = 520010;

        private const string ServiceHost = "im.example";

        /// <summary>Connection state and the reason code (200 when connected).</summary>
        public event Action<ImConnectState, int> StateChanged;
        /// <summary>A message or notice fetched from the service.</summary>
        public event Action<ImMessage> MessageReceived;
        /// <summary>The service's reason for a sent message (200 = stored for the receiver).</summary>
        public event Action<int, ImMessage> SendReport;
        /// <summary>The match key given by <see cref="WithDraw"/> and the service's reason.</summary>
        public event Action<uint, int> WithDrawReport;
        /// <summary>A voice file finished playing or was stopped (its id).</summary>
        public event Action<string> PlayFinished;

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly object sync = new object();
        private string[] proxy;
        private string session;
        private string user;
        private int generation;
        private uint matchKey;
        private Timer voiceTimer;
        private string voiceId;

        /// <summary>
        /// Starts the thread that sends the calls in order.
        /// </summary>
        public ImClient()
        {
            Thread worker = new Thread(() =>
            {
                foreach (Action a in queue.GetConsumingEnumerable())
                {
                    a();
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Sends later calls through an HTTP proxy (type 0); an empty host goes direct again.
        /// </summary>
        public int SetProxy(int type, string host, int port, string userName, string password)
        {
            if (type != 0) return BadProxyType;
            lock (sync)
            {
                proxy = string.IsNullOrEmpty(host) ? null : new[] { host, port.ToString(), userName, password };
            }
            return 0;
        }

        /// <summary>
        /// Logs the user in (ending this client's earlier login); the result comes as
        /// <see cref="StateChanged"/>, and fetching starts when connected.
        /// </summary>
        public int Login(string appKey, string appToken, string userName, int authType, string password)
        {
            int gen;
            string old;
            lock (sync)
            {
                gen = ++generation;
                old = session;
                session = null;
            }
            queue.Add(() =>
            {
                if (old != null) Reason("/im/logout", new { Session = old });
                int reason = NetError;
                JObject r = null;
                try
                {
                    r = Call("/im/login", new { AppKey = appKey, AppToken = appToken, UserName = userName, AuthType = authType, Password = password });
                    reason = (int)r["Reason"];
                }
                catch (Exception)
                {
                }
                lock (sync)
                {
                    if (gen != generation) return;
                    if (reason == 200)
                    {
                        session = (string)r["Session"];
                        user = userName;
                    }
                }
                StateChanged?.Invoke(reason == 200 ? ImConnectState.Connected : ImConnectState.Failed, reason);
                if (reason == 200) new Thread(() => Poll(gen)) { IsBackground = true }.Start();
            });
            return 0;
        }

        /// <summary>
        /// Logs out after the calls already made are sent, and stops fetching.
        /// </summary>
        public void Logout()
        {
            ManualResetEvent done = new ManualResetEvent(false);
            queue.Add(() =>
            {
                string s;
                lock (sync)
                {
                    s = session;
                    session = null;
                    generation++;
                }
                if (s != null) Reason("/im/logout", new { Session = s });
                done.Set();
            });
            done.WaitOne(15000);
        }

        /// <summary>
        /// Sends a text; msgId is the new message's id, the service's answer comes as
        /// <see cref="SendReport"/>. Returns 0, or <see cref="NotLoggedIn"/>.
        /// </summary>
        public int SendText(string receiver, byte[] text, byte[] userData, out string msgId)
        {
            msgId = "";
            string s;
            ImMessage m;
            lock (sync)
            {
                s = session;
                if (s == null) return NotLoggedIn;
                m = new ImMessage { MsgId = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "|" + Guid.NewGuid().ToString("N").Substring(0, 8), Sender = user, Receiver = receiver, Type = ImMessage.Text, Content = text, UserData = userData };
            }
            msgId = m.MsgId;
            queue.Add(() =>
            {
                int reason = NetError;
                try
                {
                    JObject r = Call("/im/send", new { Session = s, Message = m });
                    reason = (int)r["Reason"];
                    m.DateCreated = (string)r["DateCreated"];
                }
                catch (Exception)
                {
                }
                SendReport?.Invoke(reason, m);
            });
            return 0;
        }

        /// <summary>
        /// Withdraws a sent message; the answer comes as <see cref="WithDrawReport"/> with matchKey.
        /// </summary>
        public int WithDraw(string msgId, out uint key)
        {
            string s;
            lock (sync)
            {
                s = session;
                key = ++matchKey;
            }
            if (s == null) return NotLoggedIn;
            uint k = key;
            queue.Add(() =>
            {
                int reason = Reason("/im/withdraw", new { Session = s, MsgId = msgId });
                WithDrawReport?.Invoke(k, reason);
            });
            return 0;
        }

        /// <summary>
        /// Tells the sender of a received message that it was read.
        /// </summary>
        public int ReadMessage(string msgId)
        {
            string s;
            lock (sync)
            {
                s = session;
            }
            if (s == null) return NotLoggedIn;
            queue.Add(() => Reason("/im/read", new { Session = s, MsgId = msgId }));
            return 0;
        }

        /// <summary>
        /// Plays an AMR voice file (stopping the one playing); <see cref="PlayFinished"/> follows
        /// after its length, at once for a file that can't be played.
        /// </summary>
        public void PlayVoice(string file, string id)
        {
            StopVoice();
            int ms = AmrLength(file);
            lock (sync)
            {
                Timer t = null;
                t = new Timer(_ => Finish(t), null, Timeout.Infinite, Timeout.Infinite);
                voiceTimer = t;
                voiceId = id;
                t.Change(ms, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Stops the voice file playing, if any (raising <see cref="PlayFinished"/>).
        /// </summary>
        public void StopVoice()
        {
            Timer t;
            lock (sync)
            {
                t = voiceTimer;
            }
            if (t != null) Finish(t);
        }

        private void Finish(Timer t)
        {
            string id;
            lock (sync)
            {
                if (voiceTimer != t) return;
                voiceTimer = null;
                id = voiceId;
            }
            t.Dispose();
            PlayFinished?.Invoke(id);
        }

        /// <summary>
        /// Length in ms of an AMR-NB file: 20 ms a frame, the frame size told by its header byte.
        /// </summary>
        private static int AmrLength(string file)
        {
            byte[] b;
            try
            {
                b = File.ReadAllBytes(file);
            }
            catch (Exception)
            {
                return 0;
            }
            if (b.Length < 6 || Encoding.ASCII.GetString(b, 0, 6) != "#!AMR\n") return 0;
            int[] size = { 13, 14, 16, 18, 20, 21, 27, 32, 6 };
            int frames = 0;
            for (int i = 6; i < b.Length; frames++)
            {
                int ft = (b[i] >> 3) & 0x0F;
                i += ft < size.Length ? size[ft] : 1;
            }
            return frames * 20;
        }

        private void Poll(int gen)
        {
            bool failed = false;
            while (true)
            {
                // The service holds a fetch until something comes; after a failure, wait before trying again.
                Thread.Sleep(failed ? 3000 : 50);
                string s;
                lock (sync)
                {
                    if (gen != generation) return;
                    s = session;
                }
                JObject r;
                try
                {
                    r = Call("/im/poll", new { Session = s });
                }
                catch (Exception)
                {
                    lock (sync)
                    {
                        if (gen != generation) return;
                    }
                    if (!failed) StateChanged?.Invoke(ImConnectState.Failed, NetError);
                    failed = true;
                    continue;
                }
                int reason = (int)r["Reason"];
                if (reason != 200)
                {
                    lock (sync)
                    {
                        if (gen != generation) return;
                        generation++;
                        session = null;
                    }
                    StateChanged?.Invoke(reason == Replaced ? ImConnectState.Replaced : ImConnectState.Failed, reason);
                    return;
                }
                if (failed) StateChanged?.Invoke(ImConnectState.Connected, 200);
                failed = false;
                foreach (ImMessage m in r["Messages"].ToObject<List<ImMessage>>())
                {
                    // A failing handler is the program's own error: reported, and fetching goes on.
                    try
                    {
                        MessageReceived?.Invoke(m);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("IMSdk: " + ex);
                    }
                }
            }
        }

        private int Reason(string path, object body)
        {
            try
            {
                return (int)Call(path, body)["Reason"];
            }
            catch (Exception)
            {
                return NetError;
            }
        }

        /// <summary>
        /// One HTTP POST of JSON to the service (through a CONNECT tunnel when a proxy is set);
        /// returns the reply's Data.
        /// </summary>
        private JObject Call(string path, object body)
        {
            string[] p;
            lock (sync)
            {
                p = proxy;
            }
            string address = Environment.GetEnvironmentVariable("IMSDK_SERVER");
            string[] a = (p != null ? p[0] + ":" + p[1] : string.IsNullOrEmpty(address) ? ServiceHost : address).Split(':');
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            using (TcpClient tcp = new TcpClient())
            {
                tcp.SendTimeout = tcp.ReceiveTimeout = 20000;
                tcp.Connect(a[0], a.Length > 1 ? int.Parse(a[1]) : 80);
                NetworkStream ns = tcp.GetStream();
                if (p != null)
                {
                    string auth = string.IsNullOrEmpty(p[2]) ? "" : "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(p[2] + ":" + p[3])) + "\r\n";
                    Write(ns, "CONNECT " + ServiceHost + ":80 HTTP/1.1\r\nHost: " + ServiceHost + ":80\r\n" + auth + "\r\n");
                    Status(ReadHead(ns));
                }
                Write(ns, "POST " + path + " HTTP/1.1\r\nHost: " + ServiceHost + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
                ns.Write(data, 0, data.Length);
                string head = ReadHead(ns);
                MemoryStream content = new MemoryStream();
                Match len = Regex.Match(head, @"\r\nContent-Length:\s*(\d+)", RegexOptions.IgnoreCase);
                if (len.Success)
                {
                    byte[] buf = new byte[int.Parse(len.Groups[1].Value)];
                    for (int got = 0, n; got < buf.Length; got += n)
                    {
                        n = ns.Read(buf, got, buf.Length - got);
                        if (n <= 0) throw new IOException("reply cut short");
                    }
                    content.Write(buf, 0, buf.Length);
                }
                else
                {
                    ns.CopyTo(content);
                }
                Status(head);
                JObject env = JObject.Parse(Encoding.UTF8.GetString(content.ToArray()));
                if ((string)env["State"] != "1") throw new IOException((string)env["ErrorMessage"]);
                return (JObject)env["Data"];
            }
        }

        private static void Write(Stream s, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            s.Write(b, 0, b.Length);
        }

        private static string ReadHead(Stream s)
        {
            StringBuilder sb = new StringBuilder();
            while (sb.Length < 4 || sb.ToString(sb.Length - 4, 4) != "\r\n\r\n")
            {
                int b = s.ReadByte();
                if (b < 0) throw new IOException("connection closed");
                sb.Append((char)b);
            }
            return sb.ToString();
        }

        private static void Status(string head)
        {
            if (!Regex.IsMatch(head, @"^HTTP/\S+ 200\b")) throw new IOException(head.Split('\r')[0]);
        }
    }
}
