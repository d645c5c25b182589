namespace BaseControl.Properties
{
    using System;

    /// <summary>
    /// 强类型资源类：从 Resources.resx 嵌入的图片、页面脚本和字体
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// 返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("BaseControl.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// 重写当前线程的 CurrentUICulture 属性。
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// 等待背景图(提问窗体)
        /// </summary>
        internal static global::System.Drawing.Bitmap askbg
        {
            get
            {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("askbg", resourceCulture);
            }
        }

        /// <summary>
        /// 等待背景图(evtafen)
        /// </summary>
        internal static global::System.Drawing.Bitmap evtafenBg
        {
            get
            {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("evtafenBg", resourceCulture);
            }
        }

        /// <summary>
        /// 注册为 Chromium.Framework 扩展的脚本
        /// </summary>
        internal static string Framework
        {
            get
            {
                return ResourceManager.GetString("Framework", resourceCulture);
            }
        }

        /// <summary>
        /// 登录等待图(evtafen)
        /// </summary>
        internal static global::System.Drawing.Bitmap loginEvtafenWait
        {
            get
            {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("loginEvtafenWait", resourceCulture);
            }
        }

        /// <summary>
        /// 登录等待图
        /// </summary>
        internal static global::System.Drawing.Bitmap loginWait
        {
            get
            {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("loginWait", resourceCulture);
            }
        }

        /// <summary>
        /// 等待背景图
        /// </summary>
        internal static global::System.Drawing.Bitmap logo
        {
            get
            {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("logo", resourceCulture);
            }
        }

        /// <summary>
        /// msyh 字体文件
        /// </summary>
        internal static byte[] msyh
        {
            get
            {
                return (byte[])ResourceManager.GetObject("msyh", resourceCulture);
            }
        }
    }
}
