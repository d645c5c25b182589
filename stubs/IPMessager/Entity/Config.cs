// Stand-in for FSLib.IPMessager.Entity.Config (LAN messenger library): the client's settings.
using System.Net;

namespace FSLib.IPMessager.Entity
{
    /// <summary>
    /// Settings of one LAN messenger client.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Group name sent with every announcement (the callers put the user id here).
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Version text of the client.
        /// </summary>
        public string VersionInfo { get; set; }

        /// <summary>
        /// UDP port of presence and messages, and TCP port of file transfer.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Address the client listens on (Any: every interface).
        /// </summary>
        public IPAddress BindedIP { get; set; }

        /// <summary>
        /// Address announcements are broadcast to.
        /// </summary>
        public IPAddress BroadcastAddress { get; set; }
    }
}
