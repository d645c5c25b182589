// Stand-in for Starksoft.Aspen.Proxy.IProxyClient (proxy client library): the interface the
// program's HTTP client and proxy test open their tunnels through.
using System.Net.Sockets;

namespace Starksoft.Aspen.Proxy
{
    /// <summary>A proxy client that opens a TCP connection to a destination through a proxy server.</summary>
    public interface IProxyClient
    {
        /// <summary>
        /// Connects to the proxy, asks it for a tunnel to the destination and returns the
        /// connected client; bytes written to it then reach the destination.
        /// </summary>
        TcpClient CreateConnection(string destinationHost, int destinationPort);
    }
}
