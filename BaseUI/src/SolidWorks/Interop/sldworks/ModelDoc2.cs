namespace SolidWorks.Interop.sldworks
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// An open SolidWorks document (part, assembly or drawing), as ISldWorks.OpenDoc returns it.
    /// Members are called by name through IDispatch, so only the ones used are declared.
    /// </summary>
    [Guid("B90793FB-EF3D-4B80-A5C4-99959CDB6CEB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport()]
    public interface ModelDoc2
    {
        /// <summary>
        /// The dimension with the full name given ("D1@Sketch1"), or null when the model has none.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Parameter([In()][MarshalAs(UnmanagedType.BStr)] string Name);

        /// <summary>
        /// Rebuilds the features that changed.
        /// </summary>
        bool EditRebuild3();

        /// <summary>
        /// The document's title, the name CloseDoc takes.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetTitle();

        /// <summary>
        /// Further document functions (selection, save as).
        /// </summary>
        IModelDocExtension Extension { get; }

        /// <summary>
        /// Adds a custom property; false when it is already there.
        /// </summary>
        bool AddCustomInfo3([In()][MarshalAs(UnmanagedType.BStr)] string Configuration, [In()][MarshalAs(UnmanagedType.BStr)] string FieldName, [In()] int FieldType, [In()][MarshalAs(UnmanagedType.BStr)] string FieldValue);

        /// <summary>
        /// Removes a custom property; false when there was none.
        /// </summary>
        bool DeleteCustomInfo2([In()][MarshalAs(UnmanagedType.BStr)] string Configuration, [In()][MarshalAs(UnmanagedType.BStr)] string FieldName);

        /// <summary>
        /// Suppresses the selected features or components.
        /// </summary>
        bool EditSuppress2();

        /// <summary>
        /// Unsuppresses the selected features or components.
        /// </summary>
        bool EditUnsuppress2();
    }
}
