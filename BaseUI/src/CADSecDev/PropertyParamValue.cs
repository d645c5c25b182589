namespace CADSecDev
{
    /// <summary>
    /// 一个自定义属性
    /// </summary>
    public class PropertyParamValue
    {
        /// <summary>
        /// 属性名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 属性值
        /// </summary>
        public string Value { get; set; }
    }
}
