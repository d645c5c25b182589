/*
 * Sends a URL-protocol launch either to an instance that is already running and logged in, or to
 * this process's own login flow, and later acts on the parsed request. IsCanLogin parses the
 * launch arguments into the shared proParam and probes a named mutex for each user to find which
 * accounts are logged in. When one is, it writes the raw arguments to that user's named pipe and
 * returns false. When it returns true, this process logs in itself, and DealWithParams then
 * dispatches on proParam's protocol type: JavaScript calls on the main UI, a plugin download, or
 * model creation on a worker thread.
 */
using BaseControl;
using BaseData;
using BaseUI;
using BaseUI.Forms;
using CADSecDev;
using evtafen.Forms;
using NetDimension.NanUI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace evtafen
{
    public class ProtocolClientHandler
    {
        /// <summary>
        /// Written by IsCanLogin and read by the later methods. Only DealWithParams checks it for
        /// null before use.
        /// </summary>
        public static BaseProtocolParamModel proParam = null;
        static Mutex mutex;
        static BaseNanUI mainUI;
        /// <summary>
        /// Resolved lazily from SingleForm.MainFrom and cached. If the main form is not a
        /// BaseNanUI, the cast gives null and the lookup is tried again on the next access.
        /// </summary>
        static BaseNanUI MainUI
        {
            get
            {
                if (mainUI == null)
                    mainUI = SingleForm.MainFrom as BaseNanUI;
                return mainUI;
            }
        }

        /// <summary>
        /// 是否可以继续登录
        /// </summary>
        public static bool IsCanLogin(string urlParams)
        {
            // Any exception while parsing or probing falls through to return true, so the launch
            // continues into the normal login.
            try
            {
                proParam = new BaseProtocolParamModel(urlParams);
                if (proParam.IsUrlProtocolParam && proParam.ProtocolType != UrlProtocolType.None)
                {
                    // A userid that is missing, non-numeric or not above zero leads to the branch
                    // that scans every remembered account.
                    if (proParam.DicParams.ContainsKey("userid") && MdConvert.ToInt32(proParam.DicParams["userid"], 0) > 0)
                    {
                        //存在用户id等待相应账户
                        var userId = MdConvert.ToInt32(proParam.DicParams["userid"], 0);

                        var isNew = false;
                        // Requesting initial ownership of the named mutex is the liveness test:
                        // isNew is true only if no mutex named GlobalUser.MutexBefore plus the id
                        // exists yet.
                        mutex = new Mutex(true, GlobalUser.MutexBefore + userId, out isNew);
                        if (isNew)//未登录，需要转到登录页,执行相应操作
                        {
                            // The probe mutex is released and disposed at once, so the check
                            // itself never marks the user as logged in.
                            mutex.ReleaseMutex();
                            mutex.Dispose();
                            return true;//不用管理登录账户
                        }
                        else
                        {
                            // The mutex already exists, so that user's instance is running and the
                            // request is forwarded to it instead of being handled here.
                            mutex.Dispose();
                            //发送指令
                            SendPipeMessage(userId.ToString(), proParam.UrlParams);
                        }
                        // false tells the caller to skip its own login, whether or not the pipe
                        // write succeeded.
                        return false;
                    }
                    else//无指定账户
                    {
                        List<LoginUserModel> listLogged = new List<LoginUserModel>();
                        // Each remembered account is probed the same way, and accounts whose mutex
                        // already exists are collected as logged in.
                        LoginUser.GetLoggUserList().ForEach(user =>
                        {
                            var isNew = false;
                            mutex = new Mutex(true, GlobalUser.MutexBefore + user.UserID, out isNew);
                            if (isNew)//不存在
                            {
                                mutex.ReleaseMutex();
                                mutex.Dispose();
                            }
                            else
                            {
                                mutex.Dispose();
                                listLogged.Add(user);//别登录用户
                            }
                        });


                        // If no account is logged in, control falls through to return true and
                        // this process logs in itself.
                        if (listLogged.Count > 0)//已登录用户
                        {
                            if (listLogged.Count == 1)//只有一个当前登录用户直接发送消息过去
                            {
                                SendPipeMessage(listLogged[0].UserID.ToString(), proParam.UrlParams);
                            }
                            else //存在多个已登录用户,让用户选择用哪个账户打开
                            {
                                // Each candidate's avatar is downloaded synchronously on this
                                // thread before the chooser opens.
                                listLogged.ForEach(user =>
                                {
                                    //载入头像
                                    var logoStream = WebAPI.GetClient(600000, true).DownloadData($"http://pic.example/dXNlci9sb2dv_{user.UserID}_40x40.jpg?t={Guid.NewGuid().ToString()}");
                                    user.Logo = Image.FromStream(logoStream);
                                });


                                // If the chooser closes without OK, nothing is sent and false is
                                // still returned.
                                var sel = new SelLoginUser(listLogged);
                                if (sel.ShowDialog() == DialogResult.OK)//选择完用户，发送消息过去，激活对应UI线程
                                {
                                    SendPipeMessage(sel.SelUser.UserID.ToString(), proParam.UrlParams);
                                }
                            }


                            return false;//已经当前登录用户交互，但是不用管后续逻辑，不用登录流程。
                        }

                    }

                }
            }
            catch (Exception ex)
            {
            }
            return true;
        }

        /// <summary>
        /// Connects to the pipe named GlobalUser.PipeNameBefore plus the user id and writes the
        /// arguments as UTF-8 bytes. Connect has no timeout, so it waits until the target instance
        /// is listening. Failures are logged, not rethrown.
        /// </summary>
        public static void SendPipeMessage(string userId, string arg)
        {
            using (var client = new NamedPipeClientStream(GlobalUser.PipeNameBefore + userId))
            {
                try
                {
                    client.Connect();
                    var buffer = Encoding.UTF8.GetBytes(arg);
                    client.Write(buffer, 0, buffer.Length);
                }
                catch (Exception ex)
                {
                    AppUtility.WriteLog("NamePipeClient", "发送信息失败," + ex.ToString() + ",msg:" + arg + ",userId:" + userId);
                }
            }
        }

        /// <summary>
        /// 处理url参数
        /// </summary>
        public static void DealWithParams()
        {
            if (proParam != null && proParam.IsUrlProtocolParam && proParam.ProtocolType != UrlProtocolType.None)
            {
                switch (proParam.ProtocolType)
                {
                    case UrlProtocolType.createmodel:
                        // "1" as isNew turns on local parameter building and the server existence
                        // check. This work runs on a worker thread, and UI work goes back through
                        // MainUI.Invoke.
                        Task.Factory.StartNew(() => { CreateModelProtocol("1"); });
                        break;

                    case UrlProtocolType.resource:
                        // compid must parse to a positive integer. For example, compid=42 runs
                        // onProtocolMsg(1,42) in the main page, while talk uses 2 as the first
                        // argument.
                        if (proParam.DicParams.ContainsKey("compid") && MdConvert.ToInt32(proParam.DicParams["compid"], 0) > 0)
                        {
                            MainUI.ExecuteJavascript($"onProtocolMsg(1,{MdConvert.ToInt32(proParam.DicParams["compid"], 0)})");
                        }
                        break;
                    case UrlProtocolType.talk:
                        if (proParam.DicParams.ContainsKey("compid") && MdConvert.ToInt32(proParam.DicParams["compid"], 0) > 0)
                        {
                            MainUI.ExecuteJavascript($"onProtocolMsg(2,{MdConvert.ToInt32(proParam.DicParams["compid"], 0)})");
                        }
                        break;
                    case UrlProtocolType.plugin:
                        DownPluginProtocol();
                        break;
                    case UrlProtocolType.download:
                        // "0" as isNew skips parameter building and the existence check. specId,
                        // or an empty string when it is absent, becomes skuId.
                        Task.Factory.StartNew(() => { CreateModelProtocol("0", proParam.DicParams.ContainsKey("specId") ? proParam.DicParams["specId"] : ""); });
                        break;
                }
            }
        }

        /// <summary>
        /// 插件下载
        /// </summary>
        public static void DownPluginProtocol()
        {
            // Both keys must be present. The check below rejects only the case where both are
            // empty, because it tests their concatenation.
            if (proParam.DicParams.ContainsKey("softkey") && proParam.DicParams.ContainsKey("version"))
            {
                var softkey = proParam.DicParams["softkey"];
                var version = proParam.DicParams["version"];
                if (!string.IsNullOrEmpty(softkey + version))
                {
                    // Invoke waits until the main form is shown on the UI thread, and the download
                    // then starts from the current thread.
                    MainUI.Invoke(new Action(() =>
                    {
                        //激活显示主窗体
                        SingleForm.ShowMainFrm();
                    }));
                    //到下载插件
                    ContextMenuUtility.OpenOrDownload(softkey, version);
                }
            }
        }

        /// <summary>
        /// Url接收创建模型信息
        /// </summary>
        public static void CreateModelProtocol(string isNew, string skuId = "")
        {
            // Without modeltype nothing happens. The keys read below (skuname, prodid, prodname,
            // comp, ver, remark) are indexed with no presence check.
            if (ProtocolClientHandler.proParam.DicParams.ContainsKey("modeltype") == false)
                return;

            MainUI.Invoke(new Action(() =>
            {
                //激活显示主窗体
                SingleForm.ShowMainFrm();
            }));

            //建模类型，模型类型
            CreateType createType = CreateType.Feature;
            // Any modeltype other than exactly "step" is treated as a feature model.
            if (ProtocolClientHandler.proParam.DicParams["modeltype"] == "step")
                createType = CreateType.Step;

            //解析参数
            var skuName = ProtocolClientHandler.proParam.DicParams["skuname"];
            var prodID = ProtocolClientHandler.proParam.DicParams["prodid"];
            var prodName = ProtocolClientHandler.proParam.DicParams["prodname"];
            var compName = ProtocolClientHandler.proParam.DicParams["comp"];
            var version = ProtocolClientHandler.proParam.DicParams["ver"];
            var selVals = ProtocolClientHandler.proParam.DicParams["remark"];


            var configEntity = new ConfigEntity() { ProdID = prodID };
            //解析后台传的参数
            if (!string.IsNullOrEmpty(selVals))
            {
                // Empty segments and segments without ':' carry no value and are skipped.
                selVals.Split(';').Where(par => par.Contains(":")).ToList().ForEach(par =>
                {
                    // remark is a ';'-separated list of id:value pairs. For example, "12:A;7:B"
                    // adds (12,"A") and (7,"B"). A non-numeric id becomes 0, and only the text
                    // between the first and second ':' is kept as the value.
                    configEntity.SelConfigs.Add(new ConfigEntityKey() { ID = MdConvert.ToInt32(par.Split(':')[0], 0), Value = par.Split(':')[1] });
                });
            }

            var errMsg = "";
            // Stays null unless a new feature model is requested. A step model or a download never
            // builds parameters here.
            DimensionValue dimVals = null;
            //只是为获取特征参数，如果是step模型，则不需要走MTB流程获取参数（即带模型下载，但不过MTB）
            if (MdConvert.ToInt32(isNew, 0) > 0 && createType == CreateType.Feature)//由网页新建才用本地MTB走
            {
                //使用MTB库获取特征参数
                dimVals = ModelHelper.BuildFeatureModel(configEntity, ref errMsg);
                // The errMsg filled by BuildFeatureModel is not shown; the user gets a fixed
                // message and the request ends.
                if (dimVals == null)
                {
                    //获取特征参数失败
                    MainUI.Invoke(new Action(() =>
                   {
                       MainUI.ShowInfo("未获取到有效的模型参数信息,无法生成模型,请重试.", BaseNanUI.InfoState.Error);
                   }));
                    return;
                }
            }

            //特征参数
            List<LectoItem> lstPs = new List<LectoItem>();
            // Parameters are copied as name/value pairs only when dimVals was built. Otherwise an
            // empty list is passed on.
            if (MdConvert.ToInt32(isNew, 0) > 0 && dimVals != null)//由网页新建才用本地MTB走
            {
                foreach (var ps in dimVals.Properties)
                {
                    lstPs.Add(new LectoItem() { Name = ps.Name, Value = ps.Value });
                }
            }

            //检查是否已经存在模型
            var existType = ModelExist.NewModel;
            if (MdConvert.ToInt32(isNew, 0) > 0)//是网页新建
            {
                // Only new requests ask the server about an existing model for this product and
                // the sku name after SpecChar.ReplaceSpecChar. Downloads keep NewModel.
                existType = ApiHelper.CheckModelExist(prodID, SpecChar.ReplaceSpecChar(skuName));//获取模型是否存在
                // A new feature request stops unless the result is NewFeature. A new step request
                // stops only on NewStep.
                if (existType != ModelExist.NewModel)//当前存在模型
                {
                    //特征创建提示
                    if (createType == CreateType.Feature && existType != ModelExist.NewFeature)
                    {
                        MainUI.Invoke(new Action(() =>
                        {
                            MainUI.ShowInfo("该产品无法生成模型,请稍后重试.", BaseNanUI.InfoState.Error);
                        }));
                        return;
                    }
                    else if (createType == CreateType.Step && existType == ModelExist.NewStep)//Step创建提示
                    {
                        MainUI.Invoke(new Action(() =>
                        {
                            MainUI.ShowInfo("该产品无法生成模型,请稍后重试.", BaseNanUI.InfoState.Error);
                        }));
                        return;
                    }
                }
            }

            // The ninth argument is true only for BothModel or NewModel, which always holds for
            // downloads. The seventh argument is true when comp is empty.
            ModelHelper.DownLoadModel(createType,
                        skuName,
                        prodID,
                        prodName,
                        compName,
                        lstPs,
                        string.IsNullOrEmpty(compName),
                        version,
                        existType == ModelExist.BothModel || existType == ModelExist.NewModel,
                        isNew,
                        0,
                        prodName,
                        skuId,
                        dimVals,
                        configEntity
                        );
        }
    }
}
