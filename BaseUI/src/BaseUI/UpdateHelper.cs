/*
 * Checks for and starts program updates. The constructor fetches the latest update record from the
 * update API into NewUpdateInfo. CheckUpdate compares the hard-coded updater version with the
 * server's and, if it is newer, downloads the updater package and unpacks it over the startup
 * folder. CheckMainUpdate compares this assembly's version with the server's main version, honours
 * a configured ignored version unless the update is forced, shows the update dialog, and on OK
 * closes the other instances and launches the separate updater process with proxy arguments. Both
 * checks depend on the record fetched at construction, which is null when the request failed.
 */
using BaseData;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace BaseUI
{
    public class UpdateHelper
    {
        public UpdateHelper()
        {
            // Building this object makes the web request. A failed request leaves NewUpdateInfo
            // null, and every check has to allow for that.
            NewUpdateInfo = UpdateInfoNew();
        }

        public EvtafenUpdateModel UpdateInfoNew(int clientType = 1)
        {
            EvtafenUpdateModel model = null;

            string url = String.Format("http://api.update.example/api/v1/UpdateInfo/UpdateInfoNew?clientType={0}", clientType);
            var jb = BaseData.WebAPI.Get(url, true);
            // A State of "1" means success. Each field is read with the dictionary indexer, so a
            // missing key throws KeyNotFoundException, and a null value throws on ToString.
            if (jb.Get("State") == "1")
            {
                model = new EvtafenUpdateModel();
                Dictionary<string, Object> modelDic = jb.GetList();
                Dictionary<string, Object> modelData = (Dictionary<string, Object>)modelDic["Data"];

                // Numeric fields fall back to 0 when they cannot be converted. For IsForceUpdate
                // that means the update is not forced.
                model.ClientType = MdConvert.ToInt32(modelData["ClientType"].ToString(), 0);
                model.MainProgVersion = modelData["MainProgVersion"].ToString();
                model.MainPkgPath = modelData["MainPkgPath"].ToString();
                model.UpdateProgVersion = modelData["UpdateProgVersion"].ToString();
                model.UpdatePkgPath = modelData["UpdatePkgPath"].ToString();
                model.IsForceUpdate = MdConvert.ToInt32(modelData["IsForceUpdate"].ToString(), 0);
                model.UpdateContent = modelData["UpdateContent"].ToString();
            }
            else
            {
                AppUtility.WriteLog("lantalio_update", "获取更新信息失败," + jb.Get("ErrorMessage"));
            }
            return model;
        }


        public EvtafenUpdateModel NewUpdateInfo { get; set; }


        /// <summary>
        /// This fixed version of the updater program is what CheckUpdate compares against the
        /// server's UpdateProgVersion.
        /// </summary>
        public Version UpdateVersion = new Version("3.0.9.0");
        /// <summary>
        /// StartupPath is joined by plain concatenation, so it must already end with a directory
        /// separator.
        /// </summary>
        public string ZipPath = AppUtility.StartupPath + @"Temp\UpdateTemp\";

        private Version MainVersion
        {
            get
            {
                // This is the version of this assembly, and it is what counts as the installed
                // main program version.
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        private Version GetMainNewVersion()
        {
            Version main = MainVersion;
            // Without server data the local version is returned, so the comparison in
            // CheckMainUpdate finds no newer version.
            if (NewUpdateInfo != null && !string.IsNullOrWhiteSpace(NewUpdateInfo.MainProgVersion))
            {
                main = new Version(NewUpdateInfo.MainProgVersion);
            }
            return main;
        }

        private Version GetUpdateNewVersion()
        {
            Version update = UpdateVersion;
            if (NewUpdateInfo != null && !string.IsNullOrWhiteSpace(NewUpdateInfo.UpdateProgVersion))
            {
                // The server value is trimmed before parsing. A string that is not a valid version
                // throws, which CheckUpdate catches and logs.
                update = new Version(NewUpdateInfo.UpdateProgVersion.Trim());
            }
            return update;
        }
        /// <summary>
        /// Update的Check
        /// </summary>
        /// <returns></returns>
        public bool CheckUpdate()
        {
            var isSuccess = false;
            try
            {
                if (UpdateVersion < GetUpdateNewVersion())
                {
                    //先下载更新程序包
                    DownloadFile(NewUpdateInfo.UpdatePkgPath, ZipPath + "update.zip");
                    Extract(ZipPath + "update.zip", AppUtility.StartupPath);
                }
                // The result is also true when no update was needed. Only an exception from the
                // version parse, the download or the extraction gives false.
                isSuccess = true;
            }
            catch (Exception ex)
            {
                AppUtility.WriteLog("lantalio_update", "更新程序更新失败," + ex.Message);
            }
            return isSuccess;
        }
        /// <summary>
        /// MainForm的Check
        /// </summary>
        /// <returns></returns>
        public bool CheckMainUpdate()
        {
            // true means the caller may carry on running: the program is current, the version is
            // ignored, or a non-forced update was declined. false means there is no update
            // information or an update was started.
            if (NewUpdateInfo == null) { return false; }
            else if (MainVersion >= new Version(NewUpdateInfo.MainProgVersion))
            {
                return true;
            }
            else
            {

                // A value of 1 is the only one that forces the update. A forced update skips the
                // ignore check and cannot be declined.
                var isForceUpdate = NewUpdateInfo.IsForceUpdate == 1 ? true : false;
                if (!isForceUpdate)
                {
                    //检查是否在忽略范围内  
                    var sysCfg = SysConfig.GetSysConfig();
                    // An ignored version is honoured only when it equals the server version
                    // exactly. A later release prompts again.
                    if (!string.IsNullOrWhiteSpace(sysCfg.IgnoreVer))
                        if (new Version(sysCfg.IgnoreVer) == new Version(NewUpdateInfo.MainProgVersion))
                        {
                            //Verson在忽略范围内，不弹出提示
                            return true;
                        }
                }

                // If the updater already holds its named mutex, this process ends itself instead
                // of prompting.
                if (IsStartUpgrade())
                {
                    Process.GetCurrentProcess().Kill();
                }
                else
                {
                    Update.Update updateFrm = new Update.Update(NewUpdateInfo);
                    updateFrm.Version = "Version:" + NewUpdateInfo.MainProgVersion;
                    List<string> content = new List<string>();
                    if (!string.IsNullOrWhiteSpace(NewUpdateInfo.UpdateContent))
                    {
                        // Each line of the update notes becomes one entry in the log list. With
                        // CRLF line breaks the '\r' stays at the end of each entry.
                        string[] sArray = NewUpdateInfo.UpdateContent.Split('\n');
                        for (int i = 0; i < sArray.Length; i++)
                        {
                            content.Add(sArray[i]);
                        }
                    }
                    updateFrm.UpdateLogs = content;
                    var result = updateFrm.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        // The updater is launched only if every other instance of this program was
                        // killed. If any kill fails, the user is told to exit the other instances
                        // and this process ends.
                        if (KillAllMain())
                        {
                            StartUpdate();
                        }
                        else
                        {
                            MessageBox.Show("请退出运行中的所有设计宝程序，才可以进行升级！", "设计宝更新", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            Process.GetCurrentProcess().Kill();
                        }
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        // Declining the dialog lets the program continue only when the update is
                        // not forced.
                        return !isForceUpdate;
                    }
                }
                // This point is reached after an update has been started, or when the dialog
                // returned something other than OK or Cancel.
                return false;
            }
        }

        public void StartUpdate()
        {
            try
            {
                if (NewUpdateInfo != null && !string.IsNullOrWhiteSpace(NewUpdateInfo.MainPkgPath))
                {
                    //开启Update类型
                    SysConfigModel sysConfig = SysConfig.GetSysConfig();
                    // The default is no proxy. Only a WorkStation client whose StationAddress has
                    // the form "host:port" switches to an HTTP proxy, with hplist holding the host
                    // and the port.
                    sysConfig.Proxytype = ProxyType.不使用代理;
                    String[] hplist = new String[2];
                    if (sysConfig.clientType == ClientType.WorkStation)
                    {
                        if (sysConfig.StationAddress.Contains(":"))
                        {
                            hplist = sysConfig.StationAddress.Split(':');
                            sysConfig.Proxytype = ProxyType.Http;
                        }
                    }


                    Process LantalioUpdate = new Process();
                    LantalioUpdate.StartInfo.FileName = AppUtility.StartupPath + "LantalioUpdate.exe";
                    // The arguments are the numeric proxy type, host, port and package path joined
                    // by '-'. With no proxy both hplist entries are null and concatenate as empty,
                    // giving "type---path".
                    LantalioUpdate.StartInfo.Arguments = (int)sysConfig.Proxytype + "-" + hplist[0] + "-" + hplist[1] + "-" + NewUpdateInfo.MainPkgPath;
                    LantalioUpdate.Start();
                }
            }
            catch (Exception ex)
            {
                AppUtility.WriteLog("lantalio_update", "启动更新程序失败," + ex.Message);
                // If the launch throws, any updater processes already running are killed as well.
                CloseUpdateExe();
            }
        }
        /// <summary>
        /// 关闭全部快捷设计宝
        /// </summary>
        private bool KillAllMain()
        {
            bool isKilled = false;
            try
            {
                // Every other process with this process's name is killed. The result is true only
                // if all kills succeed, and processes killed before a failure stay killed.
                Process[] ps = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                for (int i = 0; i < ps.Length; i++)
                {
                    if (ps[i].Id != Process.GetCurrentProcess().Id)
                    {
                        ps[i].Kill();
                    }
                }
                isKilled = true;
            }
            catch (Exception ex)
            {

            }
            return isKilled;
        }
        /// <summary>
        /// 判断是否开启有MdboxUpgrade进程
        /// </summary>
        /// <returns></returns>
        private bool IsStartUpgrade()
        {
            bool createdNew = false;
            // The mutex is requested as initially owned. A false createdNew means a mutex with
            // this name already exists, which is taken to mean the updater is running.
            Mutex m = new Mutex(true, "LantaLioUpdate", out createdNew);
            return !createdNew;
        }
        /// <summary>
        /// 关闭‘LantalioUpdate’进程
        /// </summary>
        public void CloseUpdateExe()
        {
            // Every process named LantalioUpdate is killed. If none are found, nothing happens.
            Process[] prcUpdate = Process.GetProcessesByName("LantalioUpdate");
            if (prcUpdate != null && prcUpdate.Length > 0)
            {
                for (int i = 0; i < prcUpdate.Length; i++)
                {
                    prcUpdate[i].Kill();
                }
            }
        }
        /// <summary>
        /// 服务器下载程序
        /// </summary>
        /// <param name="url"></param>
        /// <param name="filename"></param>
        public void DownloadFile(string url, string filename)
        {
            var wc = BaseData.WebAPI.GetClient(10 * 60 * 1000, true);
            try
            {
                var dir = Path.GetDirectoryName(filename);
                // The target folder is created first because the client does not create missing
                // folders for the file it saves.
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                wc.DownloadFile(url, filename);
            }
            catch (Exception ex)
            {
                // Download failures go back to the caller, which in CheckUpdate logs them and
                // returns false.
                throw ex;
            }
        }
        /// <summary>
        /// 解压升级包
        /// </summary>
        /// <param name="zipName"></param>
        /// <param name="savePath"></param>
        /// <returns></returns>
        public bool Extract(string zipName, string savePath)
        {
            string path = AppUtility.StartupPath;
            bool isExtracted = false;
            try
            {
                FastZip fz = new FastZip();
                // 解压压缩到DestinationPath
                fz.ExtractZip(zipName, savePath, "");
                isExtracted = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The package is deleted whether or not extraction succeeded, and any error from
                // the delete is ignored so it cannot hide the extraction result.
                try
                {
                    //若存在压缩包
                    if (File.Exists(zipName))
                    {
                        File.Delete(zipName);
                    }
                }
                catch (Exception ex)
                {

                }
            }
            return isExtracted;
        }

        private enum UpdateState
        {
            StartSuc,
            StartFail,
            Running,
        }
    }
}
