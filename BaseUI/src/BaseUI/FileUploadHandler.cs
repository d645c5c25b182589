using System;
using System.Collections;
using System.Collections.Generic;
using BaseData;
using NetDimension.NanUI;
using Newtonsoft.Json;
using BaseData.HttpProc;
using System.IO;

namespace BaseUI
{
	/// <summary>
	/// 文件上传的助手类
	/// </summary>
	public class FileUploadHandler
	{
		/// <summary>
		/// 文件上传的接口
		/// </summary>
		public static string ChatFile = "http://api50.partscloud.example/api/v1/File/UploadFile";

		/// <summary>
		/// 模型视频等文件
		/// </summary>
        public static string CloudFile = "";

		/// <summary>
		/// 正在上传的文件有哪些
		/// </summary>
		public static List<FileUploadModel> listFileModel = new List<FileUploadModel>();

		/// <summary>
		/// 上传文件
		/// </summary>
		public static void UploadFile(FileUploadModel fileModel)
		{
			try
			{
                WebClient client = WebAPI.GetClient(600*1000,true);

				// A second upload with the same TransGuid replaces the stored client, so
				// CancelUpload can only cancel the newest one.
				if(dicClient.ContainsKey(fileModel.TransGuid))
				{
					dicClient[fileModel.TransGuid] = client;
				}
				else
				{
					dicClient.Add(fileModel.TransGuid, client);
				}

				client.UploadProgressChanged += (s, e) =>
				{
                    // Progress holds at 99 once all bytes are sent and reaches 100 only after the
                    // server answers with State "1".
                    if(e.totalBytes == e.bytesSent)
                    {
                        fileModel.Progress= 99;
                    }else
                    {
                        fileModel.Progress = (int)(e.sendProgress * 100);
                    }
					NoticeWeb(fileModel);
				};
				string res = client.UploadFile(fileModel.ServerUrl, "file1=" + fileModel.FilePath);

				// CancelUpload removed the entry while the upload ran, so the result is not
				// reported to the page.
				if(!dicClient.ContainsKey(fileModel.TransGuid))
				{//主动取消了，不做通知处理
					return;
				}

				JsonObj resJson = JsonObj.Parse(res);
				if (resJson.Get("State") == "1")
				{
					fileModel.Progress = 100;
					NoticeWeb(fileModel);
					//上传成功
					ArrayList al = resJson.GetArrayList("Data");
					// Only the first element of Data is used. An empty array throws and is
					// reported through the general catch with the exception message.
					fileModel.Data = al[0];
					Dictionary<string, object> dic = al[0] as Dictionary<string, object>;
					fileModel.FileGuid = dic["FilePath"].ToString();
					//记录
					FileRecord.AddRecord(new FileRecordModel
					{
						FileGuid = fileModel.FileGuid,
						FilePath = fileModel.FilePath
					});
				}
				else
				{
					// The server's own message is preferred, with a generic failure text
					// otherwise.
					if(!string.IsNullOrWhiteSpace(resJson.Get("ErrorMessage")))
					{
						fileModel.UploadDesc = resJson.Get("ErrorMessage");
					}
					else
					{
						fileModel.UploadDesc = "文件传输失败!";
					}
				}
                // Every path ends with IsComplete true and one final notice, on success or
                // failure.
                fileModel.IsComplete = true;
                NoticeWeb(fileModel);

            }
            catch (IOException)
            {
                // An IOException is reported as the file being held by another program.
                fileModel.IsComplete = true;
                fileModel.UploadDesc = "文件正被其它程序占用，请关闭后再发送.";
                NoticeWeb(fileModel);
            }
            catch (Exception e)
			{
				fileModel.IsComplete = true;
				fileModel.UploadDesc = e.Message;
                NoticeWeb(fileModel);
            }
            finally
			{
				//清除
				CancelUpload(fileModel.TransGuid);
			}
		}



		/// <summary>
		/// Calls the page function named by CallBack with the whole model as JSON, as in
		/// name({...}).
		/// </summary>
		private static void NoticeWeb(FileUploadModel fileModel)
		{
            (SingleForm.MainFrom as Formium).ExecuteJavascript($"{fileModel.CallBack}({JsonConvert.SerializeObject(fileModel)})");
		}

		private static Dictionary<string, WebClient> dicClient = new Dictionary<string, WebClient>();

		/// <summary>
		/// 取消上传
		/// </summary>
		/// <param name="transGuid"></param>
		public static void CancelUpload(string transGuid)
		{
			// Does nothing for an unknown TransGuid, so it is a no-op when the finally block runs
			// after a cancellation.
			if (dicClient.ContainsKey(transGuid))
			{
				listFileModel.RemoveAll(x => x.TransGuid == transGuid);
				// The entry goes before the cancel, so the returning upload sees it gone and stays quiet.
				WebClient client = dicClient[transGuid];
				dicClient.Remove(transGuid);
				client.Cancel();
			}
		}
	}

	/// <summary>
	/// 文件上传的模型
	/// </summary>
	public class FileUploadModel
	{
		/// <summary>
		/// 上传に対する説明
		/// </summary>
		public string UploadDesc { get; set; } = "正在上传";

		/// <summary>
		/// 接收人Id
		/// </summary>
		public string ReceiveId { get; set; }

		/// <summary>
		/// 传输Id
		/// </summary>
		public string TransGuid { get; set; }

		/// <summary>
		/// 文件大小
		/// </summary>
		public string FileSize { get; set; }

		/// <summary>
		/// 上传进度
		/// </summary>
		public int Progress { get; set; }

		/// <summary>
		/// 速度
		/// </summary>
		public string Speed { get; set; }

		/// <summary>
		/// 是否完成
		/// </summary>
		public bool IsComplete { get; set; }

		/// <summary>
		/// 文件名
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// 服务器完整路径
		/// </summary>
		public string FilePath { get; set; }

		/// <summary>
		/// 文件ID
		/// </summary>
		public string FileGuid { get; set; }

		/// <summary>
		/// 上传服务器的地址
		/// </summary>
		public string ServerUrl { get; set; }

		/// <summary>
		/// 完成调用的JS
		/// </summary>
		public string CallBack { get; set; }

		/// <summary>
		/// 服务端返回数据
		/// </summary>
		public Object Data { get; set; }
	}
}
