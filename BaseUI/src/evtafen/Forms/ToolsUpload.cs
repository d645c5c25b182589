/*
 * Runs a single-instance form whose page picks an executable, zips chosen entries from its folder
 * and uploads the archive, using three script functions. chooseFile opens a file dialog, stores
 * the path in _filePath, and returns the file name, its icon as Base64, a listing of the folder's
 * subfolders and files, and the folder path. zipFile compresses the entries the page selects from
 * that listing into a temporary archive and keeps its path in _zipPath. uploadFile then posts that
 * archive with a software id while a timer feeds progress to the page. The calls must come in this
 * order, since each reads the field the previous one set, and the archive is deleted once the
 * upload ends.
 */
using static BaseControl.BaseNanUI;
using BaseData;
using Chromium;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using NetDimension.NanUI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using BaseData.UploadFileHelper;
using BaseData.HttpProc;

namespace evtafen.Forms
{
    public class ToolsUpload : BaseControl.FrmNoResize
    {
        /// <summary>
        /// Holds the one open instance: ShowInstance creates it and FormClosed clears it.
        /// </summary>
        public static ToolsUpload frm = null;

        private string _zipPath = "";
        private string _filePath = "";
        /// <summary>
        /// Percent written by the upload progress handler and read by the timer; it stays below 100
        /// until the final report.
        /// </summary>
        private double uploadProgress = 0;
        private Timer timer = null;
        /// <summary>
        /// True from the start of uploadFile until the upload's finally block; OnClosing uses it to
        /// keep the form open.
        /// </summary>
        private bool uploading = false;
        private System.ComponentModel.IContainer components = null;

        private ToolsUpload(string url, int width, int height) : base(url, width, height)
        {
            InitializeComponent();

            this.GlobalObject.AddFunction("chooseFile").Execute += ChooseFile;
            this.GlobalObject.AddFunction("zipFile").Execute += ZipFile;
            this.GlobalObject.AddFunction("uploadFile").Execute += UploadFile;


        }

        private async void ZipFile(object sender, global::Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            // Argument 1 is expected to be an array of objects with a Name property, as built by
            // ChooseFile.
            var src = e.Arguments[1];
            var context = CfrV8Context.GetCurrentContext();
            // The callback is the first function among the arguments, wherever it appears.
            var callback = e.Arguments.FirstOrDefault(p => p.IsFunction);
            string errorStr = "";
            DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(this._filePath));
            List<string> listZipInfo = new List<string>();
            // Each name is resolved against the folder of the chosen file, so the entries must
            // come from that same folder.
            for (int i = 0; i < src.ArrayLength; i++)
            {
                var entry = src.GetValue(i);
                listZipInfo.Add(Path.Combine(Path.GetDirectoryName(this._filePath), BaseData.MdConvert.ToString(BaseData.NanUIHelper.GetValue(entry.GetValue("Name")))));
            }

            //压缩文件
            await Task.Factory.StartNew(() =>
            {
                // Sizing and zipping run off the calling thread, and errors come back through
                // errorStr instead of being thrown.
                try
                {
                    //计算文件大小
                    long totalSize = 0;
                    // Each file adds its size in bytes, and only a total above 600 MB is rejected.
                    GetAllFileSize(listZipInfo, ref totalSize);
                    // 600L * 1024 * 1024 is 629,145,600 bytes, so a total of exactly that size is
                    // still zipped.
                    if (totalSize > 600L * 1024 * 1024)
                    {
                        errorStr = "压缩文件失败,文件大小不能超过600MB.";
                        return;
                    }

                    // Each call writes a new file in the temp directory, named by a 32-character
                    // hex GUID.
                    this._zipPath = DirManage.Instance.GetTempDir() + Guid.NewGuid().ToString("N") + ".zip";
                    ZipHelper helper = new ZipHelper();
                    bool success = helper.ZipManyFilesDictorys(listZipInfo, this._zipPath);
                    if (!success)
                    {
                        errorStr = "压缩文件失败,请重试.";
                    }
                }
                catch (Exception ex)
                {
                    //删除临时文件
                    try { if (File.Exists(this._zipPath)) { File.Delete(this._zipPath); } } catch (Exception errorEx) { }
                    // The exception message becomes the error text sent back to the page.
                    errorStr = ex.Message;
                }
            });
            // Without a callback, the result is never reported to the page, but the archive is
            // still made.
            if (callback != null)
            {
                // The reply is posted as a task to the V8 context captured at call time, and the
                // task enters that context to create values and invoke the callback.
                var remoteContext = callback.CreateRemoteCallContext();
                remoteContext.Enter();
                var task = new CfrTask();
                task.Execute += (b, taskArgs) =>
                {
                    context.Enter();
                    // On success the page receives [1, 'zip', archive size in MB from
                    // MdConvert.ToFormatLength]; on failure it receives [0, message] with index 2
                    // left unset.
                    CfrV8Value backResult = CfrV8Value.CreateArray(3);
                    if (string.IsNullOrWhiteSpace(errorStr))
                    {
                        backResult.SetValue(0, CfrV8Value.CreateInt(1));
                        backResult.SetValue(1, CfrV8Value.CreateString("zip"));
                        backResult.SetValue(2, CfrV8Value.CreateDouble(BaseData.MdConvert.ToFormatLength(this._zipPath, MdConvert.FileSize.MB)));
                    }
                    else
                    {
                        backResult.SetValue(0, CfrV8Value.CreateInt(0));
                        backResult.SetValue(1, CfrV8Value.CreateString(errorStr));
                    }
                    callback.ExecuteFunction(null, new CfrV8Value[] { backResult });
                    context.Exit();

                    // Wakes any thread waiting on the task object once the callback has run.
                    lock (task)
                    {
                        System.Threading.Monitor.PulseAll(task);
                    }
                };

                lock (task)
                {
                    // Posting happens under the same lock that the task pulses on.
                    context.TaskRunner.PostTask(task);
                }
                remoteContext.Exit();
                // Keeps the task object reachable until after it has been posted.
                GC.KeepAlive(task);
            }
        }

        /// <summary>
        /// 计算总体积
        /// </summary>
        /// <param name="list"></param>
        /// <param name="size"></param>
        private void GetAllFileSize(List<string> list, ref long size)
        {
            // Adds to size instead of resetting it, so the caller starts at zero, and an empty
            // list adds nothing. Each directory is expanded into its subfolders and files and
            // walked recursively, while each file adds its length. For example, a folder holding
            // files of 10 and 20 bytes plus a loose 5-byte file grows size by 35.
            if (list.Count > 0)
            {
                foreach (var item in list)
                {
                    if (Directory.Exists(item))
                    {
                        var dir = new DirectoryInfo(item);
                        List<string> subList = new List<string>();
                        foreach (var subdir in dir.GetDirectories().ToList())
                        {
                            subList.Add(subdir.FullName);
                        }
                        foreach (var file in dir.GetFiles().ToList())
                        {
                            subList.Add(file.FullName);
                        }
                        GetAllFileSize(subList, ref size);
                    }
                    else
                    {
                        // Any path that is not an existing directory is treated as a file.
                        size += new FileInfo(item).Length;
                    }

                }
            }
        }

        /// <summary>
        /// Fills the reply with the chosen file name, its Base64 icon, the folder listing and the
        /// folder path. If no path comes back, the name and path are empty strings and the listing
        /// is null.
        /// </summary>
        private void ChooseFile(object sender, global::Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            string filePath = "";
            // _filePath is replaced on every call with whatever the dialog returns, so a later
            // zipFile always uses the latest choice.
            this.RequireUIThread(() =>
            {
                filePath = SysDialog.SelectFile("选择文件", "可执行程序(*.exe)|*.exe");
                this._filePath = filePath;
            });
            string icon = "";
            CfrV8Value cfrList = null;
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                icon = MdConvert.ImageToBase64(ExtractExeIcon.ExtractIcon(filePath));
                DirectoryInfo folder = new DirectoryInfo(Path.GetDirectoryName(filePath));
                // Sized for all subfolders plus all files. Folders fill the first slots with Type
                // 0 and files follow with Type 1, sharing one running index.
                cfrList = CfrV8Value.CreateArray(folder.GetFiles().Length + folder.GetDirectories().Length);
                var dirlist = folder.GetDirectories().ToList();
                int index = 0;
                dirlist.ForEach(dir =>
                {
                    CfrV8Value cfr = CfrV8Value.CreateObject(new CfrV8Accessor());
                    cfr.SetValue("Type", CfrV8Value.CreateInt(0), CfxV8PropertyAttribute.ReadOnly);
                    cfr.SetValue("Name", CfrV8Value.CreateString(dir.Name), CfxV8PropertyAttribute.ReadOnly);
                    cfrList.SetValue(index, cfr);
                    index++;
                });
                var filelist = folder.GetFiles().ToList();
                filelist.ForEach(file =>
                {
                    CfrV8Value cfr = CfrV8Value.CreateObject(new CfrV8Accessor());
                    cfr.SetValue("Type", CfrV8Value.CreateInt(1), CfxV8PropertyAttribute.ReadOnly);
                    cfr.SetValue("Name", CfrV8Value.CreateString(file.Name), CfxV8PropertyAttribute.ReadOnly);
                    cfrList.SetValue(index, cfr);
                    index++;
                });
            }

            CfrV8Value result = CfrV8Value.CreateArray(3);
            result.SetValue(0, CfrV8Value.CreateString((filePath == "" ? "" : Path.GetFileName(filePath))));
            result.SetValue(1, CfrV8Value.CreateString(icon));
            result.SetValue(2, cfrList);
            result.SetValue(3, CfrV8Value.CreateString((filePath == "" ? "" : Path.GetDirectoryName(filePath))));
            e.SetReturnValue(result);
        }

        /// <summary>
        /// Takes the software id from argument 1 and the callback from the first function argument.
        /// The upload itself runs on a background thread, and the callback receives its result
        /// string, which is empty on success.
        /// </summary>
        private async void UploadFile(object sender, global::Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            uploading = true;
            // A new 300 ms timer is made for each call; each tick sends onToolsUploadProgress(0,
            // percent, ''). The upload starts it and disposes it in its finally block.
            timer = new Timer();
            timer.Interval = 300;
            this.timer.Tick += (s, ee) => { this.ExecuteJavascript("onToolsUploadProgress(0," + uploadProgress + ",'')"); };
            string result = "";

            var softId = BaseData.MdConvert.ToString(BaseData.NanUIHelper.GetValue(e.Arguments[1]));

            var context = CfrV8Context.GetCurrentContext();
            var callback = e.Arguments.FirstOrDefault(p => p.IsFunction);
            await Task.Factory.StartNew(() =>
            {
                result = UploadFile(_zipPath, softId);
            });
            if (callback != null)
            {
                var remoteContext = callback.CreateRemoteCallContext();
                remoteContext.Enter();
                var task = new CfrTask();
                task.Execute += (b, taskArgs) =>
                {
                    context.Enter();
                    CfrV8Value resultValue = CfrV8Value.CreateString(result);
                    callback.ExecuteFunction(null, new CfrV8Value[] { resultValue });
                    context.Exit();

                    lock (task)
                    {
                        System.Threading.Monitor.PulseAll(task);
                    }
                };

                lock (task)
                {
                    context.TaskRunner.PostTask(task);
                }
                remoteContext.Exit();
                GC.KeepAlive(task);
            }
        }

        /// <summary>
        /// Posts the archive at src and turns the response into a message, returning an empty
        /// string on success and error text otherwise.
        /// </summary>
        private string UploadFile(string src, string softId)
        {
            string result = "";
            try
            {
                this.RequireUIThread(() =>
                {
                    //弹出进度条层
                    this.timer.Start();
                });
                uploading = true;
                WebClient webClient = WebAPI.GetClient(1800000, true);
                webClient.UploadProgressChanged += (s, e) =>
                {
                    // A fully sent body reports 99; only the final call in the finally block
                    // reports 100.
                    if (e.totalBytes == e.bytesSent)
                    {
                        this.uploadProgress = 99;
                    }
                    else
                    {
                        this.uploadProgress = e.sendProgress * 100;
                    }
                };
                result = webClient.UploadFile("http://api.example/api/v1/Tools/ToolUpload_File?softId=" + softId, "file1=" + src);
                var json = JsonObj.Parse(result);
                // Success requires State "1" with Data equal to "true" in any letter case. State
                // "1" with other Data gives a generic failure message. Any other State uses
                // ErrorMessage, or that same generic message when ErrorMessage is blank.
                if (json.Get("State") == "1")
                {
                    if (json.Get("Data").ToLower() != "true")
                    {
                        result = "上传文件失败，请重试";
                    }
                    else
                    {
                        result = "";
                    }
                }
                else
                {
                    result = json.Get("ErrorMessage");
                    if (string.IsNullOrWhiteSpace(result))
                    {
                        result = "上传文件失败，请重试";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the request or from parsing becomes the returned message.
                result = ex.Message;
            }
            finally
            {
                uploading = false;
                // The archive is deleted whatever the outcome, so a retry needs a new zipFile call
                // first.
                try { if (File.Exists(this._zipPath)) { File.Delete(this._zipPath); } } catch (Exception ex) { }
                this.RequireUIThread(() =>
                {
                    this.timer.Enabled = false;
                    timer.Dispose();
                    // The final report sends state 1, 100 and the escaped result, so the page gets
                    // the message here as well as through the callback.
                    this.ExecuteJavascript("onToolsUploadProgress(1,100,'" + EscapeJsString(result) + "')");
                });

            }
            return result;
        }

        private static string EscapeJsString(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            var sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < 0x20 || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // While an upload runs, closing is cancelled after telling the user to wait.
            if (this.uploading)
            {
                ShowInfo("工具正在上传中，请稍后操作", InfoState.Info);
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// 单实例显示模式
        /// </summary>
        public static void ShowInstance(string url, int width, int height, bool canclose)
        {
            // canclose only applies when a new instance is created; an open instance keeps its
            // earlier setting.
            if (frm == null)
            {
                frm = new ToolsUpload(url, width, height);
                // Clearing frm on close lets the next call build a fresh form.
                frm.FormClosed += (s, e) =>
                {
                    frm = null;
                };
                frm.IsCanClose = canclose;
            }

            SingleForm.ShowActive(frm);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "ToolsUpload";
        }
    }
}
