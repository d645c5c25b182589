/*
 * Tolerant conversions that return a caller-given default instead of throwing, plus file-size
 * helpers. FileSize values double as exponents of 1024, so every size calculation uses
 * Math.Pow(1024, (int)unit).
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace BaseData
{
    /// <summary>
    /// 安全转换（空值或无效值时返回默认值）与文件大小
    /// </summary>
    public static class MdConvert
    {
        /// <summary>
        /// 文件大小单位
        /// </summary>
        public enum FileSize
        {
            /// <summary>
            /// 千字节
            /// </summary>
            KB = 1,

            /// <summary>
            /// 兆字节
            /// </summary>
            MB = 2,

            /// <summary>
            /// 吉字节
            /// </summary>
            GB = 3
        }

        /// <summary>
        /// 转 int，默认 0
        /// </summary>
        public static int ToInt32(object v)
        {
            // Calls the extension overload with 0 as the default.
            return ToInt32(v, 0);
        }

        /// <summary>
        /// 转 int，失败时为 def
        /// </summary>
        public static int ToInt32(this object v, int def)
        {
            try
            {
                // Convert.ToInt32 rounds a double to the nearest even number (2.5 gives 2, 3.5
                // gives 4). The string "2.5", DBNull and out-of-range values throw and fall back
                // to def.
                return v == null ? def : Convert.ToInt32(v, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return def;
            }
        }

        /// <summary>
        /// 转 long，失败时为 def
        /// </summary>
        public static long ToInt64(object v, long def)
        {
            try
            {
                // Text that is not an integer, or a value outside the long range, throws and
                // returns def.
                return v == null ? def : Convert.ToInt64(v, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return def;
            }
        }

        /// <summary>
        /// 转 double，失败时为 def
        /// </summary>
        public static double ToDouble(object v, double def)
        {
            try
            {
                // Text is parsed with invariant culture, so "1,5" fails here and returns def
                // rather than 1.5.
                return v == null ? def : Convert.ToDouble(v, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return def;
            }
        }

        /// <summary>
        /// 转文本，默认 ""
        /// </summary>
        public static string ToString(object v)
        {
            return ToString(v, "");
        }

        /// <summary>
        /// 转文本，null 时为 def
        /// </summary>
        public static string ToString(this object v, string def)
        {
            // DBNull gets the default just like null; every other value is formatted with
            // invariant culture.
            return v == null || v is DBNull ? def : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 可读的大小，如 "512KB"、"1MB"、"1.5GB"
        /// </summary>
        public static string FormatFileLength(long bytes)
        {
            // Anything below 1 MB is shown in KB, for example 1536 bytes becomes 1536/1024 =
            // "1.5KB" and 100 bytes becomes "0.1KB". The enum's name supplies the suffix.
            FileSize unit = bytes >= 1L << 30 ? FileSize.GB : bytes >= 1L << 20 ? FileSize.MB : FileSize.KB;
            return Math.Round(bytes / Math.Pow(1024, (int)unit), 2).ToString(CultureInfo.InvariantCulture) + unit;
        }

        /// <summary>
        /// 文件大小，按 unit 计
        /// </summary>
        public static double ToFormatLength(string path, FileSize unit)
        {
            // FileInfo.Length throws FileNotFoundException for a path that does not exist.
            return Math.Round(new FileInfo(path).Length / Math.Pow(1024, (int)unit), 2);
        }

        /// <summary>
        /// 文件是否大于 size 个 unit
        /// </summary>
        public static bool IsTooLarge(string path, int size, FileSize unit)
        {
            // The limit is computed in double, so size times 1024^3 cannot overflow int.
            return new FileInfo(path).Length > size * Math.Pow(1024, (int)unit);
        }

        /// <summary>
        /// 图片转 PNG 的 base64 文本；null 时为 ""
        /// </summary>
        public static string ImageToBase64(Image image)
        {
            if (image == null)
            {
                return "";
            }
            using (MemoryStream ms = new MemoryStream())
            {
                // Always saved as PNG, whatever the source format was.
                image.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
