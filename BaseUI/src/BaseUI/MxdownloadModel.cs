/*
 * Holds the state of one model download and drive. ModelDriveHelper fills it and passes it to
 * GlobalDelegate.ShowModelProgress for display. Progress is a 0–100 double. IsDownNormal and
 * IsDriverNormal start true and are cleared on failures. IsComplete is set after a successful
 * drive or a failed download.
 */
using System;
using System.Windows.Forms;
using BaseControl;
using BaseData;
using BaseUI.Forms;
using NetDimension.NanUI;
using NetDimension.NanUI.JSBridge;
using CADSecDev;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;

namespace BaseUI
{
	/// <summary>
	/// 模型下载模型
	/// </summary>
	public class MxDownloadModel
	{
		public string ProdId { get; set; }
		public string MainFile { get; set; }
		public string Speed { get; set; } = "";
		public string ProdName { get; set; }
		public CreateType CreateType { get; set; }
		public string SkuName { get; set; }
		public string SkuID { get; set; }
		/// <summary>
		/// 是否已经下载过
		/// </summary>
		public bool IsNeedDown { get; set; }
		public string OpDesc { get; set; }
		public double Progress { get; set; } = 0;

		public bool IsComplete { get; set; } = false;

		public bool IsDriverNormal { get; set; } = true;

		public bool IsDownNormal { get; set; } = true;

		public DimensionValue DimenValue { get; set; }

		/// <summary>
		/// Used with ProdId to find the cached feature package and to open a PastModelPack.
		/// </summary>
		public string mxVer { get; set; }

		public string TotalSize { get; set; } = "0KB";

		public string LastTime { get; set; } = "00:00:00";

		/// <summary>
		/// 是否等待服务器返回
		/// </summary>
		public bool IsWaitServerMsg { get; set; } = false;

		/// <summary>
		/// 最终保存位置
		/// </summary>
		public string SaveFileName { get; set; }

		/// <summary>
		/// Together with CreateType, decides whether StartDriveModel waits for the server or goes
		/// straight to download.
		/// </summary>
		public bool IsHasStep { get; set; }

		/// <summary>
		/// A string flag: "0" selects the package URLs and PastModelPack formats, and any other
		/// value selects the API URLs and the zip format.
		/// </summary>
		public string IsNew { get; set; }

		/// <summary>
		/// 零件规格对应的GUID
		/// </summary>
		public string GUID { get; set; }
		/// <summary>
		/// 企业id
		/// </summary>
		public int CompId { get; set; }

		public Dictionary<string, string> OldModelProperty { get; set; }
	}
}
