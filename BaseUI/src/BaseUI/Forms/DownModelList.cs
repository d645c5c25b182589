/*
 * Runs the browser-hosted window for model downloads and drive jobs, backed by the shared
 * ModelHelper.listModel records and the listModelDown workers. The page calls the registered
 * functions with a product id, SKU name, CreateType name and GUID to cancel, open or drag, show
 * the folder, or retry an item. Mind items are matched by ProdId and SkuName, and all other types
 * by GUID. Progress arrives through GlobalDelegate's event and is moved to the UI thread before it
 * reaches the page. ShowInstance keeps one static window. The first page load, or any later
 * ShowInstance after loading, resends the list and starts workers not yet started.
 */
using BaseControl;
using BaseData;
using CADSecDev;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BaseUI.Forms
{
	public class DownModelList : FrmNoResize
    {

        /// <summary>
        /// DownloadModelComplete uses this field directly, so it assumes the window has already
        /// been created by ShowInstance.
        /// </summary>
        public static DownModelList frm = null;

        /// <summary>
        /// Set by the first page load. Until then ShowInstance does not call page functions,
        /// because OnLoadEnd will send the list and start the workers anyway.
        /// </summary>
        private bool isLoad = false;

        private IContainer components = null;

        /// <summary>
        ///重载构造函数
        /// </summary>
        /// <param name="url"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private DownModelList(string url, int width, int height) : base(url, width, height)
        {
			this.InitializeComponent();

            this.Width = width;
            this.Height = height;

            // CancleDown takes four arguments: product id, SKU name, CreateType name and GUID.
            // Enum.Parse throws on a name that is not a CreateType member.
            this.GlobalObject.AddFunction("CancleDown").Execute += (s, e) =>
            {
                string prodId = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), "");
                string skuName = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "");
                CreateType createType = (CreateType)Enum.Parse(typeof(CreateType), MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[2]), ""));
                string guid = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[3]), "");

                MxDownloadModel md = null;
                ModelDriveHelper model = null;
                // Mind items are identified by product and SKU, and every other type by GUID
                // alone. The same rule is used in ReDownModel, OpenFileDir and DriverModel.
                if (createType == CreateType.Mind)
                {
                    md = ModelHelper.listModel.Find(x => x.ProdId == prodId && x.SkuName == skuName);
                    model = ModelHelper.listModelDown.Find(x => x.mxModel.ProdId == prodId && x.mxModel.SkuName == skuName);
                }
                else
                {
                    md = ModelHelper.listModel.Find(x => x.GUID == guid);
                    model = ModelHelper.listModelDown.Find(x => x.mxModel.GUID == guid);
                }

                //删除本地下载数据
                if (md != null)
                {
                    // Both the shown record and its worker are removed. The worker is told to stop
                    // before it leaves listModelDown.
                    ModelHelper.listModel.Remove(md);
                }
                if (model != null)
                {
                    model.CancelDown();
                    ModelHelper.listModelDown.Remove(model);
                }

                // The whole remaining list is sent again so the page can redraw without the
                // cancelled item.
                this.ExecuteJavascript("onShowModelList(" + AppUtility.ObjectToJSON(ModelHelper.listModel) + ")");
            };

            this.GlobalObject.AddFunction("DriverModel").Execute += DriverModel;
            this.GlobalObject.AddFunction("OpenFileDir").Execute += OpenFileDir;
            this.GlobalObject.AddFunction("ReDownModel").Execute += ReDownModel;
            this.GlobalObject.AddFunction("ReDriverModel").Execute += ReDriverModel;
            // This subscription is shared by the whole program and is removed in Dispose, so
            // progress events stop reaching this window once it is disposed.
            GlobalDelegate.Instance.ShowModelProgressEvent += Instance_ShowModelProgressEvent;
            this.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
        }

        private void ReDriverModel(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string prodId = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), "");
            string skuName = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "");
            CreateType createType = (CreateType)Enum.Parse(typeof(CreateType), MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[2]), ""));
            string guid = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[3]), "");

            // Unlike the other handlers, this match needs all four values to agree, including the
            // GUID even for Mind items.
            ModelDriveHelper model = ModelHelper.listModelDown.Find(x => x.mxModel.ProdId == prodId && x.mxModel.SkuName == skuName && x.mxModel.CreateType == createType && x.mxModel.GUID == guid);
            if (model != null)
            {

                // The flags are reset for a new drive attempt. IsNeedDown is true only for the
                // Drive type, and the item is marked incomplete.
                model.mxModel.IsDriverNormal = true;
                model.mxModel.IsNeedDown = createType == CreateType.Drive;
                model.mxModel.IsComplete = false;
                // The reset state is pushed to the page before the worker restarts on a background
                // task.
                Instance_ShowModelProgressEvent(model.mxModel);
                Task.Factory.StartNew(() =>
                {
                    model.StartDriveModel();
                });
            }
        }

        private void ReDownModel(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string prodId = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), "");
            string skuName = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "");
            CreateType createType = (CreateType)Enum.Parse(typeof(CreateType), MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[2]), ""));
            string guid = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[3]), "");

            ModelDriveHelper model = null;
            if (createType == CreateType.Mind)
            {
                model = ModelHelper.listModelDown.Find(x => x.mxModel.ProdId == prodId && x.mxModel.SkuName == skuName);
            }
            else
            {
                model = ModelHelper.listModelDown.Find(x => x.mxModel.GUID == guid);
            }
            if (model != null)
            {
                // Only the download flag and the completion flag are reset, then the same
                // StartDriveModel entry point is used as in ReDriverModel.
                model.mxModel.IsDownNormal = true;
                model.mxModel.IsComplete = false;
                Instance_ShowModelProgressEvent(model.mxModel);
                Task.Factory.StartNew(() =>
                {
                    model.StartDriveModel();
                });
            }

            // The page receives 1 when a worker was found and restarted and 0 otherwise.
            // ReDriverModel sets no return value.
            e.SetReturnValue(CfrV8Value.CreateInt(model == null ? 0 : 1));
        }

        private void OpenFileDir(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string prodId = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), "");
            string skuName = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "");
            CreateType createType = (CreateType)Enum.Parse(typeof(CreateType), MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[2]), ""));
            string guid = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[3]), "");

            MxDownloadModel md = null;
            if (createType == CreateType.Mind)
            {
                md = ModelHelper.listModel.Find(x => x.ProdId == prodId && x.SkuName == skuName && x.CreateType == createType);
            }
            else
            {
                md = ModelHelper.listModel.Find(x => x.GUID == guid);
            }
            // Only the containing folder has to exist, not the file itself, before OpenSelFile is
            // given the file path. The page gets 1 on success and 0 otherwise.
            if (md != null && Directory.Exists(Path.GetDirectoryName(md.SaveFileName)))
            {
                AppUtility.OpenSelFile(md.SaveFileName);
                e.SetReturnValue(CfrV8Value.CreateInt(1));
            }
            else
            {
                e.SetReturnValue(CfrV8Value.CreateInt(0));
            }

        }

        public static void DownloadModelComplete(object model)
        {
            // Invoke runs the script on the window's UI thread and blocks the caller until it has
            // run.
            frm.Invoke(new Action(() =>
            {
                frm.ExecuteJavascript("onNewDownloadDone(" + BaseData.AppUtility.ObjectToJSON(model) + ")");
            }));
        }


        /// <summary>
        /// Overriding without calling base means the Closing event is not raised for this window.
        /// FormClosing still follows its own path.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
        }

        //模型操作类型
        private enum ModelOp
        {
            /// <summary>
            /// The page sends the member name, "Open" or "Drag", as the first argument of
            /// DriverModel.
            /// </summary>
            Open,  //打开
            Drag,  //拖拽
        }

        /// <summary>
        /// 模型驱动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DriverModel(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // DriverModel takes five arguments, with the operation first. The lookup arguments
            // follow in the same order as in the other handlers.
            ModelOp modelOp = (ModelOp)Enum.Parse(typeof(ModelOp), MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), ""));
            string prodId = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "");
            string skuName = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[2]), "");
            CreateType createType = (CreateType)Enum.Parse(typeof(CreateType), MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[3]), ""));

            string guid = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[4]), "");

            MxDownloadModel md = null;
            if (createType == CreateType.Mind)
            {
                md = ModelHelper.listModel.Find(x => x.ProdId == prodId && x.SkuName == skuName && x.CreateType == createType);
            }
            else
            {
                md = ModelHelper.listModel.Find(x => x.GUID == guid);
            }
            // Both operations need the saved file to exist. Otherwise the page gets 0.
            if (md != null && File.Exists(md.SaveFileName))
            {
                // The conversion goes through the numeric value, so a CreateType with value 1
                // parses to the CreateModelType member with value 1.
                CreateModelType createModelType = (CreateModelType)Enum.Parse(typeof(CreateModelType), ((int)md.CreateType).ToString());

                switch (modelOp)
                {
                    case ModelOp.Open:
                        AppUtility.OpenFile(md.SaveFileName);
                        e.SetReturnValue(CfrV8Value.CreateInt(1));
                        break;
                    case ModelOp.Drag:

                        string[] file = new string[1] { md.SaveFileName };
                        DataObject dataObj = new DataObject(DataFormats.FileDrop, file);
                        dataObj.SetData(DataFormats.StringFormat, file[0]);
                        // The file is offered as a file drop and as plain text, for copy only.
                        // DoDragDrop returns when the drag ends, and this branch sets no return
                        // value for the page.
                        this.DoDragDrop(dataObj, DragDropEffects.Copy); //拖拽
                        break;
                }
            }
            else
            {
                e.SetReturnValue(CfrV8Value.CreateInt(0));
            }

        }

        private void Instance_ShowModelProgressEvent(object model)
        {
            // The event can come from worker tasks, so the script is run through Invoke on the UI
            // thread, which blocks the raising thread until it finishes.
            this.Invoke(new Action(() =>
            {
                this.ExecuteJavascript("onShowModel(" + BaseData.JsonObj.Obj2Json(model) + ")");
            }));
        }

        /// <summary>
        /// 页面加载完成后初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            // isLoad is set before the list is sent, so later ShowInstance calls know the page
            // functions exist.
            isLoad = true;
            this.ExecuteJavascript("onShowModelList(" + AppUtility.ObjectToJSON(ModelHelper.listModel) + ")");
            StartNoList();
        }


        private static void StartNoList()
        {
            // Each worker whose IsStart is false gets its own background task. A second call
            // before a worker sets IsStart could start that worker twice.
            ModelHelper.listModelDown.FindAll(x => !x.IsStart)?.ForEach(item =>
            {	//页面加载完成后，开启启动的任务
                Task.Factory.StartNew(() =>
                {
                    item.StartDriveModel();
                });
            });
        }

        //获取模型下载窗口
        public static void ShowInstance(string url, int width, int height, bool canclose)
        {
            // A new window loads its page and starts workers through OnLoadEnd. An existing,
            // loaded window is refreshed here instead. An existing window still loading is only
            // shown.
            if (frm == null || frm.IsDisposed)
            {
                frm = new DownModelList(url, width, height);
                // The closable setting is applied only when the window is created. Later calls
                // with a different value leave it unchanged.
                frm.IsCanClose = canclose;
            }
            else if (frm.isLoad)
            {
                StartNoList();
                frm.ExecuteJavascript("onShowModelList(" + AppUtility.ObjectToJSON(ModelHelper.listModel) + ")");
            }
            SingleForm.ShowActive(frm);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // This unsubscribes even when disposing is false, so the global event never holds a
            // reference to a disposed window.
            GlobalDelegate.Instance.ShowModelProgressEvent -= Instance_ShowModelProgressEvent;
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Text = "DownModelList";
        }
    }
}
