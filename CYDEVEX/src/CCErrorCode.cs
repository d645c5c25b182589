using System.Collections.Generic;

namespace CYDEVEXDemo_CSharp
{
    /// <summary>
    /// Texts for the reason codes of the IM service and its SDK.
    /// </summary>
    public static class CCErrorCode
    {
        private static readonly Dictionary<string, string> descs = new Dictionary<string, string>
        {
            { "171100", "网络连接失败，请检查网络设置" },
            { "171101", "尚未登录消息服务" },
            { "171102", "不支持的代理类型" },
            { "520001", "消息服务应用鉴权失败" },
            { "520002", "消息服务账号不存在" },
            { "520003", "登录已失效，请重新登录" },
            { "520010", "您的账号在其他地方已登录。" },
            { "560001", "接收者不存在" },
            { "580033", "只能撤回2分钟之内的消息" },
            { "580034", "消息不存在或不是您发送的" }
        };

        /// <summary>
        /// The text for a reason code, or "" for a code without one.
        /// </summary>
        public static string ErrorDesc(string code)
        {
            return code != null && descs.TryGetValue(code, out string desc) ? desc : "";
        }
    }
}
