/*
 * Sanitises text for use as a file name by mapping each forbidden character to "_" one for one, so
 * the length never changes.
 */
namespace BaseData
{
    /// <summary>
    /// 特殊字符处理
    /// </summary>
    public static class SpecChar
    {
        /// <summary>
        /// 把文件名中不允许的字符（\ / : * ? " &lt; &gt; | 及控制字符）换成 "_"
        /// </summary>
        public static string ReplaceSpecChar(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // Characters below space are the control characters 0–31; for example "a:b?.txt"
                // becomes "a_b_.txt".
                if (chars[i] < ' ' || "\\/:*?\"<>|".IndexOf(chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }
    }
}
