namespace BaseControl
{
    /// <summary>
    /// 控件状态：分层控件按此状态绘制
    /// </summary>
    public enum ControlStates
    {
        /// <summary>正常</summary>
        Normal,
        /// <summary>鼠标移入</summary>
        Hover,
        /// <summary>鼠标按下</summary>
        Pressed,
        /// <summary>获得焦点</summary>
        Focused
    }
}
