/*
 * Takes one MxDownloadModel from waiting on the server, through download and unpacking, to a
 * driven model in its save file, pushing each change through GlobalDelegate.ShowModelProgress.
 * StartDriveModel has two paths. When the model still waits for the server, it only starts a
 * simulated 30-second progress. Otherwise it downloads the package if needed, unpacks it in one of
 * three formats, then calls ModelDrive to write the result. The 0–100 bar is split between the
 * simulated part and the real download, so the real part continues from where the simulation
 * stopped. WinForms timers are created, stopped and disposed on the main form's thread through
 * Invoke.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BaseData;
using BaseUI.Forms;
using ICSharpCode.SharpZipLib.Zip;
using System.Data;
using System.Collections.Generic;
using CADSecDev;
using BaseData.HttpProc;

namespace BaseUI
{
    /// <summary>
    /// 模型驱动助手类
    /// </summary>
    public class ModelDriveHelper
    {
        /// <summary>
        /// The shared model whose Progress, OpDesc, Speed, paths and status flags are updated here
        /// and shown in the UI.
        /// </summary>
        public MxDownloadModel mxModel = null;

        /// <summary>
        /// Local path of the package: the version's cache folder plus mx.mdprt for OnlyFile, or the
        /// temp folder plus SkuName.mdstp otherwise.
        /// </summary>
        private string zipPath = "";
        /// <summary>
        /// Ticks every 100 ms during a download to push speed and remaining time to the UI.
        /// </summary>
        private Timer timer = null;

        /// <summary>
        /// Set at the start of StartDriveModel; nothing here sets it back to false.
        /// </summary>
        public bool IsStart { get; set; } = false;
        /// <summary>
        /// One-second timer for the simulated server wait. Its Disposed handler sets the field back
        /// to null, so a later null check can tell whether it is still running.
        /// </summary>
        private Timer timerVirtual = null;
        /// <summary>
        /// The 0–100 progress is split: maxVirtualPro is the part covered by the simulated server
        /// wait, maxRealProgress the part left for the download.
        /// </summary>
        private int maxVirtualPro = 0;
        /// <summary>
        /// 真实的进度
        /// </summary>
        private int maxRealProgress = 0;

        /// <summary>
        /// Stays null until a download starts; CancelDown uses it to stop that download.
        /// </summary>
        public WebClient client = null;
        private bool isCancelDown = false;

        //下载速度
        private string Speed = "";
        /// <summary>
        /// Latest values from DownloadProgressChanged, read by GetLastTime on each timer tick.
        /// </summary>
        private double byteSpeed = 0;
        private long totalSize = 0;
        private long receSize = 0;
        public ModelDriveHelper(MxDownloadModel mxModel)
        {
            this.mxModel = mxModel;
        }

        /// <summary>
        /// 开始驱动模型
        /// </summary>
        public void StartDriveModel()
        {
            IsStart = true;
            bool mxHasParse = false;
            PastModelPack mxpack = null;
            // Only a model that is not OnlyFile and has no step file waits for the server. This
            // path just shows a tip and starts the simulation; the method then ends without
            // downloading anything.
            if (mxModel.CreateType != CreateType.OnlyFile && !mxModel.IsHasStep)
            {//只有最高等级可以看到
                mxModel.IsWaitServerMsg = true;
                ShowTips("服务器正在生成您所需要的模型");
                //模拟请求过程
                VirtualProgress();
            }
            else
            {
                //删除模拟请求
                SingleForm.MainFrom.Invoke(new Action(() =>
                {
                    // Runs on the UI thread and stops the simulation if an earlier call started
                    // it.
                    if (timerVirtual != null)
                    {
                        timerVirtual.Enabled = false;
                        timerVirtual.Dispose();
                    }
                }));


                //别的模式
                maxRealProgress = 100 - (int)mxModel.Progress;
                // Progress reached so far becomes the base. After a simulated 93, maxVirtualPro is
                // 93 and maxRealProgress 7, so the download fills the last 7 percent. With no
                // simulation, Progress 0 gives maxRealProgress 100, which ShowTips treats as the
                // plain 0–100 scale.
                maxVirtualPro = (int)mxModel.Progress;
                                 
                //skuname,替换无效字符
                string prodId = mxModel.ProdId;
                string mxVer = mxModel.mxVer;
                // Sku names are cleaned by SpecChar before use in file names and the URL. The
                // DimenValue copy is cleaned only when IsNew is not "0".
                mxModel.SkuName = SpecChar.ReplaceSpecChar(mxModel.SkuName);
                if (mxModel.IsNew != "0")
                {
                    mxModel.DimenValue.SkuName = SpecChar.ReplaceSpecChar(mxModel.DimenValue.SkuName);
                }
                string skuName = mxModel.SkuName;
                // isOld (OnlyFile) selects the feature package cached per product version.
                // Otherwise a step package in the temp folder is used.
                bool isOld = mxModel.CreateType == CreateType.OnlyFile;
                string saveDir = Path.GetDirectoryName(mxModel.SaveFileName) + @"\";
                //根据模型的id获取临时目录
                zipPath = isOld ? DirManage.Instance.GetSwZipDir(prodId, mxVer) : DirManage.Instance.GetTempDir();
                zipPath += isOld ? "mx.mdprt" : skuName + ".mdstp";
                string url = "";
                // When IsNew is "0", fixed package URLs are built from prodId, and from SkuID for
                // step packages. Otherwise the API endpoints are used, passing the cleaned SkuName
                // for step packages.
                if (mxModel.IsNew == "0")
                {
                    url = isOld ? $"http://download.partscloud.example/cGtnL214_{prodId}_p{prodId}.md" : $"http://download.partscloud.example/cGtnL214_{prodId}_{mxModel.SkuID}.md";
                }
                else
                {
                    url =isOld?
                        "http://api50.partscloud.example/api/v1/ModelDownload/ModelDown_Feature?prodId=" + prodId:
                        "http://api50.partscloud.example/api/v1/ModelDownload/ModelDown_Step?prodId=" + prodId + "&skuName=" + SpecChar.ReplaceSpecChar(mxModel.SkuName);
                }
                bool isDownNormal = true;
                // When IsNeedDown is false, no download happens and the package already at zipPath
                // is unpacked.
                if (mxModel.IsNeedDown)
                {
                    SingleForm.MainFrom.Invoke(new Action(() =>
                    {
                        // Created on the UI thread, so its Tick handler (ShowSpeed) also runs
                        // there.
                        timer = new Timer();
                        timer.Interval = 100;
                        timer.Tick += ShowSpeed;
                        timer.Start();
                    }));

                    ShowTips("正在下载模型");
                    try
                    {
                        // A client is created for each download and kept in the field, so
                        // CancelDown can reach it.
                        client = WebAPI.GetClient(30000, true);                        
                        client.DownloadProgressChanged += DownloadProgressChanged ;
                        client.DownloadFile(url, zipPath);
                    }
                    catch (Exception e)
                    {
                        // A failed download marks the model complete but not normal, and ends the
                        // method before any unpacking.
                        isDownNormal = false;
                        File.Delete(zipPath);//不完整的压缩包不能留作缓存
                        mxModel.IsDownNormal = false;
                        mxModel.IsComplete = true;
                        ShowTips($"下载失败 {e.Message}");
                    }
                    finally
                    {
                        // Stops the speed timer on the UI thread in both cases, whether the
                        // download finished or threw.
                        SingleForm.MainFrom.Invoke(new Action(() => {
                            timer.Enabled = false;
                            timer.Stop();
                        }));
                    }
                    if (!isDownNormal)
                    {
                        //模型下载失败 结束
                        return;
                    }
                }
                if (isDownNormal)
                {
                    // Each run unpacks into a new folder under the system temp path, named by a
                    // new Guid. The path returned by CreateSafeDir replaces it and is used from
                    // here on.
                    string tempDir = Path.GetTempPath() + Guid.NewGuid().ToString("N") + @"\";
                    tempDir = DirManage.Instance.CreateSafeDir(tempDir);
                    try
                    {
                        ShowTips("正在驱动模型，请稍候", 1);
                        // The completion notice is sent only after an actual download, not when a
                        // package on disk is reused.
                        if (mxModel.IsNeedDown)
                        {
                            DownModelList.DownloadModelComplete(mxModel);
                        }

                        // There are three unpack paths. IsNew "0" with OnlyFile writes files from
                        // a PastModelPack. IsNew "0" otherwise decrypts the package. Any other
                        // IsNew opens a password zip.
                        if (mxModel.IsNew == "0")
                        {
                            if (isOld)
                            {
                                // The pack is kept in mxpack, which later selects the
                                // swFeatureModelDrive0 path.
                                mxpack = new PastModelPack(prodId, mxModel.mxVer);
                                mxpack.WriteFiles(tempDir, Path.GetFileNameWithoutExtension(mxModel.SaveFileName));
                                mxModel.MainFile = mxpack.GetMainFile;
                                mxHasParse = true;
                            }
                            else
                            {
                                PastModelPack.Decryption(zipPath, tempDir);
                                DirectoryInfo di = new DirectoryInfo(tempDir);
                                // Only the first file in the folder is used. It is moved onto
                                // SaveFileName, and File.Move throws if that file already exists,
                                // which leads to the catch below.
                                if (di.GetFiles().Length>0)
                                {
                                    mxModel.MainFile = di.GetFiles()[0].FullName;
                                    File.Move(mxModel.MainFile, mxModel.SaveFileName);
                                    mxModel.MainFile = mxModel.SaveFileName;
                                    mxHasParse = true;
                                    ShowTips("正在驱动模型");
                                }
                                else
                                {
                                    mxModel.IsDownNormal = false;
                                    ShowTips("模型异常，未找到需要操作的文件");
                                }
                            }

                        }
                        else
                        {
                            //老零件库
                            ZipStrings.CodePage = 936;
                            // CodePage 936 is set just before, so entry names in the archive
                            // decode as GBK. The password is chosen by isOld.
                            FastZip fz = new FastZip();
                            fz.Password = isOld ? "ZIP_PASSWORD_PART" : "ZIP_PASSWORD_STEP";
                            fz.ExtractZip(zipPath, tempDir, "");
                            //设置转换后的名称

                            if (isOld)
                            {
                                // Finds the main file by the dimension's source file name. An
                                // empty result ends the method here, but the finally below still
                                // writes the download record.
                                mxModel.MainFile = ModelHelper.GetModelFileName(tempDir, mxModel.DimenValue.SourceFileName);
                                if (!string.IsNullOrWhiteSpace(mxModel.MainFile))
                                {
                                    mxHasParse = true;
                                }
                                else
                                {
                                    ShowTips("驱动模型错误，未找到有效的模型文件");
                                    return;
                                }
                            }
                            else
                            {
                                DirectoryInfo di = new DirectoryInfo(tempDir);
                                if (di.GetFiles().Length > 0)
                                {
                                    // The step case copies the first extracted file over
                                    // SaveFileName.
                                    mxModel.MainFile = di.GetFiles()[0].FullName;
                                    bool isNotSame = false;
                                    try
                                    {
                                        isNotSame = true;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    if (isNotSame)
                                    {
                                        try
                                        {
                                            // Copies with overwrite, so an existing save file is
                                            // replaced. If the copy fails, the error is shown and
                                            // the method returns; the finally still runs.
                                            File.Copy(mxModel.MainFile, mxModel.SaveFileName, true);
                                            mxModel.MainFile = mxModel.SaveFileName;
                                            mxHasParse = true;
                                        }
                                        catch (Exception e)
                                        {
                                            ShowTips($"覆盖文件失败, {e.Message}");
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        ShowTips("覆盖文件失败，文件正在被其它程序占用.");
                                    }
                                }
                                else
                                {
                                    mxModel.IsDownNormal = false;
                                    ShowTips("模型异常，未找到需要操作的文件");
                                }
                            }

                        }
                    }
                    catch (Exception te)
                    {

                        // On any unpack error the package at zipPath is deleted, so a broken
                        // package is not reused. The message goes to OpDesc and to the tip.
                        try
                        {
                            File.Delete(zipPath);
                        }
                        catch (Exception) { }
                        mxModel.OpDesc = te.Message;
                        ShowTips(te.Message);
                    }
                    finally
                    {
                        // Writes a record here only when no main file was parsed. A successful
                        // parse is recorded after driving, with the final save file.
                        if (mxModel.IsNeedDown)
                        {
                            if (isOld && !mxHasParse)
                                ModelHelper.AddDownRecord(prodId, mxModel.ProdName, skuName, mxModel.CreateType, true, isOld, "");
                            else if(!isOld && !mxHasParse)
                                ModelHelper.AddDownRecord(prodId, mxModel.ProdName, skuName, mxModel.CreateType, true, isOld, mxModel.MainFile);
								
                        }

                    }
                }
                // Driving runs only after a main file was found and placed.
                if (mxHasParse)
                {
                    // writetoDbError starts true and is passed by ref to ModelDrive. When it comes
                    // back true, tempSldcm is shown as the tip.
                    bool writetoDbError = true;
                    string tempSldcm = "";//零件特征库路径
                    string saveFile = mxModel.SaveFileName;
                    try
                    {
                        // Parts go through OpenOrInsert. Other types are driven from the main
                        // file, using the old pack data when mxpack exists.
                        if (mxModel.CreateType == CreateType.Part)
                        {
                            #region 零件特征库部分

                            // A missing DimenValue is replaced by an empty one that carries only
                            // the SkuName.
                            if (mxModel.DimenValue == null)
                            {
                                mxModel.DimenValue = new DimensionValue()
                                {
                                    SkuName = mxModel.SkuName,
                                    Params = new List<DimensionParamValue>(),
                                    Properties = new List<PropertyParamValue>()
                                };
                            }
                            ModelDrive.OpenOrInsert(ref saveFile, mxModel.DimenValue, CreateModelType.drive, false, ref tempSldcm, ref writetoDbError);
                            // saveFile is passed by ref; an empty result leaves SaveFileName
                            // unchanged.
                            if (!string.IsNullOrEmpty(saveFile))
                            {
                                mxModel.SaveFileName = saveFile;
                            }
                            #endregion
                        }
                        else
                        {
                            #region 虚拟装配，自由装配驱动
                            if (mxpack != null)
                            {
                                //将相对的信息写入到模型里面，规避只读的现象，老版本，需要拿出附加信息
                                List<string> li = mxpack.GetSkuInfo(mxModel.SkuName);
                                DataTable Assem = null;
                                DataTable FeaList = null;
                                DataTable Compress = mxpack.GetProCompress(mxModel.SkuName);
                                // The first sku info entry holds the assembly table and the
                                // optional second entry the feature list, each decoded and then
                                // deserialized. With no info nothing is driven, writetoDbError
                                // stays true, and the drive is marked not normal.
                                if (li != null && li.Count > 0)
                                {
                                    Assem = PastModelPack.DeserializeDataTable(mxpack.Decode(li[0]));
                                    if (li.Count > 1)
                                    {
                                        FeaList = PastModelPack.DeserializeDataTable(mxpack.Decode(li[1]));
                                    }
                                    ModelDrive.swFeatureModelDrive0(mxModel.MainFile, saveFile, mxModel.SkuName, mxModel.ProdName, mxModel.OldModelProperty, Assem, FeaList, Compress, ref tempSldcm, ref writetoDbError);
                                    mxModel.SaveFileName = saveFile;
                                }
                            }
                            else
                            {
                                ModelDrive.swFeatureModelDrive2(mxModel.MainFile, ref saveFile, mxModel.DimenValue, ref tempSldcm, ref writetoDbError);

                                mxModel.SaveFileName = saveFile;
                            }
                            #endregion
                        }
                        if (writetoDbError)
                        {
                            mxModel.IsDriverNormal = false;
                            ShowTips(tempSldcm);
                        }
                        else
                        {
                            mxModel.IsComplete = true;
                            ShowTips("模型已驱动完成，请选择您需要的操作");
                        }

                    }
                    catch (Exception e)
                    {
                        mxModel.IsDriverNormal = false;
                        ShowTips(e.Message);

                    }
                    finally
                    {
                        // Runs after success or failure when the package was downloaded, and
                        // records the final save file path.
                        if (mxModel.IsNeedDown)ModelHelper.AddDownRecord(mxModel.ProdId, mxModel.ProdName, mxModel.SkuName, mxModel.CreateType, true, isOld, saveFile);

                    }
                }
            }
        }

        /// <summary>
        /// 模拟请求进度
        /// </summary>
        private void VirtualProgress()
        {
            // Picks a ceiling from 90 to 95, since Next's upper bound is exclusive. Integer
            // division by 30 makes each step 3. Starting from 0, 29 ticks reach 87, and the 30th
            // tick sets Progress to the ceiling and disposes the timer.
            maxVirtualPro = new Random().Next(90, 96);
            int virtualPro = maxVirtualPro / 30;
            int timerVirCount = 1;
            SingleForm.MainFrom.Invoke(new Action(() => {
                timerVirtual = new Timer();
                timerVirtual.Interval = 1000;
                timerVirtual.Tick += (s, e) =>
                {
                    if (timerVirCount == 30)
                    {
                        timerVirtual.Enabled = false;
                        timerVirtual.Dispose();
                        mxModel.Progress = maxVirtualPro;
                    }
                    else
                    {
                        mxModel.Progress += virtualPro;
                    }
                    timerVirCount++;
                    GlobalDelegate.Instance.ShowModelProgress(mxModel);
                };
                // Clearing the field on dispose lets StartDriveModel's null check skip a timer
                // that has already finished.
                timerVirtual.Disposed += (ss, ee) =>
                {
                    timerVirtual = null;
                };
                timerVirtual.Start();
            }));
        }	

        /// <summary>
        /// 取消下载
        /// </summary>
        public void CancelDown()
        {
            // Acts only once a download client exists. Cancelling it and removing the handler
            // stops further progress updates.
            if(client != null)
            {
                isCancelDown = true;
                client.Cancel();
                client.DownloadProgressChanged -= DownloadProgressChanged;
            }
            
        }

        /// <summary>
        /// Timer tick on the UI thread: copies the latest speed text and remaining time into the
        /// model and pushes it to the UI.
        /// </summary>
        private void ShowSpeed(object sender,EventArgs e)
        {
            mxModel.Speed = Speed;
            mxModel.LastTime = GetLastTime();
            GlobalDelegate.Instance.ShowModelProgress(mxModel);
        }

        /// <summary>
        /// 计算剩余时间
        /// </summary>
        /// <returns></returns>
        private string GetLastTime()
        {
            // A zero total or a finished download gives 00:00:00. Otherwise the remaining bytes
            // are divided by bytes per second: 10485760 bytes left at 1048576 B/s gives 10
            // seconds, shown as 00:00:10.
            if((totalSize==0) || (receSize==totalSize))
            {
                return "00:00:00";
            }
            
            double time = MdConvert.ToDouble((totalSize - receSize) / byteSpeed,0);
            TimeSpan ts = new TimeSpan(0, 0, (int)time);
            return ts.Hours.ToString("D2") + ":" + ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
        }

        private void DownloadProgressChanged(object sender,DownloadEventArgs e)
        {
            // Keeps the raw sizes and speed for GetLastTime, and stores formatted text in the
            // model for display.
            totalSize = e.totalBytes;
            receSize = e.bytesReceived;
            byteSpeed = e.receiveSpeed;
            mxModel.TotalSize = MdConvert.FormatFileLength(e.totalBytes);
            Speed = MdConvert.FormatFileLength((long)e.receiveSpeed) + "/S";
            // At the last byte the speed timer stops and speed and time are cleared. Passing
            // progress 1 pins the bar at 100.
            if (e.bytesReceived == e.totalBytes)
            {
                SingleForm.MainFrom.Invoke(new Action(() => {
                    timer.Stop();
                }));
                mxModel.LastTime = "";
                Speed = "";
                mxModel.Speed = Speed;               
                ShowTips("下载完成", 1);
                return;
            }
            // Passes the received fraction, which ShowTips maps into the real part of the bar.
            ShowTips("正在下载模型", e.ReceiveProgress);
        }

        /// <summary>
        /// Calls without a progress value pass 0, which resets Progress to maxVirtualPro, or to 0 if
        /// there was no simulated phase.
        /// </summary>
        private void ShowTips(string tips, double progress = 0.0)
        {
            mxModel.OpDesc = tips;


            // Example: with maxVirtualPro 93 and maxRealProgress 7, a fraction of 0.5 shows 96.5. A
            // fraction of 1 is pinned to 100.
            if (maxRealProgress == 100)
            {//说明进度没变化
                // With no simulated phase, the fraction maps straight onto 0–100.
                mxModel.Progress = progress * 100;
            }
            else
            {
                if (progress == 1)
                {
                    mxModel.Progress = 100;
                }
                else
                {
                    mxModel.Progress = maxVirtualPro + maxRealProgress * progress;
                }
            }

            GlobalDelegate.Instance.ShowModelProgress(mxModel);
        }
    }
}
