/*
 * Relays user-info, plugin and soft-type changes to the pages by calling named page functions
 * through BaseFuncHandler. It also exposes two functions to page script for downloads.
 * FileDownLoad normalises the request, starts the transfer on a background task and returns the
 * GUID at once; CancelFileDownLoad takes that GUID back.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BaseControl;
using BaseData;
using BaseUI.Forms;
using Chromium.Remote;
using Chromium.Remote.Event;
using evtafen.UIHandler;
using Newtonsoft.Json;

namespace BaseUI
{
    /// <summary>
    /// 主界面的其余事件：资料、插件和软件类型的变化转告各页面（onTaskTransfer），
    /// 以及页面发起的文件下载（FileDownLoad / CancleFileDownLoad）
    /// </summary>
    public class MainEvents
    {
        private readonly Main main;

        /// <summary>
        /// 注册到主界面
        /// </summary>
        public MainEvents(Main main)
        {
            this.main = main;
            GlobalDelegate.Instance.UpdateUserInfoEvent += UpdateUserInfo;
            GlobalDelegate.Instance.RefreshPluginEvent += RefreshPlugin;
            SysSetting.ChangeSoftTypeEvent += ChangeSoftType;
            // Page script can call these two functions by name once the constructor has run.
            main.GlobalObject.AddFunction("FileDownLoad").Execute += FileDownLoad;
            main.GlobalObject.AddFunction("CancleFileDownLoad").Execute += CancelFileDownLoad;
        }

        /// <summary>
        /// 用户资料变了：把新资料发给各页面
        /// </summary>
        private void UpdateUserInfo()
        {
            BaseFuncHandler.ExecuteFunc("UpdateUserInfo", JsonConvert.SerializeObject(GlobalUser.UserInfo));
        }

        /// <summary>
        /// 已安装的插件变了：各页面重新读取插件
        /// </summary>
        private void RefreshPlugin()
        {
            // Sends the same JSON list of installed plugins that LocalPluginExists parses.
            BaseFuncHandler.ExecuteFunc("RefreshPlugin", PluginHandler.GetLocalExistPlugins());
        }

        /// <summary>
        /// 软件类型变了（sender 为新的类型）：各页面换用对应的名称和图片
        /// </summary>
        private void ChangeSoftType(object sender, EventArgs e)
        {
            BaseFuncHandler.ExecuteFunc("ChangeSoftType", Convert.ToString(sender));
        }

        /// <summary>
        /// 页面下载文件：参数为下载模型 JSON（ServerPath、LocalPath、Key、CallBack、UserData；
        /// LocalPath 只有文件名时存到用户的接收文件夹），后台下载，进度回调 CallBack；
        /// 返回 {State, Data: GUID, ErrorMessage}
        /// </summary>
        private void FileDownLoad(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            FileDownLoadModel model;
            try
            {
                model = JsonConvert.DeserializeObject<FileDownLoadModel>(e.Arguments[0].StringValue);
            }
            catch (JsonException ex)
            {
                // Malformed JSON returns state 0 with the parser message and an empty Data instead
                // of throwing into the page.
                e.SetReturnValue(CfrV8ValueUtility.BuildResult(0, CfrV8Value.CreateString(""), ex.Message));
                return;
            }
            if (string.IsNullOrEmpty(model.GUID))
            {
                // A page that gives no GUID gets a new one, 32 hex digits without hyphens ("N"
                // format), which it needs later to cancel.
                model.GUID = Guid.NewGuid().ToString("N");
            }
            if (!Path.IsPathRooted(model.LocalPath))
            {
                // A relative LocalPath is appended to DataPath by plain string concatenation; for
                // example, a DataPath ending in a separator plus "a.pdf" gives a.pdf inside that
                // folder.
                model.LocalPath = GlobalUser.logUserModel.DataPath + model.LocalPath;
            }
            // The download runs off the calling thread, so the result below only reports that it
            // started; progress goes to the model's CallBack.
            Task.Factory.StartNew(() => evtafen.UIHandler.FileDownLoad.Down(model, main));
            e.SetReturnValue(CfrV8ValueUtility.BuildResult(1, CfrV8Value.CreateString(model.GUID), ""));
        }

        /// <summary>
        /// 取消页面发起的下载（参数为 GUID）
        /// </summary>
        private void CancelFileDownLoad(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            evtafen.UIHandler.FileDownLoad.Cancel(NanUIHelper.GetValue(e.Arguments[0]).ToString(""));
        }
    }
}
