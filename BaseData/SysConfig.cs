namespace BaseData
{
    /// <summary>
    /// The machine-wide settings, kept in SysConfig.json in the data folder.
    /// </summary>
    public static class SysConfig
    {
        private const string FileName = "SysConfig.json";

        /// <summary>
        /// The saved settings (the defaults when none are saved); a new copy each call.
        /// </summary>
        public static SysConfigModel GetSysConfig()
        {
            return DataFile.Read<SysConfigModel>(FileName) ?? new SysConfigModel();
        }

        /// <summary>
        /// Saves the settings; false when the file cannot be written.
        /// </summary>
        public static bool SaveSysConfig(SysConfigModel model)
        {
            return DataFile.Write(FileName, model);
        }
    }
}
