using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// RepairMdReg.exe, run as its own process (its Application.Exit would close every window of
    /// the test run): "mdreg" writes the md: URL protocol entry; any other start writes nothing.
    /// </summary>
    public class RepairMdRegTests
    {
        static Process Start(string args)
        {
            string dir = Path.GetDirectoryName(typeof(RepairMdReg.Program).Assembly.Location);
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "RepairMdReg.exe") + "\" " + args)
            {
                UseShellExecute = false,
                // Started from another folder, as by a shortcut: the entry still names the launcher beside the tool.
                WorkingDirectory = Path.GetTempPath()
            };
            return Process.Start(info);
        }

        [Fact]
        public void MdregWritesTheProtocolKeyAndOtherStartsWriteNothing()
        {
            Registry.ClassesRoot.DeleteSubKeyTree("md", false);
            foreach (string args in new[] { "", "other" })
            {
                Assert.True(Start(args).WaitForExit(30000));
            }
            Assert.Null(Registry.ClassesRoot.OpenSubKey("md"));

            // The success message box stays up; the value is read once Mono's registry has saved it
            // (each key is closed, so the next read comes from the saved file).
            Process repair = Start("mdreg");
            object command = null;
            for (int i = 0; i < 150 && command == null; i++)
            {
                Thread.Sleep(100);
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"md\shell\open\command"))
                {
                    command = key?.GetValue("");
                }
            }
            repair.Kill();
            string dir = Path.GetDirectoryName(typeof(RepairMdReg.Program).Assembly.Location);
            Assert.Equal("\"" + dir + "\\evtafen.exe\" \"%1\"", command);
            Assert.Equal("", Registry.ClassesRoot.OpenSubKey("md").GetValue("URL Protocol"));
        }
    }
}
