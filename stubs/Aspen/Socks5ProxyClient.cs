// Stand-in for Starksoft.Aspen.Proxy.Socks5ProxyClient (proxy client library): a tunnel opened with
// a SOCKS5 CONNECT, without authentication or with user name and password (RFC 1928, RFC 1929).
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Starksoft.Aspen.Proxy
{
    /// <summary>Opens connections through a SOCKS5 proxy.</summary>
    public class Socks5ProxyClient : IProxyClient
    {
        private readonly string proxyHost;
        private readonly int proxyPort;
        private readonly string proxyUserName;
        private readonly string proxyPassword;

        /// <summary>A proxy that needs no authentication.</summary>
        public Socks5ProxyClient(string proxyHost, int proxyPort)
            : this(proxyHost, proxyPort, null, null)
        {
        }

        /// <summary>A proxy that is offered user name and password authentication.</summary>
        public Socks5ProxyClient(string proxyHost, int proxyPort, string proxyUserName, string proxyPassword)
        {
            this.proxyHost = proxyHost;
            this.proxyPort = proxyPort;
            this.proxyUserName = proxyUserName;
            this.proxyPassword = proxyPassword;
        }

        /// <summary>
        /// Greets the proxy, authenticates when it asks for it and sends CONNECT; returns the client
        /// once the proxy reports success, otherwise closes it and throws.
        /// </summary>
        public TcpClient CreateConnection(string destinationHost, int destinationPort)
        {
            var client = new TcpClient(proxyHost, proxyPort);
            try
            {
                var stream = client.GetStream();
                bool withPassword = !string.IsNullOrEmpty(proxyUserName);
                Send(stream, withPassword ? new List<byte> { 5, 2, 0, 2 } : new List<byte> { 5, 1, 0 });
                var method = ProxyStream.ReadExactly(stream, 2)[1];
                if (method == 2 && withPassword)
                {
                    var auth = new List<byte> { 1 };
                    AddCounted(auth, Encoding.UTF8.GetBytes(proxyUserName));
                    AddCounted(auth, Encoding.UTF8.GetBytes(proxyPassword ?? ""));
                    Send(stream, auth);
                    if (ProxyStream.ReadExactly(stream, 2)[1] != 0)
                    {
                        throw new IOException("The SOCKS5 proxy refused the user name or password.");
                    }
                }
                else if (method != 0)
                {
                    throw new IOException("The SOCKS5 proxy accepts none of the offered authentication methods.");
                }

                var request = new List<byte> { 5, 1, 0 };
                IPAddress address;
                if (IPAddress.TryParse(destinationHost, out address))
                {
                    request.Add(address.AddressFamily == AddressFamily.InterNetworkV6 ? (byte)4 : (byte)1);
                    request.AddRange(address.GetAddressBytes());
                }
                else
                {
                    request.Add(3);
                    AddCounted(request, Encoding.ASCII.GetBytes(destinationHost));
                }
                request.Add((byte)(destinationPort >> 8));
                request.Add((byte)destinationPort);
                Send(stream, request);

                var reply = ProxyStream.ReadExactly(stream, 4);
                if (reply[1] != 0)
                {
                    throw new IOException("The SOCKS5 proxy could not connect to " + destinationHost + ":" + destinationPort + " (reply " + reply[1] + ").");
                }
                // The reply ends with the bound address (by its type) and port, which are skipped.
                int addressLength = reply[3] == 1 ? 4 : reply[3] == 4 ? 16 : ProxyStream.ReadExactly(stream, 1)[0];
                ProxyStream.ReadExactly(stream, addressLength + 2);
                return client;
            }
            catch
            {
                client.Close();
                throw;
            }
        }

        private static void AddCounted(List<byte> message, byte[] bytes)
        {
            message.Add((byte)bytes.Length);
            message.AddRange(bytes);
        }

        private static void Send(Stream stream, List<byte> message)
        {
            stream.Write(message.ToArray(), 0, message.Count);
        }
    }
}
