/*
 * Declares three COM interfaces. The first is a manager whose methods return the application
 * object, two browser panel controls, and service strings and tokens, and which also accepts URLs,
 * scripts and handler objects. The other two are callback shapes, one for drag-and-drop and one
 * for UI items. No member has a managed body: the runtime forwards each call to the COM object,
 * passing strings as BSTRs and objects as IDispatch. The TypeIdentifier attributes make the
 * runtime treat each interface as the same type as any declaration with the same GUID, so the
 * GUIDs must stay as they are.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.SW3DEAddinContainer
{
	/// <summary>
	/// This interface has no InterfaceType attribute, so it is treated as dual and early-bound
	/// calls use vtable slots in declaration order. Inserting, removing or reordering members
	/// shifts every later slot, and calls then reach the wrong host method.
	/// </summary>
	[ComImport]
	[Guid("6C5AF259-290A-40D7-AE29-2005D1CFFF13")]
	[TypeIdentifier]
	public interface ISW3DEAddinManager
	{
		/// <summary>
		/// The result is typed dynamic, so its members are resolved late through IDispatch. A
		/// misspelled member therefore compiles and only fails when it is called.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		dynamic GetSWApp();

		/// <summary>
		/// Both panel controls come back as dynamic IDispatch objects. The manager offers a
		/// separate URL or height setter, script runner and JS handler registration for each panel.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		dynamic GetPanelBrowserControl();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		dynamic GetPanelMiniBrowserControl();

		/// <summary>
		/// String results arrive as BSTRs, which the marshaller copies into managed strings. A null
		/// BSTR comes back as a null string, so callers should not assume a value.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetPlatformURL();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetMyAppPublicServices();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetMyAppPrivateServices();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetPassportURL();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetTenant();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int GetAddinID();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SetPanelMiniBrowserHeight([In] int iHeight);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void OpenURLExternal([In][MarshalAs(UnmanagedType.BStr)] string iURL);

		/// <summary>
		/// The handler is passed as IDispatch, so the managed object is exposed through a COM
		/// callable wrapper. Its class must be visible to COM for the host to invoke its members by
		/// name.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void AddJSHandlerToPanelBrowser([In][MarshalAs(UnmanagedType.BStr)] string iObjectName, [In][MarshalAs(UnmanagedType.IDispatch)] object iFunComObject);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void AddJSHandlerToPanelMiniBrowser([In][MarshalAs(UnmanagedType.BStr)] string iObjectName, [In][MarshalAs(UnmanagedType.IDispatch)] object iFunComObject);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SetPanelBrowserURL([In][MarshalAs(UnmanagedType.BStr)] string iURL);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetPanelBrowserURL();

		/// <summary>
		/// The script travels as a single BSTR. The method is void, so nothing the script evaluates
		/// to comes back through this call.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void ExecuteJSOnBrowser([In][MarshalAs(UnmanagedType.BStr)] string iJsScript);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void ExecuteJSOnMiniBrowser([In][MarshalAs(UnmanagedType.BStr)] string iJsScript);

		/// <summary>
		/// This takes any object marshalled as IDispatch. The declaration does not require the
		/// object to implement ISW3DEDragDropHandler, and the same holds for AddUiItemHandler.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void AddDragDropHandler([In][MarshalAs(UnmanagedType.IDispatch)] object iDragDropHandler);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string RequestItemCallbackID();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void AddUiItemHandler([In][MarshalAs(UnmanagedType.IDispatch)] object iUiItemHandler);

		/// <summary>
		/// Each call copies a fresh token out of a BSTR, and nothing in this interface caches it.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetTransientToken();
	}

	/// <summary>
	/// Every method returns void, so results can only travel back through ref parameters. DragEnter
	/// can write both oCookie and oEffect, and DragOver can write only oEffect. Drop and DragLeave
	/// write nothing, and Drop receives iCookie and iEffect by value.
	/// </summary>
	[ComImport]
	[Guid("270DF62A-6105-4F9B-8AA8-D35F01FF0AA9")]
	[TypeIdentifier]
	public interface ISW3DEDragDropHandler
	{
		/// <summary>
		/// Both ref parameters are In/Out: the caller's current values arrive in the method, and
		/// whatever the method leaves in them is copied back.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void DragEnter([In][MarshalAs(UnmanagedType.IDispatch)] object iNotifySource, [In] int iNotifySourceType, [In][MarshalAs(UnmanagedType.BStr)] string iTextData, [In] int iGrfKeyState, [In] double X, [In] double Y, [In][Out] ref int oCookie, [In][Out] ref int oEffect);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void DragOver([In][MarshalAs(UnmanagedType.IDispatch)] object iNotifySource, [In] int iNotifySourceType, [In][MarshalAs(UnmanagedType.BStr)] string iTextData, [In] int iGrfKeyState, [In] double X, [In] double Y, [In] int iCookie, [In][Out] ref int oEffect);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Drop([In][MarshalAs(UnmanagedType.IDispatch)] object iNotifySource, [In] int iNotifySourceType, [In][MarshalAs(UnmanagedType.BStr)] string iTextData, [In] int iCookie, [In] int iEffect, [In] double X, [In] double Y);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void DragLeave([In][MarshalAs(UnmanagedType.IDispatch)] object iNotifySource, [In] int iNotifySourceType);
	}

	/// <summary>
	/// Each callback is keyed by an item ID string. OnAddinContainerEnableItemCallback returns an
	/// int rather than a bool, so its result is a number, not a flag.
	/// </summary>
	[ComImport]
	[Guid("420D7A6A-379C-4DE4-868A-330FFBEFE491")]
	[TypeIdentifier]
	public interface ISW3DEUiItemHandler
	{
		/// <summary>
		/// A bool in a COM interface method marshals as a VARIANT_BOOL by default, and that is how
		/// this result is passed.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		bool IsListeningToContainerItemCallback([In][MarshalAs(UnmanagedType.BStr)] string iItemID);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void OnAddinContainerItemCallback([In][MarshalAs(UnmanagedType.BStr)] string iItemID);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int OnAddinContainerEnableItemCallback([In][MarshalAs(UnmanagedType.BStr)] string iItemID);
	}
}
