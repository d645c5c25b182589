/*
 * Meant for a worker thread: it sleeps briefly, then marshals ActiveMainWindow onto the form's
 * thread with Invoke.
 */
using System;
using System.Threading;

namespace BaseUI
{
    public partial class Main
    {
        /// <summary>
        /// 截图前隐藏了主窗体时：等截图窗体消失后，在界面线程重新显示并激活主窗体
        /// </summary>
        private void ReshowAfterCapture()
        {
            Thread.Sleep(100);
            Invoke(new Action(ActiveMainWindow));
        }
    }
}
