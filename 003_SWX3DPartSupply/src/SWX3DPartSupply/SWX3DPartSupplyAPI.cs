using System.Runtime.InteropServices;

namespace SWX3DPartSupply
{
    //----------------------------------------------------------------
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("BE46982F-F8EF-4CE4-BEFB-6FD27251BBA9")]
    internal interface ISWX3DEPartSupplyDownloadJavaScriptObject
    {
        [DispId(1)]
        void SetDocumentHeight([In][MarshalAs(UnmanagedType.I4)] int iHeight);
        [DispId(2)]
        void OnBrowserWindowResizeNotify();
        [DispId(3)]
        void openExt([In][MarshalAs(UnmanagedType.BStr)] string fname);
        [DispId(4)]
        void removedownload([In][MarshalAs(UnmanagedType.I4)] int elemId);
        [DispId(5)]
        void PartSupplyClearDownloads();
        [DispId(6)]
        string GetWelcomeResoruceByLanguage([In][MarshalAs(UnmanagedType.BStr)] string iLang);
        [DispId(7)]
        string GetSWLanguageMapping([In][MarshalAs(UnmanagedType.Bool)] bool iSWLang);
        [DispId(8)]
        void SWLogin();
    }

    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("00DBA006-E3E1-449B-ADBC-E0A3E93EB6A5")]
    internal interface ISWX3DEPartSupplyJavaScriptObject
    {
        /// <summary>
        /// Page script passes both arguments as strings, marshalled as BSTR.
        /// </summary>
        [DispId(1)]
        void partsupplyMessageNotify([In][MarshalAs(UnmanagedType.BStr)] string iMethod, [In][MarshalAs(UnmanagedType.BStr)] string iData);

        [DispId(2)]
        void GoToPlatformHomeURL();

        [DispId(3)]
        void SetPartSupplyLoaded([In][MarshalAs(UnmanagedType.Bool)] bool iIsLoaded);
    }
}
