/*
 * Registers the "md" URL protocol under HKEY_CLASSES_ROOT so that links of that scheme start
 * evtafen.exe from the tool's own folder, with the link passed as an argument. Main acts only when
 * the first argument is "mdreg". An administrator runs the repair at once; anyone else gets a
 * relaunch of the same executable with the same argument, elevated through "runas", and the
 * current process exits. Exceptions on the UI thread or in the app domain are shown as error
 * message boxes.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using System.Security.Principal;
using System.Diagnostics;
using System.IO;

namespace RepairMdReg
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] Args)
        {
            // Set before any window exists so UI-thread exceptions reach
            // Application_ThreadException instead of the default dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            // Length is checked first so Args[0] is never read from an empty array; any other
            // start just exits.
            if (Args.Length != 0 && Args[0] == "mdreg")
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                // Only an administrator reaches the registry writes; otherwise the tool asks for
                // elevation and relaunches itself.
                if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    MainRepairTool.RepairRegister();
                    Application.Exit();
                }
                else
                {
                    try
                    {
                        ProcessStartInfo psi = new ProcessStartInfo();
                        // The tool's own full path, so the elevated copy is found wherever it was
                        // started from.
                        psi.FileName = Application.ExecutablePath;
                        psi.Arguments = "mdreg";
                        // "runas" asks Windows for elevation; if the user declines, Process.Start
                        // throws, the empty catch swallows it and the tool simply exits.
                        psi.Verb = "runas";
                        Process.Start(psi);
                    }
                    catch (Exception) {}
                    finally
                    {
                        // Runs whether or not the relaunch started, so this unelevated copy never
                        // lingers.
                        Application.Exit();
                    }
                }
            }
            else
            {
                Application.Exit();
            }
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Exception ex=e.Exception;
            if (ex != null)
            {
                MessageBox.Show(ex.Message, "启明设计宝注册表修复工具", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object; anything that is not an Exception gives null and
            // shows no box.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                MessageBox.Show(ex.Message, "启明设计宝注册表修复工具", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public static class MainRepairTool
        {
            static bool UseParam = true;
            static string RegName = "md";
            /// <summary>
            /// The tool's own folder, where the launcher sits beside it.
            /// </summary>
            static string Path = Application.StartupPath;
            /// <summary>
            /// Static initializers run in textual order, so Path must stay above this line; if it
            /// came later, Path would still be null here and the result would be just
            /// "\\evtafen.exe".
            /// </summary>
            static string EvtafenPath = Path + "\\evtafen.exe";

            public static void RepairRegister()
            {
                // The open handle is closed and replaced by the next line's key; only CreateSubKey's
                // result is used, and it opens the key when it already exists.
                RegistryKey EvtafenClass = Registry.ClassesRoot.OpenSubKey(RegName, true);
                EvtafenClass?.Close();
                EvtafenClass = Registry.ClassesRoot.CreateSubKey(RegName);
                // An empty "URL Protocol" value is what marks this key as a URL scheme handler.
                EvtafenClass.SetValue("URL Protocol", "", RegistryValueKind.String);
                RegistryKey Shell = EvtafenClass.CreateSubKey("shell");
                RegistryKey open = Shell.CreateSubKey("open");
                RegistryKey command = open.CreateSubKey("command");
                // Quoting the path keeps folders with spaces intact, e.g. "C:\My Tools\evtafen.exe"
                // "%1".
                string val = "\"" + EvtafenPath + "\"";
                // With UseParam true, "%1" receives the whole invoked link, e.g. md:something.
                if (UseParam) val += " \"%1\"";
                // The empty name sets the key's default value, the command line the shell runs.
                command.SetValue("", val);
                command.Close();
                open.Close();
                Shell.Close();
                EvtafenClass.Close();
                MessageBox.Show("注册表修复成功！", "启明设计宝注册表修复工具", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
