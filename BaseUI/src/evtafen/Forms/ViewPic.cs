/*
 * Shows an image viewer page in a resizable form and keeps it supplied with the current image URL
 * and the full URL list. Both values are sent through the page's onReceiveImg function, first when
 * the page finishes loading and then on each SetImgUrl call after that. If SetImgUrl runs before
 * loading ends, it only stores the values, and the load handler later sends the latest ones.
 */
using BaseData;
using Chromium;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace evtafen.Forms
{
    public class ViewPic : BaseControl.FrmCanResize
    {
        public ViewPic(string url,int width, int height, List<string> list) : base(url, width, height)
        {
            this.listUrl = list;
            InitializeComponent();
            this.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            this.IsCanClose = false;
            this.MinimumSize = new System.Drawing.Size(580, 430);
            // The largest allowed size is the working area of the screen that holds the form at
            // construction time.
            Rectangle rect = System.Windows.Forms.Screen.GetWorkingArea(this);
            this.MaximumSize = new System.Drawing.Size(rect.Width, rect.Height);
        }
        /// <summary>
        /// Set once the page has loaded; until then, SetImgUrl does not call script.
        /// </summary>
        bool isLoaded = false;
        private IContainer components = null;
        /// <summary>
        /// 当前图片URl
        /// </summary>
        public string imgUrl { get; set; }

        /// <summary>
        /// 图片集合
        /// </summary>
        public List<string> listUrl { get; set; } 

        private void LoadHandler_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            this.isLoaded = true;
            // The list is serialized to JSON and then escaped, so the page receives it as a string
            // to parse. A null imgUrl is sent as an empty string.
            this.ExecuteJavascript("onReceiveImg('" + EscapeJsString(imgUrl) + "','" + EscapeJsString(JsonObj.Obj2Json(listUrl)) + "')");            
        }

        private static string EscapeJsString(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            var sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < 0x20 || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public void SetImgUrl(string imgurl, int width, int height, List<string> list)
        {
            this.listUrl = list;
            this.imgUrl = imgurl;
            // The form is restored from maximized first and then given the requested width and
            // height.
            if (this.WindowState == FormWindowState.Maximized)
            {
                this.WindowState = FormWindowState.Normal;
            }

            this.Width = width;
            this.Height = height;
            if (isLoaded)
            {
                this.ExecuteJavascript("onReceiveImg('" + EscapeJsString(imgUrl) + "','" + EscapeJsString(JsonObj.Obj2Json(listUrl)) + "')");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "ViewPic";
        }
    }
}
