/*
 * Keeps one shared, centered, fixed-size help window. CreateInstance builds a new window only when
 * none exists or the last one was disposed. While a window is alive, the url passed to a later
 * call is ignored.
 */
using BaseControl;
using System.Windows.Forms;

namespace BaseUI.Forms
{
    public partial class PropxySetDesc : BaseForm
    {
        static PropxySetDesc frm;
        private PropxySetDesc(string url):base(url)
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Width = 830;
            this.Height = 660;
            this.Text = "代理设置说明";
            this.HideContextMenu = true;
        }

        public static PropxySetDesc CreateInstance(string url)
        {
            if (frm == null || frm.IsDisposed)
            {
                frm = new PropxySetDesc(url);
            }
            return frm;
        }
    }
}
