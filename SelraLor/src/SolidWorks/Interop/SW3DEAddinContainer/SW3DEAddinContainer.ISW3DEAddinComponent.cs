/*
 * Declares the COM contract a hosted component exposes: one call receives an IDispatch object and
 * a parameterless call disconnects, both reporting success as a bool.
 */
namespace SolidWorks.Interop.SW3DEAddinContainer {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Being IUnknown-only, calls go through vtable slots in declaration order, with no IDispatch
    /// late binding, so reordering these methods would break them.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("179B280A-4458-4C6C-92B8-63F865784A57")]
    [ComImport()]
    [TypeIdentifier()]
    public interface ISW3DEAddinComponent {
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool ConnectToAddin([In()] [MarshalAs(UnmanagedType.IDispatch)] object iAddinMgr);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool DisconnectFromAddin();
    }
}
