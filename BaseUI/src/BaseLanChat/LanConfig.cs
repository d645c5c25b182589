namespace BaseLanChat
{
    using FSLib.IPMessager;
    using System.Net.NetworkInformation;

    /// <summary>
    /// LAN messaging settings: whether LAN use is on, its port, and the signal to announce again.
    /// </summary>
    public static class LanConfig
    {
        /// <summary>
        /// Raised when the client should announce itself again.
        /// </summary>
        public delegate void ReOnlineEventHandler();

        /// <summary>
        /// Raised when the machine's addresses change, so the client is announced on the new network.
        /// </summary>
        public static event ReOnlineEventHandler ReOnlineEvent;

        static LanConfig()
        {
            NetworkChange.NetworkAddressChanged += (s, e) => ReOnlineEvent?.Invoke();
        }

        /// <summary>
        /// Set by the login's port check when the LAN port is free.
        /// </summary>
        public static bool IsCanUseLan { get; set; }

        /// <summary>
        /// The port the LAN client binds: the library's default (2425).
        /// </summary>
        public static int LanPort
        {
            get { return IPMClient.GetDefaultConfig(new string[0]).Port; }
        }
    }
}
