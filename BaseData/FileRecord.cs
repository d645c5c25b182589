using System.Collections.Generic;

namespace BaseData
{
    /// <summary>
    /// Where files were saved, by key, kept in FileRecord.json as { key: path }.
    /// </summary>
    public static class FileRecord
    {
        private const string FileName = "FileRecord.json";

        /// <summary>
        /// The local path saved for the key; null when there is none.
        /// </summary>
        public static string GetRecord(string key)
        {
            string path;
            Dictionary<string, string> records = DataFile.Read<Dictionary<string, string>>(FileName);
            return records != null && key != null && records.TryGetValue(key, out path) ? path : null;
        }

        /// <summary>
        /// Saves the path for the key, replacing an earlier one.
        /// </summary>
        public static void AddRecord(FileRecordModel model)
        {
            Dictionary<string, string> records = DataFile.Read<Dictionary<string, string>>(FileName) ?? new Dictionary<string, string>();
            records[model.FileGuid] = model.FilePath;
            DataFile.Write(FileName, records);
        }
    }
}
