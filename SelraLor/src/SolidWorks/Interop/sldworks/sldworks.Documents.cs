namespace SolidWorks.Interop.sldworks
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    // The document, component and geometry types this add-in uses, with only the members it calls.
    // A coclass interface (SldWorks, ModelDoc2, PartDoc, ...) joins the object's interface and its
    // events interface. Each carries its own GUID: the runtime answers a query for a GUID with the
    // first interface that has it, so a coclass interface must not repeat its base's GUID.
    // Members typed dynamic return a VARIANT, which embedded interop types hand out as dynamic.
    // The GUIDs and DispIds here are this copy's own; the stand-in host implements these types.

    [ComImport, Guid("A3E45DD6-77E5-4524-B829-21E08B489BFD"), TypeIdentifier]
    public interface DSldWorksEvents_Event
    {
        event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;
        event DSldWorksEvents_DocumentLoadNotify2EventHandler DocumentLoadNotify2;
        event DSldWorksEvents_FileNewNotify2EventHandler FileNewNotify2;
        event DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler ActiveModelDocChangeNotify;
        event DSldWorksEvents_FileOpenPostNotifyEventHandler FileOpenPostNotify;
        event DSldWorksEvents_OnIdleNotifyEventHandler OnIdleNotify;
    }

    [ComImport, Guid("A883C55C-D4A2-413B-84DC-032D3D1425C8"), TypeIdentifier]
    public interface SldWorks : ISldWorks, DSldWorksEvents_Event
    {
    }

    [ComImport, Guid("3D4CB918-CE5E-486A-9B07-BC4DCD329C8C"), TypeIdentifier]
    public interface ModelDoc2 : IModelDoc2
    {
    }

    [ComImport, Guid("9E35F80E-DD45-46B2-8611-3BE8AFB14EA9"), TypeIdentifier]
    public interface DModelViewEvents_Event
    {
        event DModelViewEvents_DestroyNotify2EventHandler DestroyNotify2;
        event DModelViewEvents_RepaintNotifyEventHandler RepaintNotify;
    }

    [ComImport, Guid("43FAD880-64AA-4A4E-BC3D-C748DB408F11"), TypeIdentifier]
    public interface ModelView : IModelView, DModelViewEvents_Event
    {
    }

    [ComImport, Guid("59B5C672-8670-434C-99E3-5B7E6F47D311"), TypeIdentifier]
    public interface IPartDoc
    {
        /// <summary>
        /// An object[] of Body2, or null when the part has no body of that type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        dynamic GetBodies2([In] int BodyType, [In] bool BVisibleOnly);

        /// <summary>
        /// A double[6]: min x, y, z then max x, y, z in metres.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        dynamic GetPartBox([In] bool NoUpdate);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic FirstFeature();
    }

    [ComImport, Guid("7B56787C-A50E-47BC-8E7B-A11FFCB3CE38"), TypeIdentifier]
    public interface DPartDocEvents_Event
    {
        event DPartDocEvents_DestroyNotifyEventHandler DestroyNotify;
        event DPartDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
        event DPartDocEvents_RegenPostNotifyEventHandler RegenPostNotify;
    }

    [ComImport, Guid("E6924FF1-53A4-456C-B397-9F4F43EC1C6D"), TypeIdentifier]
    public interface PartDoc : IPartDoc, DPartDocEvents_Event
    {
    }

    [ComImport, Guid("39C277AC-2ABD-4FA6-AEE4-6D681D12E21A"), TypeIdentifier]
    public interface IAssemblyDoc
    {
        /// <summary>
        /// Takes the component name as Name2 gives it; null when no component has that name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Component2 GetComponentByName([In, MarshalAs(UnmanagedType.BStr)] string CompName);
    }

    [ComImport, Guid("F3E0B1BC-C16F-4A70-A1C6-6EEE13473E0D"), TypeIdentifier]
    public interface DAssemblyDocEvents_Event
    {
        event DAssemblyDocEvents_DestroyNotifyEventHandler DestroyNotify;
        event DAssemblyDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
        event DAssemblyDocEvents_RegenPostNotifyEventHandler RegenPostNotify;
        event DAssemblyDocEvents_ComponentStateChangeNotifyEventHandler ComponentStateChangeNotify;
        event DAssemblyDocEvents_ComponentStateChangeNotify2EventHandler ComponentStateChangeNotify2;
        event DAssemblyDocEvents_ComponentDisplayStateChangeNotifyEventHandler ComponentDisplayStateChangeNotify;
        event DAssemblyDocEvents_ComponentVisualPropertiesChangeNotifyEventHandler ComponentVisualPropertiesChangeNotify;
    }

    [ComImport, Guid("C043D1D2-C8B9-49B4-8C1D-CF1D67F5413B"), TypeIdentifier]
    public interface AssemblyDoc : IAssemblyDoc, DAssemblyDocEvents_Event
    {
    }

    [TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DDrawingDocEvents_RegenPostNotifyEventHandler")]
    public delegate int DDrawingDocEvents_RegenPostNotifyEventHandler();

    [ComImport, Guid("DC1F8200-69B0-45BE-8C14-B11018F47E9E"), TypeIdentifier]
    public interface DDrawingDocEvents_Event
    {
        event DDrawingDocEvents_DestroyNotifyEventHandler DestroyNotify;
        event DDrawingDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
        event DDrawingDocEvents_RegenPostNotifyEventHandler RegenPostNotify;
    }

    [ComImport, Guid("433F9FDA-BC0C-4BA0-9BA4-7EFD57775B0A"), TypeIdentifier]
    public interface DrawingDoc : DDrawingDocEvents_Event
    {
    }

    /// <summary>
    /// A component of an assembly: a part or sub-assembly placed under a name and configuration.
    /// </summary>
    [ComImport, Guid("BA168537-A26A-44A3-AAD4-B6EF4CC069F7"), TypeIdentifier]
    public interface Component2
    {
        [DispId(1)]
        string Name2 { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(2)]
        string ReferencedConfiguration { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetPathName();

        /// <summary>
        /// The component's document, or null while it is suppressed or lightweight.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic GetModelDoc2();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic GetBody();

        /// <summary>
        /// A double[6] box in assembly space, in metres.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        dynamic GetBox([In] bool IncludeRefPlanes, [In] bool IncludeSketches);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetMaterialIdName();
    }

    [ComImport, Guid("A9C8BAC0-7E20-495C-A80F-C40ADB98AC7B"), TypeIdentifier]
    public interface Feature
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetTypeName2();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic GetFirstSubFeature();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Feature IGetNextSubFeature();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Feature IGetNextFeature();
    }

    [ComImport, Guid("2548F7AE-CFBE-4F24-9EB6-288E2EE377B2"), TypeIdentifier]
    public interface Body2
    {
        /// <summary>
        /// A double[]: centre of mass x, y, z, then volume (m³) at 3 and surface area (m²) at 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        dynamic GetMassProperties([In] double Density);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetMaterialIdName();
    }

    /// <summary>
    /// Selection indexes start at 1; mark 0 (or -1) takes selections of any mark.
    /// </summary>
    [ComImport, Guid("66792741-0686-4B66-BFFA-5CAA6F26D023"), TypeIdentifier]
    public interface SelectionMgr
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        int GetSelectedObjectCount2([In] int Mark);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetSelectedObjectsComponent4([In] int Index, [In] int Mark);
    }

    [ComImport, Guid("054F9068-828D-4EAA-9E32-C91852468C75"), TypeIdentifier]
    public interface ModelDocExtension
    {
        /// <summary>
        /// The same layout as Body2.GetMassProperties; null when the document has no mass.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        dynamic GetMassProperties([In] int Accuracy, [In, Out] ref int Status);

        /// <summary>
        /// The format follows the file name's extension (.STL, .STEP, .SLDPRT ...).
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        bool SaveAs([In, MarshalAs(UnmanagedType.BStr)] string Name, [In] int Version, [In] int Options, [In] object ExportData, [In, Out] ref int Errors, [In, Out] ref int Warnings);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        bool SetUserPreferenceInteger([In] int UserPreferenceValue, [In] int UserPreferenceOption, [In] int Value);
    }

    [ComImport, Guid("BFE5FBDE-8F3E-4413-8128-006F3EE1EB4D"), TypeIdentifier]
    public interface Configuration
    {
        [DispId(1)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport, Guid("1945A4A7-581F-4F3E-93F0-E96C9175654E"), TypeIdentifier]
    public interface ConfigurationManager
    {
        [DispId(1)]
        Configuration ActiveConfiguration { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// A document's display unit for lengths or angles: converts between the system value
    /// (metres, radians) and the text a user reads and types.
    /// </summary>
    [ComImport, Guid("CB6F9A1A-514A-42B1-9835-D6B1D14A7427"), TypeIdentifier]
    public interface UserUnit
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ConvertToUserUnit([In] double ValueIn, [In] bool ShowUnits, [In] bool ShowDualUnits);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        bool ConvertToSystemValue([In, MarshalAs(UnmanagedType.BStr)] string TextIn, [In, Out] ref double ValueOut);

        /// <summary>
        /// User units per system unit, e.g. 1000 for millimetres.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        double GetConversionFactor();
    }
}
