using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace BaseData
{
    /// <summary>
    /// The plugins the current user installed with an earlier client, listed in
    /// User/&lt;id&gt;/OldPlugin.json as [{softKey, softVer, softPath, ...}].
    /// </summary>
    public static class OldPluginHandler
    {
        /// <summary>
        /// The list as a JSON array, only the ones whose folder is still there when onlyExists;
        /// "" when there are none.
        /// </summary>
        public static string GetCurrUserOldPlugins(bool onlyExists)
        {
            List<Dictionary<string, string>> list = DataFile.Read<List<Dictionary<string, string>>>(DataFile.UserFile(GlobalUser.UserInfo.UserID, "OldPlugin.json")) ?? new List<Dictionary<string, string>>();
            if (onlyExists)
            {
                list = list.FindAll(p => p.ContainsKey("softPath") && Directory.Exists(p["softPath"]));
            }
            return list.Count == 0 ? "" : JsonConvert.SerializeObject(list);
        }
    }
}
