/*
 * Holds display scale factors measured once from the screen DPI, and chooses the splash image a
 * form shows while waiting, based on a screen key.
 */
using BaseData;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BaseControl
{
    #region 缩放比例

    /// <summary>
    /// 缩放比例
    /// </summary>
    public class ScaleInfo
    {
        static ScaleInfo scaleInfo;

        static ScaleInfo()
        {
            // Runs once before first use: a Graphics for the desktop handle (IntPtr.Zero) gives
            // the DPI, which is divided by the 96 DPI baseline, so 144 DPI yields a scale of 1.5.
            scaleInfo = new ScaleInfo();
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                scaleInfo.ScaleX = graphics.DpiX / 96;
                scaleInfo.ScaleY = graphics.DpiY / 96;
            }
        }

        public static ScaleInfo getScaleInfo
        {
            get
            {
                return scaleInfo;
            }
        }

        public float ScaleX { get; set; }

        public float ScaleY { get; set; }


    }

    #endregion

    #region 窗体背景
    public class FormWaitBg
    { 
        public static bool SetBg(string key, BaseNanUI frm, float scaleX, float scaleY)
        {
            // Returns true only for the three known keys, matched exactly and case-sensitively;
            // askquestion and Login also set SplashImage, while MsgQuestion returns true without
            // changing it, and any other key returns false.
            bool exitFlag = false;
            if (key == "askquestion")
            {
                frm.SplashImage = ResizeImage(Properties.Resources.askbg, scaleX, scaleY);
                exitFlag = true;
            }
            else if (key == "Login")
            {
                // SoftType 0 selects the loginWait image; any other value selects loginEvtafenWait.
                if (SysConfig.GetSysConfig().SoftType == 0)
                {
                    frm.SplashImage = ResizeImage(Properties.Resources.loginWait, scaleX , scaleY);
                }
                else
                {
                    frm.SplashImage = ResizeImage(Properties.Resources.loginEvtafenWait, scaleX, scaleY);
                }

                exitFlag = true;
            }
            else if (key == "MsgQuestion")
            {
                exitFlag = true;
            }
            return exitFlag;
        }
        
        static Bitmap ResizeImage(Bitmap oriImg, float scaleX, float scaleY)
        {
            return oriImg;
        }
    } 
    #endregion
}
