/*
 * Declares the callback shape for a component state change notification. It carries the component
 * as an IDispatch object plus the old and new states as 16-bit values, with no component name.
 */
namespace SolidWorks.Interop.sldworks {
    using Microsoft.Win32.SafeHandles;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Runtime.Versioning;
    
    
    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_ComponentStateChangeNotifyEventHandler")]
    public delegate int DAssemblyDocEvents_ComponentStateChangeNotifyEventHandler([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object componentModel, short oldCompState, short newCompState);
}
