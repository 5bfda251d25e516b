/*
 * Dual COM interface through which script in the panel page calls into the add-in. A call by name
 * is resolved to the fixed DispIds 1 to 11, so changing an id, the member order or a signature
 * breaks callers bound to the old layout.
 */
using System.Runtime.InteropServices;

namespace SWX3DPartSupplyApiMP
{
    /// <summary>
    /// The methods the panel page calls on SWX3DEPrintJavaScriptObjectApi, registered in the
    /// browser as "sw3DPrintConnector" and "swAddinContainerHelper".
    /// </summary>
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("D4356738-5905-4BF6-8BE4-8C01C6923A72")]
    internal interface ISWX3DEPrintJavaScriptObject
    {
        [DispId(1)]
        void uploadProduct();
        [DispId(2)]
        void SetPlatformCurrentLanguage([In][MarshalAs(UnmanagedType.BStr)] string iLang);
        [DispId(3)]
        void ImmersiveRequestPart();
        [DispId(4)]
        void ImmersiveRemovePart([In][MarshalAs(UnmanagedType.BStr)] string iID);
        [DispId(5)]
        void ImmersiveRequestDriveDocuments([In][MarshalAs(UnmanagedType.BStr)] string iFiles);
        [DispId(6)]
        void ImmersiveApiReady();
        [DispId(7)]
        void WelcomePageNotify([In][MarshalAs(UnmanagedType.BStr)] string fname);
        [DispId(8)]
        void DoVersionUpdate([In][MarshalAs(UnmanagedType.BStr)] string fname);
        [DispId(9)]
        string GetWelcomeResoruceByLanguage([In][MarshalAs(UnmanagedType.BStr)] string iLang);
        /// <summary>
        /// UnmanagedType.Bool makes the vtable form of this method take a 4-byte Win32 BOOL instead
        /// of the default VARIANT_BOOL.
        /// </summary>
        [DispId(10)]
        string GetSWLanguageMapping([In][MarshalAs(UnmanagedType.Bool)] bool iSWLang);
        [DispId(11)]
        void SWLogin();
    }
}
