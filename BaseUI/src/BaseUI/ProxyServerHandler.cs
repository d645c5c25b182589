/*
 * Runs a small HTTP proxy. StartProxy opens a listener on every interface and starts a
 * long-running accept loop; each connection is served on its own task; StopProxy closes the
 * listener, which ends the loop. Serve reads only the header and connects to the target, directly
 * or through the configured upstream proxy. It then answers CONNECT with 200 or rewrites a plain
 * request, and copies bytes both ways until either side stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BaseData;
using Starksoft.Aspen.Proxy;

namespace BaseUI
{
    /// <summary>
    /// 工作站代理服务：局域网客户端把它当作 HTTP 代理（CONNECT 隧道和绝对地址请求），
    /// 经本机的网络（本机设置了代理时经该代理）访问外网
    /// </summary>
    public static class ProxyServerHandler
    {
        private static TcpListener listener;

        /// <summary>
        /// 代理服务是否已启动
        /// </summary>
        public static bool IsStartProxy { get; private set; }

        /// <summary>
        /// 启动代理服务（已启动时不再启动），返回 "本机IP:端口" 并存为 SysConfig.LocalServerAddress
        /// </summary>
        public static string StartProxy()
        {
            // Built on every call, even when the proxy is already running: the first address from
            // GetOrderIp and ProxyPort, joined by a colon.
            string address = IpAddressHandler.GetOrderIp().FirstOrDefault() + ":" + IpAddressHandler.ProxyPort;
            if (!IsStartProxy)
            {
                listener = new TcpListener(IPAddress.Any, IpAddressHandler.ProxyPort);
                listener.Start();
                IsStartProxy = true;
                // The loop gets its own reference, so it keeps serving the listener it was started
                // with even if the field is replaced later.
                TcpListener current = listener;
                // LongRunning gives the blocking accept loop a dedicated thread instead of a pool
                // thread.
                Task.Factory.StartNew(() => Accept(current), TaskCreationOptions.LongRunning);
                SysConfigModel config = SysConfig.GetSysConfig();
                config.LocalServerAddress = address;
                SysConfig.SaveSysConfig(config);
            }
            return address;
        }

        /// <summary>
        /// 停止代理服务
        /// </summary>
        public static void StopProxy()
        {
            if (IsStartProxy)
            {
                IsStartProxy = false;
                // Stopping the listener makes the blocked AcceptTcpClient throw, which is how
                // Accept leaves its loop.
                listener.Stop();
            }
        }

        private static void Accept(TcpListener server)
        {
            try
            {
                while (true)
                {
                    TcpClient client = server.AcceptTcpClient();
                    // Each client is handed off at once, so a slow connection does not hold up
                    // accepting the next.
                    Task.Factory.StartNew(() => Serve(client));
                }
            }
            catch (Exception)
            {
                // StopProxy 关闭了监听
            }
        }

        /// <summary>
        /// 处理一个客户端连接：读出请求头，连上目标主机，然后双向转发直到一方关闭
        /// </summary>
        private static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream local = client.GetStream();
                try
                {
                    List<string> lines = ReadHead(local);
                    // The request line splits into method, target and version, for example
                    // "CONNECT srv:443 HTTP/1.1".
                    string[] request = lines[0].Split(' ');
                    bool isConnect = request[0].Equals("CONNECT", StringComparison.OrdinalIgnoreCase);
                    Uri target = new Uri(isConnect ? "http://" + request[1] : request[1]);
                    TcpClient remote;
                    try
                    {
                        remote = Connect(target.Host, target.Port);
                    }
                    catch (Exception)
                    {
                        // Any failure to reach the target becomes a 502 to the client, and the
                        // connection is then closed.
                        Write(local, "HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        return;
                    }
                    using (remote)
                    {
                        NetworkStream server = remote.GetStream();
                        if (isConnect)
                        {
                            // After this reply the connection is a raw tunnel, and nothing more is
                            // parsed.
                            Write(local, "HTTP/1.1 200 Connection established\r\n\r\n");
                        }
                        else
                        {
                            // 绝对地址改为路径，每个连接只转发一个请求
                            lines[0] = request[0] + " " + target.PathAndQuery + " " + request[2];
                            lines.RemoveAll(l => l.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase) || l.StartsWith("Proxy-Connection:", StringComparison.OrdinalIgnoreCase));
                            // Connection: close makes the server end the connection after its
                            // response, which ends the copy and the client connection with it.
                            lines.Add("Connection: close");
                            // Only the header is rewritten; a request body still unread in the
                            // client stream is forwarded by the copy below.
                            Write(server, string.Join("\r\n", lines) + "\r\n\r\n");
                        }
                        // Returns as soon as one direction finishes; leaving the using blocks then
                        // closes both sockets, which stops the other copy.
                        Task.WaitAny(Task.Run(() => Copy(local, server)), Task.Run(() => Copy(server, local)));
                    }
                }
                catch (Exception ex)
                {
                    AppUtility.WriteLog("debug", "工作站代理:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 连接目标主机：本机设置了代理（WebAPI.CurrProxyClass）时经该代理
        /// </summary>
        private static TcpClient Connect(string host, int port)
        {
            IProxyClient proxyClient = ProxyClass.CreateClient(WebAPI.CurrProxyClass);
            // CreateClient returns null when no upstream proxy is configured, and the target is
            // then reached directly.
            return proxyClient == null ? new TcpClient(host, port) : proxyClient.CreateConnection(host, port);
        }

        /// <summary>
        /// 逐字节读到空行为止（请求体留在流中），返回各行
        /// </summary>
        private static List<string> ReadHead(Stream stream)
        {
            MemoryStream head = new MemoryStream();
            int b;
            // Reads one byte at a time so nothing past the blank line is consumed; at end of
            // stream it returns whatever was read.
            while ((b = stream.ReadByte()) != -1)
            {
                head.WriteByte((byte)b);
                long n = head.Length;
                // GetBuffer returns the internal array without a copy; only the first n bytes are
                // valid.
                byte[] buffer = head.GetBuffer();
                if (n >= 4 && buffer[n - 4] == '\r' && buffer[n - 3] == '\n' && buffer[n - 2] == '\r' && buffer[n - 1] == '\n')
                {
                    break;
                }
            }
            // Trimming drops the final blank line; for example, "GET / HTTP/1.1\r\nHost:
            // a\r\n\r\n" yields "GET / HTTP/1.1" and "Host: a".
            string text = Encoding.ASCII.GetString(head.ToArray()).TrimEnd('\r', '\n');
            return text.Split(new[] { "\r\n" }, StringSplitOptions.None).ToList();
        }

        private static void Write(Stream stream, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }

        private static void Copy(Stream from, Stream to)
        {
            try
            {
                from.CopyTo(to);
            }
            catch (Exception)
            {
                // 一方关闭连接
            }
        }
    }
}
