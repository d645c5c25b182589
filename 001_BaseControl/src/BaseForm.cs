namespace BaseControl
{
    /// <summary>
    /// 固定大小的网页窗体: loads its page and registers the page functions like every BaseNanUI.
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
