namespace SolidWorks.Interop.sldworks
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The extension object of a document (ModelDoc2.Extension).
    /// </summary>
    [Guid("99F4D4AF-F268-4EE1-8C55-041F7BECF879")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport()]
    public interface IModelDocExtension
    {
        /// <summary>
        /// Selects the entity of the given name and type ("BODYFEATURE", "COMPONENT"); true when found.
        /// </summary>
        bool SelectByID2([In()][MarshalAs(UnmanagedType.BStr)] string Name, [In()][MarshalAs(UnmanagedType.BStr)] string Type, double X, double Y, double Z, bool Append, int Mark, [MarshalAs(UnmanagedType.IDispatch)] object Callout, int SelectOption);

        /// <summary>
        /// Saves the document under a new name (the type follows the extension); true on success,
        /// otherwise Errors tells why.
        /// </summary>
        bool SaveAs([In()][MarshalAs(UnmanagedType.BStr)] string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings);
    }
}
