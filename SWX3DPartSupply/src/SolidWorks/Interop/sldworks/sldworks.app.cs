using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.sldworks
{
	/// <summary>
	/// Embedded view of the host application, holding only the members this add-in calls. The
	/// GUIDs and DispIds in this file are this assembly's own: the stand-in host implements these
	/// very interfaces, and calls bind by slot in declaration order. Members returned as IDispatch
	/// are typed dynamic, as the compiler types them for embedded interop types, so callers may
	/// assign them straight to the interface they expect.
	/// </summary>
	[ComImport]
	[Guid("5C6D3B72-D444-4BDA-BF65-4BF6278C9D6E")]
	[TypeIdentifier]
	public interface ISldWorks
	{
		[DispId(1)]
		dynamic ActiveDoc
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		/// <summary>
		/// The first open document; the rest follow through IModelDoc2.GetNext. Null when none is
		/// open.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GetFirstDocument();

		/// <summary>
		/// Loads a file of any format the host reads (native or imported). errors is written back.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		dynamic LoadFile4([In][MarshalAs(UnmanagedType.BStr)] string FileName, [In][MarshalAs(UnmanagedType.BStr)] string ArgString, [In][MarshalAs(UnmanagedType.Struct)] object ImportData, [In][Out] ref int Errors);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(4)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object ActivateDoc2([In][MarshalAs(UnmanagedType.BStr)] string Name, [In] bool Silent, [In][Out] ref int Errors);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(5)]
		[return: MarshalAs(UnmanagedType.Interface)]
		stdole.IPictureDisp GetPreviewBitmap([In][MarshalAs(UnmanagedType.BStr)] string FileName, [In][MarshalAs(UnmanagedType.BStr)] string ConfigName);

		/// <summary>
		/// The open document with this name (a file name or a full path), or null.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		dynamic GetOpenDocument([In][MarshalAs(UnmanagedType.BStr)] string Name);

		/// <summary>
		/// Adds an entry to the context menu shown for one selection type in one document type.
		/// The callbacks are named as text and reach the add-in container, which routes them by
		/// item ID.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(7)]
		int AddMenuPopupItem3([In] int DocType, [In] int Identifier, [In] int SelectType, [In][MarshalAs(UnmanagedType.BStr)] string PopupItemName, [In][MarshalAs(UnmanagedType.BStr)] string CallbackFcnAndModule, [In][MarshalAs(UnmanagedType.BStr)] string CustomNames, [In][MarshalAs(UnmanagedType.BStr)] string HintString, [In][MarshalAs(UnmanagedType.BStr)] string BitmapFileName);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(8)]
		bool RemoveMenuPopupItem2([In] int DocType, [In] int Identifier, [In] int SelectType, [In][MarshalAs(UnmanagedType.BStr)] string PopupItemName, [In][MarshalAs(UnmanagedType.BStr)] string CallbackFcnAndModule, [In][MarshalAs(UnmanagedType.BStr)] string CustomNames, [In][MarshalAs(UnmanagedType.BStr)] string HintString, [In][MarshalAs(UnmanagedType.BStr)] string BitmapFileName);
	}

	/// <summary>
	/// The application's events, in the shape the add-in subscribes to them (+= / -=).
	/// </summary>
	[ComImport]
	[Guid("AA2DFA8A-AD89-4F4F-AD99-693CBA3AFBA3")]
	[TypeIdentifier]
	public interface DSldWorksEvents_Event
	{
		event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;
		event DSldWorksEvents_DocumentLoadNotify2EventHandler DocumentLoadNotify2;
		event DSldWorksEvents_FileNewNotify2EventHandler FileNewNotify2;
		event DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler ActiveModelDocChangeNotify;
		event DSldWorksEvents_FileOpenPostNotifyEventHandler FileOpenPostNotify;
		event DSldWorksEvents_OnIdleNotifyEventHandler OnIdleNotify;
	}

	/// <summary>
	/// The application object as a whole: its methods and its events. It has a GUID of its own,
	/// so that a QueryInterface for it never answers with another interface's slots.
	/// </summary>
	[ComImport]
	[Guid("232AB1E1-CA37-40CA-AF38-865A7F041157")]
	[TypeIdentifier]
	public interface SldWorks : ISldWorks, DSldWorksEvents_Event
	{
	}

	/// <summary>
	/// A document of any type. GetType gives its swDocumentTypes_e code; the same object also
	/// implements PartDoc, AssemblyDoc or DrawingDoc for that type.
	/// </summary>
	[ComImport]
	[Guid("9FD74D17-1952-48D9-90F5-2396952C50C4")]
	[TypeIdentifier]
	public interface ModelDoc2 : IModelDoc2
	{
	}

	[ComImport]
	[Guid("F02BB7F1-75FE-472F-AB61-DCA932327DF1")]
	[TypeIdentifier]
	public interface PartDoc
	{
		event DPartDocEvents_DestroyNotifyEventHandler DestroyNotify;
		event DPartDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
	}

	[ComImport]
	[Guid("8ADFE016-F677-4D8D-B726-542DDA9E188C")]
	[TypeIdentifier]
	public interface AssemblyDoc
	{
		/// <summary>
		/// Inserts the file as a component in the named configuration, at the given point in
		/// model coordinates (metres). Returns the component, or null.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object AddComponent4([In][MarshalAs(UnmanagedType.BStr)] string CompName, [In][MarshalAs(UnmanagedType.BStr)] string ConfigName, [In] double X, [In] double Y, [In] double Z);

		event DAssemblyDocEvents_DestroyNotifyEventHandler DestroyNotify;
		event DAssemblyDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
	}

	[ComImport]
	[Guid("8EA4968C-B262-4CDB-B7DB-79E1BFC3D2EF")]
	[TypeIdentifier]
	public interface DrawingDoc
	{
		event DDrawingDocEvents_DestroyNotifyEventHandler DestroyNotify;
		event DDrawingDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
	}

	/// <summary>
	/// A window on a document, with its events.
	/// </summary>
	[ComImport]
	[Guid("BE08E9F4-0B29-4779-A767-B213036BD39A")]
	[TypeIdentifier]
	public interface ModelView : IModelView
	{
		event DModelViewEvents_DestroyNotify2EventHandler DestroyNotify2;
		event DModelViewEvents_RepaintNotifyEventHandler RepaintNotify;
	}

	/// <summary>
	/// Only the type is needed here (IModelDoc2.Extension); no member is called.
	/// </summary>
	[ComImport]
	[Guid("D4CE6CD5-3929-4416-92FA-D8DE27E94ABF")]
	[TypeIdentifier]
	public interface ModelDocExtension
	{
	}

	/// <summary>
	/// A transform as the host's API documents it: ArrayData is 16 doubles, a 3x3 rotation
	/// (row by row, applied to a row vector), a translation, a scale, and three unused values.
	/// </summary>
	[ComImport]
	[Guid("0B886DE5-15A3-4839-AE5D-F94880A85219")]
	[TypeIdentifier]
	public interface MathTransform
	{
		[DispId(1)]
		object ArrayData
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.Interface)]
		MathTransform Inverse();
	}
}
