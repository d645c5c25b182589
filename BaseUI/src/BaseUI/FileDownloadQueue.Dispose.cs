/*
 * Lets the nested DownLoadFile of FileDownloadQueue release its timer through Dispose.
 */
namespace BaseUI
{
    public partial class FileDownloadQueue
    {
        internal partial class DownLoadFile
        {
            /// <summary>
            /// 下载结束后释放进度定时器
            /// </summary>
            public void Dispose()
            {
                timer.Dispose();
            }
        }
    }
}
