namespace CADSecDev
{
    /// <summary>
    /// 建模方式,数值与 BaseData.CreateType 相同(按 CreateType 的数值转换过来)
    /// </summary>
    public enum CreateModelType
    {
        /// <summary>
        /// 驱动模型(CreateType.Drive)
        /// </summary>
        drive = 4
    }
}
