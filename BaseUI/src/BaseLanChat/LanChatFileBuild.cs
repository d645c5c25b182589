namespace BaseLanChat
{
    using FSLib.IPMessager.Entity;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Builds the items of a LAN file offer from paths: files with their length (empty files are
    /// left out), folders with the size of all their files.
    /// </summary>
    public class LanChatFileBuild
    {
        /// <summary>
        /// Paths of the files and folders to offer.
        /// </summary>
        public string[] FileList { get; set; }

        /// <summary>
        /// Whether folder sizes are calculated (otherwise a folder is offered with size 0).
        /// </summary>
        public bool CalculateFolder { get; set; }

        /// <summary>
        /// The items built by BuildExtendMessage.
        /// </summary>
        public FileTaskItem[] TaskItems { get; private set; }

        /// <summary>
        /// Builds TaskItems from FileList; a path that is neither a folder nor a file throws.
        /// </summary>
        public void BuildExtendMessage()
        {
            List<FileTaskItem> items = new List<FileTaskItem>();
            foreach (string path in this.FileList)
            {
                string fullPath = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                bool isFolder = Directory.Exists(fullPath);
                long size = isFolder ? (this.CalculateFolder ? new DirectoryInfo(fullPath).GetFiles("*", SearchOption.AllDirectories).Sum(x => x.Length) : 0) : new FileInfo(fullPath).Length;
                if (isFolder || size > 0)
                {
                    items.Add(new FileTaskItem { Name = Path.GetFileName(fullPath), FullPath = fullPath, IsFolder = isFolder, TotalSize = (ulong)size });
                }
            }
            this.TaskItems = items.ToArray();
        }
    }
}
