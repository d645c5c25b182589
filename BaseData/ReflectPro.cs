/*
 * Lists the public instance and static property names of the model's runtime type, in the order
 * reflection returns them; a null model throws NullReferenceException.
 */
using System.Collections.Generic;
using System.Linq;

namespace BaseData
{
    /// <summary>
    /// 反射工具
    /// </summary>
    public static class ReflectPro
    {
        /// <summary>
        /// 模型的公共属性名
        /// </summary>
        public static List<string> GetModelProperty(object model)
        {
            return model.GetType().GetProperties().Select(p => p.Name).ToList();
        }
    }
}
