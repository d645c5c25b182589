using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace BaseData
{
    /// <summary>
    /// Reads the installed plugins.
    /// </summary>
    public static class PluginHandler
    {
        /// <summary>
        /// The installed plugins whose folder is still there, as a JSON array of
        /// {softKey, softVer, softPath, baseFile}.
        /// </summary>
        public static string GetLocalExistPlugins()
        {
            List<Dictionary<string, string>> list = DataFile.Read<List<Dictionary<string, string>>>(Plugin.FileName) ?? new List<Dictionary<string, string>>();
            return JsonConvert.SerializeObject(list.FindAll(p => Directory.Exists(p["softPath"])));
        }
    }
}
