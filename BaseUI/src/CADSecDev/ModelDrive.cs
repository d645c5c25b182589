/*
 * Drives SolidWorks models through a single Run helper. Run connects, opens the file with a
 * document type taken from its extension, applies a caller-supplied edit, rebuilds, saves silently
 * to the target, and always closes the document. The public entry points differ only in the edit
 * they pass: dimensions from a DimensionValue or DataTables, suppression from a table, and custom
 * properties. On failure they leave hasError untouched and put the exception message in msg; they
 * change the caller's file path only after a successful save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using Galrarix;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace CADSecDev
{
    /// <summary>
    /// 在 SolidWorks 中驱动模型：打开模型文件,设置尺寸、压缩状态和自定义属性,另存为目标文件后关闭。
    /// 调用方先置 hasError 为 true、msg 为 ""；成功时 hasError 为 false,失败时 msg 为给用户看的原因。
    /// SolidWorks 由 SolidWorksSetting 连接(SolidWorksSetting.swApp)。
    /// </summary>
    public static class ModelDrive
    {
        /// <summary>
        /// 打开已下载到 saveFile 的零件,设置 dimVal 的尺寸和属性后保存；不是 SolidWorks 文件(如 step)时
        /// 导入后只写属性(导入的实体没有尺寸),另存为同名 .sldprt,saveFile 随之改为该文件。
        /// 调用方以 CreateModelType.drive、isInsert 为 false(打开)调用。
        /// </summary>
        public static void OpenOrInsert(ref string saveFile, DimensionValue dimVal, CreateModelType createType, bool isInsert, ref string msg, ref bool hasError)
        {
            // Anything without a SolidWorks extension is treated as imported: it gets no dimension
            // changes, only properties, and is saved as .sldprt, so part.step becomes part.sldprt.
            bool imported = !IsSwFile(saveFile);
            string target = imported ? Path.ChangeExtension(saveFile, ".sldprt") : saveFile;
            if (Run(saveFile, target, doc => SetDimensionValue(doc, imported ? new List<DimensionParamValue>() : dimVal.Params, dimVal.Properties), ref msg))
            {
                saveFile = target;
                hasError = false;
            }
        }

        /// <summary>
        /// 老版模型包：打开 mainFile,按装配表、特征表(两表均为 Name、Value 毫米)设置尺寸,
        /// 按压缩表(Name、Value 为 "1" 压缩 / "0" 解除压缩)设置压缩状态,写入属性(已含名称和规格),另存为 saveFile
        /// </summary>
        public static void swFeatureModelDrive0(string mainFile, string saveFile, string sku, string prodName, Dictionary<string, string> props, DataTable assem, DataTable feaList, DataTable compress, ref string msg, ref bool hasError)
        {
            // Suppression selects by component name in an assembly and by body feature name
            // otherwise.
            bool isAssembly = DocType(mainFile) == swDocumentTypes_e.swDocASSEMBLY;
            if (Run(mainFile, saveFile, doc =>
            {
                // The assembly and feature tables are applied in that order, before suppression
                // and properties.
                SetDimensions(doc, assem);
                SetDimensions(doc, feaList);
                if (compress != null)
                {
                    foreach (DataRow row in compress.Rows)
                    {
                        string name = Convert.ToString(row["Name"]);
                        // Append is false, so each selection replaces the previous one and
                        // EditSuppress2 or EditUnsuppress2 acts on that single item. A missing
                        // name throws and aborts the whole drive.
                        if (!doc.Extension.SelectByID2(name, isAssembly ? "COMPONENT" : "BODYFEATURE", 0, 0, 0, false, 0, null, 0))
                        {
                            throw new Exception("模型中没有特征 " + name);
                        }
                        // Any value other than "1" unsuppresses.
                        if (Convert.ToString(row["Value"]) == "1")
                            doc.EditSuppress2();
                        else
                            doc.EditUnsuppress2();
                    }
                }
                SetProperties(doc, props);
            }, ref msg))
            {
                hasError = false;
            }
        }

        /// <summary>
        /// 特征模型：打开 mainFile,设置 dimVal 的尺寸和属性,另存为 saveFile(扩展名随 mainFile,
        /// 装配体为 .sldasm),saveFile 随之改变。mainFile 不是 SolidWorks 文件(如 step)或没有 dimVal(老库单规格包)时
        /// 没有可驱动的尺寸,文件已在 saveFile,即为结果。
        /// </summary>
        public static void swFeatureModelDrive2(string mainFile, ref string saveFile, DimensionValue dimVal, ref string msg, ref bool hasError)
        {
            // Returns success without touching SolidWorks, and saveFile keeps its value.
            if (!IsSwFile(mainFile) || dimVal == null)
            {
                hasError = false;
                return;
            }
            // The saved file takes mainFile's extension; for example, mainFile model.SLDASM and
            // saveFile out.tmp give out.SLDASM.
            string target = Path.ChangeExtension(saveFile, Path.GetExtension(mainFile));
            if (Run(mainFile, target, doc => SetDimensionValue(doc, dimVal.Params, dimVal.Properties), ref msg))
            {
                saveFile = target;
                hasError = false;
            }
        }

        /// <summary>
        /// 打开 file 写入自定义属性后原地保存
        /// </summary>
        internal static bool WriteProperties(string file, Dictionary<string, string> props, ref string msg)
        {
            // Saving to the same path overwrites the opened file.
            return Run(file, file, doc => SetProperties(doc, props), ref msg);
        }

        /// <summary>
        /// 打开、修改、另存为、关闭；出错时 msg 为原因
        /// </summary>
        private static bool Run(string file, string target, Action<ModelDoc2> apply, ref string msg)
        {
            try
            {
                // Constructed for its side effect of connecting SolidWorks; swApp is read right
                // after.
                new SolidWorksSetting();
                ISldWorks app = SolidWorksSetting.swApp;
                if (app == null)
                {
                    throw new Exception("SolidWorks 没有运行,请先打开 SolidWorks 后重新驱动模型");
                }
                // Files with other extensions are opened as parts; see DocType.
                ModelDoc2 doc = app.OpenDoc(file, (int)DocType(file)) as ModelDoc2;
                if (doc == null)
                {
                    throw new Exception("SolidWorks 无法打开模型文件 " + file);
                }
                try
                {
                    // Any exception from the edit skips the save, still closes the document in
                    // finally, and ends up as msg.
                    apply(doc);
                    // Rebuilds before saving so the new dimension and suppression values are
                    // reflected in the saved model.
                    doc.EditRebuild3();
                    int errors = 0, warnings = 0;
                    // Silent saving suppresses prompts; on failure, errors holds the SolidWorks
                    // error flags for the message.
                    if (!doc.Extension.SaveAs(target, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent, null, ref errors, ref warnings))
                    {
                        throw new Exception("模型保存失败(错误 " + errors + ") " + target);
                    }
                }
                finally
                {
                    // Closed by title in finally, so a failed edit or save does not leave the
                    // document open.
                    app.CloseDoc(doc.GetTitle());
                }
                return true;
            }
            catch (Exception e)
            {
                msg = e.Message;
                return false;
            }
        }

        private static void SetDimensionValue(ModelDoc2 doc, List<DimensionParamValue> dims, List<PropertyParamValue> properties)
        {
            foreach (DimensionParamValue p in dims)
            {
                // Values are parsed with the invariant culture, so "12.5" always uses a dot; a bad
                // value throws and Run reports it.
                double value = double.Parse(p.Value, CultureInfo.InvariantCulture);
                // Angles go from degrees to radians and everything else from millimetres to
                // metres: 90 becomes about 1.5708 and 25 becomes 0.025.
                SetDimension(doc, p.Name, p.Type == DimensionParamType.Angle ? value * Math.PI / 180 : value / 1000);
            }
            Dictionary<string, string> props = new Dictionary<string, string>();
            foreach (PropertyParamValue p in properties)
            {
                // A repeated property name keeps the last value.
                props[p.Name] = p.Value;
            }
            SetProperties(doc, props);
        }

        private static void SetDimensions(ModelDoc2 doc, DataTable table)
        {
            // A null table is skipped; values are in millimetres, so 12 becomes 0.012.
            if (table == null)
                return;
            foreach (DataRow row in table.Rows)
            {
                SetDimension(doc, Convert.ToString(row["Name"]), double.Parse(Convert.ToString(row["Value"]), CultureInfo.InvariantCulture) / 1000);
            }
        }

        /// <summary>
        /// 设置尺寸的系统值(米、弧度)
        /// </summary>
        private static void SetDimension(ModelDoc2 doc, string name, double systemValue)
        {
            // Parameter finds the dimension by its full name and is used through dynamic; a null
            // result means the name is not in the model.
            dynamic dim = doc.Parameter(name);
            if (dim == null)
            {
                throw new Exception("模型中没有尺寸 " + name);
            }
            dim.SystemValue = systemValue;
        }

        private static void SetProperties(ModelDoc2 doc, Dictionary<string, string> props)
        {
            foreach (KeyValuePair<string, string> p in props)
            {
                // Deleting first makes the add act as an overwrite of an existing property. The
                // empty configuration name targets the document's own properties, and a null value
                // is written as empty text.
                doc.DeleteCustomInfo2("", p.Key);
                doc.AddCustomInfo3("", p.Key, (int)swCustomInfoType_e.swCustomInfoText, p.Value ?? "");
            }
        }

        private static bool IsSwFile(string file)
        {
            // Compared in lower case, so .SLDPRT counts too.
            string ext = Path.GetExtension(file).ToLower();
            return ext == ".sldprt" || ext == ".sldasm" || ext == ".slddrw" || ext == ".drwdot";
        }

        private static swDocumentTypes_e DocType(string file)
        {
            string ext = Path.GetExtension(file).ToLower();
            if (ext == ".sldasm")
                return swDocumentTypes_e.swDocASSEMBLY;
            // .drwdot templates open as drawings; every other extension falls back to part.
            if (ext == ".slddrw" || ext == ".drwdot")
                return swDocumentTypes_e.swDocDRAWING;
            return swDocumentTypes_e.swDocPART;
        }
    }
}
