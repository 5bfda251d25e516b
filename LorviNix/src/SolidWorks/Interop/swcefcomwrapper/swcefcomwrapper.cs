/*
 * Declares the browser COM server's interfaces as embedded interop types, matched to the server by
 * GUID, along with the callback interface that this program implements. Every call on
 * SWCEFComApplication after GetToken takes the token it returns, so GetToken comes first. InitCef
 * takes a settings object, so GetSwCEFComSettings must be called before it. A browser is fetched
 * by id, driven through SWCEFComBrowser and tied to a handler with RegisterSwCEFBrowserCallback;
 * from then on the server calls the handler's notify methods.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.swcefcomwrapper
{
	/// <summary>
	/// Embedded interop types of the browser COM server, holding only the members this program calls.
	/// The members carry no DispId, so calls bind by vtable slot: the declaration order is the slot
	/// order, and a server implementing these types must keep it.
	/// </summary>
	[ComImport]
	[Guid("28B4CA26-D840-4463-8254-5D0663996E1C")]
	[TypeIdentifier]
	public interface SWCEFComApplication
	{
		/// <summary>
		/// Both strings cross as BSTRs. The returned token has no members and is used only to be
		/// passed back in later calls.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		SWCEFComToken GetToken([MarshalAs(UnmanagedType.BStr)] string AppName, [MarshalAs(UnmanagedType.BStr)] string Key);

		/// <summary>
		/// Returns settings tied to the token; their properties are set on the returned object,
		/// which is then handed to InitCef.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		SWCEFComSettings GetSwCEFComSettings([MarshalAs(UnmanagedType.Interface)] SWCEFComToken Token);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		SWCEFComCookieManager GetSwCEFComCookieManager([MarshalAs(UnmanagedType.Interface)] SWCEFComToken Token);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void InitCef([MarshalAs(UnmanagedType.Interface)] SWCEFComToken Token, [MarshalAs(UnmanagedType.Interface)] SWCEFComSettings Settings);

		/// <summary>
		/// BrowserId picks the browser, and the same id goes to the register and unregister calls
		/// for that browser.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		SWCEFComBrowser GetSwCEFBrowser([MarshalAs(UnmanagedType.Interface)] SWCEFComToken Token, int BrowserId);

		/// <summary>
		/// After this call the server reports page events by calling Handler's methods, which run
		/// in this program.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void RegisterSwCEFBrowserCallback([MarshalAs(UnmanagedType.Interface)] SWCEFComToken Token, int BrowserId, [MarshalAs(UnmanagedType.Interface)] SWCEFComBrowser Browser, [MarshalAs(UnmanagedType.Interface)] ISWCEFComBrowserHandler Handler);

		/// <summary>
		/// OwnerWnd is the window that hosted the browser.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void UnRegisterSwCEFBrowserCallback2([MarshalAs(UnmanagedType.Interface)] SWCEFComToken Token, int BrowserId, [MarshalAs(UnmanagedType.Interface)] SWCEFComBrowser Browser, IntPtr OwnerWnd);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void ExitCef([MarshalAs(UnmanagedType.Interface)] SWCEFComToken Token);
	}

	/// <summary>
	/// An empty interface: the token is only an opaque reference handed back to the server, so it
	/// needs no slots.
	/// </summary>
	[ComImport]
	[Guid("96D7985F-7579-4547-BDBC-00333EDF384C")]
	[TypeIdentifier]
	public interface SWCEFComToken
	{
	}

	/// <summary>
	/// Each property accessor is its own vtable slot, with the getter before the setter, so
	/// reordering properties or their accessors shifts every later slot.
	/// </summary>
	[ComImport]
	[Guid("4C44D906-9322-42BD-87F7-394FC9B77D0B")]
	[TypeIdentifier]
	public interface SWCEFComSettings
	{
		/// <summary>
		/// Without MarshalAs, a bool in a COM interface crosses as a 2-byte VARIANT_BOOL.
		/// </summary>
		bool MultiThreadedMessageLoop
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			set;
		}

		int RemoteDebuggingPort
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			set;
		}

		string Locale
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		bool PersistSessionCookies
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			set;
		}

		string CachePath
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}

	[ComImport]
	[Guid("FA71BE5E-9621-49DC-97EC-15FEFA0C881C")]
	[TypeIdentifier]
	public interface SWCEFComBrowser
	{
		string URL
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// ParentWnd is the handle of the window the browser is drawn in.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void StartBrowser(long ParentWnd);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void ResizeBrowser(int Width, int Height);

		/// <summary>
		/// The script crosses as one BSTR. The method returns nothing, so no script result comes
		/// back through it.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void ExecuteJS([MarshalAs(UnmanagedType.BStr)] string Script);
	}

	[ComImport]
	[Guid("3F0DDF78-B2D2-4027-8E41-A9C5008DB486")]
	[TypeIdentifier]
	public interface SWCEFComCookieManager
	{
		/// <summary>
		/// The string array crosses as a SAFEARRAY of BSTR, with one element per cookie.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SetUrlCookies([MarshalAs(UnmanagedType.BStr)] string URL, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] string[] Cookies);
	}

	/// <summary>
	/// The callbacks the browser raises on the handler registered with RegisterSwCEFBrowserCallback.
	/// </summary>
	[ComImport]
	[Guid("5A0D1716-8090-42EF-841A-FD5D4DCBA607")]
	[TypeIdentifier]
	public interface ISWCEFComBrowserHandler
	{
		/// <summary>
		/// These members carry no MethodImpl attributes because this program implements them, but
		/// their slot order still has to match the server's.
		/// </summary>
		void AddressChangeNotify([MarshalAs(UnmanagedType.BStr)] string NewAddress);
		/// <summary>
		/// Popup is passed by ref, so the handler's change to it reaches the server along with the
		/// bool return.
		/// </summary>
		bool BeforePopupNotify([MarshalAs(UnmanagedType.BStr)] string URL, ref bool Popup);
		void LoadEndNotify(int httpStatus);
		void LoadStartNotify(int TransitionType);
		void LoadingStateChangeNotify(bool IsLoading, bool CanGoBack, bool CanGoForward);
		void BrowserCreatedNotify();
		/// <summary>
		/// All three arguments are ref: the handler can overwrite the path and both flags, and the
		/// server reads them back after the call.
		/// </summary>
		void BeforeDownloadNotify([MarshalAs(UnmanagedType.BStr)] ref string DownloadPathName, ref bool CanBeDownloaded, ref bool ShowSaveAsDialog);
		void DownloadCompletedNotify([MarshalAs(UnmanagedType.BStr)] string DownloadPathName);
		/// <summary>
		/// The method returns nothing; the handler answers by setting cancelNavigation through the
		/// ref parameter.
		/// </summary>
		void BeforeBrowseNotify([MarshalAs(UnmanagedType.BStr)] string RequestURL, bool UserGesture, bool IsRedirect, ref bool cancelNavigation);
		/// <summary>
		/// NewURLStr is ref, so the handler can replace the redirect target.
		/// </summary>
		void ResourceRedirectNotify([MarshalAs(UnmanagedType.BStr)] string OldURLStr, [MarshalAs(UnmanagedType.BStr)] ref string NewURLStr, int StatusCode);
		void ResourceResponseNotify([MarshalAs(UnmanagedType.BStr)] ref string URLStr, ref bool ModifyRequest, int ResourceType);
		void BeforeResourceLoadNotify([MarshalAs(UnmanagedType.BStr)] ref string URLStr, [MarshalAs(UnmanagedType.BStr)] ref string requestTypeName);
		/// <summary>
		/// Every argument except port is ref; the handler answers by assigning username, password
		/// and shouldContinue, which the server reads after the call.
		/// </summary>
		void GetAuthCredentialsNotify([MarshalAs(UnmanagedType.BStr)] ref string origin_url, ref bool isProxy, [MarshalAs(UnmanagedType.BStr)] ref string host,
			int port, [MarshalAs(UnmanagedType.BStr)] ref string realm, [MarshalAs(UnmanagedType.BStr)] ref string scheme,
			ref bool shouldContinue, [MarshalAs(UnmanagedType.BStr)] ref string username, [MarshalAs(UnmanagedType.BStr)] ref string password);
		void ResourceLoadCompleteNotify([MarshalAs(UnmanagedType.BStr)] string RequestURL, [MarshalAs(UnmanagedType.BStr)] string jsonStr);
		void EscapeKeyNotify();
		void SetOwnerWndHandle(long BHandle);
	}

	/// <summary>
	/// Coclass interface of the handler: the same GUID as its default interface.
	/// </summary>
	[ComImport]
	[Guid("5A0D1716-8090-42EF-841A-FD5D4DCBA607")]
	[TypeIdentifier]
	public interface SWCEFComBrowserHandler : ISWCEFComBrowserHandler
	{
	}
}
