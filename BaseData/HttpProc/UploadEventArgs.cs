namespace BaseData.HttpProc
{
    /// <summary>
    /// 上传进度参数
    /// </summary>
    public struct UploadEventArgs
    {
        /// <summary>
        /// 请求体总字节数
        /// </summary>
        public long totalBytes;

        /// <summary>
        /// 已发送字节数
        /// </summary>
        public long bytesSent;

        /// <summary>
        /// 发送进度 0..1
        /// </summary>
        public double sendProgress;
    }
}
