namespace CADSecDev
{
    /// <summary>
    /// 尺寸类型,名称与服务器返回的 Type 一致
    /// </summary>
    public enum DimensionParamType
    {
        /// <summary>
        /// 长度,单位毫米
        /// </summary>
        Length,
        /// <summary>
        /// 角度,单位度
        /// </summary>
        Angle
    }
}
