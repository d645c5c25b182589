// Stand-in for every web server the client calls (and an HTTP proxy in front of them): the
// listener, the HTTP reading and writing, and the routing by host.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace StubServer
{
    /// <summary>
    /// Listens on 127.0.0.1 and answers plain requests, absolute-form proxy requests and the
    /// requests sent inside CONNECT tunnels, one request a connection.
    /// </summary>
    public class Server
    {
        private readonly int port;
        private readonly string dataDir;
        private readonly Accounts accounts;
        private readonly WebApi webApi;
        private TcpListener listener;

        /// <summary>
        /// A server on <paramref name="port"/> (0 = any free port) serving the data folder.
        /// </summary>
        public Server(int port, string dataDir)
        {
            this.port = port;
            this.dataDir = Path.GetFullPath(dataDir);
            accounts = new Accounts(this.dataDir);
            webApi = new WebApi(this.dataDir, accounts);
        }

        /// <summary>
        /// The port it listens on.
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Starts listening; requests are served on background threads.
        /// </summary>
        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    Request req = ReadRequest(stream, null);
                    if (req != null && req.Method == "CONNECT")
                    {
                        // Any host is accepted; what comes through the tunnel is answered here.
                        Console.WriteLine("CONNECT " + req.Host);
                        WriteText(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                        req = ReadRequest(stream, req.Host);
                    }
                    if (req != null)
                    {
                        Answer(stream, req);
                    }
                }
                catch (Exception ex)
                {
                    // A broken connection must not end the server.
                    Console.WriteLine("connection error: " + ex.Message);
                }
            }
        }

        private void Answer(Stream stream, Request req)
        {
            string token;
            req.UserId = req.Headers.TryGetValue("Token", out token) ? accounts.UserOf(token) : 0;
            Response res;
            try
            {
                res = Route(req);
            }
            catch (Exception ex)
            {
                res = Response.Error(ex.Message);
                res.Status = 500;
            }
            byte[] body = res.Body ?? new byte[0];
            WriteText(stream, "HTTP/1.1 " + res.Status + " " + HttpWorkerRequest.GetStatusDescription(res.Status) + "\r\n"
                + "Content-Type: " + (res.ContentType ?? "application/octet-stream") + "\r\n"
                + "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(body, 0, body.Length);
            stream.Flush();
            string query = req.Query.Count > 0 ? "?" + req.Query : "";
            Console.WriteLine(req.Method + " http://" + req.Host + req.Path + query + " -> " + res.Status + ", " + body.Length + " bytes, user " + req.UserId);
        }

        private Response Route(Request req)
        {
            switch (req.Host)
            {
                case "im.example":
                    return ImService.Handle(req, dataDir);
                case "api4.models.example":
                case "api50.models.example":
                case "download.partscloud.example":
                    return ModelApi.Handle(req, dataDir);
            }
            // The model downloads are also asked of api50.partscloud.example (ModelDriveHelper).
            if (req.Path.StartsWith("/api/v1/ModelDownload/", StringComparison.OrdinalIgnoreCase))
            {
                return ModelApi.Handle(req, dataDir);
            }
            return webApi.Handle(req);
        }

        /// <summary>
        /// Reads one request; null when the connection closes first. <paramref name="tunnelHost"/>
        /// is the CONNECT target, the host of a request that names none.
        /// </summary>
        private static Request ReadRequest(Stream stream, string tunnelHost)
        {
            MemoryStream head = new MemoryStream();
            while (!EndsWithBlankLine(head))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                head.WriteByte((byte)b);
            }
            string[] lines = Encoding.UTF8.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            // The target sits between the first and the last space: a file name in the query may
            // come with spaces unencoded.
            string line = lines[0];
            Request req = new Request { Method = line.Substring(0, line.IndexOf(' ')).ToUpperInvariant() };
            string target = line.Substring(req.Method.Length + 1, line.LastIndexOf(' ') - req.Method.Length - 1);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                {
                    req.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
            }

            string host;
            if (req.Method == "CONNECT")
            {
                host = target;
                target = "/";
            }
            else if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                int slash = target.IndexOf('/', 7);
                host = slash < 0 ? target.Substring(7) : target.Substring(7, slash - 7);
                target = slash < 0 ? "/" : target.Substring(slash);
            }
            else if (!req.Headers.TryGetValue("Host", out host))
            {
                host = tunnelHost ?? "";
            }
            int port = host.LastIndexOf(':');
            req.Host = (port < 0 ? host : host.Substring(0, port)).ToLowerInvariant();

            int q = target.IndexOf('?');
            req.Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
            req.Query = HttpUtility.ParseQueryString(q < 0 ? "" : target.Substring(q + 1));

            string value;
            if (req.Headers.TryGetValue("Content-Length", out value) && int.Parse(value) > 0)
            {
                if (req.Headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                {
                    WriteText(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                }
                req.Body = new byte[int.Parse(req.Headers["Content-Length"])];
                int read = 0;
                while (read < req.Body.Length)
                {
                    int n = stream.Read(req.Body, read, req.Body.Length - read);
                    if (n <= 0)
                    {
                        throw new IOException("the body ended early");
                    }
                    read += n;
                }
            }
            return req;
        }

        private static bool EndsWithBlankLine(MemoryStream head)
        {
            byte[] buf = head.GetBuffer();
            long n = head.Length;
            return n >= 4 && buf[n - 4] == '\r' && buf[n - 3] == '\n' && buf[n - 2] == '\r' && buf[n - 1] == '\n';
        }

        private static void WriteText(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
