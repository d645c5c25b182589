using System.Diagnostics;
using System.IO;

namespace BaseData.Utility
{
    /// <summary>
    /// Repairs the md: URL protocol entry.
    /// </summary>
    public static class RepairReg
    {
        /// <summary>
        /// Starts RepairMdReg.exe mdreg from the start-up folder (it asks for elevation and
        /// writes the entry); false when the tool is missing.
        /// </summary>
        public static bool UrlProtocolReg()
        {
            string tool = AppUtility.StartupPath + "RepairMdReg.exe";
            if (!File.Exists(tool))
            {
                return false;
            }
            Process.Start(new ProcessStartInfo(tool, "mdreg") { WorkingDirectory = AppUtility.StartupPath });
            return true;
        }
    }
}
