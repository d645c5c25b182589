using Chromium.Remote;
using Chromium.Remote.Event;

namespace BaseData
{
    /// <summary>
    /// Builds models from what the pages pass in.
    /// </summary>
    public static class NanUIData
    {
        /// <summary>
        /// The plugin described by the page's first argument, an object with SysPluginModel's
        /// property names; a plugin without SavePath goes to "Plugin/".
        /// </summary>
        public static SysPluginModel GetPlugin(CfrV8HandlerExecuteEventArgs e)
        {
            CfrV8Value v = e.Arguments[0];
            return new SysPluginModel
            {
                SoftId = MdConvert.ToInt32(NanUIHelper.GetValue(v.GetValue("SoftId")), 0),
                SoftKey = MdConvert.ToString(NanUIHelper.GetValue(v.GetValue("SoftKey")), ""),
                Name = MdConvert.ToString(NanUIHelper.GetValue(v.GetValue("Name")), ""),
                Version = MdConvert.ToString(NanUIHelper.GetValue(v.GetValue("Version")), ""),
                SavePath = MdConvert.ToString(NanUIHelper.GetValue(v.GetValue("SavePath")), "Plugin/"),
                BaseFile = MdConvert.ToString(NanUIHelper.GetValue(v.GetValue("BaseFile")), ""),
                SoftSize = MdConvert.ToString(NanUIHelper.GetValue(v.GetValue("SoftSize")), "")
            };
        }
    }
}
