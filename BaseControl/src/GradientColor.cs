/*
 * Holds a gradient fill setting, a mode and its two end colors, as one settable object that the
 * property grid shows expanded through ExpandableObjectConverter.
 */
using System.Drawing;
using System.ComponentModel;

namespace BaseControl
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public sealed class GradientColor
    {
        /// <summary>
        /// Leaves all three properties at their defaults, so both colors start as Color.Empty.
        /// </summary>
        public GradientColor()
        {

        }
        public GradientColor(GradientMode mode, Color fromColor, Color toColor)
        {
            GradientMode = mode;
            FromColor = fromColor;
            ToColor = toColor;
        }

        [Browsable(true)]
        public GradientMode GradientMode
        {
            get;set;
        }
        [Browsable(true)]
        public Color FromColor
        {
            get;set;
        }
        [Browsable(true)]
        public Color ToColor
        {
            get;set;
        }
    }
}
