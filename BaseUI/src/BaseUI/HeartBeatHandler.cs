/*
 * Starts a background task that loops forever and sends a heartbeat GET request while the user is
 * online and has been active recently. Any exception in a round is swallowed, so one failed
 * request never ends the loop.
 */
using BaseControl;
using BaseData;
using NetDimension.NanUI;
using NetDimension.NanUI.JSBridge;
using System.Threading;
using System.Threading.Tasks;

namespace BaseUI
{
    /// <summary>
    /// 心跳助手类
    /// </summary>
    public class HeartBeatHandler
    {
        /// <summary>
        /// 开始发送心跳
        /// </summary>
        public static void StartHeartBeat()
        {
            Task.Factory.StartNew(() =>
            {
                // Each round sleeps in finally, so the 20-second pace holds whether the request is
                // sent, throws, or is skipped.
                while (true)
                {
                    try
                    {
                        if (GlobalUser.IsOnline)
                        {
                            // Treated as idle time in milliseconds: 300000 is five minutes.
                            long time = Win32.GetLastInputTime();
                            //闲置时间小于5分钟
                            if (time < 300000)
                            {
                                JsonObj obj = WebAPI.Get("http://api50.partscloud.example/api/v1/HeartBeat/HeartBeatInsert_PC", true);
                                
                            }
                        }
                    }
                    catch
                    {

                    }
                    finally
                    {
                        //每隔20S一次
                        Thread.Sleep(20000);
                    }


                }
            });
        }



      
    }
}
