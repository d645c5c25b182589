namespace BaseData.HttpProc
{
    /// <summary>
    /// 上传进度事件
    /// </summary>
    public delegate void WebClientUploadEvent(object sender, UploadEventArgs e);
}
