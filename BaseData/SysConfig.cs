namespace BaseData
{
    /// <summary>
    /// The machine-wide settings, kept in SysConfig.json in the data folder.
    /// </summary>
    public static class SysConfig
    {
        private const string FileName = "SysConfig.json";
        private static SysConfigModel config;

        /// <summary>
        /// The one settings object, read from the file at the first call (the defaults when none are saved).
        /// </summary>
        public static SysConfigModel GetSysConfig()
        {
            return config ?? (config = DataFile.Read<SysConfigModel>(FileName) ?? new SysConfigModel());
        }

        /// <summary>
        /// Makes model the settings and saves it; false when the file cannot be written.
        /// </summary>
        public static bool SaveSysConfig(SysConfigModel model)
        {
            config = model;
            return DataFile.Write(FileName, model);
        }
    }
}
