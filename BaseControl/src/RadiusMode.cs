using System;

namespace BaseControl
{
    /// <summary>
    /// 圆角位置：每个角一位，可用 | 组合
    /// </summary>
    [Flags]
    public enum RadiusMode
    {
        /// <summary>无圆角</summary>
        None = 0,
        /// <summary>左上</summary>
        TopLeft = 1,
        /// <summary>右上</summary>
        TopRight = 2,
        /// <summary>左下</summary>
        BottomLeft = 4,
        /// <summary>右下</summary>
        BottomRight = 8
    }
}
