using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SWDSInternalLib
{
	/// <summary>
	/// Embedded view of the host's internal services that the add-in reaches by casting the
	/// application object: a token for the add-in, and the registration of a handler that receives
	/// one embedded browser's callbacks. Only the members called here are declared; the GUIDs and
	/// DispIds in this file are this assembly's own, matched by the stand-in host.
	/// </summary>
	[ComImport]
	[Guid("824043E5-1376-4843-9A6D-34CD1C1E4168")]
	[TypeIdentifier]
	public interface ISldWorksDSInternal
	{
		/// <summary>
		/// A token for the named caller and its identifiers (an array of strings in a VARIANT).
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Token GetToken([In][MarshalAs(UnmanagedType.BStr)] string Caller, [In][MarshalAs(UnmanagedType.Struct)] object Ids);

		/// <summary>
		/// From now on the browser's *Notify callbacks reach Handler.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(2)]
		bool RegisterSwCEFBrowserCallback([In][MarshalAs(UnmanagedType.Interface)] Token Token, [In] int AddinID, [In][MarshalAs(UnmanagedType.Interface)] SwCEFBrowser Browser, [In][MarshalAs(UnmanagedType.Interface)] SwCEFBrowserHandler Handler);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(3)]
		bool UnRegisterSwCEFBrowserCallback([In][MarshalAs(UnmanagedType.Interface)] Token Token, [In] int AddinID, [In][MarshalAs(UnmanagedType.Interface)] SwCEFBrowser Browser, [In][MarshalAs(UnmanagedType.Interface)] SwCEFBrowserHandler Handler);
	}

	/// <summary>
	/// Opaque: the add-in only keeps it and hands it back.
	/// </summary>
	[ComImport]
	[Guid("D1B492FE-EE99-48C0-9764-C800080FD942")]
	[TypeIdentifier]
	public interface Token
	{
	}

	/// <summary>
	/// One embedded browser (the panel or the mini panel).
	/// </summary>
	[ComImport]
	[Guid("64F740B9-C2D4-4417-AF24-8DACFF57CC75")]
	[TypeIdentifier]
	public interface ISwCEFBrowser
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1)]
		void ExecuteJS([In][MarshalAs(UnmanagedType.BStr)] string Script);

		/// <summary>
		/// Removes the script object registered under Name; Handler is the object registered.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(2)]
		void RemoveJSHandler([In][MarshalAs(UnmanagedType.BStr)] string Name, [In][MarshalAs(UnmanagedType.IDispatch)] object Handler);
	}

	[ComImport]
	[Guid("18FA22E6-A6BF-4B81-B4B2-C08A148923E2")]
	[TypeIdentifier]
	public interface SwCEFBrowser : ISwCEFBrowser
	{
	}

	/// <summary>
	/// The callbacks a browser makes on the handler registered for it. ref arguments are
	/// written back to the browser: cancelNavigation and Continue decide whether it goes on.
	/// </summary>
	[ComImport]
	[Guid("24BF348D-3269-4A9E-A813-92B7F83C9A4D")]
	[TypeIdentifier]
	public interface ISwCEFBrowserHandler
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1)]
		void AddressChangeNotify([In][MarshalAs(UnmanagedType.BStr)] string NewAddress);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(2)]
		void BeforePopupNotify([In][MarshalAs(UnmanagedType.BStr)] string URL, [In][Out] ref bool Continue);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(3)]
		void LoadStartNotify([In] int TransitionType);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(4)]
		void LoadEndNotify([In] int TransitionType);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(5)]
		void LoadingStateChangeNotify([In] bool IsLoading, [In] bool CanGoBack, [In] bool CanGoForward);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(6)]
		void BrowserCreatedNotify();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(7)]
		void BeforeDownloadNotify([In][Out][MarshalAs(UnmanagedType.BStr)] ref string DownloadPathName, [In][Out] ref bool CanBeDownloaded, [In][Out] ref bool ShowSaveAsDialog);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(8)]
		void DownloadCompletedNotify([In][MarshalAs(UnmanagedType.BStr)] string DownloadPathName);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(9)]
		void BeforeBrowseNotify([In][MarshalAs(UnmanagedType.BStr)] string RequestURL, [In] bool UserGesture, [In] bool IsRedirect, [In][Out] ref bool cancelNavigation);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(10)]
		void ResourceRedirectNotify([In][MarshalAs(UnmanagedType.BStr)] string OldURLStr, [In][Out][MarshalAs(UnmanagedType.BStr)] ref string NewURLStr, [In] int StatusCode);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(11)]
		void ResourceResponseNotify([In][Out][MarshalAs(UnmanagedType.BStr)] ref string URLStr, [In][Out] ref bool ModifyRequest, [In] int ResourceType);
	}

	[ComImport]
	[Guid("8B5B3F15-A0CC-465C-BC5A-4D6380A5BC50")]
	[TypeIdentifier]
	public interface SwCEFBrowserHandler : ISwCEFBrowserHandler
	{
	}
}
