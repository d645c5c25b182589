// Stand-in for IPMessagerNet.Env (the LAN messenger client program, used as a library): holds the
// client configuration and the one client.
using System.Net.Sockets;
using FSLib.IPMessager;

namespace IPMessagerNet
{
    /// <summary>
    /// The client environment.
    /// </summary>
    public static class Env
    {
        /// <summary>
        /// The client configuration; set it before Init.
        /// </summary>
        public static Config.ClientConfig ClientConfig { get; set; }

        /// <summary>
        /// The client made by Init; null when its port could not be bound.
        /// </summary>
        public static IPMClient IPMClient { get; private set; }

        /// <summary>
        /// Makes the client from ClientConfig.IPMClientConfig.
        /// </summary>
        public static void Init()
        {
            try
            {
                IPMClient = new IPMClient(ClientConfig.IPMClientConfig);
            }
            catch (SocketException)
            {
                IPMClient = null;
            }
        }
    }
}
