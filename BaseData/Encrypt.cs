/*
 * Reversibly scrambles locally stored text. Encode and Decode run the same XOR pass over the
 * bytes, so applying it twice restores the original, and base64 carries the binary result as text.
 */
using System;
using System.Text;

namespace BaseData
{
    /// <summary>
    /// 本地保存的敏感文本（如记住的密码）的可逆编码
    /// </summary>
    public static class Encrypt
    {
        /// <summary>
        /// 编码：UTF-8 字节逐位与随位置变化的值异或，再转 base64；null 时为 ""
        /// </summary>
        public static string Encode(string text)
        {
            return Convert.ToBase64String(Mix(Encoding.UTF8.GetBytes(text ?? "")));
        }

        /// <summary>
        /// 解码 Encode 的结果；null 时为 ""
        /// </summary>
        public static string Decode(string text)
        {
            return Encoding.UTF8.GetString(Mix(Convert.FromBase64String(text ?? "")));
        }

        private static byte[] Mix(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                // The (byte) cast keeps only the low 8 bits, so the key sequence repeats every 256
                // positions. The array passed in is changed in place.
                bytes[i] ^= (byte)(0x6D + i * 13);
            }
            return bytes;
        }
    }
}
