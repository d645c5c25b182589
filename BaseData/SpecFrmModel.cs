namespace BaseData
{
    /// <summary>
    /// A window that the main window opens itself, by key.
    /// </summary>
    public class SpecFrmModel
    {
        /// <summary>
        /// downtips, modelset, globalsetting, updatemyinfo, modeldown, uploadtools or tool-add.
        /// </summary>
        public string Key { get; set; }
    }
}
