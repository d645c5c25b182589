namespace BaseControl
{
    /// <summary>
    /// 文字显示模式
    /// </summary>
    public enum TextShowModes
    {
        /// <summary>普通文字</summary>
        Ordinary,
        /// <summary>带光圈的文字</summary>
        Halo
    }
}
