/*
 * Writes the configured company name as the custom property 公司名称 into every drawing template in
 * the 恒远模板 folder. All the work runs in the constructor, and a failed write surfaces as an
 * exception carrying ModelDrive's message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CADSecDev;

namespace Galrarix.Core
{
    /// <summary>
    /// 模板目录加入 SolidWorks 之后,把设置里的公司名称(dwgtemplateCompanyName)写入该目录下的工程图模板
    /// </summary>
    public class SWHandler
    {
        /// <summary>
        /// 在当前目录的恒远模板下,给每个工程图模板(*.drwdot)写入自定义属性"公司名称";失败时抛出原因
        /// </summary>
        public SWHandler()
        {
            // Built from the process working directory, not the executable's folder, so the result
            // depends on where the program was started.
            string dir = Directory.GetCurrentDirectory() + "\\恒远模板";
            // A missing folder means nothing to do and raises no error.
            if (!Directory.Exists(dir))
                return;
            Dictionary<string, string> props = new Dictionary<string, string>();
            props["公司名称"] = Settings.Default.dwgtemplateCompanyName;
            // Only files directly in the folder are handled; subfolders are not searched.
            foreach (string file in Directory.GetFiles(dir, "*.drwdot"))
            {
                string msg = "";
                if (!ModelDrive.WriteProperties(file, props, ref msg))
                {
                    // Stops at the first failure, leaving the templates handled before it already
                    // changed.
                    throw new Exception(msg);
                }
            }
        }
    }
}
