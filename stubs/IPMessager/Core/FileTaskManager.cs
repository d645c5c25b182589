// Stand-in for FSLib.IPMessager.Core.FileTaskManager (LAN messenger library): the packages on
// offer and being received, and their transfer over TCP. The receiver connects to the sender's
// port and names the package and item; the sender streams entries (1 directory, 2 file with its
// length and bytes, 0 end) and the receiver answers one byte when all has arrived.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using FSLib.IPMessager.Entity;

namespace FSLib.IPMessager.Core
{
    /// <summary>
    /// Sent and received packages and their events.
    /// </summary>
    public class FileTaskManager
    {
        private const int BufferSize = 65536;
        private readonly FileTaskModule module;
        private readonly Action<Action> raise;
        private readonly Dictionary<ulong, FileTaskInfo> running = new Dictionary<ulong, FileTaskInfo>();

        /// <summary>
        /// raise runs the events of the transfer threads on the client's synchronization context.
        /// </summary>
        internal FileTaskManager(FileTaskModule module, Action<Action> raise)
        {
            this.module = module;
            this.raise = raise;
        }

        /// <summary>
        /// Packages on offer, by package number.
        /// </summary>
        public Dictionary<ulong, FileTaskInfo> SendTask { get; } = new Dictionary<ulong, FileTaskInfo>();

        /// <summary>
        /// Packages being received.
        /// </summary>
        public List<FileTaskInfo> ReceiveTask { get; } = new List<FileTaskInfo>();

        /// <summary>A package was offered to a host.</summary>
        public event EventHandler<FileTaskEventArgs> SendTaskAdded;
        /// <summary>The receiver started fetching an item.</summary>
        public event EventHandler<FileTaskEventArgs> SendItemStart;
        /// <summary>Every item of an offered package arrived.</summary>
        public event EventHandler<FileTaskEventArgs> SendTaskFinished;
        /// <summary>The receiver let an offered package go (declined or cancelled).</summary>
        public event EventHandler<FileTaskEventArgs> ReleaseFileRequired;
        /// <summary>A host offers a package.</summary>
        public event EventHandler<FileReceivedEventArgs> FileReceived;
        /// <summary>A package is being received.</summary>
        public event EventHandler<FileTaskEventArgs> ReceiveTaskAdded;
        /// <summary>Every item of a package was received.</summary>
        public event EventHandler<FileTaskEventArgs> ReceiveTaskFinished;
        /// <summary>A package being received was dropped because its sender cancelled it.</summary>
        public event EventHandler<FileTaskEventArgs> FileReceiveTaskDiscarded;
        /// <summary>The sender cancelled a package it offered.</summary>
        public event EventHandler<FileTaskEventArgs> CancleSendFileEvent;
        /// <summary>An item's state changed (Processing, Finished, Error).</summary>
        public event EventHandler<FileTaskEventArgs> TaskItemStateChanged;
        /// <summary>An item moved on (at its first block, every 250 ms, and at its end).</summary>
        public event EventHandler<FileTaskEventArgs> TaskItemProgressChanged;
        /// <summary>Not raised by this stand-in: it has no step of this kind.</summary>
        public event EventHandler<FileTaskEventArgs> FileReceiveTaskReDroped;
        /// <summary>Not raised by this stand-in: it has no step of this kind.</summary>
        public event EventHandler<FileReceiveRequiredEventArgs> FileReceiveRequired;
        /// <summary>Not raised by this stand-in: it has no step of this kind.</summary>
        public event EventHandler<FileReceiveRequiredEventArgs> FileReceiveRequiring;

        /// <summary>
        /// Receives an offered package into the FullPath of its items.
        /// </summary>
        public void AddReceiveTask(FileTaskInfo info)
        {
            lock (ReceiveTask)
            {
                ReceiveTask.Add(info);
            }
            lock (running)
            {
                running[info.PackageID] = info;
            }
            ReceiveTaskAdded?.Invoke(this, new FileTaskEventArgs(info, null, FileTransferDirection.Receive));
            CommandExecutor.StartThread(() => Receive(info));
        }

        internal void AddSendTask(FileTaskInfo info)
        {
            lock (SendTask)
            {
                SendTask[info.PackageID] = info;
            }
            SendTaskAdded?.Invoke(this, new FileTaskEventArgs(info, null, FileTransferDirection.Send));
        }

        internal void OnFilesOffered(Host host, ulong packageId, string text, IEnumerable<string> items)
        {
            FileTaskInfo info = new FileTaskInfo { PackageID = packageId, RemoteHost = host };
            foreach (string item in items)
            {
                string[] parts = item.Split(new[] { ':' }, 3);
                info.TaskList.Add(new FileTaskItem { TotalSize = ulong.Parse(parts[0]), IsFolder = parts[1] == "1", Name = parts[2] });
            }
            FileReceived?.Invoke(this, new FileReceivedEventArgs(host, new Message { NormalMsg = text }, info));
        }

        internal void OnReleased(ulong packageId)
        {
            FileTaskInfo info;
            lock (SendTask)
            {
                SendTask.TryGetValue(packageId, out info);
            }
            if (info != null)
            {
                ReleaseFileRequired?.Invoke(this, new FileTaskEventArgs(info, null, FileTransferDirection.Send));
            }
        }

        internal void OnSendCanceled(Host host, ulong packageId)
        {
            FileTaskInfo info;
            lock (running)
            {
                running.TryGetValue(packageId, out info);
            }
            if (info != null)
            {
                Abort(packageId);
                lock (ReceiveTask)
                {
                    ReceiveTask.Remove(info);
                }
                FileReceiveTaskDiscarded?.Invoke(this, new FileTaskEventArgs(info, null, FileTransferDirection.Receive));
            }
            CancleSendFileEvent?.Invoke(this, new FileTaskEventArgs(info ?? new FileTaskInfo { PackageID = packageId, RemoteHost = host }, null, FileTransferDirection.Receive));
        }

        /// <summary>
        /// Stops a receive: closes its connection and waits for its thread to let go of the file.
        /// </summary>
        internal void Abort(ulong packageId)
        {
            FileTaskInfo info;
            lock (running)
            {
                running.TryGetValue(packageId, out info);
            }
            if (info != null)
            {
                info.Canceled = true;
                info.Connection?.Close();
                if (info.Worker != null && info.Worker != Thread.CurrentThread)
                {
                    info.Worker.Join(5000);
                }
            }
        }

        private void Receive(FileTaskInfo info)
        {
            info.Worker = Thread.CurrentThread;
            bool done = !info.Canceled && info.TaskList.All(item => ReceiveItem(info, item));
            lock (running)
            {
                running.Remove(info.PackageID);
            }
            lock (ReceiveTask)
            {
                ReceiveTask.Remove(info);
            }
            if (done)
            {
                raise(() => ReceiveTaskFinished?.Invoke(this, new FileTaskEventArgs(info, null, FileTransferDirection.Receive)));
            }
        }

        private bool ReceiveItem(FileTaskInfo info, FileTaskItem item)
        {
            Start(info, item, FileTransferDirection.Receive);
            try
            {
                using (TcpClient client = new TcpClient(AddressFamily.InterNetwork))
                {
                    info.Connection = client;
                    if (info.Canceled)
                    {
                        return false;
                    }
                    client.Connect(info.RemoteHost.HostSub.Ipv4Address);
                    NetworkStream stream = client.GetStream();
                    BinaryReader reader = new BinaryReader(stream);
                    BinaryWriter writer = new BinaryWriter(stream);
                    writer.Write(info.PackageID);
                    writer.Write(info.TaskList.IndexOf(item));
                    byte[] buffer = new byte[BufferSize];
                    for (byte kind = reader.ReadByte(); kind != 0; kind = reader.ReadByte())
                    {
                        string name = reader.ReadString();
                        string target = item.IsFolder ? TargetIn(item.FullPath, name) : item.FullPath;
                        if (kind == 1)
                        {
                            FileOp(FileSystemOperationType.CreateFileStructure, () => Directory.CreateDirectory(target));
                            continue;
                        }
                        long left = reader.ReadInt64();
                        using (FileStream output = FileOp(FileSystemOperationType.WriteDataToStream, () => File.Create(target)))
                        {
                            while (left > 0)
                            {
                                int read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                                if (read == 0)
                                {
                                    throw new EndOfStreamException();
                                }
                                FileOp(FileSystemOperationType.SwitchTo, () => { output.Write(buffer, 0, read); return read; });
                                left -= read;
                                Progress(info, item, FileTransferDirection.Receive, read);
                                if (info.Canceled)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    writer.Write((byte)1);
                }
            }
            catch (Exception)
            {
                if (!info.Canceled)
                {
                    SetState(info, item, FileTaskItemState.Error, FileTransferDirection.Receive);
                }
                return false;
            }
            Finish(info, item, FileTransferDirection.Receive);
            return true;
        }

        /// <summary>
        /// Serves one item to a receiver that connected.
        /// </summary>
        internal void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                BinaryReader reader = new BinaryReader(stream);
                BinaryWriter writer = new BinaryWriter(stream);
                ulong packageId = reader.ReadUInt64();
                int index = reader.ReadInt32();
                FileTaskInfo info;
                lock (SendTask)
                {
                    SendTask.TryGetValue(packageId, out info);
                }
                if (info == null || index < 0 || index >= info.TaskList.Count)
                {
                    return;
                }
                FileTaskItem item = info.TaskList[index];
                raise(() => SendItemStart?.Invoke(this, new FileTaskEventArgs(info, item, FileTransferDirection.Send)));
                Start(info, item, FileTransferDirection.Send);
                try
                {
                    byte[] buffer = new byte[BufferSize];
                    if (item.IsFolder)
                    {
                        string root = item.FullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                        writer.Write((byte)1);
                        writer.Write(item.Name);
                        foreach (string directory in FileOp(FileSystemOperationType.ReadFileData, () => Directory.GetDirectories(root, "*", SearchOption.AllDirectories)))
                        {
                            writer.Write((byte)1);
                            writer.Write(item.Name + "/" + Relative(root, directory));
                        }
                        foreach (string file in FileOp(FileSystemOperationType.ReadFileData, () => Directory.GetFiles(root, "*", SearchOption.AllDirectories)))
                        {
                            SendFile(info, item, writer, file, item.Name + "/" + Relative(root, file), buffer);
                        }
                    }
                    else
                    {
                        SendFile(info, item, writer, item.FullPath, item.Name, buffer);
                    }
                    writer.Write((byte)0);
                    reader.ReadByte();
                }
                catch (OperationCanceledException)
                {
                    // Cancelled here: the receiver hears it by message and closes the connection.
                    client.Client.ReceiveTimeout = 10000;
                    try
                    {
                        reader.ReadByte();
                    }
                    catch (Exception)
                    {
                    }
                    return;
                }
                catch (Exception)
                {
                    // A receiver that lets the package go closes the connection; its release
                    // signal may come a moment later.
                    for (int i = 0; i < 20 && IsSending(packageId); i++)
                    {
                        Thread.Sleep(50);
                    }
                    if (IsSending(packageId))
                    {
                        SetState(info, item, FileTaskItemState.Error, FileTransferDirection.Send);
                    }
                    return;
                }
                Finish(info, item, FileTransferDirection.Send);
                if (info.TaskList.All(x => x.State == FileTaskItemState.Finished))
                {
                    raise(() => SendTaskFinished?.Invoke(this, new FileTaskEventArgs(info, null, FileTransferDirection.Send)));
                }
            }
        }

        private void SendFile(FileTaskInfo info, FileTaskItem item, BinaryWriter writer, string path, string name, byte[] buffer)
        {
            using (FileStream input = FileOp(FileSystemOperationType.GetFileData, () => File.OpenRead(path)))
            {
                long left = input.Length;
                writer.Write((byte)2);
                writer.Write(name);
                writer.Write(left);
                while (left > 0)
                {
                    if (!IsSending(info.PackageID))
                    {
                        throw new OperationCanceledException();
                    }
                    int read = FileOp(FileSystemOperationType.ReadFileData, () => input.Read(buffer, 0, (int)Math.Min(buffer.Length, left)));
                    if (read == 0)
                    {
                        throw new EndOfStreamException();
                    }
                    writer.Write(buffer, 0, read);
                    left -= read;
                    Progress(info, item, FileTransferDirection.Send, read);
                }
            }
        }

        private bool IsSending(ulong packageId)
        {
            lock (SendTask)
            {
                return SendTask.ContainsKey(packageId);
            }
        }

        private static string Relative(string root, string path)
        {
            return path.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>
        /// The path of a received folder entry; entries that would leave the target are refused.
        /// </summary>
        private static string TargetIn(string directory, string relativePath)
        {
            string[] parts = relativePath.Split('/');
            if (parts.Any(p => p.Length == 0 || p == "." || p == ".." || p.IndexOfAny(new[] { '\\', ':' }) >= 0))
            {
                throw new InvalidDataException(relativePath);
            }
            return Path.Combine(directory, Path.Combine(parts));
        }

        private T FileOp<T>(FileSystemOperationType type, Func<T> operation)
        {
            try
            {
                return operation();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is NotSupportedException || ex is ArgumentException)
            {
                raise(() => module.OnError(type));
                throw;
            }
        }

        private void Start(FileTaskInfo info, FileTaskItem item, FileTransferDirection direction)
        {
            item.FinishedSize = 0;
            item.StartTime = item.LastTime = DateTime.Now;
            item.LastReport = DateTime.MinValue;
            SetState(info, item, FileTaskItemState.Processing, direction);
        }

        private void Progress(FileTaskInfo info, FileTaskItem item, FileTransferDirection direction, int bytes)
        {
            item.FinishedSize += (ulong)bytes;
            item.LastTime = DateTime.Now;
            if ((item.LastTime - item.LastReport).TotalMilliseconds >= 250)
            {
                item.LastReport = item.LastTime;
                raise(() => TaskItemProgressChanged?.Invoke(this, new FileTaskEventArgs(info, item, direction)));
            }
        }

        private void Finish(FileTaskInfo info, FileTaskItem item, FileTransferDirection direction)
        {
            item.State = FileTaskItemState.Finished;
            raise(() => TaskItemProgressChanged?.Invoke(this, new FileTaskEventArgs(info, item, direction)));
            SetState(info, item, FileTaskItemState.Finished, direction);
        }

        private void SetState(FileTaskInfo info, FileTaskItem item, FileTaskItemState state, FileTransferDirection direction)
        {
            item.State = state;
            raise(() => TaskItemStateChanged?.Invoke(this, new FileTaskEventArgs(info, item, direction)));
        }
    }
}
