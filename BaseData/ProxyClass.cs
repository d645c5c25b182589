namespace BaseData
{
    /// <summary>
    /// 接口请求所用代理
    /// </summary>
    public class ProxyClass
    {
        /// <summary>
        /// 代理类型
        /// </summary>
        public ProxyType ProxyType { get; set; }

        /// <summary>
        /// 代理主机
        /// </summary>
        public string ProxyHost { get; set; }

        /// <summary>
        /// 代理端口
        /// </summary>
        public int ProxyPort { get; set; }
    }
}
