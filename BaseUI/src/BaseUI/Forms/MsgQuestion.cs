/*
 * Shows a modal yes/no dialog whose content is a web page. The constructor binds two functions the
 * page can call, and each one sets the dialog result and closes the form. ShowQuestion waits until
 * the page has loaded, passes the escaped texts to the page's loadConfirm script, and then blocks
 * in ShowDialog until one of those functions fires.
 */
using System;
using System.Windows.Forms;
using BaseControl;

namespace BaseUI.Forms
{
    public partial class MsgQuestion : FrmNoResize
    {
        public MsgQuestion() : base("http://mdbox.web/Web/confirm.html", 300, 116)
        {
            InitializeComponent();
            GlobalObject.AddFunction("sure").Execute += (s, e) =>
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            };
            GlobalObject.AddFunction("cancel").Execute += (s, e) =>
            {
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            };
            this.HideContextMenu = true;
        }

        public static DialogResult ShowQuestion(string msg,string title ="提示",string cancel="取消",string sure ="确定",bool isQuestion=true)
        {
            using (MsgQuestion msgQ = new MsgQuestion())
            {
                msgQ.LoadHandler.OnLoadEnd += (s, e) =>
                {
                    // This runs only after loading ends, because loadConfirm lives in the page.
                    // Each text is escaped so that a quote or a line break cannot end its
                    // single-quoted literal. isQuestion is sent as 1 or 0.
                    msgQ.ExecuteJavascript($"loadConfirm('{EscapeJs(msg)}','{EscapeJs(title)}','{EscapeJs(cancel)}','{EscapeJs(sure)}',{(isQuestion?"1":"0")})");
                };
                return msgQ.ShowDialog();
            }
        }

        /// <summary>
        /// Backslashes are doubled first. Otherwise the backslashes added for quotes and line
        /// breaks would be doubled again. For example, it's becomes it\'s. Null and empty input is
        /// returned as is.
        /// </summary>
        private static string EscapeJs(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }
}
