/*
 * Shows a single proxy settings window that hosts a local HTML page and exposes saveProxy,
 * testProxy and explain to its JavaScript. When the page finishes loading, the saved configuration
 * is pushed in through loadProxy; saving writes it back and raises RefreshLogin before closing. A
 * proxy test runs off the UI thread and reports to a page callback through the V8 context's task
 * runner.
 */
using BaseControl;
using BaseData;
using BaseUI.Forms;
using Chromium.Event;
using Chromium.Remote.Event;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net.Sockets;
using System.Windows.Forms;
using Chromium;
using Chromium.Remote;
using Starksoft.Aspen.Proxy;
using System.Threading.Tasks;
using System.Linq;
using ProxyType = BaseData.ProxyType;

namespace BaseUI
{
    public class ProxySet : BaseForm
    {
        private IContainer components = null;

        /// <summary>
        /// Holds the one instance that ShowInstance reuses.
        /// </summary>
        private static ProxySet frm = null;

        private ProxySet()
            : base("http://mdbox.web/Web/proxyset.html")
        {
            InitializeComponent();
            this.Chromium.LoadHandler.OnLoadEnd += new CfxOnLoadEndEventHandler(LoadHandler_OnLoadEnd);
            this.GlobalObject.AddFunction("saveProxy").Execute += new CfrV8HandlerExecuteEventHandler(ProxySet_Execute);
            this.GlobalObject.AddFunction("testProxy").Execute += new CfrV8HandlerExecuteEventHandler(TestProxy);
            this.GlobalObject.AddFunction("explain").Execute += new CfrV8HandlerExecuteEventHandler(Explain);
            // These sizes are set after InitializeComponent and replace its designer client size.
            this.Width = 326;
            HideContextMenu = true;
            this.Height = 230;
            base.IsCanClose = false;
        }
        private void Explain(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            var frm = PropxySetDesc.CreateInstance("http://mdbox.web/Web/open-iframe.html");
            frm.IsCanClose = false;
            frm.Show();
        }
        private async void TestProxy(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Arguments 1 to 3 carry the type name, host and port; a port that cannot be converted
            // becomes 0, and the first function argument, if any, receives the result.
            var type = (ProxyType)Enum.Parse(typeof(ProxyType), e.Arguments[1].StringValue);
            var address = e.Arguments[2].StringValue;
            var port = BaseData.MdConvert.ToInt32((e.Arguments[3].StringValue), 0);
            var v8Context = CfrV8Context.GetCurrentContext();
            var callback = e.Arguments.FirstOrDefault(p => p.IsFunction);
            bool checkResult = false;

            // The blocking connection test runs on a pool thread, and the method resumes after it
            // ends.
            await Task.Factory.StartNew(() =>
            {
                checkResult = CheckProxy(address, port, type);
            });

            if (callback != null)
            {
                var remoteContext = callback.CreateRemoteCallContext();
                remoteContext.Enter();
                // The callback must run inside the captured V8 context on its task runner; it
                // receives an empty string on success or a failure message otherwise.
                var task = new CfrTask();
                task.Execute += (b, taskArgs) =>
                {
                    v8Context.Enter();
                    CfrV8Value cfrV8Value;
                    if (!checkResult)
                    {
                        cfrV8Value = CfrV8Value.CreateString("代理测试失败！");
                    }
                    else
                    {
                        cfrV8Value = CfrV8Value.CreateString("");
                    }
                    callback.ExecuteFunction(null, new CfrV8Value[] { cfrV8Value });
                    v8Context.Exit();
                    lock (task)
                    {
                        System.Threading.Monitor.PulseAll(task);
                    }
                };
                lock (task)
                {
                    v8Context.TaskRunner.PostTask(task);
                }
                remoteContext.Exit();
                // Keeps the posted task object reachable until posting has finished.
                GC.KeepAlive(task);
            }
        }

        public static ProxySet ShowInstance(BaseUI.Forms.Login log)
        {
            //单点模式
            if (frm == null)
            {
                // The owner is set only when the form is first created; later calls reuse it with
                // that first owner.
                frm = new ProxySet();
                frm.Owner = log;
            }
            SingleForm.ShowActive(frm);

            return frm;
        }

        private bool CheckProxy(string ProxyAddress, int ProxyPort, ProxyType proxyType)
        {
            try
            {
                TcpClient client = null;
                IProxyClient proxyClient = null;

                // Only Socket5 uses a SOCKS5 client, and every other type is tested as an HTTP
                // proxy. Success means a TCP connection to port 80 of a fixed host, opened through
                // the proxy; any exception counts as failure.
                if (proxyType == ProxyType.Socket5)
                {
                    proxyClient = new Socks5ProxyClient(ProxyAddress, ProxyPort);
                    client = proxyClient.CreateConnection("www.proxycheck.example", 80);
                    if (client.Connected)
                    {
                        client.Close();
                        return true;
                    }
                }
                else
                {
                    proxyClient = new HttpProxyClient(ProxyAddress, ProxyPort);
                    client = proxyClient.CreateConnection("www.proxycheck.example", 80);
                    if (client.Connected)
                    {
                        client.Close();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            { }

            return false;
        }
        private void ProxySet_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                SysConfigModel model = SysConfig.GetSysConfig();
                model.Proxytype = (ProxyType)Enum.Parse(typeof(ProxyType), e.Arguments[0].StringValue);
                // Host and port are joined with a colon, so "host" and "1080" are stored as
                // "host:1080".
                model.ProxyAddress = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "") + ":" + MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[2]), "");
                // A failed save, or any exception such as an unknown type name in Enum.Parse,
                // returns a message to the page and leaves the window open.
                if (!SysConfig.SaveSysConfig(model))
                {
                    e.SetReturnValue(CfrV8Value.CreateString("保存代理失败，请重试！"));
                    return;
                }
                else
                {
                    // Subscribers are notified before the window closes.
                    if (RefreshLogin != null)
                        RefreshLogin(this, EventArgs.Empty);
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                e.SetReturnValue(CfrV8Value.CreateString(ex.Message));
                return;
            }

        }

        public event EventHandler RefreshLogin;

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
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(7F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(376, 312);
            this.Margin = new Padding(3, 6, 3, 6);
            this.Name = "ProxySet";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ProxySet";
            this.ResumeLayout(false);
        }

        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            SysConfigModel model = SysConfig.GetSysConfig();
            // The whole saved configuration is serialized to JSON and passed to the page's
            // loadProxy function.
            this.ExecuteJavascript("loadProxy(" + JsonObj.Obj2Json(model) + ")");
        }
    }
}
