namespace CADSecDev
{
    /// <summary>
    /// 一个尺寸：全名(如 "D1@草图1")、值和值的单位类型
    /// </summary>
    public class DimensionParamValue
    {
        /// <summary>
        /// 尺寸全名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 尺寸值,单位由 Type 定
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// 尺寸类型
        /// </summary>
        public DimensionParamType Type { get; set; }
    }
}
