/*
 * Declares the COM interface through which managed code queries and drives its host. It fetches
 * the application and the panel browser as late-bound IDispatch objects, reads string settings and
 * an integer ID, and gets or sets the platform language. It controls the panel browser by loading
 * a URL, passing a name plus an IDispatch object to AddJSHandlerToPanelBrowser, and running script
 * text. Every string crosses as a BSTR. With no InterfaceType given, the runtime treats the
 * interface as dual.
 */
namespace SolidWorks.Interop.SW3DEAddinContainer {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Member order fixes the vtable slot each call uses, so inserting or reordering methods would
    /// send calls to the wrong native function. TypeIdentifier lets this declaration count as the
    /// same type as any other one carrying this GUID.
    /// </summary>
    [Guid("6C5AF259-290A-40D7-AE29-2005D1CFFF13")]
    [ComImport()]
    [TypeIdentifier()]
    public interface ISW3DEAddinManager {
        
        /// <summary>
        /// The result is dynamic, so its members bind at run time through IDispatch, and a
        /// misspelled member only shows up as a runtime exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic GetSWApp();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic GetPanelBrowserControl();
        
        /// <summary>
        /// The BSTR marshaller copies the returned text into a managed string and frees the native
        /// one.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetMyAppPublicServices();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetMyAppPrivateServices();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetPassportURL();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCASCookie();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetTenant();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int GetAddinID();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetPlatformCurrentLanguage();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetPlatformCurrentLanguage([In()] [MarshalAs(UnmanagedType.BStr)] string iLang);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OpenURLExternal([In()] [MarshalAs(UnmanagedType.BStr)] string iURL);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AddJSHandlerToPanelBrowser([In()] [MarshalAs(UnmanagedType.BStr)] string iObjectName, [In()] [MarshalAs(UnmanagedType.IDispatch)] object iFunComObject);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetPanelBrowserURL([In()] [MarshalAs(UnmanagedType.BStr)] string iURL);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetPanelBrowserURL();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ExecuteJSOnBrowser([In()] [MarshalAs(UnmanagedType.BStr)] string iJsScript);
    }
}
