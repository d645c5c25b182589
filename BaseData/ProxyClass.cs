using Starksoft.Aspen.Proxy;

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

        /// <summary>
        /// 经该代理连接的客户端：Http 为 HTTP 代理，其他类型为 SOCKS5；proxy 为 null 或不使用代理时为 null（直连）
        /// </summary>
        public static IProxyClient CreateClient(ProxyClass proxy)
        {
            if (proxy == null || proxy.ProxyType == ProxyType.不使用代理)
            {
                return null;
            }
            return proxy.ProxyType == ProxyType.Http
                ? (IProxyClient)new HttpProxyClient(proxy.ProxyHost, proxy.ProxyPort)
                : new Socks5ProxyClient(proxy.ProxyHost, proxy.ProxyPort);
        }
    }
}
