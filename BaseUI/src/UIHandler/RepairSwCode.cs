namespace UIHandler
{
    /// <summary>
    /// SolidWorks 修复程序（RepairSw.exe mdsw）的退出码
    /// </summary>
    public enum RepairSwCode
    {
        /// <summary>
        /// 修复成功
        /// </summary>
        Success = 0,
        /// <summary>
        /// SolidWorks 未打开
        /// </summary>
        SwRun = 1,
        /// <summary>
        /// 未找到 sldworks.tlb
        /// </summary>
        DllNotFind = 2,
        /// <summary>
        /// 未找到修复程序
        /// </summary>
        RepairNotFind = 3,
        /// <summary>
        /// 修复异常
        /// </summary>
        Exception = 4
    }
}
