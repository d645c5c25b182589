/*
 * Turns JSON text into plain .NET containers through Newtonsoft's JToken tree. ToObject walks the
 * tree recursively, mapping objects to Dictionary<string,object>, arrays to ArrayList and leaves
 * to their raw values, and JsonObj wraps one such dictionary. The accessors convert values on
 * demand. Nested data is shared, not copied, between a parent and the JsonObj that GetSon returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BaseData
{
    /// <summary>
    /// JSON 对象：对象为 Dictionary&lt;string,object&gt;，数组为 ArrayList，其余为基本值
    /// </summary>
    public class JsonObj
    {
        private Dictionary<string, object> dic;

        /// <summary>
        /// 解析 JSON 对象文本
        /// </summary>
        public static JsonObj Parse(string json)
        {
            // A top-level array or scalar makes this cast throw InvalidCastException; malformed
            // text throws the reader's exception.
            return new JsonObj { dic = (Dictionary<string, object>)Read(json) };
        }

        /// <summary>
        /// 解析 JSON 数组文本；不是数组时返回空列表，不抛异常
        /// </summary>
        public static ArrayList ParseArray(string json)
        {
            try
            {
                return Read(json) as ArrayList ?? new ArrayList();
            }
            catch (Exception)
            {
                return new ArrayList();
            }
        }

        /// <summary>
        /// 对象转 JSON 文本
        /// </summary>
        public static string Obj2Json<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 取值的文本；嵌套对象或数组为 JSON 文本，不存在或 null 时为 null
        /// </summary>
        public string Get(string key)
        {
            object value;
            // A missing key and a JSON null both return null, so callers cannot tell them apart.
            if (!dic.TryGetValue(key, out value) || value == null)
            {
                return null;
            }
            if (value is Dictionary<string, object> || value is ArrayList)
            {
                // Nested values are re-serialised so they can be parsed again: {"Data":{"a":1}}
                // gives "{\"a\":1}".
                return JsonConvert.SerializeObject(value);
            }
            // Invariant culture keeps 1.5 from being written "1,5"; booleans come out as "True" or
            // "False".
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 取子对象；不是对象时为 null
        /// </summary>
        public JsonObj GetSon(string key)
        {
            object value;
            dic.TryGetValue(key, out value);
            Dictionary<string, object> son = value as Dictionary<string, object>;
            return son == null ? null : new JsonObj { dic = son };
        }

        /// <summary>
        /// 顶层键值
        /// </summary>
        public Dictionary<string, object> GetList()
        {
            // This is the live dictionary, so a caller's changes are seen through this instance.
            return dic;
        }

        /// <summary>
        /// 取数组；不是数组时为 null
        /// </summary>
        public ArrayList GetArrayList(string key)
        {
            object value;
            dic.TryGetValue(key, out value);
            return value as ArrayList;
        }

        private static object Read(string json)
        {
            // DateParseHandling.None keeps date-like strings as strings, so Get returns them
            // exactly as sent, which ApiHelper.GetServerTime depends on for ParseExact.
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return ToObject(JToken.ReadFrom(reader));
            }
        }

        private static object ToObject(JToken token)
        {
            if (token is JObject)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                foreach (JProperty property in ((JObject)token).Properties())
                {
                    result[property.Name] = ToObject(property.Value);
                }
                return result;
            }
            if (token is JArray)
            {
                ArrayList list = new ArrayList();
                foreach (JToken item in (JArray)token)
                {
                    list.Add(ToObject(item));
                }
                return list;
            }
            // Only JValue leaves reach this point; Value is null for a JSON null.
            return ((JValue)token).Value;
        }
    }
}
