#pragma warning disable 1591

namespace IWshRuntimeLibrary
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// The IWshShortcut interface of the WshShortcut class.
    /// </summary>
    [System.Reflection.DefaultMember("FullName")]
    [TypeIdentifierAttribute()]
    [GuidAttribute("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [ComImport()]
    public interface IWshShortcut
    {
        
        /// <summary>
        /// DispId 0 is the default dispatch member, which matches the DefaultMember attribute on
        /// the interface.
        /// </summary>
        [DispId(0)]
        string FullName
        {
            // The DispIds and the GUID have to match the COM type library exactly; changing one
            // breaks late-bound calls at run time.
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Strings cross the COM boundary as BSTR, which MarshalAs BStr states for both get and
        /// set.
        /// </summary>
        [DispId(1000)]
        string Arguments
        {
            [DispId(1000)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1000)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Description and Hotkey, get and set: four slots.
        /// </summary>
        void _VtblGap1_4();
        
        /// <summary>
        /// Only these four members are declared; the gap placeholders keep each one in its vtable
        /// slot, and TypeIdentifier lets this local copy stand in for the shell interop type.
        /// </summary>
        [DispId(1003)]
        string IconLocation
        {
            [DispId(1003)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1003)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// RelativePath, set only: one slot.
        /// </summary>
        void _VtblGap2_1();
        
        /// <summary>
        /// The path the shortcut launches; it is a separate DispId from Arguments.
        /// </summary>
        [DispId(1005)]
        string TargetPath
        {
            [DispId(1005)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1005)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
#pragma warning restore 1591
