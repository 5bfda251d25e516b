namespace SWDSInternalLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Internal services of the application object, reached by casting it. Only the calls this
    /// add-in makes: a token, then registering its panel browser handler with that token. The
    /// GUIDs and DispIds in this file are this copy's own; the stand-in host implements them.
    /// </summary>
    [ComImport, Guid("64550B31-3CEE-41CB-A179-7EF6418A7011"), TypeIdentifier]
    public interface ISldWorksDSInternal
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Token GetToken([In, MarshalAs(UnmanagedType.BStr)] string iName, [In] object iIds);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void RegisterSwCEFBrowserCallback([In, MarshalAs(UnmanagedType.Interface)] Token iToken, [In] int iAddinID, [In, MarshalAs(UnmanagedType.Interface)] SwCEFBrowser iBrowser, [In, MarshalAs(UnmanagedType.Interface)] SwCEFBrowserHandler iHandler);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void UnRegisterSwCEFBrowserCallback([In, MarshalAs(UnmanagedType.Interface)] Token iToken, [In] int iAddinID, [In, MarshalAs(UnmanagedType.Interface)] SwCEFBrowser iBrowser, [In, MarshalAs(UnmanagedType.Interface)] SwCEFBrowserHandler iHandler);
    }

    /// <summary>
    /// Opaque token handed out by GetToken and handed back unchanged.
    /// </summary>
    [ComImport, Guid("489317A8-3299-4AA5-BA8F-72D4AB699D86"), TypeIdentifier]
    public interface Token
    {
    }

    [ComImport, Guid("147A0571-0D47-4108-9E12-BEF990079D6A"), TypeIdentifier]
    public interface ISwCEFBrowser
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void ExecuteJS([In, MarshalAs(UnmanagedType.BStr)] string iScript);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void RemoveJSHandler([In, MarshalAs(UnmanagedType.BStr)] string iObjectName, [In, MarshalAs(UnmanagedType.IDispatch)] object iFunComObject);
    }

    /// <summary>
    /// Coclass interface of the browser. It carries its own GUID: the runtime answers a query for
    /// a GUID with the first interface that has it, so it must not repeat ISwCEFBrowser's.
    /// </summary>
    [ComImport, Guid("9AB79016-B221-4962-A8E4-326CA0AF88C6"), TypeIdentifier]
    public interface SwCEFBrowser : ISwCEFBrowser
    {
    }

    /// <summary>
    /// The callbacks the browser makes into an add-in. The ref arguments let the add-in cancel a
    /// popup, a navigation or a download, or rewrite a URL.
    /// </summary>
    [ComImport, Guid("9B51D1C5-D8C7-4171-B568-0017562E48C5"), TypeIdentifier]
    public interface ISwCEFBrowserHandler
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void AddressChangeNotify([In, MarshalAs(UnmanagedType.BStr)] string NewAddress);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void BeforePopupNotify([In, MarshalAs(UnmanagedType.BStr)] string URL, [In, Out] ref bool Continue);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void LoadStartNotify([In] int TransitionType);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        void LoadEndNotify([In] int TransitionType);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        void LoadingStateChangeNotify([In] bool IsLoading, [In] bool CanGoBack, [In] bool CanGoForward);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        void BrowserCreatedNotify();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        void BeforeDownloadNotify([In, Out, MarshalAs(UnmanagedType.BStr)] ref string DownloadPathName, [In, Out] ref bool CanBeDownloaded, [In, Out] ref bool ShowSaveAsDialog);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        void DownloadCompletedNotify([In, MarshalAs(UnmanagedType.BStr)] string DownloadPathName);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        void BeforeBrowseNotify([In, MarshalAs(UnmanagedType.BStr)] string RequestURL, [In] bool UserGesture, [In] bool IsRedirect, [In, Out] ref bool cancelNavigation);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        void ResourceRedirectNotify([In, MarshalAs(UnmanagedType.BStr)] string OldURLStr, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string NewURLStr, [In] int StatusCode);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        void ResourceResponseNotify([In, Out, MarshalAs(UnmanagedType.BStr)] ref string URLStr, [In, Out] ref bool ModifyRequest, [In] int ResourceType);
    }

    [ComImport, Guid("C36B635F-17D4-4886-A366-595E3C88C81D"), TypeIdentifier]
    public interface SwCEFBrowserHandler : ISwCEFBrowserHandler
    {
    }
}
