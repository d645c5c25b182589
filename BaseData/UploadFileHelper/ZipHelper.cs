/*
 * Builds a zip archive from a mixed list of file and folder paths. Each top-level entry is named
 * after the last path segment, and AddDir walks folders recursively, writing a directory entry
 * before its subfolders and files. Any exception, including a missing path, makes the method
 * return false, which can leave a partly written zip behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace BaseData.UploadFileHelper
{
    /// <summary>
    /// 压缩上传文件
    /// </summary>
    public class ZipHelper
    {
        /// <summary>
        /// 把多个文件和文件夹（连同其内容）压缩到 zipPath 的根下；失败返回 false
        /// </summary>
        public bool ZipManyFilesDictorys(List<string> filesAndDirs, string zipPath)
        {
            try
            {
                using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipPath)))
                {
                    foreach (string item in filesAndDirs)
                    {
                        // Trimming first makes "C:\data\" yield "data" instead of an empty name.
                        string name = Path.GetFileName(item.TrimEnd('\\', '/'));
                        if (Directory.Exists(item))
                        {
                            AddDir(zip, item, name + "/");
                        }
                        else
                        {
                            AddFile(zip, item, name);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void AddDir(ZipOutputStream zip, string dir, string entryName)
        {
            // An entry name ending in "/" marks a directory, so empty folders are kept;
            // IsUnicodeText stores names as UTF-8, keeping non-ASCII names intact.
            zip.PutNextEntry(new ZipEntry(entryName) { IsUnicodeText = true });
            foreach (string sub in Directory.GetDirectories(dir))
            {
                AddDir(zip, sub, entryName + Path.GetFileName(sub) + "/");
            }
            foreach (string file in Directory.GetFiles(dir))
            {
                AddFile(zip, file, entryName + Path.GetFileName(file));
            }
        }

        private static void AddFile(ZipOutputStream zip, string file, string entryName)
        {
            // The entry carries the file's last modification time, which is restored on
            // extraction.
            zip.PutNextEntry(new ZipEntry(entryName) { IsUnicodeText = true, DateTime = File.GetLastWriteTime(file) });
            using (FileStream fs = File.OpenRead(file))
            {
                fs.CopyTo(zip);
            }
        }
    }
}
