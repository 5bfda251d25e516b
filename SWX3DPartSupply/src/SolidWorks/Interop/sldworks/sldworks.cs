/*
 * Declares a set of the application's COM types: delegates for assembly, drawing, part, model view
 * and application event notifications, plus the IModelDoc2 and IModelView interfaces. Through
 * these interfaces a caller reaches a document's title, path, type, views, configurations, rebuild
 * and save. Every delegate returns int and is tied to its COM counterpart by the scope and name in
 * its TypeIdentifier. Interface members carry DispIds for late-bound IDispatch callers, while
 * early-bound calls go by the order of members in the vtable. Navigation results such as
 * GetFirstModelView and both GetNext methods come back as untyped IDispatch objects, which callers
 * must cast before use.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.sldworks
{
	/// <summary>
	/// The first TypeIdentifier argument is a scope and the second is the full type name, and the
	/// runtime matches equivalent types on both. Neither string nor the delegate signature may
	/// change. The int a handler returns goes back to the event source as the handler's result.
	/// </summary>
	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_ComponentDisplayStateChangeNotifyEventHandler")]
	public delegate int DAssemblyDocEvents_ComponentDisplayStateChangeNotifyEventHandler([MarshalAs(UnmanagedType.IDispatch)] object Component);

	/// <summary>
	/// Component states arrive as 16-bit shorts. The 2 variant adds the component name as a BSTR,
	/// which the older handler below lacks.
	/// </summary>
	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_ComponentStateChangeNotify2EventHandler")]
	public delegate int DAssemblyDocEvents_ComponentStateChangeNotify2EventHandler([MarshalAs(UnmanagedType.IDispatch)] object componentModel, [MarshalAs(UnmanagedType.BStr)] string CompName, short oldCompState, short newCompState);

	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_ComponentStateChangeNotifyEventHandler")]
	public delegate int DAssemblyDocEvents_ComponentStateChangeNotifyEventHandler([MarshalAs(UnmanagedType.IDispatch)] object componentModel, short oldCompState, short newCompState);

	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_ComponentVisualPropertiesChangeNotifyEventHandler")]
	public delegate int DAssemblyDocEvents_ComponentVisualPropertiesChangeNotifyEventHandler([MarshalAs(UnmanagedType.IDispatch)] object Component);

	/// <summary>
	/// The DestroyNotify delegates take no arguments, so a handler cannot learn from the call
	/// itself which document fired. It has to know that from where it was attached.
	/// </summary>
	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_DestroyNotifyEventHandler")]
	public delegate int DAssemblyDocEvents_DestroyNotifyEventHandler();

	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DAssemblyDocEvents_NewSelectionNotifyEventHandler")]
	public delegate int DAssemblyDocEvents_NewSelectionNotifyEventHandler();

	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DDrawingDocEvents_DestroyNotifyEventHandler")]
	public delegate int DDrawingDocEvents_DestroyNotifyEventHandler();

	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DDrawingDocEvents_NewSelectionNotifyEventHandler")]
	public delegate int DDrawingDocEvents_NewSelectionNotifyEventHandler();

	/// <summary>
	/// DestroyType and paintType arrive as plain ints, and no enum type constrains their values
	/// here.
	/// </summary>
	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DModelViewEvents_DestroyNotify2EventHandler")]
	public delegate int DModelViewEvents_DestroyNotify2EventHandler(int DestroyType);

	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DModelViewEvents_RepaintNotifyEventHandler")]
	public delegate int DModelViewEvents_RepaintNotifyEventHandler(int paintType);

	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DPartDocEvents_DestroyNotifyEventHandler")]
	public delegate int DPartDocEvents_DestroyNotifyEventHandler();

	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DPartDocEvents_NewSelectionNotifyEventHandler")]
	public delegate int DPartDocEvents_NewSelectionNotifyEventHandler();

	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_ActiveDocChangeNotifyEventHandler")]
	public delegate int DSldWorksEvents_ActiveDocChangeNotifyEventHandler();

	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler")]
	public delegate int DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler();

	/// <summary>
	/// The title and the path are separate BSTRs. Either one can come back null if the source
	/// passes a null BSTR.
	/// </summary>
	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_DocumentLoadNotify2EventHandler")]
	public delegate int DSldWorksEvents_DocumentLoadNotify2EventHandler([MarshalAs(UnmanagedType.BStr)] string docTitle, [MarshalAs(UnmanagedType.BStr)] string docPath);

	/// <summary>
	/// NewDoc arrives as a plain IDispatch object and DocType as an int, so a handler must cast the
	/// document and interpret the type number itself.
	/// </summary>
	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_FileNewNotify2EventHandler")]
	public delegate int DSldWorksEvents_FileNewNotify2EventHandler([MarshalAs(UnmanagedType.IDispatch)] object NewDoc, int DocType, [MarshalAs(UnmanagedType.BStr)] string TemplateName);

	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_FileOpenPostNotifyEventHandler")]
	public delegate int DSldWorksEvents_FileOpenPostNotifyEventHandler([MarshalAs(UnmanagedType.BStr)] string FileName);

	[TypeIdentifier("83A33D31-27C5-11CE-BFD4-00400513BB57", "SolidWorks.Interop.sldworks.DSldWorksEvents_OnIdleNotifyEventHandler")]
	public delegate int DSldWorksEvents_OnIdleNotifyEventHandler();

	/// <summary>
	/// This interface is dual by default, so early-bound calls use vtable slots in the order the
	/// members appear, and DispIds only govern IDispatch calls. Adding a member anywhere other than
	/// the end shifts every later slot.
	/// </summary>
	[ComImport]
	[Guid("B90793FB-EF3D-4B80-A5C4-99959CDB6CEB")]
	[TypeIdentifier]
	public interface IModelDoc2
	{
		/// <summary>
		/// The getter and the setter share one DispId; IDispatch tells them apart by invoke kind,
		/// property get versus property put. The setter hands the host an IDispatch pointer.
		/// </summary>
		[DispId(65537)]
		object SelectionManager
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(65537)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(65537)]
			[param: In]
			[param: MarshalAs(UnmanagedType.IDispatch)]
			set;
		}

		[DispId(65538)]
		object ActiveView
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(65538)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(65538)]
			[param: In]
			[param: MarshalAs(UnmanagedType.IDispatch)]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(65607)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetTitle();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(65608)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetPathName();

		/// <summary>
		/// Declaring GetType here hides object.GetType for expressions typed as IModelDoc2. So
		/// doc.GetType() returns this COM int, while ((object)doc).GetType() still returns the
		/// runtime Type.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(65609)]
		int GetType();

		/// <summary>
		/// The property marshals as a VARIANT_BOOL in both directions.
		/// </summary>
		[DispId(65761)]
		bool Visible
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(65761)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(65761)]
			[param: In]
			set;
		}

		/// <summary>
		/// Views are returned as untyped IDispatch objects, and callers cast them to the interface
		/// they expect.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(65982)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GetFirstModelView();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(65985)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GetNext();

		/// <summary>
		/// The configuration is chosen by its name, passed as a BSTR, and the result comes back as
		/// a VARIANT_BOOL.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(66084)]
		bool ShowConfiguration2([In][MarshalAs(UnmanagedType.BStr)] string ConfigurationName);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(66226)]
		bool EditRebuild3();

		/// <summary>
		/// Only a getter is declared, so Extension cannot be assigned through this interface. Its
		/// result is marshalled as a typed interface pointer, not IDispatch.
		/// </summary>
		[DispId(66306)]
		ModelDocExtension Extension
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(66306)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Saves the document under Name (the format follows its extension); errors and warnings
		/// are written back. Its DispId is this assembly's own, the next after Extension's.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(66307)]
		bool SaveAs4([In][MarshalAs(UnmanagedType.BStr)] string Name, [In] int Version, [In] int Options, [In][Out] ref int Errors, [In][Out] ref int Warnings);
	}

	[ComImport]
	[Guid("83A33D4C-27C5-11CE-BFD4-00400513BB57")]
	[TypeIdentifier]
	public interface IModelView
	{
		/// <summary>
		/// This GetNext has its own DispId and slot in IModelView's vtable, separate from
		/// IModelDoc2.GetNext. The two are distinct calls despite sharing a name.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(45)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GetNext();

		/// <summary>
		/// Transform is read and written through one DispId. Both directions pass a typed interface
		/// pointer rather than IDispatch.
		/// </summary>
		[DispId(51)]
		MathTransform Transform
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(51)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(51)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
		}

		/// <summary>
		/// The window handle comes back as a 64-bit long. Wrapping it with new IntPtr(value) works
		/// in a 64-bit process, but in a 32-bit process it throws OverflowException for values
		/// outside the int range.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(67)]
		long GetViewHWndx64();
	}
}
