namespace BaseData
{
    /// <summary>
    /// 模型存在检查的结果（服务器以成员名回复）
    /// </summary>
    public enum ModelExist
    {
        /// <summary>
        /// 新模型：服务器上还没有此型号的模型
        /// </summary>
        NewModel,

        /// <summary>
        /// 仅特征模型
        /// </summary>
        NewFeature,

        /// <summary>
        /// 仅步路模型
        /// </summary>
        NewStep,

        /// <summary>
        /// 特征与步路模型都有
        /// </summary>
        BothModel
    }
}
