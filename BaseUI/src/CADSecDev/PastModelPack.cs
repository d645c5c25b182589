/*
 * Reads the old encrypted model package. The constructor opens the product package once, parses
 * its pack.json index into memory and closes the zip, and later SKU lookups answer from that
 * cached index. WriteFiles reopens the zip to copy out the model files and records where the main
 * model landed, which GetMainFile then reports. GetProCompress turns a SKU's Base64 table into a
 * DataTable through Decode and DeserializeDataTable. Decryption is static and works on a
 * single-SKU package, which has no index.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using BaseData;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CADSecDev
{
    /// <summary>
    /// 老版模型包(.md)：以 PackPassword 加密的 zip。
    /// 整个产品的包：模型文件,加上 pack.json
    /// {"MainFile":"主模型文件名","Skus":{"规格":{"Info":["装配表","特征表(可无)"],"Compress":"压缩表"}}},
    /// 表为 JSON 行数组(每行 {"Name":..,"Value":..})的 UTF-8 文本再 Base64 编码。
    /// 单个规格的包：只有该规格的模型文件。
    /// </summary>
    public class PastModelPack
    {
        /// <summary>
        /// 包的密码
        /// </summary>
        public const string PackPassword = "MD_PACK_PASSWORD";

        /// <summary>
        /// Entry that holds the index; WriteFiles skips it so only model files are written.
        /// </summary>
        private const string IndexName = "pack.json";

        private readonly string packFile;
        /// <summary>
        /// Filled once by the constructor; every SKU lookup reads it and never the zip.
        /// </summary>
        private readonly JObject index;
        /// <summary>
        /// Stays empty until WriteFiles writes the entry named by MainFile.
        /// </summary>
        private string mainFile = "";

        /// <summary>
        /// 读取已下载到该产品版本模型目录的整个产品的包(mx.mdprt)
        /// </summary>
        public PastModelPack(string prodId, string mxVer)
        {
            // The directory text is joined to the file name by plain concatenation, with no
            // separator added.
            packFile = DirManage.Instance.GetSwZipDir(prodId, mxVer) + "mx.mdprt";
            using (ZipFile zf = Open(packFile))
            using (StreamReader reader = new StreamReader(zf.GetInputStream(zf.GetEntry(IndexName)), Encoding.UTF8))
            {
                index = JObject.Parse(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// WriteFiles 写出的主模型文件
        /// </summary>
        public string GetMainFile
        {
            get { return mainFile; }
        }

        /// <summary>
        /// 把包里的模型文件写到 dir；主模型文件改名为 baseName 加原扩展名,其余文件名不变(装配体按名引用)
        /// </summary>
        public void WriteFiles(string dir, string baseName)
        {
            // When the index has no MainFile this is null, no entry matches, and every file keeps
            // its own name.
            string main = (string)index["MainFile"];
            using (ZipFile zf = Open(packFile))
            {
                foreach (ZipEntry entry in zf)
                {
                    // Directory entries and the index itself are not written out.
                    if (!entry.IsFile || entry.Name == IndexName)
                        continue;
                    bool isMain = entry.Name == main;
                    // Only the main file is renamed. With MainFile "asm/top.SLDASM" and baseName
                    // "P1" it becomes dir\P1.SLDASM, while "asm/part.SLDPRT" becomes
                    // dir\part.SLDPRT because folders inside the zip are dropped. Two entries with
                    // the same file name in different folders therefore land on one path, and the
                    // later one wins because File.Create overwrites.
                    string path = Path.Combine(dir, isMain ? baseName + Path.GetExtension(main) : Path.GetFileName(entry.Name));
                    using (Stream input = zf.GetInputStream(entry))
                    using (FileStream output = File.Create(path))
                    {
                        input.CopyTo(output);
                    }
                    // Recorded after the copy, so GetMainFile only names a file that was fully
                    // written.
                    if (isMain)
                        mainFile = path;
                }
            }
        }

        /// <summary>
        /// 解开单个规格的包到 outDir
        /// </summary>
        public static void Decryption(string encFile, string outDir)
        {
            FastZip fz = new FastZip();
            fz.Password = PackPassword;
            fz.ExtractZip(encFile, outDir, "");
        }

        /// <summary>
        /// 规格的编码表：[0] 装配表,[1] 特征表(可无)；包里没有该规格时为 null
        /// </summary>
        public List<string> GetSkuInfo(string sku)
        {
            // The null-conditional chain gives null when Skus, the SKU or its Info is missing, so
            // an unknown SKU returns null instead of throwing.
            JToken info = index["Skus"]?[sku]?["Info"];
            return info == null ? null : info.ToObject<List<string>>();
        }

        /// <summary>
        /// 规格的压缩表；没有时为 null
        /// </summary>
        public DataTable GetProCompress(string sku)
        {
            // The explicit string cast yields null for a missing token, which sends an unknown SKU
            // to the null result.
            string compress = (string)index["Skus"]?[sku]?["Compress"];
            return compress == null ? null : DeserializeDataTable(Decode(compress));
        }

        /// <summary>
        /// 编码表转回 JSON 文本
        /// </summary>
        public string Decode(string text)
        {
            // Throws FormatException when the text is not valid Base64.
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }

        /// <summary>
        /// JSON 行数组转 DataTable
        /// </summary>
        public static DataTable DeserializeDataTable(string json)
        {
            // Expects a JSON array of row objects; Json.NET builds the columns from the rows'
            // properties, so {"Name":..,"Value":..} rows give a Name and a Value column.
            return JsonConvert.DeserializeObject<DataTable>(json);
        }

        private static ZipFile Open(string file)
        {
            ZipFile zf = new ZipFile(file);
            // Set before any entry is read so encrypted entries can be opened; the caller owns and
            // disposes the returned ZipFile.
            zf.Password = PackPassword;
            return zf;
        }
    }
}
