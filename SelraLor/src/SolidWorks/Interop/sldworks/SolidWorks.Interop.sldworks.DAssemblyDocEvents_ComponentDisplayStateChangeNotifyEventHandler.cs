/*
 * Declares the managed callback shape for a component display state change notification. It
 * receives the component as an IDispatch object and returns an int to the COM event source.
 */
namespace SolidWorks.Interop.sldworks {
    using Microsoft.Win32.SafeHandles;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Runtime.Versioning;
    
    
    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_ComponentDisplayStateChangeNotifyEventHandler")]
    public delegate int DAssemblyDocEvents_ComponentDisplayStateChangeNotifyEventHandler([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Component);
}
