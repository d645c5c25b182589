// Stand-in for FSLib.IPMessager.Entity.Host and HostSub (LAN messenger library): a client seen on
// the LAN.
using System.Net;

namespace FSLib.IPMessager.Entity
{
    /// <summary>
    /// A client on the LAN; one object a client for as long as it is known.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// The group name the client announces.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// The client's address.
        /// </summary>
        public HostSub HostSub { get; set; }
    }

    /// <summary>
    /// Address part of a host.
    /// </summary>
    public class HostSub
    {
        /// <summary>
        /// The client's address and port (UDP and TCP).
        /// </summary>
        public IPEndPoint Ipv4Address { get; set; }
    }
}
