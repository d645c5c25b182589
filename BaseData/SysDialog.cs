using System.Windows.Forms;

namespace BaseData
{
    /// <summary>
    /// The system's folder and file dialogs; each returns "" when cancelled.
    /// </summary>
    public static class SysDialog
    {
        /// <summary>
        /// Chooses a folder, starting at initialDir.
        /// </summary>
        public static string SelectFolder(string title, string initialDir)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = title, SelectedPath = initialDir })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : "";
            }
        }

        /// <summary>
        /// Chooses a file to open.
        /// </summary>
        public static string SelectFile(string title, string filter)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Title = title, Filter = filter })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : "";
            }
        }

        /// <summary>
        /// Chooses where to save a file, proposing defaultName.
        /// </summary>
        public static string SelectSaveFile(string defaultName, string filter)
        {
            using (SaveFileDialog dialog = new SaveFileDialog { FileName = defaultName, Filter = filter })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : "";
            }
        }
    }
}
