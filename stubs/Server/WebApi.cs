// Stand-in for the web servers the client calls (api50.partscloud.example, api.example,
// api.update.example, api50.caldalio.com, download.example, pic.example): accounts, heartbeat,
// update info and packages, chat files, plugins and tools, avatars. Replies are worked out from
// the request and the files under the data folder; what arrives is kept under store/.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// The calls of every host other than the IM and model hosts, told apart by path.
    /// </summary>
    public class WebApi
    {
        private const string NeedLogin = "登录已失效，请重新登录";
        private readonly string dataDir;
        private readonly string storeDir;
        private readonly Accounts accounts;

        /// <summary>
        /// The calls served from a data folder.
        /// </summary>
        public WebApi(string dataDir, Accounts accounts)
        {
            this.dataDir = dataDir;
            this.accounts = accounts;
            storeDir = Path.Combine(dataDir, "store");
        }

        /// <summary>
        /// Answers one request.
        /// </summary>
        public Response Handle(Request req)
        {
            switch (req.Path.ToLowerInvariant())
            {
                case "/api/v1/user/login":
                    JObject user = accounts.Login(req.Query["loginName"], req.Query["password"]);
                    return user != null ? Response.Json(user) : Response.Error("用户名或密码错误");
                case "/api/v1/user/loginbytoken":
                    return req.UserId != 0 ? Response.Json(Accounts.Profile(accounts.Find(req.UserId), req.Headers["Token"])) : Response.Error(NeedLogin);
                case "/api/v1/web/webmainver":
                    return Response.Json(File.ReadAllText(Path.Combine(dataDir, "WebMainVer.txt")).Trim());
                case "/api/v1/time/servertime":
                    return Response.Json(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                case "/api/v1/heartbeat/heartbeatinsert_pc":
                    return HeartBeat(req);
                case "/api/v1/updateinfo/updateinfonew":
                    return UpdateInfo(req.Query["clientType"]);
                case "/api/v1/file/uploadfile":
                    return UploadFile(req);
                case "/api/v1/file/downloadfile":
                    // The stored file's key is enough: the page's own downloads send no token.
                    string key = req.Query["filePath"] ?? "";
                    return IsPlainName(key) ? Response.File(Path.Combine(storeDir, "files", key)) : Response.NotFound("文件不存在");
                case "/api/v1/tools/toolinfo":
                    JObject plugin = Plugins().FirstOrDefault(p => (string)p["SoftKey"] == req.Query["softKey"]);
                    return plugin != null ? Response.Json(plugin) : Response.Error("工具不存在");
                case "/api/v1/tools/toolupload_file":
                    return ToolUpload(req);
            }

            // Opaque download names are matched as they stand.
            Match m = Regex.Match(req.Path, @"^/update/(\w+)\.zip$");
            if (m.Success)
            {
                return Zip(Path.Combine(dataDir, "update", m.Groups[1].Value));
            }
            m = Regex.Match(req.Path, @"^/c29mdC9kb3dubG9hZA==_(\d+)\.mp$");
            if (m.Success)
            {
                JObject plugin = Plugins().FirstOrDefault(p => (string)p["ID"] == m.Groups[1].Value);
                return plugin != null ? Zip(Path.Combine(dataDir, "plugins", (string)plugin["SoftKey"])) : Response.NotFound("插件不存在");
            }
            m = Regex.Match(req.Path, @"^/dXNlci9sb2dv_(\d+)_40x40\.jpg$");
            if (m.Success)
            {
                return Avatar(int.Parse(m.Groups[1].Value));
            }
            return Response.NotFound("接口不存在: " + req.Path);
        }

        /// <summary>
        /// Appends the time to the user's heartbeat record.
        /// </summary>
        private Response HeartBeat(Request req)
        {
            if (req.UserId == 0)
            {
                return Response.Error(NeedLogin);
            }
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string dir = Directory.CreateDirectory(Path.Combine(storeDir, "heartbeat")).FullName;
            File.AppendAllText(Path.Combine(dir, req.UserId + ".txt"), now + Environment.NewLine);
            return Response.Json(now);
        }

        /// <summary>
        /// The entry of update/UpdateInfo.json for the client type.
        /// </summary>
        private Response UpdateInfo(string clientType)
        {
            JArray list = JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "update", "UpdateInfo.json")));
            JToken info = list.FirstOrDefault(i => (string)i["ClientType"] == clientType);
            return info != null ? Response.Json(info) : Response.Error("没有客户端类型 " + clientType + " 的更新信息");
        }

        /// <summary>
        /// Stores the chat file under a new key; Data[0].FilePath is that key.
        /// </summary>
        private Response UploadFile(Request req)
        {
            string name;
            byte[] content;
            if (req.UserId == 0)
            {
                return Response.Error(NeedLogin);
            }
            if (!FilePart(req, out name, out content))
            {
                return Response.Error("没有上传的文件");
            }
            string ext = Path.GetExtension(name);
            string key = Guid.NewGuid().ToString("N") + (IsPlainName(ext) ? ext : "");
            string dir = Directory.CreateDirectory(Path.Combine(storeDir, "files")).FullName;
            File.WriteAllBytes(Path.Combine(dir, key), content);
            return Response.Json(new[] { new { FilePath = key, FileName = name, FileSize = content.Length } });
        }

        /// <summary>
        /// Stores an uploaded tool package under store/tools/{softId}/.
        /// </summary>
        private Response ToolUpload(Request req)
        {
            string name;
            byte[] content;
            int softId;
            if (req.UserId == 0)
            {
                return Response.Error(NeedLogin);
            }
            if (!int.TryParse(req.Query["softId"], out softId) || !FilePart(req, out name, out content) || !IsPlainName(name))
            {
                return Response.Error("上传的工具无效");
            }
            string dir = Directory.CreateDirectory(Path.Combine(storeDir, "tools", softId.ToString())).FullName;
            File.WriteAllBytes(Path.Combine(dir, name), content);
            return Response.Json(true);
        }

        /// <summary>
        /// A 40x40 JPEG in a colour of the user's own.
        /// </summary>
        private Response Avatar(int userId)
        {
            if (accounts.Find(userId) == null)
            {
                return Response.NotFound("用户不存在");
            }
            using (Bitmap bmp = new Bitmap(40, 40))
            using (Graphics g = Graphics.FromImage(bmp))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.FromArgb(60 + userId * 67 % 160, 60 + userId * 131 % 160, 60 + userId * 29 % 160));
                g.FillEllipse(Brushes.White, 12, 6, 16, 16);
                g.FillEllipse(Brushes.White, 6, 24, 28, 24);
                bmp.Save(ms, ImageFormat.Jpeg);
                return new Response { ContentType = "image/jpeg", Body = ms.ToArray() };
            }
        }

        /// <summary>
        /// A zip of a data folder's files, built now.
        /// </summary>
        private static Response Zip(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return Response.NotFound("文件不存在");
            }
            using (MemoryStream ms = new MemoryStream())
            {
                new FastZip().CreateZip(ms, folder, true, null, null);
                return new Response { ContentType = "application/zip", Body = ms.ToArray() };
            }
        }

        private JObject[] Plugins()
        {
            return JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "plugins.json"))).Cast<JObject>().ToArray();
        }

        /// <summary>
        /// A file name with no folder in it.
        /// </summary>
        private static bool IsPlainName(string name)
        {
            return name != "" && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.IndexOfAny(new[] { '/', '\\' }) < 0 && !name.StartsWith("..");
        }

        /// <summary>
        /// The file of the multipart field "file1": its name and bytes. The boundary is the
        /// body's first line.
        /// </summary>
        private static bool FilePart(Request req, out string name, out byte[] content)
        {
            name = null;
            content = null;
            // Latin-1 keeps one character a byte, so positions in the text are positions in the body.
            string body = Encoding.GetEncoding(28591).GetString(req.Body);
            int eol = body.IndexOf("\r\n");
            if (!body.StartsWith("--") || eol < 0)
            {
                return false;
            }
            string boundary = "\r\n" + body.Substring(0, eol);
            foreach (int start in Regex.Matches(body, Regex.Escape(boundary.Substring(2)) + "\r\n").Cast<Match>().Select(x => x.Index + x.Length))
            {
                int headEnd = body.IndexOf("\r\n\r\n", start);
                int end = body.IndexOf(boundary, headEnd + 4);
                if (headEnd < 0 || end < 0)
                {
                    return false;
                }
                string head = Encoding.UTF8.GetString(req.Body, start, headEnd - start);
                Match fileName = Regex.Match(head, "filename=\"([^\"]*)\"");
                if (Regex.IsMatch(head, "[; ]name=\"file1\"") && fileName.Success)
                {
                    name = Path.GetFileName(fileName.Groups[1].Value.Replace('\\', '/'));
                    content = new byte[end - headEnd - 4];
                    Array.Copy(req.Body, headEnd + 4, content, 0, content.Length);
                    return true;
                }
            }
            return false;
        }
    }
}
