namespace Microsoft.Office.Core
{
    /// <summary>
    /// The GUID names the existing Office COM interface. TypeIdentifier lets the runtime treat this
    /// local copy as that interface, so the GUID must stay exact.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("000C0308-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface CommandBarControl : _IMsoOleAccDispObj
    {

        // Summary:
        //     Indicates whether the specified command bar control is enabled or disabled.
        //
        // Returns:
        //     True if the specified control is enabled. False if the specified control is
        //     disabled.
        [System.Runtime.InteropServices.DispIdAttribute(1610874890)]
        bool Enabled
        {
            // The getter and setter are dispatched to the COM object. The DispId must equal
            // Office's id or the call reaches another member.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1610874890)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1610874890)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }

    /// <summary>
    /// The GUID must match the Office ribbon control interface. Id and Tag are BSTRs at DispIds 1
    /// and 3, which must stay unchanged.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("000C0395-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface IRibbonControl
    {
        //
        // Summary:
        //     The unique ID of the user interface element. (Read-only).
        //
        // Returns:
        //     Returns a Unique ID.
        [System.Runtime.InteropServices.DispId(1)]
        string Id { [System.Runtime.InteropServices.DispId(1)][return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)][System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; }
        //
        // Summary:
        //     A string value. Can be attached to a control in the RibbonX markup. (Read-only).
        //
        // Returns:
        //     Returns a string.
        [System.Runtime.InteropServices.DispId(3)]
        string Tag { [System.Runtime.InteropServices.DispId(3)][return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)][System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; }

    }
}
