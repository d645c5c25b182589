namespace BaseControl
{
    /// <summary>
    /// 渐变方向：取值同 LinearGradientMode（绘制时转换成它），另加 None 表示纯色填充
    /// </summary>
    public enum GradientMode
    {
        /// <summary>不渐变</summary>
        None = -1,
        /// <summary>从左到右</summary>
        Horizontal = 0,
        /// <summary>从上到下</summary>
        Vertical = 1,
        /// <summary>从左上到右下</summary>
        ForwardDiagonal = 2,
        /// <summary>从右上到左下</summary>
        BackwardDiagonal = 3
    }
}
