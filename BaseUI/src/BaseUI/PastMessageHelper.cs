/*
 * Routes an incoming JSON push message and, when it reports that step data for a product model is
 * ready, resumes the matching pending model downloads. PassMsgHandle forwards to StepNoticeHandle,
 * which unwraps the nested payload, tells the hosted page through JavaScript on the UI thread,
 * then releases each waiting model to start driving. ToJsStringContent escapes the values placed
 * inside those JavaScript string literals.
 */
using BaseControl;
using BaseData;
using Chromium;
using NetDimension.NanUI;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace BaseUI
{

    public class PastMessageHelper
    {
        /// <summary>
        /// 消息通过处理分流
        /// </summary>
        public static void PassMsgHandle(string msgContent)
        {

            StepNoticeHandle(msgContent);
        }

        public static void StepNoticeHandle(string MsgContent)
        {
            JsonObj resp_json = JsonObj.Parse(MsgContent);
            //接受开始解析分步数据
            if (resp_json.Get("MT") == "5")
            {
                // The CT field holds a second JSON document as a string, so it is parsed again;
                // only MT "5" messages reach this point, and only Type "4" payloads go further.
                resp_json = JsonObj.Parse(resp_json.Get("CT"));
                if (resp_json.Get("Type") == "4")
                {
                    string prodId = resp_json.Get("ProdID");
                    string skuname= MdConvert.ToString(resp_json.Get("SkuName"),"");
                    ConfigEntity entity = new ConfigEntity();
                    entity.ProdID = prodId;
                    entity.SelConfigs = new List<ConfigEntityKey>();
                    if (!string.IsNullOrEmpty(skuname))
                    {
                            // A download matches only if it has the same product and SKU, was not
                            // created locally and is still waiting for the server; an empty SKU
                            // name skips the lookup entirely.
                            var list = ModelHelper.listModelDown.FindAll(x => (x.mxModel.ProdId == prodId && x.mxModel.SkuName == skuname) && x.mxModel.CreateType != CreateType.LocalModel && x.mxModel.IsWaitServerMsg);
                            if (list != null && list.Count > 0)
                            {
                                SingleForm.MainFrom.Invoke(new Action(() =>
                                {
                                    (SingleForm.MainFrom as BaseNanUI).ExecuteJavascript("onStepModelComplete('" + ToJsStringContent(prodId) + "','" + ToJsStringContent(skuname) + "')");
                                    (SingleForm.MainFrom as BaseNanUI).ExecuteJavascript("onModelDown()");
                                }));
                                // Invoke is synchronous, so the page calls finish before these
                                // flags change; clearing IsWaitServerMsg means a repeated notice
                                // will no longer match these models.
                                for (int j = 0; j < list.Count; j++)
                                {
                                    list[j].mxModel.IsWaitServerMsg = false;
                                    list[j].mxModel.IsHasStep = true;
                                    list[j].StartDriveModel();
                                }
                            }
                    }
                }
            }
        }

        private static string ToJsStringContent(string value)
        {
            if (value == null) return "";
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c < 0x20 || c == '\'' || c == '"' || c == '\\' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
