/*
 * Shows one browser-hosted window whose page reads and saves the ModelName value in
 * GlobalUser.userConfig. The static frm field, the private constructor and ShowInstance keep a
 * single instance, and FormClosing clears the field so the next call builds a new one. The page
 * reads the current value through InitialSet. It writes the value through SaveSet, which saves the
 * user config and returns either an empty string or the error message.
 */
using BaseControl;
using BaseData;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using NetDimension.NanUI;
using System;
using System.Windows;
using System.Windows.Forms;

namespace BaseUI.Forms
{
    /// <summary>
    /// 模版默认存放目录
    /// </summary>
    public partial class ModelSet : FrmNoResize
    {
        static ModelSet frm = null;
        private ModelSet(string url, int width,int height)
            : base(url,width,height)
        {
            this.InitializeComponent();
            this.RegisterEvents();
            this.FormClosing += (s, e) => { frm = null; };
        }

        #region 私有方法
        /// <summary>
        /// 注册事件
        /// </summary>
        private void RegisterEvents()
        {
            this.GlobalObject.AddFunction("InitialSet").Execute += new EventHandler<CfrV8HandlerExecuteEventArgs>(this.GetSet);
            this.GlobalObject.AddFunction("SaveSet").Execute += new EventHandler<CfrV8HandlerExecuteEventArgs>(this.SaveSet);
        }
        private void GetSet(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The page receives a one-element array whose only entry is the model name, with an
            // empty string given to MdConvert as the fallback.
            CfrV8Value value = CfrV8Value.CreateArray(1);
            value.SetValue(0, CfrV8Value.CreateString(MdConvert.ToString(GlobalUser.userConfig.ModelName, "")));
            e.SetReturnValue(value);
        }
        private void SaveSet(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string error = "";
            try
            {
                // Any exception from reading the argument or saving is caught, so the page gets a
                // string on both paths: empty on success, the exception message on failure.
                GlobalUser.userConfig.ModelName = e.Arguments[0].StringValue;
                UserConfig.SaveConfig();
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            e.SetReturnValue(CfrV8Value.CreateString(error));
        }

        /// <summary>
        /// 选择打开路径
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectPath(object sender, CfrV8HandlerExecuteEventArgs e)
        {
           
        }

        public static void ShowInstance(string url,int width, int height,bool canclose)
        {
            if (frm == null)
            {
                // IsCanClose and the Activated handler are set only when the window is created. A
                // later call with a different canclose leaves the existing setting unchanged.
                frm = new ModelSet(url, width, height);
                frm.IsCanClose = canclose;
                frm.Activated += Frm_Activated;
            }
           // SingleForm.ShowActive receives the same instance on every call until the window
           // closes and frm is cleared.
           SingleForm.ShowActive(frm);
        }

        private static void Frm_Activated(object sender, EventArgs e)
        {
         
        }
        #endregion;
    }
}
