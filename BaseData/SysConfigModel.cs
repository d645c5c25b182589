namespace BaseData
{
    /// <summary>
    /// The machine-wide settings; the pages read it as JSON, so the property names are theirs.
    /// </summary>
    public class SysConfigModel
    {
        /// <summary>
        /// Clear the web cache at the next start (reset once done).
        /// </summary>
        public bool ClearCache { get; set; }

        /// <summary>
        /// The workstation's "host:port" (plain, not encrypted).
        /// </summary>
        public string StationAddress { get; set; } = "";

        /// <summary>
        /// How this client reaches the internet.
        /// </summary>
        public ClientType clientType { get; set; }

        /// <summary>
        /// Log in the last user at start-up.
        /// </summary>
        public bool AutoLogin { get; set; }

        /// <summary>
        /// The proxy used when the client is not a workstation client.
        /// </summary>
        public ProxyType Proxytype { get; set; }

        /// <summary>
        /// The proxy's "host:port".
        /// </summary>
        public string ProxyAddress { get; set; } = "";

        /// <summary>
        /// The version the user chose not to update to ("" for none).
        /// </summary>
        public string IgnoreVer { get; set; } = "";

        /// <summary>
        /// The material library is set up in the CAD program.
        /// </summary>
        public bool IsUseMaterialLib { get; set; }

        /// <summary>
        /// The file templates are set up in the CAD program.
        /// </summary>
        public bool IsUseFileTemp { get; set; }

        /// <summary>
        /// The weldment library is set up in the CAD program.
        /// </summary>
        public bool IsUseHJLib { get; set; }

        /// <summary>
        /// The brand: 0 for 设计宝, any other value for evtafen.
        /// </summary>
        public int SoftType { get; set; }

        /// <summary>
        /// The "ip:port" of the workstation proxy this machine runs.
        /// </summary>
        public string LocalServerAddress { get; set; } = "";
    }
}
