using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// RepairMdReg.exe: "mdreg" writes the md: URL protocol entry; any other start writes nothing.
    /// </summary>
    public class RepairMdRegTests
    {
        static void RunMain(params string[] args)
        {
            MethodInfo main = typeof(RepairMdReg.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            main.Invoke(null, new object[] { args });
        }

        [Fact]
        public void MdregWritesTheProtocolKeyAndOtherStartsWriteNothing()
        {
            Registry.ClassesRoot.DeleteSubKeyTree("md", false);
            RunMain();
            RunMain("other");
            Assert.Null(Registry.ClassesRoot.OpenSubKey("md"));

            // The success message box is answered by a timer running inside its own modal loop.
            Timer closer = new Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    f.Close();
                    closer.Stop();
                    break;
                }
            };
            closer.Start();
            RunMain("mdreg");
            closer.Dispose();

            RegistryKey md = Registry.ClassesRoot.OpenSubKey("md");
            Assert.Equal("", md.GetValue("URL Protocol"));
            string expected = "\"" + Directory.GetCurrentDirectory() + "\\evtafen.exe\" \"%1\"";
            Assert.Equal(expected, Registry.ClassesRoot.OpenSubKey(@"md\shell\open\command").GetValue(""));
        }
    }
}
