namespace BaseControl
{
    /// <summary>
    /// 固定大小的网页窗体：像每个 BaseNanUI 一样载入页面并注册页面函数
    /// </summary>
    public class BaseForm : BaseNanUI
    {
        /// <summary>
        /// 设计器使用
        /// </summary>
        public BaseForm() : base()
        {
        }

        /// <summary>
        /// 打开页面
        /// </summary>
        public BaseForm(string url) : base(url, true)
        {
        }
    }
}
