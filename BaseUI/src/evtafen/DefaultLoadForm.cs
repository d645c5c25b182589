/*
 * Creates, once per process, the two windows the application starts with: a page opened at the
 * address returned for the "chooseparams" module, and a floating window opened at the "quick"
 * module address. Each form is tagged with its module key and registered under that same key
 * through SingleForm.OnlyAddFrm, so other code can find it by that key.
 */
using BaseUI.Forms;
using evtafen.BallForm;
using evtafen;
using BaseData;
using System;
using System.Windows.Forms;
using BaseControl;

namespace evtafen
{
    /// <summary>
    /// 软件启动时，直接初始化的窗体
    /// </summary>
    public class DefaultLoadForm
    {
        /// <summary>
        /// Set by the static constructor, so both windows already exist by the time Instance first
        /// returns.
        /// </summary>
        static DefaultLoadForm frm = null;
        /// <summary>
        /// 静态构造，类加载时,初始化对象
        /// </summary>
        static DefaultLoadForm()
        {
            frm = new DefaultLoadForm();
        }

        /// <summary>
        /// 窗体单例模式实例
        /// </summary>
        public static DefaultLoadForm Instance
        {
            get { return frm; }
        }

        /// <summary>
        /// 选型首页面
        /// </summary>
        public Lectotype ltFrm
        {
            get; set;
        }

        /// <summary>
        /// 小球悬浮页
        /// </summary>
        public FloatingWindow floatingFrm
        {
            get; set;
        }

        /// <summary>
        /// 构造函数，构建选型窗体，小球窗体
        /// </summary>
        private DefaultLoadForm()
        {
            //选型首页
            this.ltFrm = new Lectotype(WebAddress.GetMoudleUrl("chooseparams"), 0, 0, null);
            this.ltFrm.Tag = "chooseparams";
            SingleForm.OnlyAddFrm("chooseparams", this.ltFrm);

            //小球隐藏的初始化（创建）
            string[] floatFrmSize = GlobalUser.userConfig.FloatFrmSize.Split(',');
            // FloatFrmSize must hold at least two comma-separated parts, and each part falls back
            // to 0 if it is not numeric. For example, "300,200" passes 300 and 200 as the second
            // and third constructor arguments.
            this.floatingFrm = new FloatingWindow(WebAddress.GetMoudleUrl("quick"), MdConvert.ToInt32(floatFrmSize[0], 0), MdConvert.ToInt32(floatFrmSize[1], 0));
            this.floatingFrm.Tag = "quick";
            SingleForm.OnlyAddFrm("quick", this.floatingFrm);
        }
    }
}
