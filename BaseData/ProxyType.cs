namespace BaseData
{
    /// <summary>
    /// 代理类型（数值传给更新程序）
    /// </summary>
    public enum ProxyType
    {
        /// <summary>
        /// 不使用代理
        /// </summary>
        不使用代理 = 0,

        /// <summary>
        /// HTTP 代理（CONNECT）
        /// </summary>
        Http = 1,

        /// <summary>
        /// SOCKS5 代理
        /// </summary>
        Socket5 = 2
    }
}
