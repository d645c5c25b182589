/*
 * Shows a fixed-size 350 by 138 web-page dialog and lets the page's script decide how the
 * application ends. A positive first argument to the registered SelectedExitWay function
 * relaunches the executable before exiting, and any other value only exits. Closing the window any
 * other way also exits.
 */
using BaseData;
using BaseControl;

using System.Windows.Forms;
using Chromium.Remote.Event;
using System.Diagnostics;

namespace BaseUI
{
    public partial class KickOffMessage : FrmNoResize
    {
        public KickOffMessage() : base("http://lantalio.web/Web/warning.html", 350, 138)
        {
            this.StartPosition = FormStartPosition.CenterParent;
            GlobalObject.AddFunction("SelectedExitWay").Execute += new CfrV8HandlerExecuteEventHandler(SelectedExitWay);
            this.FormClosing += delegate (object s, FormClosingEventArgs e)
            {
                GlobalDelegate.Instance.ExitSys(true);
            };
        }

        private void SelectedExitWay(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[0]), 0) > 0)
            {
                // The new instance is started before ExitSys runs.
                Process.Start(Application.ExecutablePath);
                GlobalDelegate.Instance.ExitSys(true);
            }
            else
            {
                GlobalDelegate.Instance.ExitSys(true);
            }
        }
    }
}
