namespace BaseData
{
    /// <summary>
    /// A file key (server file id, "NW"/"NWD" + LAN package id, download key) and its local path.
    /// </summary>
    public class FileRecordModel
    {
        /// <summary>
        /// The key.
        /// </summary>
        public string FileGuid { get; set; }

        /// <summary>
        /// The local file or folder.
        /// </summary>
        public string FilePath { get; set; }
    }
}
