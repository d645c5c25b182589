/*
 * Downloads and prepares product models, and hands each one to a download queue. DownLoadModel
 * turns the selected configuration into a property dictionary and picks a save path, either from a
 * save dialog run on the main form's thread or from the configured model folder. When needed, it
 * also fetches dimension parameters from the build service, then queues a ModelDriveHelper and
 * tells the web page to start. DownModel and SwFileNameByZip fetch or open password-protected zip
 * packages and unpack them through ExtractZip; GetModelFileName then picks the file to open. The
 * static lists listModel and listModelDown are shared state, and every early exit from
 * DownLoadModel removes the entry it added to listModel.
 */
using BaseControl;
using BaseData;
using CADSecDev;
using ICSharpCode.SharpZipLib.Zip;
using NetDimension.NanUI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using System.Runtime.ExceptionServices;
using BaseUI.Forms;
using evtafen.Properties;
using System.Drawing.Design;

namespace BaseUI
{
    public static class ModelHelper
    {
        /// <summary>
        /// 配置型录 - 型号名称可以通过软件设置进行自定义
        /// </summary>
        public static string GetModelNewName(this string Name, Dictionary<string, string> dicPropertys)
        {
            // The cleaned SKU name is the result whenever no naming template is configured.
            string NewName = BaseData.SpecChar.ReplaceSpecChar(Name);
            if (!string.IsNullOrWhiteSpace(BaseData.GlobalUser.userConfig.ModelName))
            {
                // The template comes from the user configuration; each dictionary key found in it
                // is replaced by its value, e.g. template "名称-规格" with {名称: "Valve", 规格: "DN50"}
                // becomes "Valve-DN50".
                string _newname = BaseData.SpecChar.ReplaceSpecChar(BaseData.GlobalUser.userConfig.ModelName);
                foreach (var item in dicPropertys)
                {
                    // This is plain substring replacement in dictionary order, so a key that also
                    // occurs inside another key or inside an earlier substituted value is replaced
                    // there too.
                    _newname = _newname.Replace(item.Key, item.Value);
                }
                // The result is cleaned again because substituted values can bring back characters
                // that ReplaceSpecChar handles.
                NewName = BaseData.SpecChar.ReplaceSpecChar(_newname);
            }
            return NewName;
        }

        /// <summary>
        /// 下载模型文件
        /// </summary>
        public static void DownModel(string prodId, string mxVer, string skuName, string sourceFileName, string destDir, ref string mainFile, bool isFeature = true)
        {
            // Feature packages are cached per product and model version as "mx.mdprt", while step
            // packages go to the temp folder named after the SKU; DownLoadModel builds the same
            // path to decide whether a feature download can be skipped.
            string fileName = isFeature ? DirManage.Instance.GetSwZipDir(prodId, mxVer) : DirManage.Instance.GetTempDir();
            fileName += isFeature ? "mx.mdprt" : skuName + ".mdstp";
            string url = isFeature ? "http://api50.models.example/api/v1/ModelDownload/ModelDown_Feature?prodId=" + prodId : "http://api50.models.example/api/v1/ModelDownload/ModelDown_Step?prodId=" + prodId + "&skuName=" + skuName;
            BaseData.HttpProc.WebClient client = WebAPI.GetClient(30000, true);
            client.DownloadFile(url, fileName);
            // Each feature package is unpacked into a fresh GUID-named folder under the system
            // temp path, so GetModelFileName only ever sees this package's files; step packages
            // unpack straight into destDir.
            var ExtractDir = isFeature ? Path.GetTempPath() + Guid.NewGuid().ToString("N") + @"\" : destDir;//解压路径
            ExtractDir = DirManage.Instance.CreateSafeDir(ExtractDir);
            // This is a static SharpZipLib setting that controls how entry names are decoded, so
            // it must be set before the archive is opened and it affects all zip reading in the
            // process.
            ZipStrings.CodePage = 936;
            string zipPassword = isFeature ? "FEATURE_ZIP_PASSWORD" : "STEP_ZIP_PASSWORD";
            try
            {
                ExtractZip(fileName, ExtractDir, zipPassword);
                if (isFeature)
                {
                    // For features, the assembly or named part chosen by GetModelFileName becomes
                    // mainFile, or "" if nothing matches.
                    mainFile = GetModelFileName(ExtractDir, sourceFileName);
                }
                else
                {
                    var DirInfo = new DirectoryInfo(ExtractDir);
                    if (DirInfo.GetFiles().Length > 0)
                    {
                        // For steps, mainFile becomes the file whose name without extension equals
                        // skuName, or null if none does; if the folder is empty, mainFile keeps
                        // the value the caller passed in.
                        mainFile = DirInfo.GetFiles().ToList().Find(x => Path.GetFileNameWithoutExtension(x.Name) == skuName)?.FullName;
                    }
                }
            }
            catch (Exception ex)
            {
                //下载出错,删除该zip(预防有时候下载到不完整文件)
                try
                {
                    // The archive is removed so the next call downloads it again instead of
                    // reusing a broken cache; a failing delete is swallowed so the original
                    // exception still reaches the caller.
                    System.IO.File.Delete(fileName);
                }
                catch (Exception exx) { }
                throw ex;
            }
        }
        /// <summary>
        /// 获取打开装配体时需要打开的零件名称
        /// </summary>
        public static string SwFileNameByZip(string zipPath, string sourceFileName)
        {
            // Unpacks an already present feature archive into a new temp folder and returns the
            // file to open. Any failure deletes the archive and returns "", so callers cannot tell
            // a failure apart from an archive with no matching file.
            var ExtractDir = Path.GetTempPath() + Guid.NewGuid().ToString("N") + @"\";//解压路径
            ExtractDir = DirManage.Instance.CreateSafeDir(ExtractDir);
            ZipStrings.CodePage = 936;
            try
            {
                ExtractZip(zipPath, ExtractDir, "FEATURE_ZIP_PASSWORD");
                return GetModelFileName(ExtractDir, sourceFileName);
            }
            catch (Exception ex)
            {
                //下载出错,删除该zip(预防有时候下载到不完整文件)
                try
                {
                    System.IO.File.Delete(zipPath);
                }
                catch (Exception exx) { }
            }
            return "";
        }

        /// <summary>
        /// 解压zip到指定目录,条目只能落在该目录内
        /// </summary>
        private static void ExtractZip(string zipPath, string targetDir, string password)
        {
            // The trailing separator makes the prefix check below exact: without it, a base of
            // "C:\out" would also accept entries resolving into "C:\out2".
            string baseDir = Path.GetFullPath(targetDir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            using (ZipFile zf = new ZipFile(zipPath))
            {
                zf.Password = password;
                foreach (ZipEntry entry in zf)
                {
                    // Entry names use '/', which is converted before combining; GetFullPath
                    // collapses ".." segments, so an entry such as "../x" resolves outside baseDir
                    // and is rejected below.
                    string target = Path.GetFullPath(Path.Combine(baseDir, entry.Name.Replace('/', Path.DirectorySeparatorChar)));
                    // The comparison ignores case, as Windows paths do. The first rejected entry
                    // aborts extraction, and files written before it stay on disk.
                    if (!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                        throw new ZipException("Zip entry is outside the target directory: " + entry.Name);
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    // Entries that are neither directories nor files are skipped.
                    if (!entry.IsFile)
                        continue;
                    // Parent folders are created per file because archives do not always contain
                    // explicit directory entries.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (Stream input = zf.GetInputStream(entry))
                    using (FileStream output = File.Create(target))
                    {
                        // File.Create overwrites any existing file of the same name.
                        input.CopyTo(output);
                    }
                }
            }
        }

        /// <summary>
        /// 获取需要打开的文件名称
        /// </summary>
        public static string GetModelFileName(string ExtractDir, string sourceFileName)
        {
            // Only top-level files are considered; subfolders of the extraction folder are
            // ignored.
            var dInfo = new DirectoryInfo(ExtractDir);
            var files = dInfo.GetFiles().ToList();
            if (files.Count > 0)
            {
                // Hidden files are dropped before counting, so a package with one visible file
                // plus hidden ones still takes the single-file path.
                files.RemoveAll(x => (x.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden);//20180201,过滤隐藏文件
                // A lone remaining file is returned whatever its extension.
                if (files.Count == 1)
                    return files[0].FullName;
                else
                {
                    // With several files, the first assembly wins; otherwise the part named
                    // sourceFileName + ".sldprt" is chosen, compared case-insensitively. For
                    // example, {a.sldprt, b.sldasm} gives b.sldasm.
                    var assemf = files.Find(x => x.Name.ToLower().EndsWith(".sldasm"));//装配体
                    if (assemf != null)
                        return assemf.FullName;
                    var partf = files.Find(x => x.Name.ToLower() == sourceFileName.ToLower() + ".sldprt");//零件
                    if (partf != null)
                        return partf.FullName;
                }
            }
            // "" is returned for an empty folder or when neither rule matches.
            return "";
        }
        /// <summary>
        /// 生成特征模型,并返回可供SW生成模型的参数对象
        /// </summary>
        public static DimensionValue BuildFeatureModel(ConfigEntity entity, ref string error)
        {
            // Posts the configuration as JSON; a State of "1" means success and the Data payload
            // is parsed. Otherwise the out-param error gets the server message and null is
            // returned, so callers must check for null.
            var result = BaseData.WebAPI.Post("http://api4.models.example/api/lectotype/BuildFeatureModel", BaseData.AppUtility.ObjectToJSON<ConfigEntity>(entity), true);
            if (result.Get("State") == "1")
            {
                return GetDimVal(ref result);
            }
            else
            {
                error = result.Get("ErrorMessage");
                return null;
            }
        }
        private static DimensionValue GetDimVal(ref JsonObj result)
        {
            DimensionValue dimVal = new DimensionValue();
            dimVal.Params = new List<DimensionParamValue>();
            dimVal.Properties = new List<PropertyParamValue>();
            // The ref parameter is reassigned to the "Data" child, so the caller's variable points
            // at Data afterwards.
            result = result.GetSon("Data");
            dimVal.SkuName = result.Get("SkuName");
            dimVal.StepFileName = result.Get("StepFileName");
            dimVal.SourceFileName = result.Get("SourceFileName");
            // A missing Params or Properties array leaves an empty list, never null.
            var paramList = result.GetArrayList("Params");
            if (paramList != null)
            {
                foreach (var item in paramList)
                {
                    var dicitem = item as Dictionary<string, object>;
                    // Each item must be a dictionary with Name, Value and Type; a missing key
                    // throws. Type text is parsed by Enum.Parse as a DimensionParamType name or
                    // number, and unknown text throws.
                    dimVal.Params.Add(new DimensionParamValue() { Name = MdConvert.ToString(dicitem["Name"]), Value = MdConvert.ToString(dicitem["Value"]), Type = (CADSecDev.DimensionParamType)Enum.Parse(typeof(CADSecDev.DimensionParamType), MdConvert.ToString(dicitem["Type"])) });
                }
            }
            var propertyList = result.GetArrayList("Properties");
            if (propertyList != null)
            {
                foreach (var item in propertyList)
                {
                    var dicitem = item as Dictionary<string, object>;
                    dimVal.Properties.Add(new PropertyParamValue() { Name = MdConvert.ToString(dicitem["Name"]), Value = MdConvert.ToString(dicitem["Value"]) });
                }
            }
            return dimVal;
        }
        /// <summary>
        /// 生成步路模型,并返回可供SW生成模型的参数对象
        /// </summary>
        public static DimensionValue BuildStepModel(ConfigEntity entity, ref string error)
        {
            // Same contract as BuildFeatureModel, against the step build endpoint.
            var result = BaseData.WebAPI.Post("http://api4.models.example/api/lectotype/BuildStepModel", BaseData.AppUtility.ObjectToJSON<ConfigEntity>(entity), true);
            if (result.Get("State") == "1")
            {
                return GetDimVal(ref result);
            }
            else
            {
                error = result.Get("ErrorMessage");
                return null;
            }
        }
        /// <summary>
        /// 添加更多属性
        /// </summary>
        public static DimensionValue AddMoreProperties(DimensionValue dimVal, string compName, string prodName, string skuName, bool isStandard)
        {
            // The manufacturer property is added only for non-standard parts. The same object is
            // mutated and returned, and duplicates are not checked, so a second call adds the
            // properties again.
            if (!isStandard)
            {
                dimVal.Properties.Add(new PropertyParamValue() { Name = "生产厂家", Value = compName });
            }
            dimVal.Properties.Add(new PropertyParamValue() { Name = "名称", Value = prodName });
            dimVal.Properties.Add(new PropertyParamValue() { Name = "规格", Value = skuName });
            dimVal.Properties.Add(new PropertyParamValue() { Name = "设计软件", Value = "设计宝" });
            return dimVal;
        }
        /// <summary>
        /// 记录 - 下载了多少模型
        /// </summary>
        public static void AddDownRecord(string prodId, string prodName, string skuName, BaseData.CreateType mxType, bool isOpen, bool isFeature, string filePath)
        {
            var url = "http://api50.models.example/api/v1/ModelDownload/DownloadRecordAdd";
            ModelRecord mr = new ModelRecord();
            mr.ProdID = prodId;
            mr.ProdName = prodName;
            mr.SkuName = skuName;
            mr.MxType = (int)mxType;
            // OperType is 1 for open and 0 otherwise; FileType is 0 for feature and 1 for step.
            // The server response is not read, and SkuID is never set here.
            mr.OperType = isOpen ? 1 : 0;
            mr.FileType = isFeature ? 0 : 1;
            mr.FilePath = filePath;
            var result = BaseData.WebAPI.Post(url, BaseData.AppUtility.ObjectToJSON<ModelRecord>(mr), true);
        }
        public static void SaveStepFile(string skuname, ConfigEntity entity)
        {
            // Stores the configuration under the SKU name; the response is ignored.
            var result = BaseData.WebAPI.Post("http://api4.models.example/api/Download/SaveStepJson?skuname=" + skuname, BaseData.AppUtility.ObjectToJSON<ConfigEntity>(entity), true);
        }
        /// <summary>
        /// 记录下载的模型
        /// </summary>
        public static List<MxDownloadModel> listModel = new List<MxDownloadModel>();
        /// <summary>
        /// 开始下载模型
        /// </summary>
        public static List<ModelDriveHelper> listModelDown = new List<ModelDriveHelper>();
        /// <summary>
        /// 次数保存的目录
        /// </summary>
        static string SaveFileDir = "";
        /// <summary>
        /// 下载特征模型
        /// </summary>
        public static void DownLoadModel(BaseData.CreateType createType, string skuName, string prodId, string prodName, string compName, List<BaseUI.Forms.LectoItem> listItem, bool IsStandard, string mxVer, bool isHasStep, string isNew, int compId, string promoteName, string skuId, DimensionValue dimVal = null, ConfigEntity entity = null)
        {
            skuName = BaseData.SpecChar.ReplaceSpecChar(skuName);
            #region 检测后台是否已存在该模型
            MxDownloadModel addModel = new MxDownloadModel()
            {
                GUID = Guid.NewGuid().ToString("N"),
                SkuName = BaseData.SpecChar.ReplaceSpecChar(skuName),
                ProdId = prodId,
                ProdName = prodName,
                IsNew = isNew,
                CreateType = createType,
                CompId = compId,
                SkuID = skuId
            };
            // The entry is listed before any checks run, which is why every return below first
            // removes addModel.
            listModel.Insert(0, addModel);

            bool isNullEntity = false;
            // Without a caller entity, one is built from listItem's IDs and values; a supplied
            // entity's SelConfigs is left untouched.
            if (entity == null)
            {
                isNullEntity = true;
                entity = new ConfigEntity();
                entity.ProdID = prodId;
            }
            Dictionary<string, string> dicPropertys = new Dictionary<string, string>();

            foreach (var item in listItem)
            {
                if (isNullEntity)
                    entity.SelConfigs.Add(new ConfigEntityKey() { ID = item.ID, Value = item.Value });

                // Items with duplicate names keep the last value.
                if (dicPropertys.ContainsKey(item.Name))
                {
                    dicPropertys[item.Name] = item.Value;
                }
                else
                {
                    dicPropertys.Add(item.Name, item.Value);
                }
            }
            if (!isHasStep)
            {
                //保存配置信息
                SaveStepFile(skuName, entity);
            }
            string newName = skuName;
            // For standard parts, the standard, name and spec keys are forced to promoteName,
            // prodName and skuName before the naming template is applied; non-standard parts keep
            // the plain skuName.
            if (IsStandard)
            {
                if (dicPropertys.ContainsKey("标准"))
                {
                    dicPropertys["标准"] = promoteName;
                }
                else
                {
                    dicPropertys.Add("标准", promoteName);
                }

                if (dicPropertys.ContainsKey("名称"))
                {
                    dicPropertys["名称"] = prodName;
                }
                else
                {
                    dicPropertys.Add("名称", prodName);
                }
                if (dicPropertys.ContainsKey("规格"))
                {
                    dicPropertys["规格"] = skuName;
                }
                else
                {
                    dicPropertys.Add("规格", skuName);
                }
                newName = skuName.GetModelNewName(dicPropertys);
            }
            bool isCanContinue = true;//记录是否能够继续下载
            if (BaseData.GlobalUser.userConfig.IsAskEveryTime || string.IsNullOrEmpty(BaseData.GlobalUser.userConfig.ModelPath))
            {
                // Invoke runs the dialog synchronously on the main form's thread, so isCanContinue
                // and newName set inside the lambda are visible once it returns.
                BaseData.SingleForm.MainFrom.Invoke(new Action(() =>
                {
                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.InitialDirectory = SaveFileDir;
                    dialog.FileName = newName;
                    dialog.Filter = createType == BaseData.CreateType.SolidWorks ? "Solidworks零件(*.sldprt)|*.sldprt|Solidworks装配体(*.sldasm)|*.sldasm" : "step文件(*.step)|*.step";
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        string dir = Path.GetDirectoryName(dialog.FileName);
                        SaveFileDir = dir;
                        // A folder from the dialog that does not exist stops the download with an
                        // error.
                        if (!Directory.Exists(dir))
                        {
                            isCanContinue = false;
                            ((BaseNanUI)SingleForm.MainFrom).ShowInfo("模型保存目录无法创建,请在设置中选择正确的保存路径!", BaseNanUI.InfoState.Error);
                        }
                        else
                        {
                            newName = Path.Combine(dir, Path.GetFileName(dialog.FileName));
                            // The extension is forced to match the type: SolidWorks accepts
                            // .sldprt or .sldasm and otherwise gets .sldprt appended ("pump"
                            // becomes "pump.sldprt"); Step requires .step, checked
                            // case-insensitively.
                            switch (createType)
                            {
                                case CreateType.SolidWorks:
                                    {
                                        if (!(newName.ToLower().EndsWith(".sldprt") || newName.ToLower().EndsWith(".sldasm")))
                                        {
                                            newName += ".sldprt";
                                        }
                                        break;
                                    }
                                case CreateType.Step:
                                    {
                                        if (!newName.ToLower().EndsWith(".step"))
                                        {
                                            newName += ".step";
                                        }
                                        break;
                                    }
                            }
                            // The folder is stored with a trailing backslash for the next dialog.
                            SaveFileDir = Path.GetDirectoryName(newName) + "\\";
                        }
                    }
                    else
                    {
                        isCanContinue = false;
                    }
                }));
            }
            else
            {
                // The configured folder goes through CreateSafeDir; if it still does not exist
                // afterwards, the download stops.
                string ExtractDir = DirManage.Instance.CreateSafeDir(BaseData.GlobalUser.userConfig.ModelPath);
                if (!Directory.Exists(ExtractDir))
                {
                    BaseData.SingleForm.MainFrom.Invoke(new Action(() =>
                    {
                        ((BaseNanUI)SingleForm.MainFrom).ShowInfo("模型保存目录无法创建,请在设置中选择正确的保存路径!", BaseNanUI.InfoState.Error);
                    }));
                    listModel.Remove(addModel);
                    return;
                }
                // Here newName is only the template-derived file name, so the folder and an
                // extension chosen by type are added.
                newName = Path.Combine(ExtractDir, newName + (createType == BaseData.CreateType.SolidWorks ? ".sldprt" : ".step"));
            }
            if (createType == BaseData.CreateType.Step)//step防止保存的时候重名造成覆盖,特别处理
            {
                // This applies to dialog and configured paths alike; only the file name is
                // replaced by NewFileName's result, and the folder is kept.
                newName = Path.Combine(Path.GetDirectoryName(newName), BaseData.AppUtility.NewFileName(newName) + ".step");
            }
            #endregion
            // Reached when the dialog was cancelled or its folder was missing.
            if (!isCanContinue)
            {
                listModel.Remove(addModel);
                return;
            }
            var fileName = createType == BaseData.CreateType.SolidWorks ? DirManage.Instance.GetSwZipDir(prodId, mxVer) + "mx.mdprt" : DirManage.Instance.GetTempDir() + skuName + ".mdstp";
            var isNeedDown = true;
            if (createType == BaseData.CreateType.SolidWorks)
            {
                // Only feature packages are cached; a step package is always downloaded again.
                isNeedDown = File.Exists(fileName) ? false : true;//根据文件是否已经存在判断是否需要需要下载
            }
            #region 根据是否需要下载判断是否需要在获取一遍数据

            string error = "";
            try
            {
                // Unless isNew is "0", dimension values are required: the caller's dimVal is used
                // when given, otherwise it is fetched from the build endpoint matching the type.
                if (isNew != "0")
                {
                    if (dimVal == null)
                        dimVal = createType == BaseData.CreateType.SolidWorks ? BuildFeatureModel(entity, ref error) : BuildStepModel(entity, ref error);
                    if (dimVal == null)
                    {
                        ((BaseNanUI)SingleForm.MainFrom).ShowInfo("未获取到有效的模型参数信息,无法生成模型,请重试.", BaseNanUI.InfoState.Error);
                        listModel.Remove(addModel);
                        return;
                    }
                    dimVal = AddMoreProperties(dimVal, compName, prodName, skuName, IsStandard);
                }
                else
                {
                    // For "0", the extra properties go into the dictionary instead, and dimVal may
                    // stay null; the manufacturer is set here even for standard parts, unlike in
                    // AddMoreProperties.
                    dicPropertys["生产厂家"] = compName;
                    dicPropertys["名称"] = prodName;
                    dicPropertys["规格"] = skuName;
                    dicPropertys["设计软件"] = "设计宝";
                }
            }
            catch (Exception ex)
            {
                ((BaseNanUI)SingleForm.MainFrom).ShowInfo("下载模型错误, " + ex.Message, BaseNanUI.InfoState.Error);
                // Exceptions from the build calls or GetDimVal end up here; the message is shown
                // and the listed entry is withdrawn.
                listModel.Remove(addModel);
                return;
            }
            #endregion

            // The entry now carries everything the download step needs; queuing the
            // ModelDriveHelper must happen before the page's onModelDown is invoked.
            addModel.OldModelProperty = dicPropertys;
            addModel.IsNeedDown = isNeedDown;
            addModel.DimenValue = dimVal;
            addModel.mxVer = mxVer;
            addModel.SaveFileName = newName;
            addModel.IsHasStep = isHasStep;
            addModel.OpDesc = "";
            listModelDown.Add(new ModelDriveHelper(addModel));
            ((BaseNanUI)SingleForm.MainFrom).ExecuteJavascript("onModelDown()");//开始下载
        }
    }

    /// <summary>
    /// JSON body posted by AddDownRecord.
    /// </summary>
    public class ModelRecord
    {
        public string FilePath { get; set; }

        public int FileType { get; set; }

        public int MxType { get; set; }

        public int OperType { get; set; }

        public string ProdID { get; set; }

        public string ProdName { get; set; }

        public string SkuID { get; set; }

        public string SkuName { get; set; }
    }

    /// <summary>
    /// JSON body for the build endpoints and SaveStepFile; SelConfigs is initialised so items can
    /// be added without a null check.
    /// </summary>
    public class ConfigEntity
    {
        public string ProdID { get; set; }
        public int ParamID { get; set; }
        public string SkuName { get; set; }
        public List<ConfigEntityKey> SelConfigs { get; set; } = new List<ConfigEntityKey>();
    }
    public class ConfigEntityKey
    {
        public int ID { get; set; }
        public string Value { get; set; }
    }
}
