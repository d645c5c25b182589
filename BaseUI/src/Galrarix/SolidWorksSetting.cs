/*
 * Adds the program's own folders (document templates, weldment profiles, material databases) to
 * the matching SolidWorks file-location preferences of a running SolidWorks instance. The
 * constructor attaches to that instance through COM and stores it in a static field shared by
 * every instance, so only the first successful construction does the lookup. Each public method
 * throws if no instance was found. Otherwise it rewrites one semicolon-separated search-path
 * preference so that it holds a folder under the current working directory, then writes back the
 * default part, assembly and drawing template values it read beforehand.
 */
using System;
using System.Runtime.InteropServices;
using Galrarix.Core;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Galrarix
{
    public class SolidWorksSetting
    {
        /// <summary>
        /// Static, so once a later constructor finds it non-null the COM lookup is skipped; it is
        /// set back to null when the Visible probe fails.
        /// </summary>
        public static SolidWorks.Interop.sldworks.ISldWorks swApp = null;
        private SolidWorks.Interop.sldworks.ModelDoc2 doc = null;
        private SolidWorks.Interop.sldworks.IModelDocExtension swModelEx = null;
        /// <summary>
        /// Tries the generic ProgID, then version-suffixed ones, then a third name, stopping at the
        /// first that returns an object; every failure is swallowed, so construction never throws
        /// and swApp may stay null.
        /// </summary>
        public SolidWorksSetting()
        {
            if (swApp == null)
            {
                try { swApp = (SolidWorks.Interop.sldworks.ISldWorks)Marshal.GetActiveObject("SldWorks.Application"); }
                catch { }
            }
            if (swApp == null)
            {
                // Tries the suffixes 18 through 27 in ascending order and keeps the first running
                // object found.
                for (int n = 18; n < 28; n++)
                {
                    try
                    {
                        swApp = (SolidWorks.Interop.sldworks.ISldWorks)Marshal.GetActiveObject("SldWorks.Application." + n);
                        if (swApp != null) break;
                    }
                    catch { }
                }

            }
            if (swApp == null)
            {
                try { swApp = (SolidWorks.Interop.sldworks.ISldWorks)Marshal.GetActiveObject("SldWorks.ISldWorks"); }
                catch { }
            }
            if (swApp != null)
            {
                try
                {
                    // Touching Visible also serves as a liveness check on the COM reference.
                    if (swApp.Visible == false)
                    {
                        swApp.Visible = true;
                    }
                }
                catch
                {
                    // A reference that fails here is dropped, so the public methods later raise
                    // their manual-setup message.
                    swApp = null;
                }
            }

        }

        //设置模板目录为默认模板
        private void SetUseMDTemplate()
        {
            // The three default template values are captured before the search path is changed and
            // written back at the end when non-empty.
            string userTemplatePath = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            string userTemplateAssemblyPath = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateAssembly);
            string userTemplateDrawingPath = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateDrawing);

            // Built from the process working directory at call time, so the result depends on
            // where the program was started.
            string userDefinedPath = System.IO.Directory.GetCurrentDirectory() + "\\恒远模板";
            //判断配置文件模板搜索目录
            string folderPath = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsDocumentTemplates);//模板文件的位置
            // With no matching folder the new path is appended, e.g. "C:\T" becomes
            // "C:\T;<cwd>\<folder>"; an empty preference gives a leading semicolon.
            if (folderPath.IndexOf("\\恒远模板") == -1)
            {
                userDefinedPath = folderPath + ";" + userDefinedPath;
                swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsDocumentTemplates, userDefinedPath);
            }
            else
            {
                string sValue = "";
                // Every entry that contains the folder name is replaced by the current-directory
                // path, and the other entries are kept in their original order.
                var arr = folderPath.Split(';');
                foreach (var item in arr)
                {
                    if (item.IndexOf("恒远模板") != -1)
                    {
                        sValue += userDefinedPath + ";";
                    }
                    else
                    {
                        sValue += item + ";";
                    }
                }
                // Removes the separator added after the last entry.
                sValue = sValue.TrimEnd(';');
                swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsDocumentTemplates, sValue);
            }

            // Each non-empty captured value is written back unchanged.
            if (userTemplatePath.Length > 0) swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplatePart, userTemplatePath);
            if (userTemplateAssemblyPath.Length > 0) swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateAssembly, userTemplateAssemblyPath);
            if (userTemplateDrawingPath.Length > 0) swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateDrawing, userTemplateDrawingPath);

        }

        /// <summary>
        /// Fails fast with instructions for adding the folder by hand under Tools &gt; Options &gt;
        /// File Locations when no SolidWorks instance was attached.
        /// </summary>
        public void SetMDFileTemplate()
        {
            if (swApp == null)
            {
                throw new Exception("没有打开SolidWorks, 无法设置, 请按如下步骤手工设置:\n\n【工具】》【选项】》【文件位置】》【添加】》选择本软件安装目录下的文件夹【恒远】完成设置。");
            }
            SetUseMDTemplate();
            // The SWHandler instance is constructed and not kept.
            new SWHandler();

        }

        /// <summary>
        /// Same merge as the template method, applied to the weldment-profile location under
        /// "&lt;cwd&gt;\WeldProfiles".
        /// </summary>
        public void SetHJLKLibrary()
        {
            if (swApp == null)
            {
                throw new Exception("无法设置,请按如下步骤手工设置:\n\n【工具】》【选项】》【文件位置】》【焊件轮廓】》选择文件夹【" + System.IO.Directory.GetCurrentDirectory() + "\\WeldProfiles】完成设置。");
            }

            string userTemplatePath = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            string userTemplateAssemblyPath = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateAssembly);
            string userTemplateDrawingPath = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateDrawing);

            string userDefinedPath = System.IO.Directory.GetCurrentDirectory() + "\\WeldProfiles";
            //判断配置文件焊件轮廓路径
            string folderPath = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsWeldmentProfiles);//焊件轮廓的位置
            // Both this test and the per-entry test lower-case the text, so matching ignores case;
            // e.g. "C:\P;D:\Old\weldprofiles" becomes "C:\P;<cwd>\WeldProfiles", while "C:\P"
            // becomes "C:\P;<cwd>\WeldProfiles".
            if (folderPath.ToLower().IndexOf("\\weldprofiles") == -1)
            {
                userDefinedPath = folderPath + ";" + userDefinedPath;
                swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsWeldmentProfiles, userDefinedPath);
            }
            else
            {
                string sValue = "";
                var arr = folderPath.Split(';');
                foreach (var item in arr)
                {
                    if (item.ToLower().IndexOf("\\weldprofiles") != -1)
                    {
                        sValue += userDefinedPath + ";";
                    }
                    else
                    {
                        sValue += item + ";";
                    }
                }
                sValue = sValue.TrimEnd(';');
                swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsWeldmentProfiles, sValue);
            }

            if (userTemplatePath.Length > 0) swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplatePart, userTemplatePath);
            if (userTemplateAssemblyPath.Length > 0) swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateAssembly, userTemplateAssemblyPath);
            if (userTemplateDrawingPath.Length > 0) swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateDrawing, userTemplateDrawingPath);

        }

        /// <summary>
        /// Same merge again, for the material database location, with the same exception text as
        /// the template method.
        /// </summary>
        public void SetMdMaterialLibrary()
        {
            if (swApp == null)
            {
                throw new Exception("无法设置,请按如下步骤手工设置:\n\n【工具】》【选项】》【文件位置】》【添加】》选择本软件安装目录下的文件夹【恒远】完成设置。");
            }

            string userTemplatePath = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            string userTemplateAssemblyPath = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateAssembly);
            string userTemplateDrawingPath = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateDrawing);

            string userDefinedPath = System.IO.Directory.GetCurrentDirectory() + "\\恒远材质";
            //判断配置文件材料数据库路径
            string folderPath = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsMaterialDatabases);//材料数据库的位置
            // Case-sensitive, like the template method; the per-entry test below matches the
            // folder name without the leading backslash.
            if (folderPath.IndexOf("\\恒远材质") == -1)
            {
                userDefinedPath = folderPath + ";" + userDefinedPath;
                swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsMaterialDatabases, userDefinedPath);
            }
            else
            {
                string sValue = "";
                var arr = folderPath.Split(';');
                foreach (var item in arr)
                {
                    if (item.IndexOf("恒远材质") != -1)
                    {
                        sValue += userDefinedPath + ";";
                    }
                    else
                    {
                        sValue += item + ";";
                    }
                }
                sValue = sValue.TrimEnd(';');
                swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsMaterialDatabases, sValue);
            }

            if (userTemplatePath.Length > 0) swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplatePart, userTemplatePath);
            if (userTemplateAssemblyPath.Length > 0) swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateAssembly, userTemplateAssemblyPath);
            if (userTemplateDrawingPath.Length > 0) swApp.SetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateDrawing, userTemplateDrawingPath);

        }
    }
}
