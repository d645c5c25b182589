/*
 * Pops up a small window where the page picks a CreateType, saves that choice to the user config
 * and tells the caller through SelItem. The constructor stores the product id, SKU name and usable
 * value. Once the page has loaded, SetData sends them to its onGetData function. Choosing an item
 * or losing focus hides the window rather than closing it.
 */
using System;
using System.Web;
using System.Windows.Forms;
using BaseControl;
using BaseData;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;

namespace BaseUI.Forms
{
    /// <summary>
    /// 选在样本类型
    /// </summary>
    public partial class ModelType : FrmNoResize
    {
        private string prodId;
        private string skuName;
        private int usable = 0;
        public ModelType(string url, int width, int height, string prodId, string skuName, int usable)
            : base(url, width, height)
        {
            this.InitializeComponent();
            this.StartPosition = FormStartPosition.Manual;
            this.ShowInTaskbar = false;
            this.prodId = prodId;
            this.skuName = skuName;
            this.usable = usable;
            // Runs each time the page finishes loading, sending the values the constructor stored.
            this.LoadHandler.OnLoadEnd += (s, e) =>
            {
                this.SetData(this.prodId, this.skuName, this.usable);
            };

            this.GlobalObject.AddFunction("ItemSel").Execute += new EventHandler<CfrV8HandlerExecuteEventArgs>(ModelType_Execute);
            this.Width = width;
            this.Height = height;
            this.Deactivate += ModelType_Deactivate;
        }


        public void SetData(string prodId, string skuName, int useable)
        {
            // Both strings are escaped for the single-quoted literals; useable is inserted as a
            // bare number.
            this.ExecuteJavascript("onGetData('" + HttpUtility.JavaScriptStringEncode(prodId) + "','" + HttpUtility.JavaScriptStringEncode(skuName) + "'," + useable + ")");
        }


        public event EventHandler SelItem = null;
        void ModelType_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            this.Hide();
            // The argument text is lower-cased. "set" is passed on without being saved. Any other
            // value is parsed to CreateType ignoring case, so any casing of a member name matches,
            // and text matching no member throws from Enum.Parse.
            string type = e.Arguments[0].ToString().ToLower();

            if (type != "set")
            {
                GlobalUser.userConfig.Createtype = (CreateType)Enum.Parse(typeof(CreateType), type, true);
                UserConfig.SaveConfig();
            }

            // Subscribers get the lower-cased type string as sender, including "set".
            if (SelItem != null)
                SelItem(type, EventArgs.Empty);

        }

        private void ModelType_Deactivate(object sender, EventArgs e)
        {
            this.Hide();
        }
    }
}
