namespace evtafen
{
    /// <summary>
    /// The lowercase member names look like protocol names, so renaming one changes what Enum.Parse
    /// or ToString gives for it.
    /// </summary>
    public enum UrlProtocolType
    {
        /// <summary>
        /// 未知协议
        /// </summary>
        None,
        /// <summary>
        /// 下载建模助手
        /// </summary>
        createmodel,
        /// <summary>
        /// 打开资源协议
        /// </summary>
        resource,
        /// <summary>
        /// 打开聊天协议
        /// </summary>
        talk,
        /// <summary>
        /// 打开功能插件
        /// </summary>
        plugin,
        /// <summary>
        /// 下载资源
        /// </summary>
        download
    }
}
