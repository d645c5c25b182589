using System;
using System.Collections.Generic;

namespace BaseData
{
    /// <summary>
    /// The program's event hub: each method raises the event of its name plus "Event", and
    /// does nothing when no handler is subscribed.
    /// </summary>
    public class GlobalDelegate
    {
        /// <summary>
        /// Handles OpenSpecFrmEvent.
        /// </summary>
        public delegate void OpenSpecFrmHandler(string url, int width, int height, SpecFrmModel key, string name, bool canClose);

        /// <summary>
        /// Handles ViewImgEvent.
        /// </summary>
        public delegate void ViewImgHandler(string weburl, string imgurl, int width, int height, List<string> list);

        private GlobalDelegate()
        {
        }

        /// <summary>
        /// The one instance.
        /// </summary>
        public static GlobalDelegate Instance { get; } = new GlobalDelegate();

        /// <summary>Raised by ExitSys.</summary>
        public event Action<bool> ExitSysEvent;
        /// <summary>Raised by OpenSpecFrm.</summary>
        public event OpenSpecFrmHandler OpenSpecFrmEvent;
        /// <summary>Raised by ViewImg.</summary>
        public event ViewImgHandler ViewImgEvent;
        /// <summary>Raised by OpenPlugin.</summary>
        public event Action<SysPluginModel> OpenPluginEvent;
        /// <summary>Raised by DownloadPlugin.</summary>
        public event Action<SysPluginModel> DownloadPluginEvent;
        /// <summary>Raised by LocalPluginExists; returns {"1"/"0", plugin JSON}.</summary>
        public event Func<string, string[]> LocalPluginExistsEvent;
        /// <summary>Raised by ShowModelProgress.</summary>
        public event Action<object> ShowModelProgressEvent;
        /// <summary>Raised by UpdateUserInfo.</summary>
        public event Action UpdateUserInfoEvent;
        /// <summary>Raised by SwitchUser.</summary>
        public event Action SwitchUserEvent;
        /// <summary>Raised by RefreshPlugin.</summary>
        public event Action RefreshPluginEvent;
        /// <summary>Raised by StopPlayVoice.</summary>
        public event Action<object> StopPlayVoiceEvent;

        /// <summary>
        /// Quits (isDirectExit: whatever the close setting is) or hides the program.
        /// </summary>
        public void ExitSys(bool isDirectExit)
        {
            ExitSysEvent?.Invoke(isDirectExit);
        }

        /// <summary>
        /// Opens a window the main window handles itself.
        /// </summary>
        public void OpenSpecFrm(string url, int width, int height, SpecFrmModel key, string name, bool canClose)
        {
            OpenSpecFrmEvent?.Invoke(url, width, height, key, name, canClose);
        }

        /// <summary>
        /// Shows images.
        /// </summary>
        public void ViewImg(string weburl, string imgurl, int width, int height, List<string> list)
        {
            ViewImgEvent?.Invoke(weburl, imgurl, width, height, list);
        }

        /// <summary>
        /// Starts an installed plugin.
        /// </summary>
        public void OpenPlugin(SysPluginModel model)
        {
            OpenPluginEvent?.Invoke(model);
        }

        /// <summary>
        /// Downloads a plugin.
        /// </summary>
        public void DownloadPlugin(SysPluginModel model)
        {
            DownloadPluginEvent?.Invoke(model);
        }

        /// <summary>
        /// {"1", plugin JSON} when the plugin is installed; {"0", ""} when not, or when no one
        /// can tell.
        /// </summary>
        public string[] LocalPluginExists(string softKey)
        {
            return LocalPluginExistsEvent?.Invoke(softKey) ?? new[] { "0", "" };
        }

        /// <summary>
        /// Reports a model job's progress.
        /// </summary>
        public void ShowModelProgress(object model)
        {
            ShowModelProgressEvent?.Invoke(model);
        }

        /// <summary>
        /// Tells that the user's profile changed.
        /// </summary>
        public void UpdateUserInfo()
        {
            UpdateUserInfoEvent?.Invoke();
        }

        /// <summary>
        /// Tells that another account is chosen at login.
        /// </summary>
        public void SwitchUser()
        {
            SwitchUserEvent?.Invoke();
        }

        /// <summary>
        /// Tells that the installed plugins changed.
        /// </summary>
        public void RefreshPlugin()
        {
            RefreshPluginEvent?.Invoke();
        }

        /// <summary>
        /// Tells that a voice message stopped playing.
        /// </summary>
        public void StopPlayVoice(object msgId)
        {
            StopPlayVoiceEvent?.Invoke(msgId);
        }
    }
}
