/*
 * Pops up a small tool window where the page picks configuration values for one LectoItem and
 * hands the choice back to the host. The caller builds it with an item, may push a new item with
 * InitializeParams, and listens to SelParms. The page's SelParams call raises that event and hides
 * the window. Losing focus also hides it rather than closing it, so the same instance can be shown
 * again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using BaseData;
using BaseUI;
using NetDimension.NanUI;
using FSLib.IPMessager.Entity;
using evtafen;
using BaseControl;
using BaseLanChat;
using System.Threading.Tasks;

namespace BaseUI.Forms
{
    /// <summary>
    /// 配置类型选择
    /// </summary>
    public partial class Lectotype : FrmNoResize
    {
        bool isLoad = false;
        LectoItem ItemInfo = null;
        public Lectotype(string url, int width, int height, LectoItem itemInfo)
            : base(url, width, height)
        {
            ItemInfo = itemInfo; 
            InitializeComponent();
            // Manual start position makes the form use the Location set by the caller instead of a
            // computed one.
            this.StartPosition = FormStartPosition.Manual;
            this.GlobalObject.AddFunction("SelParams").Execute += Lectotype_Execute; 
        }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle &= ~0x00040000; // turn off WS_EX_APPWINDOW
                cp.ExStyle |= 0x00000080;  // turn on WS_EX_TOOLWINDOW
                return cp;
            }
        }


        void Lectotype_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            // The page passes one array. Its first four elements are converted in order and passed
            // as the event's sender, so subscribers cast sender to List<object>.
            CfrV8Value v = e.Arguments[0];
            List<Object> list = new List<object>();
            list.Add(NanUIHelper.GetValue(v.GetValue(0)));
            list.Add(NanUIHelper.GetValue(v.GetValue(1)));
            list.Add(NanUIHelper.GetValue(v.GetValue(2)));
            list.Add(NanUIHelper.GetValue(v.GetValue(3)));
            if (SelParms != null)
                SelParms(list, EventArgs.Empty);

            this.Hide();
        }
       
        public void InitializeParams(LectoItem itemInfo)
        {
            this.ItemInfo = itemInfo;
            // The item is serialised to JSON and passed straight into the page's onGetData
            // function as its argument.
            this.ExecuteJavascript("onGetData(" + AppUtility.ObjectToJSON<LectoItem>(this.ItemInfo) + ")");
           
        }

        private void Lectotype_Deactivate(object sender, EventArgs e)
        { 
            // The hide is routed through a worker task and Invoke back onto the UI thread. Because
            // of this it runs only after this Deactivate handler has returned, not inside it.
            Task.Factory.StartNew(() => {
                this.Invoke(new Action(() => { this.Hide(); })); 
            });
           
            
        }

        public event EventHandler SelParms = null;

    }
    /// <summary>
    /// 配置项
    /// </summary>
    public class LectoItem
    {
        public LectoItem()
        { }
        public int ID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string ProdId { get; set; }
        /// <summary>
        /// Values starts as an empty list, so a newly built item never has a null list.
        /// </summary>
        public List<string> Values { get; set; } = new List<string>();
    }
}
