/*
 * Builds a .lnk file by hand with BinaryWriter. Save sets flag bits according to which optional
 * strings are present, then writes a fixed header, a LinkInfo block holding the target path, and
 * the string section. Each optional string is written only when its flag bit is set, so the
 * properties must be filled in before Save is called.
 */
using System;
using System.IO;
using System.Text;

namespace UIHandler
{
    /// <summary>
    /// 快捷方式（.lnk，Shell Link 二进制格式）
    /// </summary>
    public class Shortcut
    {
        /// <summary>
        /// 目标程序的完整路径
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 启动参数
        /// </summary>
        public string Arguments { get; set; }

        /// <summary>
        /// 起始位置
        /// </summary>
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 写出快捷方式文件（所在文件夹不存在时先建立）
        /// </summary>
        public void Save(string lnkPath)
        {
            // 标志：HasLinkInfo 0x02、IsUnicode 0x80，其余字符串不为空时才写
            int flags = 0x02 | 0x80;
            // These tests use the same IsNullOrEmpty check as WriteString, so a set bit always
            // comes with a written string.
            if (!string.IsNullOrEmpty(Description)) flags |= 0x04;
            if (!string.IsNullOrEmpty(WorkingDirectory)) flags |= 0x10;
            if (!string.IsNullOrEmpty(Arguments)) flags |= 0x20;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(lnkPath));
            using (BinaryWriter w = new BinaryWriter(File.Create(lnkPath)))
            {
                // ShellLinkHeader
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(flags);
                w.Write(0x20);
                w.Write(new byte[24]);
                // A target that does not exist yet gets size 0.
                w.Write(File.Exists(Path) ? (int)new FileInfo(Path).Length : 0);
                w.Write(0);
                w.Write(1);
                w.Write(new byte[12]);
                // LinkInfo：VolumeID（本地固定磁盘）和 LocalBasePath
                byte[] basePath = Encoding.Default.GetBytes(Path + "\0");
                int volumeSize = 0x11;
                // Offsets count from the start of LinkInfo: the volume block starts at 0x1C and is
                // 0x11 bytes long, so the path starts at 0x2D.
                int pathOffset = 0x1C + volumeSize;
                // Total LinkInfo size. For "C:\a.exe" the path takes 9 bytes with its zero, giving
                // 0x2D + 9 + 1 = 55; the extra byte is the one written after basePath.
                w.Write(pathOffset + basePath.Length + 1);
                w.Write(0x1C);
                w.Write(1);
                w.Write(0x1C);
                w.Write(pathOffset);
                w.Write(0);
                // Points at the single byte written right after the path.
                w.Write(pathOffset + basePath.Length);
                w.Write(volumeSize);
                w.Write(3);
                w.Write(0);
                w.Write(0x10);
                w.Write((byte)0);
                w.Write(basePath);
                w.Write((byte)0);
                // StringData：名称、起始位置、参数
                WriteString(w, Description);
                WriteString(w, WorkingDirectory);
                WriteString(w, Arguments);
                // Four zero bytes end the file.
                w.Write(0);
            }
        }

        private static void WriteString(BinaryWriter w, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // The length counts UTF-16 code units, which matches the two bytes per unit that
                // Encoding.Unicode writes.
                w.Write((ushort)text.Length);
                w.Write(Encoding.Unicode.GetBytes(text));
            }
        }
    }
}
