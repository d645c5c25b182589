using System;
using Microsoft.Win32;

namespace BaseData.Utility
{
    /// <summary>
    /// Checks the md: URL protocol entry.
    /// </summary>
    public static class CheckReg
    {
        /// <summary>
        /// True when HKCR\md is a URL protocol whose shell\open\command starts this folder's
        /// evtafen.exe with the link, as RepairMdReg.exe writes it.
        /// </summary>
        public static bool IsCheckRegFull()
        {
            using (RegistryKey md = Registry.ClassesRoot.OpenSubKey("md"))
            using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(@"md\shell\open\command"))
            {
                if (md == null || command == null || md.GetValue("URL Protocol") == null)
                {
                    return false;
                }
                string expected = "\"" + AppUtility.StartupPath + "evtafen.exe\" \"%1\"";
                string value = Convert.ToString(command.GetValue(""));
                return string.Equals(value.Replace('/', '\\'), expected.Replace('/', '\\'), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
