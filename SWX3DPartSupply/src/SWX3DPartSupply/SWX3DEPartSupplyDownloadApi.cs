/*
 * Connects the part-supply download page in a panel's mini browser to a native library. The script
 * object passes each page call (open a file, remove or clear downloads, fetch welcome or language
 * resources, start login) straight to a native export, and hands the page height to the add-in
 * manager. The browser handler builds one such object and registers it under the script name
 * PartSupplyDownloadEventHandler whenever the reported address is the native download-manager file
 * or the login file. At each load end it runs script that sends the body's scroll height back
 * through that object, and that height becomes the mini browser's height.
 */
using System;
using System.Linq;
using SWDSInternalLib;
using SolidWorks.Interop.sldworks;
using System.Runtime.InteropServices;
using SolidWorks.Interop.SW3DEAddinContainer;

namespace SWX3DPartSupply
{
    /// <summary>
    /// The fixed Guid, ComVisible and AutoDual give the class a stable COM identity and a dual
    /// interface built from its public members.
    /// </summary>
    [Guid("AB5B80E0-7EA9-4C88-8327-BF9900AC5182")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class SWX3DEPartSupplyDownloadJavaScriptObjectApi : ISWX3DEPartSupplyDownloadJavaScriptObject
    {
        /// <summary>
        /// Every string crosses as a BSTR through explicit MarshalAs, so CharSet.Ansi does not
        /// affect them; a returned BSTR is turned into a managed string and released by the
        /// marshaller.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern void ProcessPartsupplyDownLoadManagerOpenExt([In] [MarshalAs(UnmanagedType.BStr)] string ifname);

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern void ProcessPartsupplyDownLoadManagerRemovedownload([In] [MarshalAs(UnmanagedType.I4)] int elemId);

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern void ProcessPartsupplyDownLoadManagerClearDownloads();

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern string SW3DCompassPanelResourceManager_GetMarketplaceWelcomeJSON([MarshalAs(UnmanagedType.BStr)] string iLang);

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern string SW3DCompassPanelResourceManager_GetSWLanguageMapping([MarshalAs(UnmanagedType.VariantBool)] bool iSWLang);

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern void SW3DCompassPanelResourceManager_SWLogin();

        SolidWorks.Interop.sldworks.ISldWorks mSwApp;
        SolidWorks.Interop.SW3DEAddinContainer.ISW3DEAddinManager mAddinManager;

        public SWX3DEPartSupplyDownloadJavaScriptObjectApi(object addinMgr)
        {
            mAddinManager = (SolidWorks.Interop.SW3DEAddinContainer.ISW3DEAddinManager)addinMgr;
            mSwApp = mAddinManager.GetSWApp();
        }

        /// <summary>
        /// Page script calls this with document.body.scrollHeight, which the handler's load-end
        /// script supplies, so the mini browser panel height tracks the page content.
        /// </summary>
        public void SetDocumentHeight(int iHeight)
        {
            mAddinManager.SetPanelMiniBrowserHeight(iHeight);
        }

        public void OnBrowserWindowResizeNotify()
        {
        }

        public void openExt(string fname)
        {
            ProcessPartsupplyDownLoadManagerOpenExt(fname);
        }

        public void removedownload(int elemId)
        {
            ProcessPartsupplyDownLoadManagerRemovedownload(elemId);
        }

        public void PartSupplyClearDownloads()
        {
            ProcessPartsupplyDownLoadManagerClearDownloads();
        }

        public string GetWelcomeResoruceByLanguage(string iLang)
        {
            return SW3DCompassPanelResourceManager_GetMarketplaceWelcomeJSON(iLang);
        }

        public string GetSWLanguageMapping(bool iSWLang)
        {
            return SW3DCompassPanelResourceManager_GetSWLanguageMapping(iSWLang);
        }

        public void SWLogin()
        {
            SW3DCompassPanelResourceManager_SWLogin();
        }
    }

    [Guid("D5D5E802-DC34-4A6F-A399-C8DBD22D3E82")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class SWX3DEMiniCEFBrowserHandler : SwCEFBrowserHandler, ISwCEFBrowserHandler
    {
        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern string GetPartSupplyLoadManagerHtmlFile();

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern string SW3DCompassPanelResourceManager_GetSWLoginHtml();

        SolidWorks.Interop.sldworks.ISldWorks mSwApp;

        SolidWorks.Interop.SW3DEAddinContainer.ISW3DEAddinManager mAddinManager;
        /// <summary>
        /// Tracks whether mJSApiObject is currently added to the mini browser, so Register skips a
        /// second add and Unregister skips a remove that has nothing to remove.
        /// </summary>
        bool mIsJSRegistered = false;
        /// <summary>
        /// One instance is created in the constructor and reused, so RemoveJSHandler receives the
        /// same object that AddJSHandlerToPanelMiniBrowser was given.
        /// </summary>
        SWX3DEPartSupplyDownloadJavaScriptObjectApi mJSApiObject;
        SWDSInternalLib.ISwCEFBrowser mCefBrowser;
        string mPendingCmd;

        public SWX3DEMiniCEFBrowserHandler(object addinMgr)
        {
            mAddinManager = (SolidWorks.Interop.SW3DEAddinContainer.ISW3DEAddinManager)addinMgr;
            mSwApp = mAddinManager.GetSWApp();
            mCefBrowser = mAddinManager.GetPanelBrowserControl();

            mJSApiObject = new SWX3DEPartSupplyDownloadJavaScriptObjectApi(mAddinManager);
        }

        /// <summary>
        /// Asks the manager for the mini browser each time rather than caching it, and does nothing
        /// when the flag says no object is registered.
        /// </summary>
        public void UnregisterJavaScriptObject()
        {
            if (mIsJSRegistered)
            {
                ISwCEFBrowser cefMiniBrowser = mAddinManager.GetPanelMiniBrowserControl();
                cefMiniBrowser.RemoveJSHandler("PartSupplyDownloadEventHandler", mJSApiObject);

                mIsJSRegistered = false;
            }
        }

        private void RegisterJavaScriptObject()
        {
            if (mIsJSRegistered == false)
            {
                mAddinManager.AddJSHandlerToPanelMiniBrowser("PartSupplyDownloadEventHandler", mJSApiObject);

                mIsJSRegistered = true;
            }
        }

        /// <summary>
        /// The typeof guard makes the script a no-op on pages where the object is not registered,
        /// instead of throwing a ReferenceError in the page.
        /// </summary>
        private void GetDocumentHeight()
        {
            string cmd = "if (typeof PartSupplyDownloadEventHandler !== 'undefined') {";
            cmd += "PartSupplyDownloadEventHandler.SetDocumentHeight(document.body.scrollHeight); }";
            mAddinManager.ExecuteJSOnMiniBrowser(cmd);
        }

        public void AddressChangeNotify(string NewAddress)
        {
            String newLayoutFile = GetPartSupplyLoadManagerHtmlFile();
            // Backslashes become forward slashes so the native file paths can match the address's
            // path, which gets the same treatment below.
            newLayoutFile = newLayoutFile.Replace(@"\", "/");

            String sw3DCompassLoginFile = SW3DCompassPanelResourceManager_GetSWLoginHtml();
            sw3DCompassLoginFile = sw3DCompassLoginFile.Replace(@"\", "/");

            // Only a file address whose path is one of these two files counts as one of these pages.
            Uri address;
            String addressPath = Uri.TryCreate(NewAddress, UriKind.Absolute, out address) && address.IsFile
                ? address.LocalPath.Replace(@"\", "/") : null;
            if (String.Equals(addressPath, newLayoutFile, StringComparison.OrdinalIgnoreCase)
                || String.Equals(addressPath, sw3DCompassLoginFile, StringComparison.OrdinalIgnoreCase))
            {
                // Clearing the flag first forces a fresh add every time one of these pages is
                // reached, not only the first time.
                mIsJSRegistered = false;
                RegisterJavaScriptObject();
            }
        }

        /// <summary>
        /// These notifications leave their ref arguments exactly as passed in.
        /// </summary>
        public void BeforePopupNotify(string URL, ref bool Continue)
        {
        }

        public void LoadStartNotify(int TransitionType)
        {
        }

        public void LoadEndNotify(int TransitionType)
        {
            GetDocumentHeight();
        }

        public void LoadingStateChangeNotify(bool IsLoading, bool CanGoBack, bool CanGoForward)
        {
        }

        public void BrowserCreatedNotify()
        {
        }

        public void BeforeDownloadNotify(ref string DownloadPathName, ref bool CanBeDownloaded, ref bool ShowSaveAsDialog)
        {
        }

        public void DownloadCompletedNotify(string DownloadPathName)
        {
        }

        public void BeforeBrowseNotify(string RequestURL, bool UserGesture, bool IsRedirect, ref bool cancelNavigation)
        {
        }

        public void ResourceRedirectNotify(string OldURLStr, ref string NewURLStr, int StatusCode)
        {
        }

        public void ResourceResponseNotify(ref string URLStr, ref bool ModifyRequest, int ResourceType)
        {
        }
    }
}
