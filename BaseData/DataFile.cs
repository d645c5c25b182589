using System;
using System.IO;
using Newtonsoft.Json;

namespace BaseData
{
    /// <summary>
    /// The app's data folder and the JSON files the settings and records are kept in.
    /// </summary>
    internal static class DataFile
    {
        private static readonly object locker = new object();

        /// <summary>
        /// The data folder (evtafen in the user's application-data folder), ending with a separator.
        /// </summary>
        internal static string Dir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "evtafen") + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// The file name for one user: User/&lt;userId&gt;/&lt;name&gt;.
        /// </summary>
        internal static string UserFile(int userId, string name)
        {
            return Path.Combine("User", userId.ToString(), name);
        }

        /// <summary>
        /// Reads the file; null when it is missing or not readable JSON.
        /// </summary>
        internal static T Read<T>(string name) where T : class
        {
            lock (locker)
            {
                string path = Dir + name;
                if (!File.Exists(path))
                {
                    return null;
                }
                try
                {
                    return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                }
                catch (JsonException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Writes the value as indented JSON; false when the file cannot be written.
        /// </summary>
        internal static bool Write(string name, object value)
        {
            lock (locker)
            {
                string path = Dir + name;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
                    return true;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }
    }
}
