using Chromium.Remote;

namespace BaseData
{
    /// <summary>
    /// Reads values the pages pass in.
    /// </summary>
    public static class NanUIHelper
    {
        /// <summary>
        /// The value as bool, int, uint, double or string; null for null, undefined, objects,
        /// arrays and functions.
        /// </summary>
        public static object GetValue(CfrV8Value value)
        {
            if (value == null || value.IsUndefined || value.IsNull)
            {
                return null;
            }
            if (value.IsBool)
            {
                return value.BoolValue;
            }
            if (value.IsInt)
            {
                return value.IntValue;
            }
            if (value.IsUint)
            {
                return value.UintValue;
            }
            if (value.IsDouble)
            {
                return value.DoubleValue;
            }
            return value.IsString ? value.StringValue : null;
        }
    }
}
