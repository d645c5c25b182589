using System.IO;

namespace BaseData
{
    /// <summary>
    /// Extension forms of JSON and file-size helpers.
    /// </summary>
    public static class ObjExtension
    {
        /// <summary>
        /// The object as JSON, as JsonObj.Obj2Json writes it.
        /// </summary>
        public static string Obj2Json<T>(this T obj)
        {
            return JsonObj.Obj2Json<T>(obj);
        }

        /// <summary>
        /// The file's size as text, e.g. "1MB".
        /// </summary>
        public static string GetFileSize(this string path)
        {
            return MdConvert.FormatFileLength(new FileInfo(path).Length);
        }
    }
}
