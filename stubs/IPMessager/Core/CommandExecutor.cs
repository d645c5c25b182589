// Stand-in for FSLib.IPMessager.Core.CommandExecutor (LAN messenger library): presence by UDP
// broadcast on the LAN port, text messages, file offers and the release and cancel signals; the
// TCP listener on the same port hands file requests to the FileTaskManager.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FSLib.IPMessager.Entity;
using FSLib.IPMessager.Entity.OnlineHost;

namespace FSLib.IPMessager.Core
{
    /// <summary>
    /// Sends and receives the client's commands.
    /// </summary>
    public class CommandExecutor
    {
        private const string Magic = "IPMSG-SI1";
        private static long packageNo = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        private readonly Config config;
        private readonly UdpClient udp;
        private readonly UdpClient broadcast;
        private readonly TcpListener listener;
        private readonly object dispatchLock = new object();
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private volatile bool isOnline;

        private enum Command
        {
            Entry = 1,
            AnsEntry,
            Exit,
            SendMsg,
            ReleaseFiles,
            CancelSend
        }

        /// <summary>
        /// Binds the client's sockets (throws SocketException when the port is taken).
        /// </summary>
        internal CommandExecutor(Config config)
        {
            this.config = config;
            LivedHost = new HostList();
            FileTaskModule = new FileTaskModule();
            FileTaskManager = new FileTaskManager(FileTaskModule, Raise);
            listener = new TcpListener(config.BindedIP, config.Port);
            try
            {
                listener.Start();
                udp = Bind(config.BindedIP, false);
                // A socket bound to one address gets no broadcasts: another listens on the broadcast address.
                broadcast = config.BindedIP.Equals(IPAddress.Any) ? null : Bind(config.BroadcastAddress, true);
            }
            catch (SocketException)
            {
                listener.Stop();
                udp?.Close();
                throw;
            }
            StartThread(() => ReceiveLoop(udp));
            if (broadcast != null)
            {
                StartThread(() => ReceiveLoop(broadcast));
            }
            StartThread(AcceptLoop);
        }

        /// <summary>
        /// The hosts online.
        /// </summary>
        public HostList LivedHost { get; }

        /// <summary>
        /// Sent and received packages.
        /// </summary>
        public FileTaskManager FileTaskManager { get; }

        /// <summary>
        /// Reports file system failures of transfers.
        /// </summary>
        public FileTaskModule FileTaskModule { get; }

        /// <summary>
        /// A text message (without files) arrived.
        /// </summary>
        public event EventHandler<MessageEventArgs> TextMessageReceived;

        /// <summary>
        /// Tells the sender that the package is let go (declined or no longer wanted), and stops
        /// its receive here.
        /// </summary>
        public void SendReleaseFilesSignal(Host host, ulong packageId)
        {
            Send(host.HostSub.Ipv4Address, Command.ReleaseFiles, packageId, "");
            FileTaskManager.Abort(packageId);
        }

        /// <summary>
        /// Tells the receiver that the sender cancelled the package.
        /// </summary>
        public void SendCancleSendFile(Host host, ulong packageId)
        {
            Send(host.HostSub.Ipv4Address, Command.CancelSend, packageId, "");
        }

        internal static ulong NextPackageNo()
        {
            return (ulong)Interlocked.Increment(ref packageNo);
        }

        internal static Thread StartThread(Action action)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex) when (!(ex is ThreadAbortException))
                {
                    Console.Error.WriteLine("IPMessager: " + ex.Message);
                }
            }) { IsBackground = true };
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Broadcasts the entry (online) or exit (offline) announcement.
        /// </summary>
        internal void SetOnline(bool online)
        {
            isOnline = online;
            try
            {
                Send(new IPEndPoint(config.BroadcastAddress, config.Port), online ? Command.Entry : Command.Exit, NextPackageNo(), "");
            }
            catch (SocketException)
            {
                // No network to announce on: nobody to tell.
            }
        }

        internal void SendText(Host host, string text)
        {
            Send(host.HostSub.Ipv4Address, Command.SendMsg, NextPackageNo(), text);
        }

        /// <summary>
        /// Offers a package: the text, then one "size:folder:name" field an item.
        /// </summary>
        internal void SendFiles(FileTaskInfo info, string text)
        {
            Send(info.RemoteHost.HostSub.Ipv4Address, Command.SendMsg, info.PackageID, text, info.TaskList.Select(x => x.TotalSize + ":" + (x.IsFolder ? "1" : "0") + ":" + x.Name).ToArray());
        }

        private UdpClient Bind(IPAddress address, bool shared)
        {
            UdpClient client = new UdpClient(AddressFamily.InterNetwork) { EnableBroadcast = true };
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, shared);
            client.Client.Bind(new IPEndPoint(address, config.Port));
            return client;
        }

        /// <summary>
        /// A datagram: fields separated by NUL: magic, command, package number, the sender's group
        /// name, text, then the offered items.
        /// </summary>
        private void Send(IPEndPoint to, Command command, ulong packageId, string text, params string[] items)
        {
            string[] head = { Magic, ((int)command).ToString(), packageId.ToString(), config.GroupName ?? "", text ?? "" };
            byte[] data = Encoding.UTF8.GetBytes(string.Join("\0", head.Concat(items)));
            udp.Send(data, data.Length, to);
        }

        private void ReceiveLoop(UdpClient client)
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] data = client.Receive(ref from);
                // One command at a time, whichever socket it came in on, so host events never overlap.
                Raise(() =>
                {
                    lock (dispatchLock)
                    {
                        try
                        {
                            Dispatch(Encoding.UTF8.GetString(data).Split('\0'), from);
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine("IPMessager: " + ex.Message);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Runs an event's work on the synchronization context of the thread that made the client
        /// (in order, as the UI thread's messages), or here when that thread had none.
        /// </summary>
        private void Raise(Action action)
        {
            if (context == null)
            {
                action();
            }
            else
            {
                context.Post(_ => action(), null);
            }
        }

        private void Dispatch(string[] fields, IPEndPoint from)
        {
            if (fields.Length < 5 || fields[0] != Magic)
            {
                return;
            }
            ulong packageId = ulong.Parse(fields[2]);
            Host host = LivedHost.Find(from) ?? new Host { GroupName = fields[3], HostSub = new HostSub { Ipv4Address = from } };
            switch ((Command)int.Parse(fields[1]))
            {
                case Command.Entry:
                    if (isOnline)
                    {
                        Send(from, Command.AnsEntry, NextPackageNo(), "");
                    }
                    LivedHost.SetOnline(from, fields[3]);
                    break;
                case Command.AnsEntry:
                    LivedHost.SetOnline(from, fields[3]);
                    break;
                case Command.Exit:
                    LivedHost.SetOffline(from);
                    break;
                case Command.SendMsg:
                    if (fields.Length > 5)
                    {
                        FileTaskManager.OnFilesOffered(host, packageId, fields[4], fields.Skip(5));
                    }
                    else
                    {
                        TextMessageReceived?.Invoke(this, new MessageEventArgs(new Message { NormalMsg = fields[4] }));
                    }
                    break;
                case Command.ReleaseFiles:
                    FileTaskManager.OnReleased(packageId);
                    break;
                case Command.CancelSend:
                    FileTaskManager.OnSendCanceled(host, packageId);
                    break;
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                StartThread(() => FileTaskManager.Serve(client));
            }
        }
    }

    /// <summary>
    /// Reports file system failures of transfers.
    /// </summary>
    public class FileTaskModule
    {
        /// <summary>
        /// A file or directory could not be read, created or written.
        /// </summary>
        public event EventHandler<FileSystemOperationErrorEventArgs> FileSystemOperationError;

        internal void OnError(FileSystemOperationType type)
        {
            FileSystemOperationError?.Invoke(this, new FileSystemOperationErrorEventArgs(type));
        }
    }
}
