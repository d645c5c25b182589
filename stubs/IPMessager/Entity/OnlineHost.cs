// Stand-in for FSLib.IPMessager.Entity.OnlineHost (LAN messenger library): the list of hosts that
// announced themselves, and its online/offline events.
using System;
using System.Collections.Generic;
using System.Net;

namespace FSLib.IPMessager.Entity.OnlineHost
{
    /// <summary>
    /// Arguments of a host event.
    /// </summary>
    public class HostEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public HostEventArgs(Host host)
        {
            Host = host;
        }

        /// <summary>
        /// The host.
        /// </summary>
        public Host Host { get; }
    }

    /// <summary>
    /// Hosts that are online, by address; a host keeps one object while it is known.
    /// </summary>
    public class HostList
    {
        private readonly Dictionary<string, Host> hosts = new Dictionary<string, Host>();

        /// <summary>
        /// A host announced itself or answered an announcement.
        /// </summary>
        public event EventHandler<HostEventArgs> HostOnline;

        /// <summary>
        /// A host left.
        /// </summary>
        public event EventHandler<HostEventArgs> HostOffline;

        /// <summary>
        /// The known host at an address, or null.
        /// </summary>
        internal Host Find(IPEndPoint address)
        {
            lock (hosts)
            {
                Host host;
                hosts.TryGetValue(address.ToString(), out host);
                return host;
            }
        }

        /// <summary>
        /// Records a host (keeping the known object, with the group name brought up to date) and
        /// raises HostOnline.
        /// </summary>
        internal Host SetOnline(IPEndPoint address, string groupName)
        {
            Host host;
            lock (hosts)
            {
                if (!hosts.TryGetValue(address.ToString(), out host))
                {
                    host = new Host { HostSub = new HostSub { Ipv4Address = address } };
                    hosts.Add(address.ToString(), host);
                }
                host.GroupName = groupName;
            }
            HostOnline?.Invoke(this, new HostEventArgs(host));
            return host;
        }

        /// <summary>
        /// Forgets a known host and raises HostOffline with its object.
        /// </summary>
        internal void SetOffline(IPEndPoint address)
        {
            Host host;
            lock (hosts)
            {
                if (!hosts.TryGetValue(address.ToString(), out host))
                {
                    return;
                }
                hosts.Remove(address.ToString());
            }
            HostOffline?.Invoke(this, new HostEventArgs(host));
        }
    }
}
