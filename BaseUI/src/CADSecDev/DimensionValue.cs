using System.Collections.Generic;

namespace CADSecDev
{
    /// <summary>
    /// 生成一个规格模型的参数：服务器按所选配置算出的尺寸和属性
    /// </summary>
    public class DimensionValue
    {
        /// <summary>
        /// 规格名称
        /// </summary>
        public string SkuName { get; set; }

        /// <summary>
        /// 该规格的step文件名
        /// </summary>
        public string StepFileName { get; set; }

        /// <summary>
        /// 特征模型里零件的文件名(不带扩展名)
        /// </summary>
        public string SourceFileName { get; set; }

        /// <summary>
        /// 要设置的尺寸
        /// </summary>
        public List<DimensionParamValue> Params { get; set; }

        /// <summary>
        /// 要写入的自定义属性
        /// </summary>
        public List<PropertyParamValue> Properties { get; set; }
    }
}
