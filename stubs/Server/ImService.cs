// Stand-in for the IM cloud service (host im.example) that the IM SDK stand-in (stubs/IMSdk) talks
// to: logs users in (data/users.json, user name = UserID) with the app's key and token, one session
// a user (a login elsewhere replaces the old one), keeps each message for its receiver (for a group
// in data/groups.json, each other member) until fetched (marked offline when the receiver had no
// live session), answers fetches (held up to 8 s
// until something comes), withdraws within two minutes, passes read receipts on, and delivers the
// server's own pushes. Kept in memory while the server runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// The IM service on im.example. Every call is a POST of JSON; every reply's Data has a Reason
    /// (200 = done).
    /// </summary>
    public static class ImService
    {
        private const string AppKey = "YOUR_APP_KEY";
        private const string AppToken = "YOUR_APP_TOKEN";

        /// <summary>
        /// How long after sending a message can be withdrawn.
        /// </summary>
        public static TimeSpan WithDrawWindow = TimeSpan.FromMinutes(2);
        private static readonly TimeSpan Live = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan Hold = TimeSpan.FromSeconds(8);
        private static readonly string[] SessionCalls = { "/im/poll", "/im/send", "/im/withdraw", "/im/read", "/im/logout" };

        private static readonly object sync = new object();
        private static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private static readonly Dictionary<string, List<ImMsg>> inboxes = new Dictionary<string, List<ImMsg>>();
        private static readonly Dictionary<string, ImMsg> sent = new Dictionary<string, ImMsg>();

        private class Session
        {
            public string User;
            public DateTime Seen;
            public bool Replaced;
        }

        private class ImMsg
        {
            public string MsgId;
            public string Sender;
            public string Receiver;
            public int SessionType;
            public string DateCreated;
            public int Type;
            public string RefMsgId;
            public byte[] Content;
            public byte[] UserData;
            public bool Offline;
            [JsonIgnore]
            public DateTime Time;
        }

        /// <summary>
        /// Answers a request to im.example: /im/login {AppKey, AppToken, UserName, AuthType,
        /// Password} gives a Session; /im/poll, /im/send {Message}, /im/withdraw {MsgId},
        /// /im/read {MsgId}, /im/logout take it.
        /// </summary>
        public static Response Handle(Request req, string dataDir)
        {
            JObject b = JObject.Parse(req.Body.Length == 0 ? "{}" : req.BodyText);
            lock (sync)
            {
                if (req.Path == "/im/login")
                {
                    return Login(b, dataDir);
                }
                if (!SessionCalls.Contains(req.Path))
                {
                    return Response.NotFound("接口不存在: " + req.Path);
                }
                string id = (string)b["Session"] ?? "";
                Session s;
                if (!sessions.TryGetValue(id, out s))
                {
                    return Reply(520003);
                }
                if (s.Replaced)
                {
                    sessions.Remove(id);
                    return Reply(520010);
                }
                s.Seen = DateTime.Now;
                switch (req.Path)
                {
                    case "/im/poll":
                        return Poll(id, s);
                    case "/im/send":
                        return Send(s, b["Message"].ToObject<ImMsg>(), dataDir);
                    case "/im/withdraw":
                        return WithDraw(s, (string)b["MsgId"]);
                    case "/im/read":
                        return Read(s, (string)b["MsgId"]);
                }
                sessions.Remove(id);
                Monitor.PulseAll(sync);
                return Reply(200);
            }
        }

        /// <summary>
        /// Delivers a message from the system to a user, like any other message.
        /// </summary>
        public static void Push(int toUserId, string content)
        {
            lock (sync)
            {
                Store(new ImMsg { Sender = "system", Receiver = toUserId.ToString(), Type = 1, Content = Encoding.UTF8.GetBytes(content) });
            }
        }

        private static Response Login(JObject b, string dataDir)
        {
            if ((string)b["AppKey"] != AppKey || (string)b["AppToken"] != AppToken || (int?)b["AuthType"] != 1)
            {
                return Reply(520001);
            }
            string user = (string)b["UserName"];
            if (!IsUser(user, dataDir))
            {
                return Reply(520002);
            }
            foreach (Session old in sessions.Values.Where(x => x.User == user))
            {
                old.Replaced = true;
            }
            string id = Guid.NewGuid().ToString("N");
            sessions[id] = new Session { User = user, Seen = DateTime.Now };
            Monitor.PulseAll(sync);
            return Response.Json(new { Reason = 200, Session = id });
        }

        private static Response Poll(string id, Session s)
        {
            DateTime end = DateTime.Now + Hold;
            List<ImMsg> box = Inbox(s.User);
            while (box.Count == 0 && !s.Replaced && sessions.ContainsKey(id) && DateTime.Now < end)
            {
                Monitor.Wait(sync, TimeSpan.FromTicks(Math.Max(0, (end - DateTime.Now).Ticks)));
            }
            if (s.Replaced || !sessions.ContainsKey(id))
            {
                sessions.Remove(id);
                return Reply(s.Replaced ? 520010 : 520003);
            }
            s.Seen = DateTime.Now;
            List<ImMsg> msgs = new List<ImMsg>(box);
            box.Clear();
            return Response.Json(new { Reason = 200, Messages = msgs });
        }

        private static Response Send(Session s, ImMsg m, string dataDir)
        {
            JToken group = JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "groups.json"))).FirstOrDefault(g => (string)g["GroupID"] == m.Receiver);
            if (group == null && !IsUser(m.Receiver, dataDir))
            {
                return Reply(560001);
            }
            m.Sender = s.User;
            m.Type = 1;
            m.RefMsgId = null;
            m.SessionType = group == null ? 0 : 1;
            Store(m, group?["Members"].Select(x => (string)x).Where(x => x != s.User));
            if (group == null)
            {
                sent[m.MsgId] = m;
            }
            return Response.Json(new { Reason = 200, m.DateCreated });
        }

        private static Response WithDraw(Session s, string msgId)
        {
            ImMsg m;
            if (msgId == null || !sent.TryGetValue(msgId, out m) || m.Sender != s.User)
            {
                return Reply(580034);
            }
            if (DateTime.Now - m.Time > WithDrawWindow)
            {
                return Reply(580033);
            }
            sent.Remove(msgId);
            Inbox(m.Receiver).Remove(m);
            Store(new ImMsg { Sender = s.User, Receiver = m.Receiver, Type = 3, RefMsgId = msgId });
            return Reply(200);
        }

        private static Response Read(Session s, string msgId)
        {
            ImMsg m;
            if (msgId == null || !sent.TryGetValue(msgId, out m) || m.Receiver != s.User)
            {
                return Reply(580034);
            }
            Store(new ImMsg { Sender = s.User, Receiver = m.Sender, Type = 2, RefMsgId = msgId });
            return Reply(200);
        }

        /// <summary>
        /// Stamps a message and puts it in its receiver's inbox (or a copy in each of users'),
        /// waking the receivers' fetches.
        /// </summary>
        private static void Store(ImMsg m, IEnumerable<string> users = null)
        {
            m.Time = DateTime.Now;
            m.DateCreated = ((long)(m.Time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString();
            m.MsgId = m.MsgId ?? Guid.NewGuid().ToString("N");
            foreach (string user in users ?? new[] { m.Receiver })
            {
                ImMsg kept = users == null ? m : JObject.FromObject(m).ToObject<ImMsg>();
                kept.Offline = !sessions.Values.Any(x => x.User == user && !x.Replaced && DateTime.Now - x.Seen < Live);
                Inbox(user).Add(kept);
            }
            Monitor.PulseAll(sync);
        }

        private static List<ImMsg> Inbox(string user)
        {
            List<ImMsg> box;
            if (!inboxes.TryGetValue(user, out box))
            {
                inboxes[user] = box = new List<ImMsg>();
            }
            return box;
        }

        private static bool IsUser(string user, string dataDir)
        {
            return JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "users.json"))).Any(u => (string)u["UserID"] == user);
        }

        private static Response Reply(int reason)
        {
            return Response.Json(new { Reason = reason });
        }
    }
}
