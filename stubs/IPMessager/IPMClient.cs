// Stand-in for FSLib.IPMessager.IPMClient (LAN messenger library): one client on the LAN port.
using System;
using System.Collections.Generic;
using System.Net;
using FSLib.IPMessager.Core;
using FSLib.IPMessager.Entity;

namespace FSLib.IPMessager
{
    /// <summary>
    /// A LAN messenger client: presence, text messages and file transfer.
    /// </summary>
    public class IPMClient
    {
        /// <summary>
        /// Binds the client's sockets on config.BindedIP and config.Port (throws SocketException
        /// when they are taken). Its events are raised through the synchronization context of the
        /// thread that makes it (from its own threads when that has none).
        /// </summary>
        public IPMClient(Config config)
        {
            Config = config;
            Commander = new CommandExecutor(config);
        }

        /// <summary>
        /// The settings (GroupName is read at every announcement).
        /// </summary>
        public Config Config { get; }

        /// <summary>
        /// Commands, hosts and packages.
        /// </summary>
        public CommandExecutor Commander { get; }

        /// <summary>
        /// Sent and received packages (the Commander's).
        /// </summary>
        public FileTaskManager FileTaskManager => Commander.FileTaskManager;

        /// <summary>
        /// Default settings: port 2425 on every interface, broadcast to 255.255.255.255; the
        /// environment variables IPMSG_PORT, IPMSG_BINDIP and IPMSG_BROADCAST change them. This
        /// stand-in loads no add-ins, whatever folders are given.
        /// </summary>
        public static Config GetDefaultConfig(string[] addinPaths)
        {
            int port;
            return new Config
            {
                GroupName = "",
                Port = int.TryParse(Environment.GetEnvironmentVariable("IPMSG_PORT"), out port) ? port : 2425,
                BindedIP = IPAddress.Parse(Environment.GetEnvironmentVariable("IPMSG_BINDIP") ?? "0.0.0.0"),
                BroadcastAddress = IPAddress.Parse(Environment.GetEnvironmentVariable("IPMSG_BROADCAST") ?? "255.255.255.255")
            };
        }

        /// <summary>
        /// Announces this client on the LAN; hosts that are online answer.
        /// </summary>
        public void Online()
        {
            Commander.SetOnline(true);
        }

        /// <summary>
        /// Tells the LAN that this client leaves; it stops answering announcements.
        /// </summary>
        public void OffLine()
        {
            Commander.SetOnline(false);
        }

        /// <summary>
        /// Offers files and folders to a host with a text; the host receives them when it accepts.
        /// </summary>
        public void PerformSendFile(FileTaskItem[] items, string textMessage, bool isRtf, bool isHtml, Host remote)
        {
            FileTaskInfo info = new FileTaskInfo { PackageID = CommandExecutor.NextPackageNo(), RemoteHost = remote, TaskList = new List<FileTaskItem>(items) };
            FileTaskManager.AddSendTask(info);
            Commander.SendFiles(info, textMessage);
        }

        /// <summary>
        /// Sends a text message to a host.
        /// </summary>
        public void SendTxtMsg(string text, Host host)
        {
            Commander.SendText(host, text);
        }
    }
}
