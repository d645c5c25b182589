/*
 * Runs a single browser-hosted window that queues plugin downloads and shows their progress. Two
 * static lists of soft keys are shared by every instance: keys being downloaded and keys
 * cancelled. AddDownItem adds a row to the page and starts a download task. That task's
 * ProcessChanged events feed ShowProgress, which calls page functions. The page's cancel call, and
 * closing the window, move keys from the active list to the cancelled list. CreateInstance and
 * Form hand out the one live instance, and a new one is built only after the old one is disposed.
 */
using BaseControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NetDimension.NanUI.Browser;
using Chromium;
using BaseData;
using System.Threading.Tasks;
using Chromium.Event;

namespace BaseUI.Forms
{
    public class DownLoadList : FrmNoResize
    {
        //正在下载的列表
        public static List<String> DownloadList = new List<string>();
        //被取消掉的下载列表
        public static List<String> CancelDownList = new List<String>();

        /// <summary>
        /// This is the one instance shared by CreateInstance and Form. It is replaced only when it
        /// is null or disposed.
        /// </summary>
        private static DownLoadList frm = null;

        private IContainer components = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="url"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private DownLoadList(string url, int width, int height, SysPluginModel model) : base(url, width, height)
        {
            this.InitializeComponent();

            RegisterEvents();
            this.Width = width;
            this.Height = height;

            this.FormClosing += DownLoadList_FormClosing;
            // The first item is queued only after the page has loaded, because AddDownItem calls
            // page functions that do not exist before then.
            this.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            // The load handler reads this property, so it has to be set before the page finishes
            // loading. A null model opens the window with no item queued.
            this.PluginModel = model;
        }

        /// <summary>
        /// 等待页面加载完后，执行下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            if(this.PluginModel != null)
                AddDownItem(this.PluginModel);
        }

        public SysPluginModel PluginModel { get; set; }

        /// <summary>
        /// 将下载项放到被取消的列表中（如果没有执行完毕）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownLoadList_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every key still downloading is treated as cancelled when the window closes. Distinct
            // keeps each key once: a cancel list of ["a"] plus active ["a","b"] gives ["a","b"].
            // The active list is then emptied.
            CancelDownList.AddRange(DownloadList);
            CancelDownList = CancelDownList.Distinct().ToList();
            DownloadList.Clear();
        }

        /// <summary>
        /// 调用方法，向下载列表添加项，然后下载
        /// </summary>
        /// <param name="pluginModel">要下载的插件</param>
        public void AddDownItem(SysPluginModel pluginModel)
        {
            // Adding a key that was cancelled earlier first takes it off the cancel list, so the
            // new request is not treated as cancelled.
            if (CancelDownList.Contains(pluginModel.SoftKey)) CancelDownList.Remove(pluginModel.SoftKey);

            // A key already in the active list gets a message instead of a second download of the
            // same plugin.
            if (DownloadList.Contains(pluginModel.SoftKey))
            {
                ShowMessage("插件正在下载中，请稍后再试！");
            }
            else
            {
                // The page row is added before the download starts. Only the name goes through
                // JavaScriptStringEncode, so a quote in the name cannot end the JavaScript string
                // literal.
                base.ExecuteJavascript("onAddDownloadItem('" + pluginModel.SoftId + "','" + pluginModel.SoftKey + "','" + System.Web.HttpUtility.JavaScriptStringEncode(pluginModel.Name) + "','" + pluginModel.SoftSize + "')");
                PluginOperator(pluginModel);
            }

        }

        /// <summary>
        /// 启动下载线程
        /// </summary>
        private void PluginOperator(SysPluginModel pluginInfo)
        {

            // The key is recorded before the task starts, so an immediate second AddDownItem for
            // the same plugin already sees it as downloading.
            DownloadList.Add(pluginInfo.SoftKey);

            //启动一个线程
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The download runs on a thread-pool thread, so ProcessChanged, and with it
                    // ShowProgress, is raised from that thread rather than the UI thread.
                    PluginOperatorMethod downloadObj = new PluginOperatorMethod();
                    downloadObj.ProcessChanged += PluginOperatorMethod_ProcessChanged; //绑定方法
                    downloadObj.DownloadFile(pluginInfo); //开始下载

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    // The plugin is no longer downloading, and the page hears of the failure.
                    DownloadList.Remove(pluginInfo.SoftKey);
                    ShowProgress(pluginInfo.SoftId.ToString(), "0", "00:00:00", 90, "exception");
                }
            });
        }

        /// <summary>
        /// 插件下载事件回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PluginOperatorMethod_ProcessChanged(object sender, PluginOperatorMethod.PluginDownProgressEventArgs e)
        {
            // Speed and time are turned into strings here. Progress stays numeric until
            // ShowProgress puts it into the script.
            ShowProgress(e.SoftId.ToString(), e.Speed.ToString(), e.Time.ToString(), e.Progress, e.Status);
        }

        /// <summary>
        /// 更新下载状态
        /// </summary>
        /// <param name="softId"></param>
        /// <param name="speed"></param>
        /// <param name="time"></param>
        /// <param name="progress"></param>
        public void ShowProgress(string softId, string speed, string time, double progress, string status = "")
        {
            // All five values, the number included, are passed to onShowProgress as quoted string
            // arguments. status defaults to an empty string.
            base.ExecuteJavascript("onShowProgress('" + softId + "','" + speed + "','" + time + "','" + progress + "','" + status + "')");
        }

        /// <summary>
        /// 取消下载项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cancelDownItem(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            // The page's argument is handled as a soft key. It goes into the cancel list and out
            // of the active list, the same move the closing handler makes for all keys. A missing
            // value becomes an empty string.
            string url = MdConvert.ToString(BaseData.NanUIHelper.GetValue(e.Arguments[0]), "");
            CancelDownList.Add(url);
            DownloadList.Remove(url);
        }

        /// <summary>
        /// 添加 js 交互
        /// </summary>
        private void RegisterEvents()
        {
            // The page must call the function by this exact spelling, cancelDwonItem.
            base.GlobalObject.AddFunction("cancelDwonItem").Execute += cancelDownItem;
        }

        //触发状态栏的提示信息
        public void ShowMessage(string message)
        {
            // A minimized window is restored first so the message can be seen.
            if (this.WindowState == FormWindowState.Minimized) this.WindowState = FormWindowState.Normal;
            base.ExecuteJavascript("onShowMessage('" + message + "')");
        }

        /// <summary>
        /// 下载完成回调
        /// </summary>
        /// <param name="softKey"></param>
        public void DownComplete(string softKey)
        {
            // The window is restored as in ShowMessage, then the page's onDownComplate handler is
            // called with the key.
            if (this.WindowState == FormWindowState.Minimized) this.WindowState = FormWindowState.Normal;

            //触发下载项完成事件
            base.ExecuteJavascript("onDownComplate('" + softKey + "')");
        }

        /// <summary>
        /// 单例方法
        /// </summary>
        /// <param name="url"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static DownLoadList CreateInstance(string url, int width, int height,SysPluginModel model)
        {
            // An existing live window is returned as it is. The url, size and model arguments are
            // used only when a new window is built, so a model passed at that point is not queued
            // by this call.
            if (frm == null || frm.IsDisposed)
            {
                frm = new DownLoadList(url, width, height, model);
            }
            return frm;
        }
        /// <summary>
        /// 获取当前已打开的窗口实例
        /// </summary>
        /// <returns></returns>
        public static DownLoadList Form()
        {
            DownLoadList res = null;
            // Returns null when no window was ever created or the last one has been disposed.
            // Unlike CreateInstance, it never creates one.
            if (frm != null && !frm.IsDisposed)
            {
                res = frm;
            }

            
            return res;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(7F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(500, 419);
            this.Name = "DownLoadList";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "下载队列";
            this.ResumeLayout(false);
        }

    }
}
