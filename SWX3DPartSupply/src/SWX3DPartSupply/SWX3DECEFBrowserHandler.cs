/*
 * Connects a browser panel hosted in a desktop add-in to a parts-supply web app. It answers the
 * panel's navigation, popup, load and redirect callbacks by recognizing parts-supply and platform
 * URLs and then redirecting, cancelling or rewriting the navigation. Per-tenant app origins are
 * read once from the add-in manager's public and private service JSON into static arrays. Static
 * getPartSupplyUrl reads those arrays to build the page URL. After loads it injects JavaScript
 * that forwards page messages to the handler object registered as swxPartSupplyEvent. Cookie sync,
 * logout, home navigation and redirect bookkeeping go through exports of native add-in libraries.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Web.Script.Serialization;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.SW3DEAddinContainer;
using SWDSInternalLib;

namespace SWX3DPartSupply {
    /// <summary>
    /// These attributes expose the handler to COM with a fixed class id and an AutoDual class
    /// interface, so COM clients can reach its notify members through both early and late binding.
    /// </summary>
    [ComVisible(true)]
    [Guid("29808829-1B0F-4EE3-8B6A-B134C18BC7E7")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SWX3DECEFBrowserHandler:SwCEFBrowserHandler,ISwCEFBrowserHandler {
        /// <summary>
        /// Every native import uses the cdecl convention, and string arguments and results are
        /// marshaled as BSTR. All but one come from the same add-in library.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.Cdecl)]
        static extern private void SW3DETaskPaneManager_SyncSWCEFCasCookie();

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern private void SWHttpService_ProcessLogout();

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern private void SWHttpService_Printf([MarshalAs(UnmanagedType.BStr)] string iMessage);

        /// <summary>
        /// This public import is called after a parts-supply page finishes loading, just before the
        /// ready registration.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern void ProcessPartsupplyTopbarNotify();

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string SW3DCompassPanelResourceManager_GetPlatformHomeURL();

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string SW3DCompassPanelResourceManager_GetPartSupplyAppID();

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWPartSupplyEventsHandle_RegisterPartSupplyReady();

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string SW3DCompassPanelBrowserEventHandle_GetPartSupplyPageParameters();

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string SW3DCompassPanelBrowserEventHandle_GetPartSupplyPageParametersInPreviewMode();

        /// <summary>
        /// Given the new address, this decides whether the panel shows a stand-alone login page.
        /// AddressChangeNotify then sends the panel back home.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern private bool SW3DCompassPanelResourceManager_IsPassportLoginAlone([MarshalAs(UnmanagedType.BStr)] string iUrl);

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern private void SWHttpService_GoToHomeUrl();

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern private void SW3DCompassPanelTaskPaneManager_AttachDropHandles();

        /// <summary>
        /// Receives the current platform URL and the same URL with its region segment swapped, as
        /// built by UpdatePlatformUrlRedirect.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern private void SW3DCompassPanelResourceManager_UpdatePlatformUrlRedirect([MarshalAs(UnmanagedType.BStr)] string iOldUrl,
                                                                                            [MarshalAs(UnmanagedType.BStr)] string iNewUrl);
       /// <summary>
       /// The host application object is passed as IDispatch. A true result makes
       /// AddressChangeNotify blank the panel before logout.
       /// </summary>
       [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern private bool SW3DCompassPanelResourceManager_UseSWLogin([MarshalAs(UnmanagedType.IDispatch)] object iSWApp);

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern private bool SW3DCompassPanelResourceManager_HasRegistryURL();

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern private bool SW3DCompassPanelResourceManager_HasSWlibcefVersionChanged();

       /// <summary>
       /// This import comes from the second native library and sets no CharSet. The string it
       /// returns is the start of the preview-mode page URL.
       /// </summary>
       [DllImport("SW3DCompassAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern private string SW3DCompassPanelBrowserEventHandle_GetPlatformPreviewWidgetURL([MarshalAs(UnmanagedType.BStr)] string iAppID);

        /// <summary>
        /// Public and static, so the static URL builder and the static handle registration can
        /// branch on preview mode.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static public extern bool SW3DCompassPanelResourceManager_IsPreviewWidgetMode();

        /// <summary>
        /// BeforeBrowseNotify arms this for a login-page navigation, and the next
        /// AddressChangeNotify consumes it once. It is static, so every handler instance shares it.
        /// </summary>
        private static bool mCheckLoginBlank = false;

        /// <summary>
        /// The getters return the production tenant defaults. IsPartSupplyUrl and getPartSupplyUrl
        /// fall back to these when the service data gives no origin.
        /// </summary>
        public static string getPartSupplyTenantUrlProduction() { return mPartSupplyTenantUrlProduction; }
        public static string getPartSupplyTenantPassportProduction() { return mPartSupplyTenantPassportProduction; }
        public static string getPartSupplyTenantProduction() { return mPartSupplyTenantProduction; }
  
        /// <summary>
        /// Production tenant id, login origin and app origin. Only the id and app origin are read
        /// in this class.
        /// </summary>
        private static string mPartSupplyTenantProduction = "TENANT_ID";
        private static string mPartSupplyTenantPassportProduction = "https://tenant-id-eu1.iam.platform.example";
        private static string mPartSupplyTenantUrlProduction = "https://tenant-id-eu1-3dpsp.platform.example";

        /// <summary>
        /// Host application object taken from the add-in manager in the constructor. It is only
        /// passed to the native login check.
        /// </summary>
        private ISldWorks mSwApp;
        private ISW3DEAddinManager mAddinManager;
    
        /// <summary>
        /// True after the JS handler object was added to the panel. Unregistering and the injection
        /// of page message handles both depend on it.
        /// </summary>
        private bool      mIsJSRegistered;
        /// <summary>
        /// Object registered under the name swxPartSupplyEvent. The injected scripts call its
        /// partsupplyMessageNotify and SetPartSupplyLoaded.
        /// </summary>
        private SWX3DEPartSupplyJavaScriptObjectApi mJSApiObject;
    
        private ISwCEFBrowser mCefBrowser;

        /// <summary>
        /// Command name that ProcessPendingCmd consumes and then clears.
        /// </summary>
        private string mPendingCmd;

        /// <summary>
        /// Tenant ids, index-aligned with mOnepartwrapperUrlArray. This array belongs to each
        /// instance, while the URL array is static.
        /// </summary>
        private string[] mTenantArray;
        /// <summary>
        /// Set by IsPartSupplyUrl to the tenant of the matched origin, or to the first platform's
        /// id when nothing matches.
        /// </summary>
        private string mTenant;
        /// <summary>
        /// Static scheme-plus-host origins, one slot per platform. A slot stays null when that
        /// platform lists no OnePartWrapper service.
        /// </summary>
        public static string[] mOnepartwrapperUrlArray;
        /// <summary>
        /// The last origin IsPartSupplyUrl matched. getPartSupplyUrl prefers it over the first
        /// slot.
        /// </summary>
        public static string mOnepartwrapperUrl;
        
        /// <summary>
        /// Static, so the cache purge script is injected at most once while this stays true, across
        /// all instances.
        /// </summary>
        private static bool cachesDeleted = false;

        /// <summary>
        /// The manager supplies the browser, the host app and the JS API object. All three must
        /// exist before any callback arrives, since the callbacks use them without null checks.
        /// </summary>
        public SWX3DECEFBrowserHandler(object addinMgr) {
            mAddinManager = (ISW3DEAddinManager)addinMgr;   
            this.mCefBrowser = mAddinManager.GetPanelBrowserControl();
            this.mSwApp = mAddinManager.GetSWApp();
            mJSApiObject = new SWX3DEPartSupplyJavaScriptObjectApi(mAddinManager);
            // The result is discarded. IsPartSupplyUrl calls this again before matching and only
            // re-reads the services while an array is still null.
            InitPartSupplyUrl();
        }
        
        /**
         * UnregisterJavaScriptObject
         */
        public void UnregisterJavaScriptObject() {
            // Removal happens only when an add was recorded, so a second call does nothing.
            if (mIsJSRegistered) {
                mCefBrowser.RemoveJSHandler("swxPartSupplyEvent", mJSApiObject);
                mIsJSRegistered = false;
            }
        }

        /**
         * RegisterJavaScriptObject
         */ 
        private void RegisterJavaScriptObject() {            
            // The name must match the swxPartSupplyEvent identifier used by the injected scripts.
            // AddressChangeNotify calls this on each address change that reaches its end, whether
            // or not the flag is already set.
            mAddinManager.AddJSHandlerToPanelBrowser("swxPartSupplyEvent", mJSApiObject);
            mIsJSRegistered = true;
        }

        /**
         * ProcessPendingCmd
         */
        public void ProcessPendingCmd() {
            // Only two command names are recognized. Any other value, including empty, runs
            // nothing.
            if (mPendingCmd == "RegisterJavaScriptObject") {
                RegisterJavaScriptObject();
            }
            else if (mPendingCmd == "TestuploadProduct") {
                mCefBrowser.ExecuteJS("alert('helloworld')");
                mCefBrowser.ExecuteJS("alert(typeof sw3DPrintConnector !== 'undefined' ?sw3DPrintConnector.uploadProduct():'sw3DPrintConnector undefined')");
            }
            // Clearing after dispatch makes each pending command run at most once.
            mPendingCmd = "";
        }           
    
        /**
         * isMySessionURL
         */ 
        public bool isMySessionURL(string iUrl) {
            // An empty URL returns false before the platform URL is fetched.
            if (iUrl.Length == 0) {
                return false;
            }
            return (iUrl.Contains("#app:ENOWSES_AP") && iUrl.Contains(mAddinManager.GetPlatformURL()));
        }

            /**
         * isDefaultPlatformURL
         */ 
        public bool isDefaultPlatformURL(string iUrl) {
            if (iUrl.Length == 0) {
                return false;
            }
            return (iUrl.Contains("#app:") == false && iUrl.Contains(mAddinManager.GetPlatformURL()));
        }
    
      /**
         * isPassportURL
         */ 
        public bool isPassportURL(string iUrl) {
            if (iUrl.Length == 0) {
                return false;
            }
            // A plain substring test against the manager's passport URL, so any page under that
            // login origin counts.
            return (iUrl.Contains(mAddinManager.GetPassportURL()));
        }

        /**
         * ProcessAddressChangeNotify
         */
        private void ProcessAddressChangeNotify() {
            // The native drop handles are re-attached after each handled address change.
            // AddressChangeNotify reaches this only when it did not redirect or log out earlier.
            SW3DCompassPanelTaskPaneManager_AttachDropHandles();
        }//ProcessAddressChangeNotify

        /**
         * Reassign_dscef_receivedString
         */
        private void Reassign_dscef_receivedString() {
            // The global flag makes the script install once per page context.
            // reassign_receivedString is scheduled every 5000 ms, and count goes 1 to 12, so it
            // runs 12 times over about a minute.
            string execTextRunIt = "if (typeof SWAAddin_Reassign_dscef === 'undefined') {";
            execTextRunIt += "SWAAddin_Reassign_dscef = true;";
            execTextRunIt += "(function Reassign_dscef(){";
            execTextRunIt += "var count = 0;";
            execTextRunIt += "function reassign_receivedString(){";
            // Each run loads the PlatformAPI module through require. When dscef exists without
            // receivedString, the run defines it to publish the incoming message on the
            // 'webinwin:win:notification' topic. An existing receivedString is left alone.
            execTextRunIt += "require(['DS/PlatformAPI/PlatformAPI'], function(PlatformAPI) {";
            execTextRunIt += "if (typeof dscef !== 'undefined' && typeof dscef.receivedString === 'undefined'){";
            execTextRunIt += "dscef.receivedString = function(message) {";
            execTextRunIt += "PlatformAPI.publish('webinwin:win:notification', message);";
            execTextRunIt += "};";
            execTextRunIt += "console.log('SWAddin: dscef.receivedString reassigned!');";
            execTextRunIt += "}";
            execTextRunIt += "});";
            execTextRunIt += "if (count < 12) {";
            execTextRunIt += "count += 1;";
            execTextRunIt += "setTimeout(reassign_receivedString, 5000);";
            execTextRunIt += "}";
            execTextRunIt += "}";
            // The count is raised before the first timer, so the first run sees 1. That run plus
            // eleven more leaves count at 12 and stops the chain.
            execTextRunIt += "count += 1;";
            execTextRunIt += "setTimeout(reassign_receivedString, 5000);";
            execTextRunIt += "})();}";
            mAddinManager.ExecuteJSOnBrowser(execTextRunIt);
        }
        
        /**
        * AddressChangeNotify
        */ 
        public void AddressChangeNotify(string NewAddress) {
            // The native logger receives every new address before any branch is taken.
            SWHttpService_Printf("AddressChangeNotify: " + NewAddress);
            // For a login-page address, only the optional blanking and the native logout run.
            // Handler registration and cookie sync are skipped by the early return.
            if (isPassportURL(NewAddress)) {
                if (SW3DCompassPanelResourceManager_UseSWLogin(mSwApp) == true) {
                    mAddinManager.SetPanelBrowserURL("about:blank");
                }
                SWHttpService_ProcessLogout();
                return;
            }
            // This is a one-shot check armed by BeforeBrowseNotify. After 3000 ms, if the page is
            // still under the platform URL and has no body, the injected script reloads it.
            if (mCheckLoginBlank) {
                mCheckLoginBlank = false;
                string execTextRunIt = "(function checkLoginBlank() {";
                execTextRunIt += "function checkBodyBlank() {";
                // The platform URL is placed inside a single-quoted JS string, so the test is a
                // prefix match on location.href.
                execTextRunIt += "if(location.href.startsWith('" + mAddinManager.GetPlatformURL() + "')){";
                execTextRunIt += "if(!document.body) location.reload()}";
                execTextRunIt += "}";
                execTextRunIt += "setTimeout(checkBodyBlank, 3000);})();";
                mAddinManager.ExecuteJSOnBrowser(execTextRunIt);
            }
            // Without a registry URL, landing on the bare platform page is sent to the native home
            // URL. This happens only when that home URL is itself a session app URL, so a home URL
            // that is just the bare page is never reloaded in a loop.
            string defaultUrl = SW3DCompassPanelResourceManager_GetPlatformHomeURL();
            if (SW3DCompassPanelResourceManager_HasRegistryURL() == false 
                && isDefaultPlatformURL(NewAddress) && isMySessionURL(defaultUrl)) {
                mAddinManager.SetPanelBrowserURL(defaultUrl);
                return;
            }

            // For a stand-alone login page, the panel is pointed at home and then blanked, and the
            // native service navigates home. The return skips JS registration for this address.
            if (SW3DCompassPanelResourceManager_IsPassportLoginAlone(NewAddress)) {
               mAddinManager.SetPanelBrowserURL(defaultUrl);
               // workaround to reload CEF browser to avoid ancient JSBridge handles 
               mAddinManager.SetPanelBrowserURL("about:blank");
               SWHttpService_GoToHomeUrl();
               return;
            }

            // Registration runs before the cookie sync and the drop-handle attach, so
            // swxPartSupplyEvent exists for scripts injected at load end.
            RegisterJavaScriptObject();
            if (NewAddress.Contains(mAddinManager.GetPlatformURL())) {
                SW3DETaskPaneManager_SyncSWCEFCasCookie();
            }
            ProcessAddressChangeNotify();
        }

        /**
         * InitPartSupplyUrl
         */
        private bool InitPartSupplyUrl() {
            // The result is true when the arrays already exist, or when this read found at least
            // one OnePartWrapper service. The read happens only while an array is null, and both
            // service JSON documents must deserialize to non-null. Otherwise the arrays stay null
            // and false is returned.
            bool initFlag = false;
            // mOnepartwrapperUrlArray is static but mTenantArray is per instance. A new handler
            // therefore reads the services again and replaces the shared URL array.
            if ((mOnepartwrapperUrlArray == null) || (mTenantArray == null)) {
                string servicesPublicJsonStr = mAddinManager.GetMyAppPublicServices();
                JavaScriptSerializer serializerPub = new JavaScriptSerializer();
                dynamic myAppPubServicesData = serializerPub.Deserialize<dynamic>(servicesPublicJsonStr);

                string servicesPrivateJsonStr = mAddinManager.GetMyAppPrivateServices();
                JavaScriptSerializer serializerPrivate = new JavaScriptSerializer();
                dynamic myAppPrivateServicesData = serializerPrivate.Deserialize<dynamic>(servicesPrivateJsonStr);

                if((myAppPubServicesData != null) && (myAppPrivateServicesData != null)) {
                    // Arrays are counted as ICollection: Mono's serializer gives nested arrays as
                    // ArrayList, the .NET Framework's as object[].
                    // Public platforms take indexes 0..n-1 and private platforms follow them, so a
                    // tenant id and its OnePartWrapper origin share the same index in both arrays.
                    int totalTenant = ((System.Collections.ICollection)myAppPubServicesData["platforms"]).Count + ((System.Collections.ICollection)myAppPrivateServicesData["platforms"]).Count;
                    // Both arrays get one slot per platform, public and private together. Slots
                    // stay null where no value is found.
                    mTenantArray = new string[totalTenant];
                    mOnepartwrapperUrlArray = new string[totalTenant];
                        
                    int numPlatform = ((System.Collections.ICollection)myAppPubServicesData["platforms"]).Count;
                    for (int pltIdx = 0; pltIdx < numPlatform; pltIdx++) {
                        dynamic myAppPubServicesPltArray = myAppPubServicesData["platforms"][pltIdx]["services"];
                        // Each platform's tenant id is stored whether or not it lists the service,
                        // which keeps ids aligned with the URL slots.
                        mTenantArray[pltIdx] = myAppPubServicesData["platforms"][pltIdx]["id"];
                        
                        int numServices = ((System.Collections.ICollection)myAppPubServicesPltArray).Count;
                        for (int idx = 0; idx < numServices; idx++) {
                            // Both spellings of the service id are accepted. The dynamic
                            // comparison is string equality on the deserialized value.
                            if (myAppPubServicesPltArray[idx]["id"] == "OnePartWrapper" || myAppPubServicesPltArray[idx]["id"] == "onepartwrapper" ) {
                                Uri appURI = new Uri(myAppPubServicesPltArray[idx]["url"]);
                                mOnepartwrapperUrlArray[pltIdx] = appURI.Scheme + Uri.SchemeDelimiter + appURI.Host;
                                initFlag = true;
                            }
                        }   //for each service
                    }

                    // Private platforms are stored after the public ones. With 2 public and 1
                    // private platform, the private one uses index 2 in both arrays.
                    int numPubPlatform = numPlatform;
                    numPlatform = ((System.Collections.ICollection)myAppPrivateServicesData["platforms"]).Count;
                    for (int pltIdx = 0; pltIdx < numPlatform; pltIdx++) {
                        dynamic myAppPrivateServicesPltArray = myAppPrivateServicesData["platforms"][pltIdx]["services"];
                        mTenantArray[numPubPlatform + pltIdx] = myAppPrivateServicesData["platforms"][pltIdx]["id"];
                        
                        int numServices = ((System.Collections.ICollection)myAppPrivateServicesPltArray).Count;
                        for (int idx = 0; idx < numServices; idx++) {
                            if (myAppPrivateServicesPltArray[idx]["id"] == "OnePartWrapper" || myAppPrivateServicesPltArray[idx]["id"] == "onepartwrapper" ) {
                                Uri appURI = new Uri(myAppPrivateServicesPltArray[idx]["url"]);
                                mOnepartwrapperUrlArray[numPubPlatform + pltIdx] = appURI.Scheme + Uri.SchemeDelimiter + appURI.Host;
                                initFlag = true;
                            }
                        }   //for each service
                    }
                }   //check services !=null
            }   //if OnepartwrapperUrlArray is empty
            else {
                // Once the arrays exist, this reports true even when the first read found no
                // OnePartWrapper service.
                initFlag = true;
            }
            return initFlag;
        }   //InitPartSupplyUrl

        /**
         * getPartSupplyTestUrl
         */
        public static string getPartSupplyTestUrl() {
            // The test URL is read from the environment on every call. An unset or empty variable
            // yields "".
            string url = "";

            string envTestUrl = Environment.GetEnvironmentVariable("SW3DEXPERIENCEAddin_PartSupplyTestUrl");
            if (envTestUrl != null && envTestUrl.Length > 0) { 
                url = envTestUrl;                         
            }
            return url;
        }

        /**
         * getPartSupplyUrl
         */ 
        public static string getPartSupplyUrl() {
            // Uses the tenant URL matched last by IsPartSupplyUrl, otherwise the first platform's
            // entry; mOnepartwrapperUrlArray must already be filled. When the first platform lists
            // no OnePartWrapper service, the production tenant URL stands in for that entry.
            string url = (mOnepartwrapperUrl != null && mOnepartwrapperUrl.Length>0) ? mOnepartwrapperUrl : mOnepartwrapperUrlArray[0] ?? getPartSupplyTenantUrlProduction();
            // A non-empty test URL replaces the chosen origin completely, so the page path is then
            // appended to the test URL.
            string tUrl = getPartSupplyTestUrl();
            if ( tUrl.Length > 0 ) {
                url = tUrl;
            }

            string myAppTabPageUrl = "/" + SW3DCompassPanelBrowserEventHandle_GetPartSupplyPageParameters();
            url += myAppTabPageUrl;

            // In preview mode with no test URL, everything built so far is discarded. The URL
            // becomes the preview widget URL for the app id, a "/", and the preview-mode
            // parameters.
            if (SW3DCompassPanelResourceManager_IsPreviewWidgetMode() && tUrl.Length == 0) {          
                url = SW3DCompassPanelBrowserEventHandle_GetPlatformPreviewWidgetURL(SW3DCompassPanelResourceManager_GetPartSupplyAppID()) + "/" + 
                      SW3DCompassPanelBrowserEventHandle_GetPartSupplyPageParametersInPreviewMode();
            }
            return url;
            
        }//getPartSupplyUrl

        /**
         * IsPartSupplyPreviewWidgetUrl
         */
        private bool IsPartSupplyPreviewWidgetUrl(string iURL) {
            bool ret = false;
            // A URL counts as a preview widget URL when it contains any of these three markers,
            // the same ones the preview script looks for in child frame addresses.
            if ((iURL.Contains("X3DPSLY_AP"))  || 
                (iURL.Contains("X3DPSCR_AP"))  || 
                (iURL.Contains("X3DPSCM_AP"))) {
                ret = true;
            }  
            return ret;
       }//IsPartSupplyPreviewWidgetUrl

        /**
         * IsPartSupplyUrl
         */
        private bool IsPartSupplyUrl(string iURL) {
            // Besides answering, a match updates mOnepartwrapperUrl and mTenant. The checks run in
            // this order: discovered origins, the fixed production host, the production tenant
            // origin, then the test URL. If initialization fails, false is returned before any of
            // them, including the test URL.
            bool ret = false;
            if (InitPartSupplyUrl() == false) {
               return ret;
            }
 
            // mTenant is reset to the first platform's id on every call, and a later origin match
            // overrides it.
            if (mTenantArray.Length > 0) {
               mTenant = mTenantArray[0];
            }

            // The first matching slot wins. Null slots, for platforms without the service, are
            // skipped.
            for(int idx = 0; idx < mOnepartwrapperUrlArray.Length; idx ++ ) {
                if(mOnepartwrapperUrlArray[idx] != null && iURL.Contains(mOnepartwrapperUrlArray[idx])) {
                    // The match is kept in the static field that getPartSupplyUrl prefers. It
                    // stays set through later calls that match nothing.
                    mOnepartwrapperUrl = mOnepartwrapperUrlArray[idx];
                    mTenant = mTenantArray[idx];
                    ret = true;
                    break;
                }
            } //for each onepartwrapperUrl 

            if (!ret) {
                // A match on the fixed host returns true without touching the current origin or
                // tenant.
                string prodUrl = "https://partsupply.3dexperience.3ds.com";
                ret = iURL.Contains(prodUrl);                
            }

            if (!ret) {
                string urlp = getPartSupplyTenantUrlProduction();
                ret = iURL.Contains(urlp);                
                if (ret) {
                    // The production tenant becomes current only when no origin has been matched
                    // before. An earlier match is kept.
                    if (mOnepartwrapperUrl == null || mOnepartwrapperUrl.Length == 0) {
                        mOnepartwrapperUrl = getPartSupplyTenantUrlProduction();
                        mTenant = getPartSupplyTenantProduction();

                    }
                }
            }

            // The test URL is tried last, and a match on it changes no fields.
            if (!ret && getPartSupplyTestUrl().Length > 0) {            
                ret = iURL.Contains(getPartSupplyTestUrl());
            }

            return ret;
        }//IsPartSupplyUrl

        /**
        * BeforePopupNotify
        */
        public void BeforePopupNotify(string URL, ref bool Continue) {
            // IsPartSupplyUrl runs first, so the popup's origin is recorded before
            // getPartSupplyUrl reads it. The popup is cancelled and the panel navigates to the
            // built page. Other popups keep the caller's Continue value.
            if(IsPartSupplyUrl(URL)) {
                string url = getPartSupplyUrl();
                mAddinManager.SetPanelBrowserURL(url);
                Continue = false;
            }
         }//BeforePopupNotify

        /**
        * LoadPolyfill
        */
        private void LoadPolyfill()
        {
            // Adds replaceAll only when the engine lacks it. A string argument has its regex
            // special characters escaped, so it is matched literally as the native one does.
            string execTextRunIt = "if(!String.prototype.replaceAll) {";
            execTextRunIt += "String.prototype.replaceAll = function(str, newStr){";
            execTextRunIt += "if (Object.prototype.toString.call(str).toLowerCase() === '[object regexp]') {";
            execTextRunIt += "return this.replace(str, newStr); }";
            // The escape pattern puts a backslash before each special character. For str 'a.b' the
            // built regex is a\.b with flag g, so 'a.bxab'.replaceAll('a.b','-') gives '-xab', not
            // '---'.
            execTextRunIt += "return this.replace(new RegExp(String(str).replace(/[.*+?^${}()|[\\]\\\\]/g, '\\\\$&'), 'g'), newStr); };";
            execTextRunIt += "}";
            mAddinManager.ExecuteJSOnBrowser(execTextRunIt);
        }


        /**
        * DeleteWindowCaches
        */
        private void DeleteWindowCaches()
        {
            // The flag is set before the script runs, so the purge is tried only once even when
            // the page has no caches API. It happens only when the native side reports a changed
            // browser library version.
            if (cachesDeleted == false && SW3DCompassPanelResourceManager_HasSWlibcefVersionChanged() == true)
            {
                cachesDeleted = true;
                string execTextRunIt = "if('caches' in window) {";
                execTextRunIt += "caches.delete('3DCompass-service').then(function(boolean) {";
                execTextRunIt += "console.log('caches 3DCompass-service deleted');";
                execTextRunIt += "});}";
                mAddinManager.ExecuteJSOnBrowser(execTextRunIt);
            }
        }

        /**
         * LoadStartNotify
         */
        public void LoadStartNotify(int TransitionType)
        {
            // The polyfill is injected at every load start, while the cache purge runs only the
            // first time its condition holds.
            LoadPolyfill();
            DeleteWindowCaches();
        }

        /**
         * RegisterPartSupplyHandles
         */
        public static void RegisterPartSupplyHandles(ISW3DEAddinManager addinManager)
        {
         
            // This is static so it can run with any add-in manager. The injected script expects
            // swxPartSupplyEvent to be registered already.
            SWHttpService_Printf("RegisterPartSupplyHandles called\n");
            string execTextRunIt;
            // In preview mode the bridge and the parts-supply window may live in child frames, so
            // the script searches the iframes. Outside preview mode it waits for a global OpApi.
            if (SW3DCompassPanelResourceManager_IsPreviewWidgetMode())
            {
        
                execTextRunIt = "console.log('SWAAddinRegisterPartSupplyHandles start ', typeof SWAAddin_Register_PartSupplyHandles );";
                // The global flag limits the polling loop to one instance per page. The unload
                // listener deletes the flag so a later injection can start again.
                execTextRunIt += "if (typeof SWAAddin_Register_PartSupplyHandles === 'undefined' ) {";
                execTextRunIt += "console.log('SWAAddinRegisterPartSupplyHandles Enter ' + typeof swxPartSupplyWindow);";
                execTextRunIt += "SWAAddin_Register_PartSupplyHandles = true;";
                execTextRunIt += "(function SWAAddinRegisterPartSupplyHandles(){";
                execTextRunIt += "console.log('SWAAddinRegisterPartSupplyHandles function ', );";
                execTextRunIt += "var swxPartSupplyFrameOpApi = window.OpApi;";
                execTextRunIt += "var swxChildFrames = document.getElementsByTagName('iframe');";
                execTextRunIt += "if (typeof swxPartSupplyFrameOpApi === 'undefined'){";
                // The frame loop has no break, so the last child frame that exposes OpApi is used.
                execTextRunIt += "    for (let ii = 0; ii < swxChildFrames.length; ii++) {";
                execTextRunIt += "        if (swxChildFrames[ii].contentWindow.OpApi) {";
                execTextRunIt += "            swxPartSupplyFrameOpApi = swxChildFrames[ii].contentWindow.OpApi;";
                execTextRunIt += "        }";
                execTextRunIt += "    }";
                execTextRunIt += "}";
                execTextRunIt += "if(typeof swxPartSupplyWindow === 'undefined') {";
                execTextRunIt += "for (let ii = 0; ii < swxChildFrames.length; ii++) {";
                execTextRunIt += "console.log('SWAAddinRegisterPartSupplyHandles frame ii= '+ ii  + ' ' + swxChildFrames[ii].contentWindow.location.href);";
                // The first child frame whose address contains one of the three preview markers
                // becomes swxPartSupplyWindow. These are the same markers
                // IsPartSupplyPreviewWidgetUrl tests.
                execTextRunIt += "if (swxChildFrames[ii].contentWindow.location.href.includes('X3DPSLY_AP') || swxChildFrames[ii].contentWindow.location.href.includes('X3DPSCM_AP') || swxChildFrames[ii].contentWindow.location.href.includes('X3DPSCR_AP')) {";
                execTextRunIt += "swxPartSupplyWindow = swxChildFrames[ii].contentWindow; break;}}";
                execTextRunIt += "console.log('SWAAddinRegisterPartSupplyHandles found swxPartSupplyWindow = ' + typeof swxPartSupplyWindow);";
                execTextRunIt += "if(typeof swxPartSupplyWindow !== 'undefined') {";
                // On unload the page reports not loaded and clears both globals. LoadEndNotify can
                // then register again, because it checks the loaded state.
                execTextRunIt += "swxPartSupplyWindow.addEventListener('unload', function() {";
                execTextRunIt += "swxPartSupplyEvent.SetPartSupplyLoaded(false);";
                execTextRunIt += "console.log('SWAAddinRegisterPartSupplyHandles swxPartSupplyWindow unload ' + swxPartSupplyWindow.location.href);";
                execTextRunIt += "delete SWAAddin_Register_PartSupplyHandles;";
                execTextRunIt += "delete swxPartSupplyWindow;";
                execTextRunIt += "});";
                execTextRunIt += "console.log('SWAAddinRegisterPartSupplyHandles swxPartSupplyWindow found ' + swxPartSupplyWindow.location.href);";
                // The loaded state is reported as soon as the window is found, even when OpApi is
                // not yet available.
                execTextRunIt += "swxPartSupplyEvent.SetPartSupplyLoaded(true);";
                execTextRunIt += "}";
                execTextRunIt += "}";
                execTextRunIt += "console.log('SWAAddinRegisterPartSupplyHandles swxPartSupplyFrameOpApi = ' + swxPartSupplyFrameOpApi);";
                execTextRunIt += "if(typeof swxPartSupplyFrameOpApi !== 'undefined' && ";
                execTextRunIt += "typeof swxPartSupplyWindow !== 'undefined'";
                execTextRunIt += "){";
                // Each of the seven message names is forwarded to the handler object with its data
                // as a JSON string. A 'ready' message with component actions disabled is then
                // sent.
                execTextRunIt += "swxPartSupplyFrameOpApi.registerHandler('ready', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('ready', JSON.stringify(data)); });";
                execTextRunIt += "swxPartSupplyFrameOpApi.registerHandler('over', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('over', JSON.stringify(data)); });";
                execTextRunIt += "swxPartSupplyFrameOpApi.registerHandler('open', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('open', JSON.stringify(data)); });";
                execTextRunIt += "swxPartSupplyFrameOpApi.registerHandler('insert', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('insert', JSON.stringify(data)); });";
                execTextRunIt += "swxPartSupplyFrameOpApi.registerHandler('replace', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('replace', JSON.stringify(data)); });";
                execTextRunIt += "swxPartSupplyFrameOpApi.registerHandler('download', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('download', JSON.stringify(data)); });";
                execTextRunIt += "swxPartSupplyFrameOpApi.registerHandler('setDownloadFolder', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('setDownloadFolder', JSON.stringify(data)); });";
                execTextRunIt += "swxPartSupplyFrameOpApi.sendMessage('ready', {\"activate3DSpaceComponentActions\": false});";
                execTextRunIt += "} else {";
                execTextRunIt += "console.log('SWAAddinRegisterPartSupplyHandles setTimeout');";
                // Without both OpApi and the window, the function retries every 200 ms with no
                // limit.
                execTextRunIt += "setTimeout(SWAAddinRegisterPartSupplyHandles, 200);}";
                execTextRunIt += "})();}";

            }
            else
            {
                execTextRunIt = "if (typeof SWAAddin_Register_PartSupplyHandles === 'undefined') {";
                execTextRunIt += "SWAAddin_Register_PartSupplyHandles = true;";
                execTextRunIt += "(function SWAAddinRegisterPartSupplyHandles(){";
                // The same seven forwarders and the same 'ready' message apply here. They are
                // installed once a global OpApi appears, polling every 200 ms.
                execTextRunIt += "if(typeof OpApi !== 'undefined') { OpApi.registerHandler('ready', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('ready', JSON.stringify(data)); });";
                execTextRunIt += "OpApi.registerHandler('over', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('over', JSON.stringify(data)); });";
                execTextRunIt += "OpApi.registerHandler('open', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('open', JSON.stringify(data)); });";
                execTextRunIt += "OpApi.registerHandler('insert', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('insert', JSON.stringify(data)); });";
                execTextRunIt += "OpApi.registerHandler('replace', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('replace', JSON.stringify(data)); });";
                execTextRunIt += "OpApi.registerHandler('download', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('download', JSON.stringify(data)); });";
                execTextRunIt += "OpApi.registerHandler('setDownloadFolder', function(data) { swxPartSupplyEvent.partsupplyMessageNotify('setDownloadFolder', JSON.stringify(data)); });";
                execTextRunIt += "OpApi.sendMessage('ready', {\"activate3DSpaceComponentActions\": false});}";
                execTextRunIt += "else {";
                execTextRunIt += "console.log('SWAAddinRegisterPartSupplyHandles setTimeout');";
                execTextRunIt += "setTimeout(SWAAddinRegisterPartSupplyHandles, 200);}";
                execTextRunIt += "})();}";
            }
            addinManager.ExecuteJSOnBrowser(execTextRunIt);
        }

        /**
         * LoadEndNotify
         */
        public void LoadEndNotify(int TransitionType) {            
            // Registration requires mIsJSRegistered because the injected scripts call the handler
            // object. In preview mode it also requires a preview widget URL and a page not yet
            // reported loaded, so each loaded page registers once.
            string curBrowserURLStr = mAddinManager.GetPanelBrowserURL();
            if (SW3DCompassPanelResourceManager_IsPreviewWidgetMode()) {
                //only register opapi handles for partsupply preview widget mode
                if (IsPartSupplyPreviewWidgetUrl(curBrowserURLStr) &&  SWAddinComponent.IsPartSupplyLoaded() == false && mIsJSRegistered) {
                    RegisterPartSupplyHandles(mAddinManager);
                }
            }
            else if (mIsJSRegistered) {
                RegisterPartSupplyHandles(mAddinManager);
            }

            // IsPartSupplyUrl also records the matched origin here. For a parts-supply page, the
            // native top-bar notify runs before the ready registration.
            if (IsPartSupplyUrl(curBrowserURLStr)) {
                //process partsupply topbar notify
                ProcessPartsupplyTopbarNotify();
                //notify partsupply app to be loaded
                SWPartSupplyEventsHandle_RegisterPartSupplyReady();
            }
            
            
            if (isMySessionURL(curBrowserURLStr)) {
                // Setting the environment variable to exactly "1" turns off the receivedString
                // reassignment. Any other value or an unset variable leaves it on.
                if (System.Environment.GetEnvironmentVariable("SW3DEXPERIENCEAddin_DisableDscefReassign") != "1") {
                    Reassign_dscef_receivedString();
                }
            }
            // The cookie sync repeats at load end for any page under the platform URL.
            if (curBrowserURLStr.Contains(mAddinManager.GetPlatformURL())) {
                SW3DETaskPaneManager_SyncSWCEFCasCookie();
            }
        }
        
        /// <summary>
        /// The remaining interface callbacks do nothing. The download callbacks leave their ref
        /// arguments as the caller passed them.
        /// </summary>
        public void LoadingStateChangeNotify(bool IsLoading, bool CanGoBack, bool CanGoForward) {       
        }
        
        public void BrowserCreatedNotify() {
        }
        public void BeforeDownloadNotify(ref string DownloadPathName, ref bool CanBeDownloaded, ref bool ShowSaveAsDialog) {
        }    
        public void DownloadCompletedNotify(string DownloadPathName) {
        }  
    
        /**
        * BeforeBrowseNotify
        */
        public void BeforeBrowseNotify(string RequestURL, bool UserGesture, bool IsRedirect, ref bool cancelNavigation) {
            // In preview mode, once the page has reported parts supply loaded, any further
            // navigation to a parts-supply URL is cancelled. The return skips the checks below.
            if((SW3DCompassPanelResourceManager_IsPreviewWidgetMode()) &&
            IsPartSupplyUrl(RequestURL) && SWAddinComponent.IsPartSupplyLoaded()) {
                    cancelNavigation = true;
                    return;
            }
   
            // Only a URL that starts with "mailto:" takes this branch. If the current page is not
            // parts supply, the navigation continues unchanged, and the passport and parts-supply
            // branches below are skipped.
            if(RequestURL.IndexOf("mailto:") == 0) {
                string curBrowserURLStr = mAddinManager.GetPanelBrowserURL();
                if (IsPartSupplyUrl(curBrowserURLStr)) {
                    //for part supply allow open the mail via default browser
                    cancelNavigation = true;
                    mAddinManager.OpenURLExternal(RequestURL);
                    return;
                }
            }

            else if(isPassportURL(RequestURL)) {
                // Arms the one-shot blank-page reload check for the next address change.
                mCheckLoginBlank = true;
            }

            // check if addinmode is set 
            else if (IsPartSupplyUrl(RequestURL) && RequestURL.Contains("addinmode=") && !RequestURL.Contains("embeddedProfileId=")) {
                cancelNavigation = true;
                string destUrl = getPartSupplyUrl();
                mAddinManager.SetPanelBrowserURL(destUrl);
            }
            else if (IsPartSupplyUrl(RequestURL) && !RequestURL.Contains("addinmode=") && !RequestURL.Contains("embeddedProfileId=")) {
                cancelNavigation = true;
                // The parameters start the query string when RequestURL has none, else join it.
                string destUrl = RequestURL + (RequestURL.Contains("?") ? "&" : "?") + "embeddedProfileId=SW2016&utm_medium=NATIVE_APP";
                mAddinManager.SetPanelBrowserURL(destUrl);
            }
        }

        private string getUrlRegion(string iUrl) {
            string ret = "";
            string prefixInt = "https://";
            string tenantStr = mAddinManager.GetTenant().ToLower();
            string prefix = prefixInt + tenantStr + "-";
            int startPos = prefixInt.Length;
            if (tenantStr.Length > 0 && iUrl.IndexOf(prefix) == 0) {
                startPos = prefix.Length;
            }
            else if (iUrl.IndexOf(prefixInt + "ds3dprint") == 0) {
                startPos = iUrl.IndexOf("-") + 1;
            }

            int endPos = iUrl.IndexOf("-", startPos);
            // A hyphen right at the start position, or none after it, leaves the region empty.
            if (endPos > startPos) {
                ret = iUrl.Substring(startPos, endPos - startPos);
            }

            return ret;
        }

        private void UpdatePlatformUrlRedirect(string OldURLStr, string NewURLStr) {
            // Redirects that leave a login-page URL are never recorded.
            if (isPassportURL(OldURLStr) == true) {
                return;
            }

            string urlRegion = getUrlRegion(NewURLStr);
            string platformUrl = mAddinManager.GetPlatformURL();
            string urlPltRegion = getUrlRegion(platformUrl);
            // string.Replace throws on an empty old value, so an empty platform region must stop
            // here.
            if (urlPltRegion.Length == 0) {
                return;
            }
            string newPlatformUrl = platformUrl.Replace(urlPltRegion, urlRegion);

            //only update redirect when server region is different
            if (urlRegion != urlPltRegion && NewURLStr.Contains(newPlatformUrl)) {
                SW3DCompassPanelResourceManager_UpdatePlatformUrlRedirect(platformUrl, newPlatformUrl);
            }
        }

         public void ResourceRedirectNotify(string OldURLStr, ref string NewURLStr, int StatusCode) {
            // The redirect target is left unchanged. The callback only records a platform region
            // change.
            UpdatePlatformUrlRedirect(OldURLStr, NewURLStr);
         }

        /// <summary>
        /// Resource responses are ignored, and both ref arguments keep their incoming values.
        /// </summary>
        public void ResourceResponseNotify(ref string URLStr, ref bool ModifyRequest, int ResourceType) {

        }
    
    }
}
