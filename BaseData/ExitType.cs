namespace BaseData
{
    /// <summary>
    /// What closing the main window does.
    /// </summary>
    public enum ExitType
    {
        /// <summary>
        /// Hide to the tray.
        /// </summary>
        MinSize = 1,
        /// <summary>
        /// Quit the program.
        /// </summary>
        exit = 2
    }
}
