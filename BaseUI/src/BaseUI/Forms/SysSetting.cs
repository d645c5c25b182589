/*
 * Backs a settings page hosted in the embedded browser. The constructor registers named functions
 * that the page script calls to read all settings, write one setting, pick or open folders, toggle
 * library options and run repair tools. Reading merges the system config, the user config and the
 * logged-in user's record into one object. Writing switches on a key from the page and saves to
 * the store that holds that key. A static field holds the open window: ShowInstance creates it
 * only when the field is empty, and closing the form clears the field. Changing the software type
 * also rewrites the desktop shortcut and raises a static event.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using BaseControl;
using BaseData;
using Chromium;
using Chromium.Remote;
using Chromium.Remote.Event;
using Galrarix;
using NetDimension.NanUI;
using UIHandler;
using Shortcut = UIHandler.Shortcut;

namespace BaseUI.Forms
{
    public partial class SysSetting : FrmNoResize
    {
        public SysSetting(string url, int width, int height) : base(url, width, height)
        {
            InitializeComponent();
            // Functions are registered in the constructor, so they exist before the page script
            // looks them up by name.
            RegisterEvents();
        }
        /// <summary>
        /// The single window shared by ShowInstance. Null means none is held, and the FormClosing
        /// handler sets it back to null.
        /// </summary>
        static SysSetting frm = null;

        private void RegisterEvents()
        {
            // Each string is the name the page script calls, so it must match the page exactly.
            // LoadConfig is served by SysSetting_Execute, not by a method of the same name.
            GlobalObject.AddFunction("LoadConfig").Execute += new CfrV8HandlerExecuteEventHandler(SysSetting_Execute);
            GlobalObject.AddFunction("SelectFolder").Execute += new CfrV8HandlerExecuteEventHandler(SelectFolder_Execute);
            GlobalObject.AddFunction("OpenFolder").Execute += new CfrV8HandlerExecuteEventHandler(OpenFolder_Execute);
            GlobalObject.AddFunction("SaveUserConfig").Execute += new CfrV8HandlerExecuteEventHandler(SaveUserConfig_Execute);
            GlobalObject.AddFunction("RepairMdReg").Execute += new CfrV8HandlerExecuteEventHandler(RepairMdReg);
            GlobalObject.AddFunction("RepairSw").Execute += new CfrV8HandlerExecuteEventHandler(RepairSw);
            GlobalObject.AddFunction("GetMDUseSet").Execute += new CfrV8HandlerExecuteEventHandler(GetMDUseSet);
            GlobalObject.AddFunction("UseMaterialLib").Execute += new CfrV8HandlerExecuteEventHandler(UseMaterialLib);
            GlobalObject.AddFunction("UseFileTemp").Execute += new CfrV8HandlerExecuteEventHandler(UseFileTemp);
            GlobalObject.AddFunction("UseHJLib").Execute += new CfrV8HandlerExecuteEventHandler(UseHJLib);

            // Clearing the field on closing makes the next ShowInstance build a new window instead
            // of reusing the closing one.
            this.FormClosing += delegate (object s, FormClosingEventArgs e)
            {
                frm = null;
            };
        }

        /// <summary>
        /// Runs RepairSw.exe from the startup folder with the argument mdsw, elevated, and waits
        /// for it to finish. Its exit code is then turned into a RepairSwCode and a message.
        /// Exceptions, including a declined elevation prompt, are shown as an error together with
        /// the exception text.
        /// </summary>
        private void RepairSw(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                string repairPath = Path.Combine(AppUtility.StartupPath, "RepairSw.exe");
                // Checking first gives a specific message when the executable is absent, instead
                // of a start failure.
                if (!File.Exists(repairPath))
                {
                    ShowInfo("修复文件不存在,无法进行SolidWorks修复!", BaseNanUI.InfoState.Error);
                    return;
                }
                Process process = new Process();
                process.StartInfo.FileName = repairPath;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.Arguments = "mdsw";
                // The runas verb asks Windows to elevate the process. It only works with
                // UseShellExecute set to true, which is why that flag is set above.
                process.StartInfo.Verb = "runas";
                process.Start();
                // Blocks the calling thread until the repair program ends, so that ExitCode can be
                // read on the next line.
                process.WaitForExit();
                // The exit code goes through its decimal text, so Enum.Parse maps it by number.
                // For example, an exit code of 2 becomes the RepairSwCode member whose value is 2.
                var result = (RepairSwCode)Enum.Parse(typeof(RepairSwCode), process.ExitCode.ToString());
                process.Dispose();
                string resultMsg = "SolidWorks修复成功！";
                switch (result)
                {
                    case RepairSwCode.SwRun:
                        resultMsg = "请打开SolidWorks后再进行修复！";
                        break;
                    case RepairSwCode.DllNotFind:
                        resultMsg = "未找到SolidWorks安装目录下的sldworks.tlb文件,SolidWorks修复失败！";
                        break;
                    case RepairSwCode.RepairNotFind:
                        resultMsg = "未找到安装目录下的修复程序,SolidWorks修复失败！";
                        break;
                    case RepairSwCode.Exception:
                        resultMsg = "修复异常,SolidWorks修复失败！";
                        break;
                    default:
                        break;
                }
                // Only RepairSwCode.Success is shown in the success style. Every other code is
                // shown as an error.
                ShowInfo(resultMsg, result == RepairSwCode.Success ? BaseNanUI.InfoState.Success : BaseNanUI.InfoState.Error);
            }
            catch (Exception ex)
            {
                ShowInfo("修复异常" + ex.Message, BaseNanUI.InfoState.Error);
            }
        }

        private void GetMDUseSet(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns three flags from the system config in a fixed order: index 0 is the material
            // library, 1 is the file template and 2 is the HJ library. The caller depends on this
            // order.
            CfrV8Value value = CfrV8Value.CreateArray(3);
            SysConfigModel model = SysConfig.GetSysConfig();
            value.SetValue(0, model.IsUseMaterialLib);
            value.SetValue(1, model.IsUseFileTemp);
            value.SetValue(2, model.IsUseHJLib);
            e.SetReturnValue(value);
        }

        /// <summary>
        /// Turning the option on first applies the SolidWorks setting and only then saves the flag.
        /// If applying throws, the flag is not saved and the page receives "1". Turning it off only
        /// clears the flag and calls nothing on SolidWorksSetting. The page receives "0" when no
        /// exception occurred.
        /// </summary>
        private void UseMaterialLib(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string result = "0";
            try
            {
                // The first argument is read as a boolean. A missing argument throws, and the page
                // receives "1".
                bool isUse = e.Arguments[0].BoolValue;
                if (isUse)
                {
                    SolidWorksSetting sw = new SolidWorksSetting();
                    sw.SetMdMaterialLibrary();
                    SysConfigModel model = SysConfig.GetSysConfig();
                    model.IsUseMaterialLib = true;
                    SysConfig.SaveSysConfig(model);
                }
                else
                {
                    SysConfigModel model = SysConfig.GetSysConfig();
                    model.IsUseMaterialLib = false;
                    SysConfig.SaveSysConfig(model);
                }
            }
            catch (Exception)
            {
                result = "1";
            }
            e.SetReturnValue(CfrV8Value.CreateString(result));
        }

        /// <summary>
        /// Same flow as UseMaterialLib, but it calls SetHJLKLibrary and writes IsUseHJLib.
        /// </summary>
        private void UseHJLib(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string result = "0";
            try
            {
                bool isUse = e.Arguments[0].BoolValue;
                if (isUse)
                {
                    SolidWorksSetting sw = new SolidWorksSetting();
                    sw.SetHJLKLibrary();
                    SysConfigModel model = SysConfig.GetSysConfig();
                    model.IsUseHJLib = true;
                    SysConfig.SaveSysConfig(model);
                }
                else
                {
                    SysConfigModel model = SysConfig.GetSysConfig();
                    model.IsUseHJLib = false;
                    SysConfig.SaveSysConfig(model);
                }
            }
            catch (Exception)
            {
                result = "1";
            }
            e.SetReturnValue(CfrV8Value.CreateString(result));
        }

        /// <summary>
        /// Same flow as UseMaterialLib, but it calls SetMDFileTemplate and writes IsUseFileTemp.
        /// </summary>
        private void UseFileTemp(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string result = "0";
            try
            {
                bool isUse = e.Arguments[0].BoolValue;
                if (isUse)
                {
                    SolidWorksSetting sw = new SolidWorksSetting();
                    sw.SetMDFileTemplate();
                    SysConfigModel model = SysConfig.GetSysConfig();
                    model.IsUseFileTemp = true;
                    SysConfig.SaveSysConfig(model);
                }
                else
                {
                    SysConfigModel model = SysConfig.GetSysConfig();
                    model.IsUseFileTemp = false;
                    SysConfig.SaveSysConfig(model);
                }
            }
            catch (Exception)
            {
                result = "1";
            }
            e.SetReturnValue(CfrV8Value.CreateString(result));
        }

        /// <summary>
        /// The first argument names one setting, and the next ones carry its value. The page
        /// receives 1 when isSaved ends up true and 0 otherwise, which includes a key that matches
        /// no case. Boolean settings compare the lower-cased text with "true", so True and TRUE
        /// both enable and any other text disables.
        /// </summary>
        private void SaveUserConfig_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            bool isSaved = false;
            switch (NanUIHelper.GetValue(e.Arguments[0]).ToString())
            {
                case "autoLogin":
                    SysConfigModel model = SysConfig.GetSysConfig();
                    model.AutoLogin = NanUIHelper.GetValue(e.Arguments[1]).ToString().ToLower() == "true";
                    // When auto login is switched on, the user's password is stored in encoded
                    // form and the user's record is marked to remember it. isSaved then takes the
                    // result of the system config save on the next statement.
                    if (model.AutoLogin)
                    {
                        UserConfig.LoginPassword = Encrypt.Encode(GlobalUser.userConfig.LoginPassword);
                        isSaved = LoginUser.UpdateLogUser(GlobalUser.UserInfo.UserID, "RememberPassword", 1);
                    }
                    isSaved = SysConfig.SaveSysConfig(model);
                    break;
                case "closeType":
                    // The value text must be an ExitType member name or its number, because
                    // Enum.Parse accepts either form.
                    GlobalUser.userConfig.Exittype = (ExitType)Enum.Parse(typeof(ExitType), NanUIHelper.GetValue(e.Arguments[1]).ToString());
                    isSaved = UserConfig.SaveConfig();
                    break;
                case "topMost":
                    GlobalUser.userConfig.TopMost = NanUIHelper.GetValue(e.Arguments[1]).ToString().ToLower() == "true";
                    // The new value is applied to the main window at once, besides being saved.
                    SingleForm.MainFrom.TopMost = GlobalUser.userConfig.TopMost;
                    isSaved = UserConfig.SaveConfig();
                    break;
                case "twinkle":
                    GlobalUser.userConfig.Twinkle = NanUIHelper.GetValue(e.Arguments[1]).ToString().ToLower() == "true";
                    isSaved = UserConfig.SaveConfig();
                    break;
                case "voice":
                    GlobalUser.userConfig.Voice = NanUIHelper.GetValue(e.Arguments[1]).ToString().ToLower() == "true";
                    isSaved = UserConfig.SaveConfig();
                    break;
                case "shake":
                    GlobalUser.userConfig.Shake = NanUIHelper.GetValue(e.Arguments[1]).ToString().ToLower() == "true";
                    isSaved = UserConfig.SaveConfig();
                    break;
                case "docPath":
                    string path = NanUIHelper.GetValue(e.Arguments[1]).ToString();
                    // Adds a trailing backslash so the value compares equal to the stored form.
                    // For example, D:\Docs becomes D:\Docs\. An unchanged path reports success
                    // without writing the user's record.
                    if (!path.EndsWith(@"\"))
                        path += @"\";
                    if (path != GlobalUser.logUserModel.DataPath)
                    {
                        GlobalUser.logUserModel.DataPath = path;
                        isSaved = LoginUser.UpdateLogUser(GlobalUser.UserInfo.UserID, "DataPath", GlobalUser.logUserModel.DataPath);

                    }
                    else
                        isSaved = true;
                    break;
                case "OpenNewTab":
                    GlobalUser.userConfig.OpenNewTab = MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[1]), 0);
                    isSaved = UserConfig.SaveConfig();
                    break;
                case "FloatFrmShowType":
                    GlobalUser.userConfig.FloatFrmShowType = MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[1]), 0);
                    isSaved = UserConfig.SaveConfig();
                    break;
                case "ModelNameRule":
                    GlobalUser.userConfig.ModelName = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "");
                    isSaved = UserConfig.SaveConfig();
                    break;
                case "ModelPath":
                    GlobalUser.userConfig.ModelPath = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "");
                    // The third argument sets the ask-every-time flag: any value above 0 turns it
                    // on.
                    GlobalUser.userConfig.IsAskEveryTime = MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[2]), 0) > 0;
                    isSaved = UserConfig.SaveConfig();
                    break;
                case "clearCache":
                    // Only sets ClearCache in the system config. No cache is touched here, and
                    // isSaved is not assigned in this case.
                    SysConfigModel m = SysConfig.GetSysConfig();
                    m.ClearCache = true;
                    SysConfig.SaveSysConfig(m);
                    break;
                case "SoftType":
                    SysConfigModel sysModel = SysConfig.GetSysConfig();
                    sysModel.SoftType = MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[1]), 0);
                    isSaved = SysConfig.SaveSysConfig(sysModel);
                    // The shortcut is rewritten after the save call, whatever that call returned.
                    ShortCutName(sysModel.SoftType);
                    break;
            }
            e.SetReturnValue(CfrV8Value.CreateInt(isSaved ? 1 : 0));
        }

        /// <summary>
        /// Static, so a subscriber stays attached across settings windows. It is raised with the
        /// new software type as the sender, not the form.
        /// </summary>
        public static event EventHandler ChangeSoftTypeEvent;
        /// <summary>
        /// Sets the main window title to the current software name and deletes a desktop shortcut
        /// for every name in SoftNames. It then writes one shortcut under the current name that
        /// points at evtafen.exe in the startup folder. For example, switching from name A to name
        /// B removes A.lnk and creates B.lnk.
        /// </summary>
        private void ShortCutName(int softType)
        {
            string softName = AppUtility.GetSoftName();
            SingleForm.MainFrom.Text = softName;

            foreach (var item in AppUtility.SoftNames)
            {
                string linkTemp= Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\" + item.Value + ".lnk";
                if (File.Exists(linkTemp))
                {
                    File.Delete(linkTemp);
                }
            }
            string link = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\" + softName + ".lnk";
            Shortcut shortcut = new Shortcut()
            {
                Path = Path.Combine(AppUtility.StartupPath, "evtafen.exe"),
                Arguments = "",
                WorkingDirectory = AppUtility.StartupPath,
                Description = ""
            };
            // Also covers a current name that is not listed in SoftNames, which the loop above
            // would not have deleted.
            if (File.Exists(link))
            {
                File.Delete(link);
            }
            shortcut.Save(link);
            ChangeSoftTypeEvent?.Invoke(softType,EventArgs.Empty);
        }

        /// <summary>
        /// Opens the path in Explorer only if the directory exists. Any exception is swallowed, and
        /// no value is returned to the page.
        /// </summary>
        private void OpenFolder_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                string path = NanUIHelper.GetValue(e.Arguments[0]).ToString();
                if (Directory.Exists(path))
                    Process.Start("explorer.exe", path);
            }
            catch (Exception) { }
        }

        private void SelectFolder_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The first argument is the starting folder, and the chosen path is returned as a
                // string. If an exception occurs, no return value is set.
                e.SetReturnValue(CfrV8Value.CreateString(SysDialog.SelectFolder("选择目录", NanUIHelper.GetValue(e.Arguments[0]).ToString())));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds one object of read-only properties for the page. It draws on the system config,
        /// the user config, the logged-in user's data path and the version of the executing
        /// assembly. closeType is 1 for ExitType.MinSize and 2 for any other exit type. The other
        /// flags taken from the configs are sent as 1 or 0, except clearCache and SoftType, which
        /// are set from their model values directly.
        /// </summary>
        private void SysSetting_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            SysConfigModel syscfgModel = SysConfig.GetSysConfig();
            UserConfigModel userCfg = UserConfig.GetConfig();

            CfrV8Value value = CfrV8Value.CreateObject(new CfrV8Accessor());
            value.SetValue("autoLogin", CfrV8Value.CreateInt(syscfgModel.AutoLogin ? 1 : 0), CfxV8PropertyAttribute.ReadOnly);
            value.SetValue("closeType", CfrV8Value.CreateInt(userCfg.Exittype == ExitType.MinSize ? 1 : 2), CfxV8PropertyAttribute.ReadOnly);
            value.SetValue("topMost", CfrV8Value.CreateInt(userCfg.TopMost ? 1 : 0), CfxV8PropertyAttribute.ReadOnly);
            value.SetValue("twinkle", CfrV8Value.CreateInt(userCfg.Twinkle ? 1 : 0), CfxV8PropertyAttribute.ReadOnly);
            value.SetValue("voice", CfrV8Value.CreateInt(userCfg.Voice ? 1 : 0), CfxV8PropertyAttribute.ReadOnly);
            value.SetValue("shake", CfrV8Value.CreateInt(userCfg.Shake ? 1 : 0), CfxV8PropertyAttribute.ReadOnly);
            value.SetValue("docPath", CfrV8Value.CreateString(GlobalUser.logUserModel.DataPath), CfxV8PropertyAttribute.ReadOnly);
            value.SetValue("OpenNewTab", CfrV8Value.CreateInt(userCfg.OpenNewTab), CfxV8PropertyAttribute.ReadOnly);
            value.SetValue("FloatFrmShowType", CfrV8Value.CreateInt(userCfg.FloatFrmShowType), CfxV8PropertyAttribute.ReadOnly);
            value.SetValue("ModelNameRule", CfrV8Value.CreateString(userCfg.ModelName), CfxV8PropertyAttribute.ReadOnly);
            value.SetValue("ModelPath", CfrV8Value.CreateString(userCfg.ModelPath), CfxV8PropertyAttribute.ReadOnly);
            value.SetValue("ClientVer", CfrV8Value.CreateString(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()), CfxV8PropertyAttribute.ReadOnly);
            value.SetValue("ModelPathAsk", CfrV8Value.CreateInt(userCfg.IsAskEveryTime ? 1 : 0), CfxV8PropertyAttribute.ReadOnly);

            value.SetValue("clearCache", syscfgModel.ClearCache, CfxV8PropertyAttribute.ReadOnly);
            value.SetValue("SoftType", syscfgModel.SoftType, CfxV8PropertyAttribute.ReadOnly);
            e.SetReturnValue(value);
        }

        /// <summary>
        /// 注册表修复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RepairMdReg(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // An error is shown only when UrlProtocolReg returns false. A successful repair shows
            // nothing.
            if (!BaseData.Utility.RepairReg.UrlProtocolReg())
            {
                ShowInfo("注册表修复工具不存在!", BaseNanUI.InfoState.Error);
            }
        }

        /// <summary>
        /// Creates the window only when no instance is held, then shows and activates it. url,
        /// width and height take effect only when a new window is created, so a call while the
        /// window is open brings back the existing one unchanged.
        /// </summary>
        public static void ShowInstance(string url, int width, int height, bool canclose)
        {
            if (frm == null)
            {
                frm = new SysSetting(url, width, height);
                frm.IsCanClose = true;
            }
            SingleForm.ShowActive(frm);
        }
    }
}
