/*
 * Runs a background loop that serves a named pipe for the current user, one connection at a time.
 * Each message is read whole, decoded as UTF-8 and handed to the UI thread, which stores it as the
 * protocol parameter, shows the main form and processes it. Errors are logged, then the loop waits
 * a second and carries on, so it never ends while the process lives.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BaseData;

namespace evtafen.Protocol
{
    /// <summary>
    /// 进程通讯服务：同一账户再次启动（md: 协议链接）时，新进程经命名管道把链接发给本进程
    /// </summary>
    public class ProtocolServerHandler
    {
        /// <summary>
        /// 单例
        /// </summary>
        public static ProtocolServerHandler Instance { get; } = new ProtocolServerHandler();

        private ProtocolServerHandler()
        {
        }

        /// <summary>
        /// 开始接收：管道名为 PipeNameBefore + 当前用户ID；每次连接读到对方关闭为止，
        /// 内容为 UTF-8 的链接，在界面线程按协议处理并显示主窗体
        /// </summary>
        public void StartPipeReceive()
        {
            // GlobalUser.UserInfo must be set before this call because the pipe name includes the
            // user ID, which gives each account its own pipe.
            string pipeName = GlobalUser.PipeNameBefore + GlobalUser.UserInfo.UserID;
            // LongRunning gives the endless loop its own thread instead of holding a pool thread.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        string link;
                        // Allows one server instance at a time and is recreated for each message,
                        // so a second sender waits until the first message is handled.
                        using (NamedPipeServerStream server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1))
                        {
                            server.WaitForConnection();
                            using (MemoryStream data = new MemoryStream())
                            {
                                // Reads until the client closes its end, so a sender must close
                                // the pipe after writing.
                                server.CopyTo(data);
                                link = Encoding.UTF8.GetString(data.ToArray());
                            }
                        }
                        // Invoke blocks this thread until the UI work is done, so messages are
                        // handled strictly one after another.
                        SingleForm.MainFrom.Invoke(new Action(() =>
                        {
                            ProtocolClientHandler.proParam = new BaseProtocolParamModel(link);
                            SingleForm.ShowMainFrm();
                            ProtocolClientHandler.DealWithParams();
                        }));
                    }
                    catch (Exception ex)
                    {
                        AppUtility.WriteLog("NamePipeServer", "接收信息失败," + ex);
                        // The pause keeps a repeating failure, such as a pipe name that is in use,
                        // from spinning.
                        Thread.Sleep(1000);
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }
    }
}
