namespace BaseData
{
    /// <summary>
    /// 更新信息
    /// </summary>
    public class EvtafenUpdateModel
    {
        /// <summary>
        /// 客户端类型
        /// </summary>
        public int ClientType { get; set; }

        /// <summary>
        /// 主程序版本
        /// </summary>
        public string MainProgVersion { get; set; }

        /// <summary>
        /// 主程序更新包地址
        /// </summary>
        public string MainPkgPath { get; set; }

        /// <summary>
        /// 更新程序版本
        /// </summary>
        public string UpdateProgVersion { get; set; }

        /// <summary>
        /// 更新程序包地址
        /// </summary>
        public string UpdatePkgPath { get; set; }

        /// <summary>
        /// 是否强制更新（1 是）
        /// </summary>
        public int IsForceUpdate { get; set; }

        /// <summary>
        /// 更新内容
        /// </summary>
        public string UpdateContent { get; set; }
    }
}
