using System;
using System.IO;

namespace BaseData
{
    /// <summary>
    /// The app's working folders in the data folder; each getter returns an existing folder
    /// ending with a separator.
    /// </summary>
    public class DirManage
    {
        private DirManage()
        {
        }

        /// <summary>
        /// The one instance.
        /// </summary>
        public static DirManage Instance { get; } = new DirManage();

        /// <summary>
        /// Temporary files (fonts, step archives, zips to upload).
        /// </summary>
        public string GetTempDir()
        {
            return CreateSafeDir(DataFile.Dir + "Temp" + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The feature-archive cache of one product version.
        /// </summary>
        public string GetSwZipDir(string prodId, string mxVer)
        {
            return CreateSafeDir(Path.Combine(DataFile.Dir + "Model", prodId, mxVer) + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Creates the folder when it is missing and returns it as given; never throws, so
        /// callers check Directory.Exists.
        /// </summary>
        public string CreateSafeDir(string dir)
        {
            try
            {
                Directory.CreateDirectory(dir);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
            }
            return dir;
        }

        /// <summary>
        /// The voice-message cache of a user for one message time.
        /// </summary>
        public string ReceiveAmrDir(string mdt, string time)
        {
            return CreateSafeDir(Path.Combine(DataFile.Dir + "Voice", mdt, SpecChar.ReplaceSpecChar(time)) + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The folder received chat files of a user go to.
        /// </summary>
        public string ReceiveFileDir(string mdt)
        {
            return CreateSafeDir(Path.Combine(DataFile.Dir + "ReceiveFile", mdt) + Path.DirectorySeparatorChar);
        }
    }
}
