// Stand-in for Starksoft.Aspen.Proxy.HttpProxyClient (proxy client library): a tunnel opened with
// an HTTP CONNECT request, with Basic credentials when a user name is given.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Starksoft.Aspen.Proxy
{
    /// <summary>Opens connections through an HTTP proxy with CONNECT.</summary>
    public class HttpProxyClient : IProxyClient
    {
        private readonly string proxyHost;
        private readonly int proxyPort;
        private readonly string proxyUserName;
        private readonly string proxyPassword;

        /// <summary>A proxy that needs no credentials.</summary>
        public HttpProxyClient(string proxyHost, int proxyPort)
            : this(proxyHost, proxyPort, null, null)
        {
        }

        /// <summary>A proxy that is sent Basic credentials.</summary>
        public HttpProxyClient(string proxyHost, int proxyPort, string proxyUserName, string proxyPassword)
        {
            this.proxyHost = proxyHost;
            this.proxyPort = proxyPort;
            this.proxyUserName = proxyUserName;
            this.proxyPassword = proxyPassword;
        }

        /// <summary>
        /// Sends CONNECT host:port and returns the client once the proxy answers 2xx; any other
        /// answer closes the connection and throws.
        /// </summary>
        public TcpClient CreateConnection(string destinationHost, int destinationPort)
        {
            var client = new TcpClient(proxyHost, proxyPort);
            try
            {
                var target = destinationHost + ":" + destinationPort;
                var request = new StringBuilder();
                request.Append("CONNECT ").Append(target).Append(" HTTP/1.1\r\nHost: ").Append(target).Append("\r\n");
                if (!string.IsNullOrEmpty(proxyUserName))
                {
                    var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(proxyUserName + ":" + proxyPassword));
                    request.Append("Proxy-Authorization: Basic ").Append(credentials).Append("\r\n");
                }
                request.Append("\r\n");
                var stream = client.GetStream();
                var bytes = Encoding.ASCII.GetBytes(request.ToString());
                stream.Write(bytes, 0, bytes.Length);

                var head = ProxyStream.ReadHead(stream);
                var status = head.Split(new[] { "\r\n" }, StringSplitOptions.None)[0];
                var parts = status.Split(' ');
                if (parts.Length < 2 || !parts[1].StartsWith("2"))
                {
                    throw new IOException("The proxy refused the tunnel to " + target + ": " + status);
                }
                return client;
            }
            catch
            {
                client.Close();
                throw;
            }
        }
    }
}
