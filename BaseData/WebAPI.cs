using System;
using BaseData.HttpProc;
using Newtonsoft.Json;

namespace BaseData
{
    /// <summary>
    /// 接口调用：回复均为 {State, Data, ErrorMessage}
    /// </summary>
    public static class WebAPI
    {
        /// <summary>
        /// 登录令牌，授权调用时作为请求头 Token 发送
        /// </summary>
        public static string ValidateHead { get; set; }

        /// <summary>
        /// 当前代理，之后创建的每个 HttpProc.WebClient 都使用它；null 时用系统设置里保存的代理
        /// </summary>
        public static ProxyClass CurrProxyClass { get; set; }

        /// <summary>
        /// 设置代理
        /// </summary>
        public static void InitialWebAPI(ProxyClass proxyClass)
        {
            CurrProxyClass = proxyClass;
        }

        /// <summary>
        /// GET 请求；网络或解析失败时返回 State 为 "0"、ErrorMessage 为原因的回复
        /// </summary>
        public static JsonObj Get(string url, bool isAuth)
        {
            return Request("GET", url, null, isAuth);
        }

        /// <summary>
        /// POST JSON 请求；失败时同 Get
        /// </summary>
        public static JsonObj Post(string url, string jsonBody, bool isAuth)
        {
            return Request("POST", url, jsonBody, isAuth);
        }

        /// <summary>
        /// 取得 HTTP 客户端（经当前代理）：超时，isAuth 时带令牌请求头
        /// </summary>
        public static WebClient GetClient(int timeout, bool isAuth)
        {
            WebClient client = new WebClient(false);
            client.Timeout = timeout;
            if (isAuth && !string.IsNullOrEmpty(ValidateHead))
            {
                client.Headers["Token"] = ValidateHead;
            }
            return client;
        }

        private static JsonObj Request(string method, string url, string body, bool isAuth)
        {
            try
            {
                return JsonObj.Parse(GetClient(30000, isAuth).Request(method, url, "application/json; charset=utf-8", body));
            }
            catch (Exception ex)
            {
                return JsonObj.Parse(JsonConvert.SerializeObject(new { State = "0", Data = (object)null, ErrorMessage = ex.Message }));
            }
        }
    }
}
