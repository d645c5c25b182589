/*
 * Wraps the platform's HTTP GET endpoints. Each method builds a query URL, sends it through
 * WebAPI.Get and reads the JsonObj reply, where "State" equal to "1" means success, "Data" carries
 * the payload and "ErrorMessage" carries the server's text. Both login calls go through ToUser,
 * which turns any other state into an exception. The version and time queries fall back to a
 * default value instead.
 */
using System;
using System.Globalization;
using System.Web;
using Newtonsoft.Json;

namespace BaseData
{
    /// <summary>
    /// 平台接口
    /// </summary>
    public static class ApiHelper
    {
        private const string Api = "http://api50.partscloud.example/api/v1/";

        /// <summary>
        /// 用户名密码登录（password 已 URL 编码）；失败时抛出带服务器提示的异常
        /// </summary>
        public static UserModel Login(string loginName, string password, bool isAuth)
        {
            // Only loginName is encoded here; encoding password again would double-encode the
            // value the caller already encoded.
            return ToUser(WebAPI.Get(Api + "User/Login?loginName=" + HttpUtility.UrlEncode(loginName) + "&password=" + password, isAuth));
        }

        /// <summary>
        /// 以当前令牌（WebAPI.ValidateHead）登录；失败时抛出带服务器提示的异常
        /// </summary>
        public static UserModel LoginByToken()
        {
            return ToUser(WebAPI.Get(Api + "User/LoginByToken", true));
        }

        /// <summary>
        /// 网页版本号；取不到时为空
        /// </summary>
        public static string GetWebMainVer()
        {
            JsonObj json = WebAPI.Get(Api + "Web/WebMainVer", true);
            return json.Get("State") == "1" ? json.Get("Data") : "";
        }

        /// <summary>
        /// 服务器时间；取不到时为本机时间
        /// </summary>
        public static DateTime GetServerTime()
        {
            JsonObj json = WebAPI.Get(Api + "Time/ServerTime", true);
            // A reply with State "1" whose Data does not match this exact pattern throws
            // FormatException; it does not fall back to local time.
            return json.Get("State") == "1"
                ? DateTime.ParseExact(json.Get("Data"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                : DateTime.Now;
        }

        /// <summary>
        /// 查询产品型号的模型是否已存在；失败时抛出异常
        /// </summary>
        public static ModelExist CheckModelExist(string prodId, string skuName)
        {
            JsonObj json = WebAPI.Get("http://api50.models.example/api/v1/ModelDownload/ModelExist?prodId="
                + HttpUtility.UrlEncode(prodId) + "&skuName=" + HttpUtility.UrlEncode(skuName), true);
            if (json.Get("State") != "1")
            {
                throw new Exception(json.Get("ErrorMessage"));
            }
            // Enum.Parse accepts a member name or numeric text. An unknown name throws
            // ArgumentException, and a number not defined in ModelExist is returned unchanged.
            return (ModelExist)Enum.Parse(typeof(ModelExist), json.Get("Data"));
        }

        private static UserModel ToUser(JsonObj json)
        {
            if (json.Get("State") != "1")
            {
                throw new Exception(json.Get("ErrorMessage"));
            }
            // Data is the nested user object, which JsonObj.Get has turned back into JSON text, so
            // it can be deserialized directly.
            return JsonConvert.DeserializeObject<UserModel>(json.Get("Data"));
        }
    }
}
