namespace BaseData.HttpProc
{
    /// <summary>
    /// 下载进度事件
    /// </summary>
    public delegate void WebClientDownloadEvent(object sender, DownloadEventArgs e);
}
