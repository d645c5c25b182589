using System.Collections.Generic;
using System.IO;

namespace BaseData
{
    /// <summary>
    /// The installed plugins, kept in Plugin.json as [{softKey, softVer, softPath, baseFile}].
    /// </summary>
    public static class Plugin
    {
        internal const string FileName = "Plugin.json";

        /// <summary>
        /// Records a plugin unpacked to StartupPath + SavePath + SoftKey\Version\, replacing the
        /// record of its other versions.
        /// </summary>
        public static void AddPlugin(SysPluginModel model)
        {
            List<Dictionary<string, string>> list = DataFile.Read<List<Dictionary<string, string>>>(FileName) ?? new List<Dictionary<string, string>>();
            list.RemoveAll(p => p["softKey"] == model.SoftKey);
            list.Add(new Dictionary<string, string>
            {
                { "softKey", model.SoftKey },
                { "softVer", model.Version },
                { "softPath", Path.Combine(AppUtility.StartupPath + model.SavePath, model.SoftKey, model.Version) + Path.DirectorySeparatorChar },
                { "baseFile", model.BaseFile }
            });
            DataFile.Write(FileName, list);
        }
    }
}
