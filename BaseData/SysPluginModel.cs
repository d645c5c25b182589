namespace BaseData
{
    /// <summary>
    /// A plugin (tool) to download, install or open.
    /// </summary>
    public class SysPluginModel
    {
        /// <summary>
        /// The plugin's id on the server.
        /// </summary>
        public int SoftId { get; set; }

        /// <summary>
        /// The plugin's key.
        /// </summary>
        public string SoftKey { get; set; }

        /// <summary>
        /// The plugin's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The plugin's version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// "Plugin/" below the start-up folder for a download, or the installed folder.
        /// </summary>
        public string SavePath { get; set; }

        /// <summary>
        /// The file started to run the plugin, relative to its folder.
        /// </summary>
        public string BaseFile { get; set; }

        /// <summary>
        /// The download size as the page shows it.
        /// </summary>
        public string SoftSize { get; set; }
    }
}
