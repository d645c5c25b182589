/*
 * Declares a late-bound dispatch interface to the SolidWorks application. It covers opening and
 * closing documents, showing or hiding the window, and reading or writing string user preferences.
 * Because the interface is IDispatch only, each call is resolved through its DispId and not
 * through declaration order. Each DispId must therefore match the application's own numbering.
 */
namespace SolidWorks.Interop.sldworks
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// The ISldWorks interface of the SldWorks class.
    /// </summary>
    [GuidAttribute("83A33D22-27C5-11CE-BFD4-00400513BB57")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport()]
    public interface ISldWorks
    {
        
        /// <summary>
        /// Name is sent as a BSTR and Type as a plain integer. The opened document comes back as an
        /// untyped IDispatch object, which callers must cast themselves.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object OpenDoc([In()][MarshalAs(UnmanagedType.BStr)] string Name, [In()] int Type);
        
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CloseDoc([In()][MarshalAs(UnmanagedType.BStr)] string Name);
        
        [DispId(27)]
        bool Visible
        {
            [DispId(27)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [DispId(27)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            set;
        }
        
        /// <summary>
        /// The preference is chosen by an integer id. The getter returns that preference as a BSTR,
        /// and the setter reports success as a bool.
        /// </summary>
        [DispId(119)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetUserPreferenceStringValue([In()] int UserPreference);
        
        [DispId(120)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool SetUserPreferenceStringValue([In()] int UserPreference, [In()][MarshalAs(UnmanagedType.BStr)] string Value);
    }
}
