/*
 * Handles events from an embedded CEF panel browser owned by the add-in manager, and decides which
 * addresses belong to the print-ordering site. For those addresses it redirects the panel, opens
 * pages in an external browser, or injects JavaScript. The constructor takes the application,
 * browser and a JavaScript API object from the manager; RegisterJavaScriptObject exposes that
 * object to page scripts under two names. IsMakeUrl classifies an address using the service lists
 * that InitMakeUrl parses lazily, and as a side effect records the tenant, base URL and passport
 * that getMakeUrl, uploadProduct and the static getters read later. The navigation callbacks drive
 * these checks, native DLL exports build page parameters and navigate, and environment variables
 * can override the URL, tenant and passport.
 */
using System;
using System.Linq;
using SWDSInternalLib;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.SW3DEAddinContainer;
using System.Web.Script.Serialization;
using System.Runtime.InteropServices;
using System.Threading;

namespace SelraLor
{
    /// <summary>
    /// Exposed to COM with a fixed GUID and an auto-dual interface, so the host can bind to this
    /// handler through ISwCEFBrowserHandler or by late binding.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B32E5620-C6CE-4406-AC41-FA141F322CA2")]
    [ComVisible(true)]
    public class SWX3DECEFBrowserHandler : SwCEFBrowserHandler, ISwCEFBrowserHandler
    {
        private ISldWorks mSwApp;
        public ISW3DEAddinManager mAddinManager;
        private SWX3DEPrintJavaScriptObjectApi mJSApiObject;
        private ISwCEFBrowser mCefBrowser;
        /// <summary>
        /// Parallel arrays built by InitMakeUrl: index i holds a platform id and the
        /// scheme-plus-host of that platform's presentation service. Public platforms come first,
        /// then private ones; a slot stays null when that platform lists no such service.
        /// </summary>
        private string[] mTenantArray;
        private string[] mMppresentationURLArray;
        /// <summary>
        /// Native exports of the add-in DLL, called with the C convention; string results are
        /// marshalled as BSTRs.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ProcessMakeTopbarNotify();

        /// <summary>
        /// Returns the suffix that getMakeUrl appends to the base address and that
        /// AddressChangeNotify puts in place of "/welcome?connect".
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string SW3DCompassPanelBrowserEventHandle_GetMakePageParameters();

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string SW3DCompassPanelBrowserEventHandle_ClearMakePageParameters([MarshalAs(UnmanagedType.BStr)] string iParams);

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string SW3DCompassPanelResourceManager_RemovePlatformURLAddinMode([MarshalAs(UnmanagedType.BStr)] string iParams);

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SW3DCompassPanelBrowserEventHandle_ShowPlatformWelcomePage([MarshalAs(UnmanagedType.BStr)] string iUrl);

        /// <summary>
        /// LoadEndNotify calls this first and shows the platform welcome page only when it returns
        /// false.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool SW3DCompassPanelBrowserEventHandle_ShowMarketplaceWelcomePage([MarshalAs(UnmanagedType.BStr)] string iUrl);

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWHttpService_GoToHomeUrl();

        /// <summary>
        /// Both navigation exports take a delay in milliseconds; callers here pass 1000 for the
        /// panel and 2000 for external opens.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern void SWHttpService_Navigate([MarshalAs(UnmanagedType.BStr)] string iUrl, int iDelayMilSec);

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern void SWHttpService_NavigateExternal([MarshalAs(UnmanagedType.BStr)] string iUrl, int iDelayMilSec);
        /// <summary>
        /// Read-only access to the production defaults, which IsMakeUrl uses when no host from the
        /// service lists matches.
        /// </summary>
        public static string getMakeTenant3DDriveProduction()
        {
            return mMakeTenant3DDriveProduction;
        }
        public static string getMakeTenantUrlProduction()
        {
            return mMakeTenantUrlProduction;
        }
        public static string getMakeTenantPassportProduction()
        {
            return mMakeTenantPassportProduction;
        }
        public static string getMakeTenantProduction()
        {
            return mMakeTenantProduction;
        }
        /// <summary>
        /// Current tenant id, written by IsMakeUrl; it is static, so it is shared by every handler
        /// instance for the life of the process.
        /// </summary>
        static private string mTenant = "";
        /// <summary>
        /// An empty value means the passport has not been resolved yet; initTenantPassport and the
        /// production fallback in IsMakeUrl fill it once.
        /// </summary>
        static public string mTenantPassport = "";
        static private string mMakeTenantProduction = "TENANT_ID_PLACEHOLDER";
        static private string mMakeTenantPassportProduction = "https://tenant-eu1.iam.platform.example";
        static private string mMakeTenantUrlProduction = "https://tenant-eu1-3dprint.platform.example";
        static private string mMakeTenant3DDriveProduction = "https://tenant-eu1-drive.platform.example:443/enovia";
        /// <summary>
        /// Last welcome address seen by AddressChangeNotify; after a page is opened externally the
        /// panel returns here.
        /// </summary>
        static private string mMakeCacheURL = "";
        /// <summary>
        /// Created on the first LoadEndNotify and restarted on each later one, so the tab clicks
        /// run once after loads stop.
        /// </summary>
        private System.Timers.Timer _loadEndDebounceTimer;

        /// <summary>
        /// Set by RegisterJavaScriptObject and cleared by UnregisterJavaScriptObject; LoadEndNotify
        /// injects event subscriptions only while it is true.
        /// </summary>
        bool mIsJSRegistered = false;
        /// <summary>
        /// Command consumed by ProcessAsyncCmd; each call runs the current command and then
        /// replaces it with the next one or with empty.
        /// </summary>
        private string mPendingCmd = "";
        /// <summary>
        /// Scheme and host of the matched site. It stays empty until IsMakeUrl first matches, and
        /// while empty IsMakeUrl keeps resetting the tenant to the first listed one.
        /// </summary>
        string mMakeUrl = "";
        /// <summary>
        /// Full page address with native parameters, last built by getMakeUrl, used to send the
        /// panel back after external opens.
        /// </summary>
        private string mPrintURL = "";

        /// <summary>
        /// The argument must implement ISW3DEAddinManager, or the cast throws InvalidCastException.
        /// The JS API object gets a reference to this handler; nothing is registered with the
        /// browser yet.
        /// </summary>
        public SWX3DECEFBrowserHandler(Object addinMgr)
            : base()
        {
            mAddinManager = (ISW3DEAddinManager)addinMgr;
            mSwApp = mAddinManager.GetSWApp();
            mCefBrowser = mAddinManager.GetPanelBrowserControl();
            mJSApiObject = new SWX3DEPrintJavaScriptObjectApi(this);
        }
        /// <summary>
        /// Removes both script names only if they were added, then clears the flag so a later
        /// registration adds them again.
        /// </summary>
        public void UnregisterJavaScriptObject()
        {
            if (mIsJSRegistered)
            {
                mCefBrowser.RemoveJSHandler("sw3DPrintConnector", mJSApiObject);
                mCefBrowser.RemoveJSHandler("swAddinContainerHelper", mJSApiObject);
                mIsJSRegistered = false;
            }
        }
        /// <summary>
        /// Has no guard on the flag, so it runs on every address change; this exposes the same
        /// object under both names the page scripts use.
        /// </summary>
        private void RegisterJavaScriptObject()
        {

            mAddinManager.AddJSHandlerToPanelBrowser("sw3DPrintConnector", mJSApiObject);
            mAddinManager.AddJSHandlerToPanelBrowser("swAddinContainerHelper", mJSApiObject);
            mIsJSRegistered = true;

        }
        /// <summary>
        /// A non-empty environment tenant overrides the recorded one; for example, a recorded "A"
        /// with the variable set to "B" returns "B", and with the variable unset returns "A".
        /// </summary>
        public static string getMakeTenant()
        {
            string iTenant = mTenant;
            string tenant = getMakeTestTenant();
            if (tenant.Length > 0)
                iTenant = tenant;
            return iTenant;
        }
        /// <summary>
        /// Runs only while no passport is known and a tenant is given, so the first URL found stays
        /// for the process. It searches the public services JSON for the platform whose id equals
        /// the tenant and takes the url of its "3dpassport" service. If nothing matches, the
        /// passport stays empty and the next call searches again.
        /// </summary>
        private void initTenantPassport(string iTenant)
        {
            if (mTenantPassport.Length == 0 && iTenant.Length > 0)
            {
                string myAppServicesStr = mAddinManager.GetMyAppPublicServices();
                JavaScriptSerializer js = new JavaScriptSerializer();
                var appServices = js.Deserialize<dynamic>(myAppServicesStr);
                if (appServices["platforms"] != null)
                {
                    for (int i=0; i<((System.Collections.ICollection)appServices["platforms"]).Count; i++)
                    {
                        if (appServices["platforms"][i]["id"] == iTenant)
                        {
                            var serviceArray = appServices["platforms"][i]["services"];
                            for (int j = 0; j < ((System.Collections.ICollection)serviceArray).Count; j++)
                            {
                                if (serviceArray[j]["id"] == "3dpassport")
                                {
                                    mTenantPassport = serviceArray[j]["url"];
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A non-empty test passport from the JS API class overrides the stored one; otherwise the
        /// stored value is returned, and it may still be empty.
        /// </summary>
        public static string getMakeTenantPassport()
        {
            string tenantPassport = mTenantPassport;
            string testPassport = SWX3DEPrintJavaScriptObjectApi.getTestPassport();
            if (testPassport.Length > 0)
                tenantPassport = testPassport;
            return tenantPassport;
        }
		public void uploadProduct()
        {
            // Collects services, passport URL, CAS cookie and language from the manager, and
            // passes them with the effective tenant to the print API's upload.
            SWX3DPrintApi api3DPrinterApi = new SWX3DPrintApi();
            string appServicesStr = mAddinManager.GetMyAppPublicServices();
            string passportUrl = mAddinManager.GetPassportURL();
            string casCookie = mAddinManager.GetCASCookie();
            // With a test passport, the URL and the cookie are both taken from the test source, so
            // the two always come from the same place.
            if (SWX3DEPrintJavaScriptObjectApi.getTestPassport().Length > 0)
            {
                passportUrl = SWX3DEPrintJavaScriptObjectApi.getTestPassport();
                casCookie = SWX3DEPrintJavaScriptObjectApi.getCASCookieFromTestPassport();
            }
            string platformCurrentLanguage = mAddinManager.GetPlatformCurrentLanguage();
          
            string printProductUrl = api3DPrinterApi.uploadProduct(mSwApp, appServicesStr, passportUrl, casCookie, platformCurrentLanguage, getMakeTenant());
            // Opens the returned product page externally; an empty result opens nothing.
            if (printProductUrl.Length > 0)
                mAddinManager.OpenURLExternal(printProductUrl);
        }
        private string mLang = "en";
        /// <summary>
        /// Caches the language and forwards it to the manager; the page's own language is passed in
        /// through the connector calls injected in ProcessAsyncCmd and LoadEndNotify.
        /// </summary>
        public void SetPlatformCurrentLanguage(string iLang)
        {
            mLang = iLang;
            mAddinManager.SetPlatformCurrentLanguage(mLang);
        }
        /// <summary>
        /// A two-step sequence: "RegisterJavaScriptObject" registers the connector and queues
        /// "TestuploadProduct", and the next call then runs that upload step. Any other value,
        /// empty included, just clears the command.
        /// </summary>
        public void ProcessAsyncCmd()
        {
            string pendingCmd = "";
            if(mPendingCmd == "RegisterJavaScriptObject")
            {
                RegisterJavaScriptObject();
                pendingCmd = "TestuploadProduct";
            }
            else if (mPendingCmd == "TestuploadProduct")
            {
                // Each script checks that the connector exists before calling it and shows an
                // alert otherwise, for example when the current page has not received the
                // registration. The language is sent before the upload, so the upload reads the
                // page's language.
                mCefBrowser.ExecuteJS("typeof sw3DPrintConnector !== 'undefined'?sw3DPrintConnector.SetPlatformCurrentLanguage(window.dsLang?window.dsLang:'en'):alert('sw3DPrintConnector undefined for SetPlatformCurrentLanguage')");
                mCefBrowser.ExecuteJS("typeof sw3DPrintConnector !== 'undefined'?sw3DPrintConnector.uploadProduct():alert('sw3DPrintConnector undefined for uploadProduct')"); 
            }
            mPendingCmd = pendingCmd;
        }
        /// <summary>
        /// Parses both the public and the private service lists on the first call. It returns true
        /// if any platform has a presentation service. Once the arrays exist, later calls skip
        /// parsing and return true.
        /// </summary>
        private bool InitMakeUrl()
        {
            bool isMakeUrl = false;
            if(mMppresentationURLArray == null)
            {
                //get platform name from services
                string myAppServicesStr = mAddinManager.GetMyAppPublicServices();
                JavaScriptSerializer js = new JavaScriptSerializer();
                var appServices = js.Deserialize<dynamic>(myAppServicesStr);

                string myAppConfigStr = mAddinManager.GetMyAppPrivateServices();
                var appConfig = js.Deserialize<dynamic>(myAppConfigStr);
                
                // If either service list lacks "platforms", no URL matches, the arrays stay null
                // and the next call parses both lists again.
                if(appServices.ContainsKey("platforms") && appConfig.ContainsKey("platforms") && appServices["platforms"] != null && appConfig["platforms"] != null)
                {
                    int platformCount = ((System.Collections.ICollection)appServices["platforms"]).Count;
                    int privatePlatformCount = ((System.Collections.ICollection)appConfig["platforms"]).Count;
                    // Both arrays are sized for public plus private platforms, so one index refers
                    // to the same platform in each.
                    mMppresentationURLArray = new string[platformCount + privatePlatformCount];
                    mTenantArray = new string[platformCount + privatePlatformCount];

                    for (int tenantId = 0; tenantId < platformCount; tenantId++)
                    {
                        var serviceArray = appServices["platforms"][tenantId]["services"];
                        mTenantArray[tenantId] = appServices["platforms"][tenantId]["id"];
                        for(int i=0; i<((System.Collections.ICollection)serviceArray).Count; i++)
                        {
                            if (serviceArray[i]["id"] == "MPPresentation" || serviceArray[i]["id"] == "mppresentation")
                            {
                                string url = serviceArray[i]["url"];
                                // Only the scheme and host are kept, with port and path dropped,
                                // so IsMakeUrl can match any page on that host by substring.
                                Uri myUri = new Uri(url);
                                mMppresentationURLArray[tenantId] = myUri.Scheme + Uri.SchemeDelimiter + myUri.Host;
                                isMakeUrl = true;
                            }
                        }
                    }
                    // Private platforms are stored after the public ones, offset by platformCount,
                    // which keeps the tenant and URL arrays aligned.
                    for (int tenantId = 0; tenantId < privatePlatformCount; tenantId++)
                    {
                        var privateServiceArray = appConfig["platforms"][tenantId]["services"];
                        mTenantArray[platformCount + tenantId] = appConfig["platforms"][tenantId]["id"];
                        for (int i = 0; i < ((System.Collections.ICollection)privateServiceArray).Count; i++)
                        {
                            if (privateServiceArray[i]["id"] == "MPPresentation" || privateServiceArray[i]["id"] == "mppresentation")
                            {
                                string url = privateServiceArray[i]["url"];
                                System.Uri myUri = new System.Uri(url);
                                mMppresentationURLArray[platformCount + tenantId] = myUri.Scheme + Uri.SchemeDelimiter + myUri.Host;
                                isMakeUrl = true;
                            }
                        }
                    }
                }
            }
            else
            {
                isMakeUrl = true;
            }
            return isMakeUrl;
        }
        /// <summary>
        /// An unset variable (null) and an empty one both give "", which callers treat as "no
        /// override".
        /// </summary>
        public static string getMakeTestUrl()
        {
            string testUrl = "";
            string makeTestUrl = Environment.GetEnvironmentVariable("SW3DEXPERIENCEAddin_MakeTestUrl");
            if (makeTestUrl != null && makeTestUrl.Length > 0)
                testUrl = makeTestUrl;
            return testUrl;
        }
        /// <summary>
        /// Same rule as getMakeTestUrl: null or empty gives "", so getMakeTenant keeps the recorded
        /// tenant.
        /// </summary>
        public static string getMakeTestTenant()
        {
            string testTenant = "";
            string makeTestTenant = Environment.GetEnvironmentVariable("SW3DEXPERIENCEAddin_MakeTestTenant");
            if (makeTestTenant != null && makeTestTenant.Length > 0)
                testTenant = makeTestTenant;

            return testTenant;
        }
        /// <summary>
        /// The base address is the matched host, or the first presentation URL if none has matched
        /// yet, which needs InitMakeUrl to have filled the array. A test URL replaces the base, and
        /// then the native page parameters are appended.
        /// </summary>
        private string getMakeUrl()
        {
            string makeUrl = (mMakeUrl != null && mMakeUrl.Length > 0) ? mMakeUrl : mMppresentationURLArray[0];
            string makeTestUrl = getMakeTestUrl();
            if (makeTestUrl.Length > 0)
                makeUrl = makeTestUrl;
            string immersiveMakeParams = SW3DCompassPanelBrowserEventHandle_GetMakePageParameters();
            makeUrl += immersiveMakeParams;

            return makeUrl;
        }
        /// <summary>
        /// Returns whether the address belongs to the print site and records tenant state as it
        /// goes. With iCheckFlag true the address must also contain "/welcome"; with false, any
        /// page on a matching host counts. Checks run in order: service-listed hosts, a fixed host,
        /// the production host, then the test URL.
        /// </summary>
        private bool IsMakeUrl(string iURL, bool iCheckFlag = true)
        {
            bool isMakeUrl = false;
            bool gotTenants = InitMakeUrl();
            // If the first parse finds no presentation service, the method returns false here,
            // before any fallback is checked.
            if (!gotTenants)
                return isMakeUrl;

            string welcomeURL = "/welcome/compass-world/"; //wall of apps, not our page
            // The compass-world welcome page is rejected before any host is matched, even when it
            // is on a listed host.
            if (iURL.Contains(welcomeURL))
                return isMakeUrl;

            // Until a URL matches a specific tenant, the first tenant in the list is the default;
            // once one matched, calls that match nothing keep its tenant.
            if (mTenantArray.Length != 0 && mMakeUrl.Length == 0)
                mTenant = mTenantArray[0];
            string matchURL = "/welcome";
            for (int i=0; i < mMppresentationURLArray.Length; i++)
            {
                // The first non-null listed host contained in the address wins; it sets the host
                // and tenant and resolves that tenant's passport.
                if(mMppresentationURLArray[i] != null && iURL.Contains(mMppresentationURLArray[i]) && (iURL.Contains(matchURL) || !iCheckFlag))
                {
                    mMakeUrl = mMppresentationURLArray[i];
                    mTenant = mTenantArray[i];
                    initTenantPassport(mTenant);

                    isMakeUrl = true;
                    break;
                }
            }
            if(!isMakeUrl)
            {
                string matchStr = "https://make.3dexperience.3ds.com";
                // A match on this fixed host changes no tenant, host or passport state.
                isMakeUrl = iURL.Contains(matchStr) && (iURL.Contains(matchURL) || !iCheckFlag);
            }
            //if not found from services, use production
            if (!isMakeUrl)
            {
                string matchStr = getMakeTenantUrlProduction();
                isMakeUrl = iURL.Contains(matchStr) && (iURL.Contains(matchURL) || !iCheckFlag);
                if(isMakeUrl)
                {
                    // Production state is set only if no host has matched before. Because mMakeUrl
                    // was just set, getMakeUrl builds mPrintURL from the production host.
                    if (mMakeUrl.Length == 0)
                    {
                        mMakeUrl = matchStr;
                        mTenant = getMakeTenantProduction();
                        mTenantPassport = getMakeTenantPassportProduction();
                        mPrintURL = getMakeUrl();
                    }
                    
                }
            }
            if(!isMakeUrl)
            {
                // The test URL is used only as the last check; it also changes no tenant state.
                if(getMakeTestUrl().Length > 0)
                {
                    if (iURL.Contains(getMakeTestUrl()) && (iURL.Contains(matchURL) || !iCheckFlag))
                        isMakeUrl = true;
                }
            }
            return isMakeUrl;
        }
        /// <summary>
        /// If the address contains the tag, its parameter-stripped form is opened externally after
        /// 2000 ms and the panel returns to mPrintURL after 1000 ms. The return value tells the
        /// caller whether the address was handled.
        /// </summary>
        public bool ImmersiveMakeOpenURLExternal(string iURL, string iTag)
        {
            bool openExternal = false;
            if (iURL.Contains(iTag))
            {
                string immersiveMakeUrl = SW3DCompassPanelBrowserEventHandle_ClearMakePageParameters(iURL);
                SWHttpService_NavigateExternal(immersiveMakeUrl, 2000);
                SWHttpService_Navigate(mPrintURL, 1000);
                openExternal = true;
            }
            return openExternal;
        }
        public void AddressChangeNotify(string NewAddress)
        {
            // Registering again on every address change keeps the connector present after a page
            // reload replaces the script context.
            RegisterJavaScriptObject(); //in case the javascript gets reloaded
            // Acts only in immersive mode and on any page of a matched host, since the "/welcome"
            // requirement is off.
            if (SWX3DPrintApi.IsImmersiveMake() && IsMakeUrl(NewAddress, false)) 
            {
                if(NewAddress.Contains("/welcome"))
                {
                    SldWorksEventHandlerGlobal.ClearImmersiveMake();
                    // The welcome page clears immersive state and is cached, so later external
                    // opens can bring the panel back to it.
                    mMakeCacheURL = NewAddress;

                    if (!NewAddress.Contains("source=solidworks"))
                    {
                        string immersiveMakeParams = SW3DCompassPanelBrowserEventHandle_GetMakePageParameters();
                        // Welcome addresses already tagged "source=solidworks" are left alone.
                        // Others get "/welcome?connect" replaced by the native parameters and are
                        // reloaded; if that text is absent, the same address is reloaded.
                        string newURL = NewAddress.Replace("/welcome?connect", immersiveMakeParams);
                        SWHttpService_Navigate(newURL, 1000);
                    }
                    SendImmersiveMakeAddinReady();
                }
                else if (!NewAddress.Contains("/print/config/") && !NewAddress.Contains("/quote/"))
                {
                    
                    // Print configuration and quote pages stay in the panel. My-prints and order
                    // pages go through the helper; any other page opens externally unless it is a
                    // print model page, and the panel returns to the cached welcome page.
                    if (!ImmersiveMakeOpenURLExternal(NewAddress, "/my-prints"))
                    {
                        if (!ImmersiveMakeOpenURLExternal(NewAddress, "/order"))
                        {
                            string immersiveMakeUrl = SW3DCompassPanelBrowserEventHandle_ClearMakePageParameters(NewAddress);
                            if(!NewAddress.Contains("/print/model"))
                                SWHttpService_NavigateExternal(immersiveMakeUrl, 2000);
                            SWHttpService_Navigate(mMakeCacheURL, 1000);
                        }
                    }

                    
                }
            } 

        }
        public void BeforePopupNotify(string URL, ref bool Continue)
        {
            // Uses the strict check, so only welcome pages qualify. The popup is suppressed and
            // the built print address is loaded in the panel instead.
            if(IsMakeUrl(URL, true))
            {
                mPrintURL = getMakeUrl();
                mAddinManager.SetPanelBrowserURL(mPrintURL);
                Continue = false;
            }
        }
       
        /// <summary>
        /// No action is taken for this event.
        /// </summary>
        public void LoadStartNotify(int TransitionType)
        {
        }

        /// <summary>
        /// Publishes the ready event after 500 ms, but only on a page where
        /// RegisterImmersiveMakeEvents already subscribed and the publish/subscribe helper exists.
        /// </summary>
        public void SendImmersiveMakeAddinReady()
        {
            string jsToExecute = "";
            jsToExecute += "if (typeof swImmersiveEventRegistered !== 'undefined'){";
            jsToExecute += "if (typeof _sw_subscribe !== 'undefined') {";
            jsToExecute += "setTimeout(function(){";
            jsToExecute += "_sw_publish('ADDIN::READY', null);";
            jsToExecute += "console.log('ADDIN::READY');";
            jsToExecute += "}, 500);";
            jsToExecute += "}";
            jsToExecute += "}";
            mAddinManager.ExecuteJSOnBrowser(jsToExecute);
        }
        public void RegisterImmersiveMakeEvents()
        {
            string jsToExecute = "";
            // This polls every second until the page's publish/subscribe helper exists. It then
            // subscribes once and announces readiness. The swImmersiveEventRegistered global keeps
            // repeated injections on the same page from subscribing twice; a later injection sees
            // it and stops its own timer at once. Each injection keeps its timer's handle in its own
            // function scope, so each clears its own timer.
            jsToExecute += "(function(){var swRegisterInterval = setInterval(function(){";
            jsToExecute += "if (typeof swImmersiveEventRegistered === 'undefined'){";
            jsToExecute += "if (typeof _sw_subscribe !== 'undefined') {";
            jsToExecute += "swImmersiveEventRegistered = true;";
            // Each site event is routed to a connector method. Drive-document data goes through
            // JSON.stringify, so the connector receives a string.
            jsToExecute += "_sw_subscribe('ADDIN::REQUEST_PART', function() { sw3DPrintConnector.ImmersiveRequestPart(); });";
            jsToExecute += "_sw_subscribe('ADDIN::REMOVE_PART', function(data) { sw3DPrintConnector.ImmersiveRemovePart(data); });";
            jsToExecute += "_sw_subscribe('ADDIN::REQUEST_DRIVE_DOCUMENTS', function(data) { sw3DPrintConnector.ImmersiveRequestDriveDocuments(JSON.stringify(data)); });";
            jsToExecute += "_sw_subscribe('ADDIN::CLOSE', function() {";
            jsToExecute += "if (typeof(swxPartSupplyEvent) !== 'undefined') {";
            jsToExecute += "swxPartSupplyEvent.GoToPlatformHomeURL();";
            jsToExecute += "}";
            jsToExecute += "});";
            jsToExecute += "sw3DPrintConnector.ImmersiveApiReady();";
            // The timer is cleared before the ready event is published, so one injection announces
            // readiness at most once.
            jsToExecute += "clearInterval(swRegisterInterval);";
            jsToExecute += "_sw_publish('ADDIN::READY', null);";
            jsToExecute += "console.log('ADDIN::READY');";
            jsToExecute += "}";
            jsToExecute += "}";
            jsToExecute += "else {";
            jsToExecute += "clearInterval(swRegisterInterval);";
            jsToExecute += "}";
            jsToExecute += "}, 1000);})();";
            mAddinManager.ExecuteJSOnBrowser(jsToExecute);
        }
        private void ShowTradingExperiences()
        {
            string jsToExecute = "";
            // Each tab clicker polls every second until its element appears. A page-global flag
            // makes later injections on the same page stop without clicking again; each injection
            // keeps its timer's handle in its own function scope, so each clears its own timer.
            jsToExecute  = "(function(){var swTradingClickInterval = setInterval(function() {";
            jsToExecute += "    if (typeof swTradingClickProcessed !== 'undefined')";
            jsToExecute += "    {";
            jsToExecute += "        clearInterval(swTradingClickInterval);";
            jsToExecute += "        return;";
            jsToExecute += "    }";
            // The tab is clicked only when exactly one matching element exists; with zero or
            // several matches the script keeps polling.
            jsToExecute += "    if (document.querySelectorAll('[data-id=\"TRADING\"]').length === 1)";
            jsToExecute += "    {";
            jsToExecute += "        document.querySelectorAll('[data-id=\"TRADING\"]')[0].click();";
            jsToExecute += "        clearInterval(swTradingClickInterval);";
            jsToExecute += "        swTradingClickProcessed = true;";
            jsToExecute += "    }";
            jsToExecute += "}, 1000);})();";
            mAddinManager.ExecuteJSOnBrowser(jsToExecute);
        }

        /// <summary>
        /// Same polling pattern as ShowTradingExperiences, for the main navigation's WORLD link; a
        /// tab that is already active is not clicked.
        /// </summary>
        private void ShowWorldTab()
        {
            string jsToExecute = "";
            jsToExecute = "(function(){var swWorldClickInterval = setInterval(function() {";
            jsToExecute += "    if (typeof swWorldClickProcessed !== 'undefined') {";
            jsToExecute += "        clearInterval(swWorldClickInterval);";
            jsToExecute += "        return;";
            jsToExecute += "    }";
            jsToExecute += "    var worldTab = document.querySelector('#my-apps-ct > div > compass-layout > compass-nav-main > div > a#WORLD');";
            jsToExecute += "    if (worldTab && !worldTab.classList.contains('active')) {";
            jsToExecute += "        worldTab.click();";
            jsToExecute += "        swWorldClickProcessed = true;";
            jsToExecute += "        clearInterval(swWorldClickInterval);";
            jsToExecute += "    }";
            jsToExecute += "}, 1000);})();";
            mAddinManager.ExecuteJSOnBrowser(jsToExecute);
        }

        /// <summary>
        /// Same polling pattern, for the second link of the secondary navigation; an already-active
        /// link is not clicked.
        /// </summary>
        private void ShowBusinessModel()
        {
            string jsToExecute = "";
            jsToExecute = "(function(){var swBusinessModelClickInterval = setInterval(function() {";
            jsToExecute += "    if (typeof swBusinessModelClickProcessed !== 'undefined') {";
            jsToExecute += "        clearInterval(swBusinessModelClickInterval);";
            jsToExecute += "        return;";
            jsToExecute += "    }";
            jsToExecute += "    var businessModelTab = document.querySelector('#my-apps-ct > div > compass-layout > compass-nav-second > div > a:nth-child(2)');";
            jsToExecute += "    if (businessModelTab && !businessModelTab.classList.contains('active')) {";
            jsToExecute += "        businessModelTab.click();";
            jsToExecute += "        swBusinessModelClickProcessed = true;";
            jsToExecute += "        clearInterval(swBusinessModelClickInterval);";
            jsToExecute += "    }";
            jsToExecute += "}, 1000);})();";
            mAddinManager.ExecuteJSOnBrowser(jsToExecute);
        }

        public void LoadEndNotify(int TransitionType)
        {
            // Sends the page's language, defaulting to 'en', through the container helper when the
            // page has it.
            mAddinManager.ExecuteJSOnBrowser("if(typeof swAddinContainerHelper !== 'undefined') { swAddinContainerHelper.SetPlatformCurrentLanguage(typeof window.dsLang !== 'undefined'?window.dsLang:'en');}");
            string newAddress = mAddinManager.GetPanelBrowserURL();
            // For any page on a print host, subscriptions are injected only if the connector is
            // registered, because the injected handlers call it; the native top-bar call follows.
            if(IsMakeUrl(newAddress, false))
            {
                if (mIsJSRegistered)
                {
                    RegisterImmersiveMakeEvents();
                }

                //workaround for topbar style issue
                ProcessMakeTopbarNotify();
            }
            // The marketplace welcome page takes precedence; the platform welcome page is shown
            // only when that call returns false.
            if (!SW3DCompassPanelBrowserEventHandle_ShowMarketplaceWelcomePage(newAddress))
                SW3DCompassPanelBrowserEventHandle_ShowPlatformWelcomePage(newAddress);

            // The timer is one-shot (AutoReset false) with a 3000 ms interval. Loads at 0, 1 and 2
            // seconds restart it each time, so the three tab clicks run once, at about 5 seconds.
            // Elapsed runs on a thread-pool thread because no synchronizing object is set.
            if (_loadEndDebounceTimer == null)
            {
                _loadEndDebounceTimer = new System.Timers.Timer(3000);
                _loadEndDebounceTimer.AutoReset = false;
                _loadEndDebounceTimer.Elapsed += (s, e) => {
                    ShowWorldTab();
                    ShowBusinessModel();
                    ShowTradingExperiences();
                    };
            }

            _loadEndDebounceTimer.Stop(); // Reset the timer
            _loadEndDebounceTimer.Start(); // Restart it
            
        }

        /// <summary>
        /// This and the following empty handlers take no action for their events, so the browser
        /// proceeds with its defaults.
        /// </summary>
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
        //workaround for "random" tab navigation after send email
        public void BeforeBrowseNotify(string RequestURL, bool UserGesture, bool IsRedirect, ref bool cancelNavigation)
        {
            // A mailto link in immersive mode on a print page is cancelled and opened externally,
            // and the panel returns to the cached welcome page. Outside that case the link
            // proceeds normally.
            if (RequestURL.IndexOf("mailto:") == 0)
            {
                string newAddress = mAddinManager.GetPanelBrowserURL();
                if (SWX3DPrintApi.IsImmersiveMake() && IsMakeUrl(newAddress, false))
                {
                    cancelNavigation = true;
                    //open email
                    mAddinManager.OpenURLExternal(RequestURL);
                    mAddinManager.SetPanelBrowserURL(mMakeCacheURL);
                }
                
            }
            else if (IsMakeUrl(RequestURL) && !RequestURL.Contains("source=solidworks"))
            {
                // Uses the strict check: a welcome-page navigation without the "source=solidworks"
                // tag is cancelled and replaced by the built print address.
                mPrintURL = getMakeUrl();
                mAddinManager.SetPanelBrowserURL(mPrintURL);
                cancelNavigation = true;
            }
            else if(RequestURL.Contains("#app:X3DDRIV_AP"))
            {
                // Drive app links have the add-in mode removed from the address and open
                // externally, and the panel goes back to the home URL; the navigation itself is
                // not cancelled.
                string goURL = SW3DCompassPanelResourceManager_RemovePlatformURLAddinMode(RequestURL);
                mAddinManager.OpenURLExternal(goURL);
                SWHttpService_GoToHomeUrl();
            }
        }
       
        /// <summary>
        /// No action is taken; the redirect target and the response are left unchanged.
        /// </summary>
        public void ResourceRedirectNotify(string OldURLStr, ref string NewURLStr, int StatusCode)
        {
        }
        public void ResourceResponseNotify(ref string URLStr, ref bool ModifyRequest, int ResourceType)
        {
        }

    }
}
