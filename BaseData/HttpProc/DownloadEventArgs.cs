namespace BaseData.HttpProc
{
    /// <summary>
    /// 下载进度参数
    /// </summary>
    public struct DownloadEventArgs
    {
        /// <summary>
        /// 总字节数（Content-Length，未知时为 -1）
        /// </summary>
        public long totalBytes;

        /// <summary>
        /// 已接收字节数
        /// </summary>
        public long bytesReceived;

        /// <summary>
        /// 接收进度 0..1（总数未知时为 0）
        /// </summary>
        public double ReceiveProgress;

        /// <summary>
        /// 接收速度（字节/秒）
        /// </summary>
        public double receiveSpeed;
    }
}
