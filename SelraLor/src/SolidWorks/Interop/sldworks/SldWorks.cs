/*
 * Declares the SolidWorks COM interop types this program calls: interfaces whose bodiless members
 * the runtime forwards to the live COM objects, delegates shaped like the application's event
 * signatures, and two enums. Each type carries TypeIdentifier, so the runtime treats it as
 * equivalent to the type with the same GUID or identity in another assembly, and objects pass
 * between them without conversion. Control runs from ISldWorks, which opens or returns documents,
 * to IModelDoc2, which returns views, settings and helper objects. IDispatch results arrive as
 * object or dynamic and are left for the caller to cast.
 */
namespace SolidWorks.Interop.sldworks
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Window-level object reached through the document interface; its GUID must match the COM type
    /// for casts to succeed.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("83A33D4C-27C5-11CE-BFD4-00400513BB57")]
    public interface IModelView
    {
        /// <summary>
        /// The IDispatch pointer is marshalled to a plain object, and a null pointer becomes null,
        /// so callers check before casting.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2d)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetNext();
    }

    /// <summary>
    /// Per-document interface; every member here is resolved on the COM object, and DispId names
    /// the member for dispatch-based calls.
    /// </summary>
    [ComImport, Guid("B90793FB-EF3D-4B80-A5C4-99959CDB6CEB"), TypeIdentifier]
    public interface IModelDoc2
    {
        /// <summary>
        /// Both accessors pass the value as an IDispatch pointer, so the setter accepts any COM
        /// object and the getter returns an untyped one.
        /// </summary>
        [DispId(0x10001)]
        object SelectionManager { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10001)] [return: MarshalAs(UnmanagedType.IDispatch)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10001)] [param: In, MarshalAs(UnmanagedType.IDispatch)] set; }

        /// <summary>
        /// Exposed as a raw int rather than an enum, so any mapping to a named unit is left to the
        /// caller.
        /// </summary>
        [DispId(0x10003)]
        int LengthUnit { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0x10003)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10003)] [param: In] set; }

        /// <summary>
        /// BStr results are converted to managed strings by the marshaller, which also frees the
        /// native string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10047)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetTitle();

        [DispId(0x10048)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        string GetPathName();

        /// <summary>
        /// Shares its name with object.GetType: through an IModelDoc2 reference this returns the
        /// COM int, but through an object-typed reference the same call returns the runtime Type.
        /// </summary>
        [DispId(0x10049)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetType();

        [DispId(0x1008b)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Save();

        [DispId(0x100a9)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetTessellationQuality();

        /// <summary>
        /// Write counterpart of GetTessellationQuality; the int is passed in only and nothing is
        /// returned.
        /// </summary>
        [DispId(0x100aa)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetTessellationQuality([In] int QualityNum);

        /// <summary>
        /// Same signature as the ISldWorks method of this name, but it is answered by this document
        /// object.
        /// </summary>
        [DispId(0x1011f)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        double GetUserPreferenceDoubleValue([In] int UserPreferenceValue);

        [DispId(0x101be), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetFirstModelView();

        /// <summary>
        /// Returns an untyped IDispatch object, or null when the COM side returns no pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x101c1)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetNext();

        /// <summary>
        /// The COM boolean is marshalled to a managed bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x101c2)]
        bool GetSaveFlag();

        [DispId(0x10224)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool ShowConfiguration2([In, MarshalAs(UnmanagedType.BStr)] string ConfigurationName);

        /// <summary>
        /// Typed dynamic, so member access on the result is bound at run time and a misspelled
        /// member fails only when executed.
        /// </summary>
        [DispId(0x102aa), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic GetUserUnit([In] int UnitType);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x102d7)]
        void ClearSelection2([In] bool All);

        /// <summary>
        /// Read-only and marshalled as a typed interface pointer, unlike the IDispatch-based
        /// members above.
        /// </summary>
        [DispId(0x10302)]
        ModelDocExtension Extension { [DispId(0x10302), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x10303)]
        ConfigurationManager ConfigurationManager { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10303)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// Application-level entry point; documents and global preferences are reached through it.
    /// </summary>
    [ComImport, Guid("83A33D22-27C5-11CE-BFD4-00400513BB57"), TypeIdentifier]
    public interface ISldWorks
    {
        /// <summary>
        /// Dynamic like GetUserUnit, so the active document's members are checked only at run time.
        /// </summary>
        [DispId(1)]
        dynamic ActiveDoc { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        void ExitApp();

        [DispId(0x2c)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool GetUserPreferenceToggle([In] int UserPreferenceToggle);

        /// <summary>
        /// Paired with GetUserPreferenceToggle; both take the preference as a raw int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2d)]
        void SetUserPreferenceToggle([In] int UserPreferenceValue, [In] bool OnFlag);

        [DispId(0x2e)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        double GetUserPreferenceDoubleValue([In] int UserPreferenceValue);

        /// <summary>
        /// Returns a bool the caller can test rather than throwing on a rejected value.
        /// </summary>
        [DispId(0x2f)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool SetUserPreferenceDoubleValue([In] int UserPreferenceValue, [In] double Value);

        [DispId(50)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetUserPreferenceIntegerValue([In] int UserPreferenceValue);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x33)]
        bool SetUserPreferenceIntegerValue([In] int UserPreferenceValue, [In] int Value);

        [DispId(0x55), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetFirstDocument();

        /// <summary>
        /// Errors is [In, Out], so the caller passes an initialised int and reads the value the COM
        /// side wrote back after the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5b)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object ActivateDoc2([In, MarshalAs(UnmanagedType.BStr)] string Name, [In] bool Silent, [In, Out] ref int Errors);

        /// <summary>
        /// Unlike ActivateDoc2, the result is a typed interface, and both Errors and Warnings are
        /// written back through ref.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xa7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ModelDoc2 OpenDoc6([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In] int Type, [In] int Options, [In, MarshalAs(UnmanagedType.BStr)] string Configuration, [In, Out] ref int Errors, [In, Out] ref int Warnings);

        [DispId(0x110), MethodImpl(MethodImplOptions.InternalCall)]
        int GetDocumentCount();

        /// <summary>
        /// Marshalled from a VARIANT, so the object holds whatever that variant carried and must be
        /// cast by the caller.
        /// </summary>
        [DispId(0x111), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetDocuments();
    }

    /// <summary>
    /// Each delegate returns int and is matched to its event-interface counterpart by the scope
    /// GUID and full name in TypeIdentifier, so the name string must stay exact.
    /// </summary>
    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_ActiveDocChangeNotifyEventHandler")]
    public delegate int DSldWorksEvents_ActiveDocChangeNotifyEventHandler();

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler")]
    public delegate int DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler();

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_DocumentLoadNotify2EventHandler")]
    public delegate int DSldWorksEvents_DocumentLoadNotify2EventHandler([MarshalAs(UnmanagedType.BStr)] string docTitle, [MarshalAs(UnmanagedType.BStr)] string docPath);

    /// <summary>
    /// NewDoc arrives as an IDispatch object and the template name as a BStr converted to a managed
    /// string.
    /// </summary>
    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_FileNewNotify2EventHandler")]
    public delegate int DSldWorksEvents_FileNewNotify2EventHandler([MarshalAs(UnmanagedType.IDispatch)] object NewDoc, int DocType, [MarshalAs(UnmanagedType.BStr)] string TemplateName);

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_FileOpenPostNotifyEventHandler")]
    public delegate int DSldWorksEvents_FileOpenPostNotifyEventHandler([MarshalAs(UnmanagedType.BStr)] string FileName);

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_OnIdleNotifyEventHandler")]
    public delegate int DSldWorksEvents_OnIdleNotifyEventHandler();

    /// <summary>
    /// DestroyType is passed through as a raw int with no enum applied.
    /// </summary>
    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DModelViewEvents_DestroyNotify2EventHandler")]
    public delegate int DModelViewEvents_DestroyNotify2EventHandler(int DestroyType);

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DModelViewEvents_RepaintNotifyEventHandler")]
    public delegate int DModelViewEvents_RepaintNotifyEventHandler(int paintType);

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DPartDocEvents_DestroyNotifyEventHandler")]
    public delegate int DPartDocEvents_DestroyNotifyEventHandler();

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DPartDocEvents_NewSelectionNotifyEventHandler")]
    public delegate int DPartDocEvents_NewSelectionNotifyEventHandler();

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DPartDocEvents_RegenPostNotifyEventHandler")]
    public delegate int DPartDocEvents_RegenPostNotifyEventHandler();

    /// <summary>
    /// The component arrives as an untyped IDispatch object.
    /// </summary>
    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_ComponentVisualPropertiesChangeNotifyEventHandler")]
    public delegate int DAssemblyDocEvents_ComponentVisualPropertiesChangeNotifyEventHandler([MarshalAs(UnmanagedType.IDispatch)] object Component);

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_DestroyNotifyEventHandler")]
    public delegate int DAssemblyDocEvents_DestroyNotifyEventHandler();

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_NewSelectionNotifyEventHandler")]
    public delegate int DAssemblyDocEvents_NewSelectionNotifyEventHandler();

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_RegenPostNotifyEventHandler")]
    public delegate int DAssemblyDocEvents_RegenPostNotifyEventHandler();

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DDrawingDocEvents_DestroyNotifyEventHandler")]
    public delegate int DDrawingDocEvents_DestroyNotifyEventHandler();

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DDrawingDocEvents_NewSelectionNotifyEventHandler")]
    public delegate int DDrawingDocEvents_NewSelectionNotifyEventHandler();
}

namespace SolidWorks.Interop.swconst
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// No member has an explicit value, so the numbers follow declaration order:
    /// swComponentSuppressed is 0 and swComponentFullyLightweight is 4.
    /// </summary>
    [Guid("C7044F4E-27E1-4095-B6A5-35682477B8C8"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swComponentSuppressionState_e")]
    public enum swComponentSuppressionState_e
    {
        swComponentSuppressed,
        swComponentLightweight,
        swComponentFullyResolved,
        swComponentResolved,
        swComponentFullyLightweight
    }

    /// <summary>
    /// Values are implicit, starting at 0: swMM is 0, swINCHES is 3 and swUIN is 10. Inserting or
    /// reordering members would shift every later value.
    /// </summary>
    [Guid("99284D1F-C3ED-4DAF-8C18-05B2BFF3EDED"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swLengthUnit_e")]
    public enum swLengthUnit_e
    {
        swMM,
        swCM,
        swMETER,
        swINCHES,
        swFEET,
        swFEETINCHES,
        swANGSTROM,
        swNANOMETER,
        swMICRON,
        swMIL,
        swUIN
    }
}
