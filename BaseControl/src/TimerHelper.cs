using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BaseControl
{
    /// <summary>
    /// Clock seeded from the server time and advanced one second per UI timer tick.
    /// </summary>
    public class TimerHelper
    {
        private static DateTime serverTime;

        public static void StartTimer()
        {
            Timer timer = new Timer();
            timer.Interval = 1000;
            timer.Tick += Calculate;
            // The server call runs off the UI thread; if it fails, the clock runs from local time.
            // The timer is started on the main form's thread because WinForms timers tick on the
            // thread that starts them.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    serverTime = BaseData.ApiHelper.GetServerTime();
                }
                catch (Exception)
                {
                    serverTime = DateTime.Now;
                }
                BaseData.SingleForm.MainFrom.Invoke(new Action(() =>
                {
                    timer.Start();
                }));
            });
        }

        public static DateTime GetTime
        {
            get
            {
                if (serverTime == default(DateTime))
                {
                    // Until the server reply arrives, local time is stored; the reply then
                    // overwrites it.
                    serverTime = DateTime.Now;
                }
                return serverTime;
            }
        }
        private static void Calculate(object sender, EventArgs e)
        {
            serverTime=serverTime.AddSeconds(1);
        }
    }
}
