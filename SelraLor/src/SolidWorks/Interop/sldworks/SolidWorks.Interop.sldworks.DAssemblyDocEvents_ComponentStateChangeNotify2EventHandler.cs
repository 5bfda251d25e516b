/*
 * Declares the callback shape for a component state change notification. It carries the component
 * as an IDispatch object, its name as a BSTR, and the old and new states as 16-bit values, and it
 * returns an int.
 */
namespace SolidWorks.Interop.sldworks {
    using Microsoft.Win32.SafeHandles;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Runtime.Versioning;
    
    
    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_ComponentStateChangeNotify2EventHandler")]
    public delegate int DAssemblyDocEvents_ComponentStateChangeNotify2EventHandler([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object componentModel, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string CompName, short oldCompState, short newCompState);
}
