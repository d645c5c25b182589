// Stand-in for the event arguments of FSLib.IPMessager.Core (LAN messenger library).
using System;
using System.Collections.Generic;
using FSLib.IPMessager.Entity;

namespace FSLib.IPMessager.Core
{
    /// <summary>
    /// Arguments of a package or item event.
    /// </summary>
    public class FileTaskEventArgs : EventArgs
    {
        internal FileTaskEventArgs(FileTaskInfo taskInfo, FileTaskItem taskItem, FileTransferDirection direction)
        {
            TaskInfo = taskInfo;
            TaskItem = taskItem;
            Direction = direction;
        }

        /// <summary>
        /// The package.
        /// </summary>
        public FileTaskInfo TaskInfo { get; }

        /// <summary>
        /// The item, for item events.
        /// </summary>
        public FileTaskItem TaskItem { get; }

        /// <summary>
        /// Which way the package goes.
        /// </summary>
        public FileTransferDirection Direction { get; }

        /// <summary>
        /// The other side.
        /// </summary>
        public Host Host => TaskInfo.RemoteHost;

        /// <summary>
        /// The package number.
        /// </summary>
        public ulong PackageID => TaskInfo.PackageID;

        /// <summary>
        /// The items of the package.
        /// </summary>
        public List<FileTaskItem> TaskList => TaskInfo.TaskList;
    }

    /// <summary>
    /// Arguments of a package offered by a host.
    /// </summary>
    public class FileReceivedEventArgs : EventArgs
    {
        internal FileReceivedEventArgs(Host host, Message message, FileTaskInfo file)
        {
            Host = host;
            Message = message;
            File = file;
        }

        /// <summary>
        /// The sender.
        /// </summary>
        public Host Host { get; }

        /// <summary>
        /// The text sent with the files.
        /// </summary>
        public Message Message { get; }

        /// <summary>
        /// The package on offer; set each item's FullPath and pass it to AddReceiveTask to receive it.
        /// </summary>
        public FileTaskInfo File { get; }
    }

    /// <summary>
    /// Arguments of the receive-required events.
    /// </summary>
    public class FileReceiveRequiredEventArgs : EventArgs
    {
    }
}
