// Stand-in for FSLib.IPMessager.Entity.FileTaskInfo, FileTaskItem and their enums (LAN messenger
// library): a package of files or folders offered to, or received from, a host.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace FSLib.IPMessager.Entity
{
    /// <summary>
    /// One package: the items sent to or received from one host in one message.
    /// </summary>
    public class FileTaskInfo
    {
        /// <summary>
        /// Package number given by the sender.
        /// </summary>
        public ulong PackageID { get; set; }

        /// <summary>
        /// The other side of the transfer.
        /// </summary>
        public Host RemoteHost { get; set; }

        /// <summary>
        /// The files and folders of the package.
        /// </summary>
        public List<FileTaskItem> TaskList { get; set; } = new List<FileTaskItem>();

        /// <summary>
        /// Set when the receive is stopped by either side.
        /// </summary>
        internal volatile bool Canceled;

        /// <summary>
        /// The connection of the item being received.
        /// </summary>
        internal volatile TcpClient Connection;

        /// <summary>
        /// The thread receiving the package.
        /// </summary>
        internal volatile Thread Worker;
    }

    /// <summary>
    /// One file or folder of a package.
    /// </summary>
    public class FileTaskItem
    {
        internal ulong FinishedSize;
        internal DateTime StartTime;
        internal DateTime LastTime;
        internal DateTime LastReport;

        /// <summary>
        /// File or folder name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Sender: the source path. Receiver: the target file, or for a folder the directory it is
        /// created in.
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// True for a folder.
        /// </summary>
        public bool IsFolder { get; set; }

        /// <summary>
        /// Bytes of the file, or of all files in the folder.
        /// </summary>
        public ulong TotalSize { get; set; }

        /// <summary>
        /// Transfer state.
        /// </summary>
        public FileTaskItemState State { get; internal set; }

        /// <summary>
        /// Time taken and left, speed in bytes a second and percent done.
        /// </summary>
        public void GetStateInfo(out TimeSpan elapsed, out TimeSpan remaining, out double bytesPerSecond, out int percent)
        {
            elapsed = LastTime > StartTime ? LastTime - StartTime : TimeSpan.Zero;
            bytesPerSecond = elapsed.TotalSeconds > 0 ? FinishedSize / elapsed.TotalSeconds : 0;
            remaining = bytesPerSecond > 0 && TotalSize > FinishedSize ? TimeSpan.FromSeconds((TotalSize - FinishedSize) / bytesPerSecond) : TimeSpan.Zero;
            percent = TotalSize == 0 ? (State == FileTaskItemState.Finished ? 100 : 0) : (int)Math.Min(100, FinishedSize * 100 / TotalSize);
        }
    }

    /// <summary>
    /// State of an item.
    /// </summary>
    public enum FileTaskItemState
    {
        Scheduled,
        Processing,
        Finished,
        Error
    }

    /// <summary>
    /// Which way an item goes.
    /// </summary>
    public enum FileTransferDirection
    {
        Send,
        Receive
    }

    /// <summary>
    /// File system step that failed during a transfer.
    /// </summary>
    public enum FileSystemOperationType
    {
        /// <summary>Sender: opening a file.</summary>
        GetFileData,
        /// <summary>Sender: listing a folder or reading a file.</summary>
        ReadFileData,
        /// <summary>Receiver: creating a directory.</summary>
        CreateFileStructure,
        /// <summary>Receiver: creating a file.</summary>
        WriteDataToStream,
        /// <summary>Receiver: writing into a file.</summary>
        SwitchTo
    }

    /// <summary>
    /// Arguments of a failed file system step.
    /// </summary>
    public class FileSystemOperationErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public FileSystemOperationErrorEventArgs(FileSystemOperationType operationType)
        {
            OperationType = operationType;
        }

        /// <summary>
        /// The failed step.
        /// </summary>
        public FileSystemOperationType OperationType { get; }
    }
}
