using BaseData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace evtafen
{
	/// <summary>
	/// URL Scheme参数实体类
	/// </summary>
	public class BaseProtocolParamModel
	{

		/// <summary>
		/// URL参数
		/// </summary>
		public string UrlParams
		{
			get;set;
		} 

		/// <summary>
		/// 是否是URl协议参数
		/// </summary>
		public bool IsUrlProtocolParam
		{
			get;set;
		} = false;

		/// <summary>
		/// URL协议类型
		/// </summary>
		public UrlProtocolType ProtocolType
		{
			get;set;
		} = UrlProtocolType.None;

		/// <summary>
		/// 参数字典
		/// </summary>
		public Dictionary<string, string> DicParams
		{
			get;set;
		} = new Dictionary<string, string>();

		/// <summary>
		/// 构造函数
		/// </summary>
		public BaseProtocolParamModel(string urlParams)
		{
			// The swap keeps each literal '+' through decoding: it is hidden as '╬' before
			// AppUtility.UrlDecoder runs and restored afterwards.
			urlParams = urlParams.Replace('+', '╬');
			UrlParams = AppUtility.UrlDecoder(urlParams);
			UrlParams=UrlParams.Replace('╬', '+');
			string urlProtocolStart = "md://message/?";
			if (urlParams.StartsWith(urlProtocolStart))
			{
				IsUrlProtocolParam = true;
				Params = UrlParams.Substring(UrlParams.IndexOf(urlProtocolStart) + urlProtocolStart.Length);
				// Pieces without '=' are skipped, and for a duplicate key the first value wins.
				Params.Split('&').ToList().ForEach(str =>
				{
					var pair = str.Split('=');
					string startStr = "token=";
					// A token may itself contain '=', so its whole remainder is kept: "token=ab=="
					// would split to "ab" but is stored as "ab==".
					if (str.StartsWith(startStr))
					{
						pair = new string[] {"token", str.Substring(str.IndexOf(startStr) + startStr.Length) };
					}
					if (pair.Length > 1 && !DicParams.ContainsKey(pair[0]))
					{
						DicParams.Add(pair[0], pair[1]);
					}
				});

				if (DicParams.ContainsKey("action"))
				{
					try
					{
						// Any action text that Enum.Parse rejects leaves ProtocolType as None.
						ProtocolType = (UrlProtocolType)Enum.Parse(typeof(UrlProtocolType), DicParams["action"]);
					}
					catch (Exception)
					{
						ProtocolType = UrlProtocolType.None;
					}
				}
			}

		}


        /// <summary>
        /// 判断是否有自动登录参数
        /// </summary>
        public bool IsAutoLogin
		{
			get
			{
				// True only when a token key exists with a non-empty value.
				if(this.DicParams.ContainsKey("token")&&!string.IsNullOrEmpty(this.DicParams["token"]))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// 获取Token值
		/// </summary>
		public string Token
		{
			get
            {
				if(this.DicParams.ContainsKey("token"))
                {
					return this.DicParams["token"];
				}
				return "";
            }
		}


		/// <summary>
		/// 参数内容
		/// </summary>
		public string Params
		{
			get;set;
		}
	}

}
