using System;
using System.Linq;
using SWDSInternalLib;
using System.Runtime.InteropServices; // register/unregister
using Microsoft.Win32; // register/unregister 
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Interop;
using System.IO;
using SWX3DPartSupplyApiMP;
using System.Web.Script.Serialization;
using SW3DEAddinContainer = SolidWorks.Interop.SW3DEAddinContainer;

namespace SelraLor
{
    //----------------------------------------------------------
    [Guid("9FE4EE52-15F2-4888-8C80-882B113FBF7C"),
    ComVisible(true)]
    public class SWAddinComponent : SW3DEAddinContainer.ISW3DEAddinComponent
    {
        static string swguid = "9FE4EE52-15F2-4888-8C80-882B113FBF7C";
        SWDSInternalLib.Token mToken;
        SW3DEAddinContainer.ISW3DEAddinManager mAddinManager;
        SWX3DECEFBrowserHandler mCefHandler;

        //----------------------------------------------------------
        #region GetInstallerFolder
        // IMPORTANT: this function is needed to delete temporary extracted installer files.
        // NO other mechanism works.
        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetInstallerFolder();
        #endregion

        //----------------------------------------------------------
        #region SwApp Property
        private SolidWorks.Interop.sldworks.ISldWorks mSwApp = null;

        public SolidWorks.Interop.sldworks.ISldWorks SwApp
        {
            get { return mSwApp; }
        }
        #endregion
       
        //----------------------------------------------------------
        #region COM registration
        /// <summary>
        /// Register the function
        /// </summary>
        [ComRegisterFunction()]
        public static void RegisterFunction(Type t)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine;

                // Create a new subkey (folder)
                // Its name, swguid, must stay equal to the class Guid attribute so the container
                // finds this component under its CLSID.
                using (RegistryKey addinkey = rk.CreateSubKey(@"SOFTWARE\SolidWorks\SW3DEAddinComponents\{" + swguid + @"}"))
                {
                    // Setting the value name to null writes the key's default value.
                    addinkey.SetValue(null, 0);

                    addinkey.SetValue("Description", "3DEXPERIENCE Make addin component");
                    addinkey.SetValue("Title", "3DEXPERIENCE Make addin component");
                }
            }
            catch (System.NullReferenceException nl)
            {
                Console.WriteLine("There was a problem registering this dll: SWattr is null. \n\"" + nl.Message + "\"");
                MessageBox.Show("There was a problem registering this dll: SWattr is null.\n\"" + nl.Message + "\"");
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.Message);
                MessageBox.Show("There was a problem registering the function: \n\"" + e.Message + "\"");
            }
        }

        /// <summary>
        /// Unregister the function
        /// </summary>
        [ComUnregisterFunction()]
        public static void UnregisterFunction(Type t)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine;

                // This removes the key registration writes under SW3DEAddinComponents; DeleteSubKey
                // throws if the key is missing, and the exception is shown in a message box.
                string sKeyname = @"SOFTWARE\SolidWorks\SW3DEAddinComponents\{" + swguid + @"}";
                rk.DeleteSubKey(sKeyname);
            }
            catch (System.NullReferenceException nl)
            {
                Console.WriteLine("There was a problem unregistering this dll: " + nl.Message);
                MessageBox.Show("There was a problem unregistering this dll: \n\"" + nl.Message + "\"");
            }
            catch (System.Exception e)
            {
                Console.WriteLine("There was a problem unregistering this dll: " + e.Message);
                MessageBox.Show("There was a problem unregistering this dll: \n\"" + e.Message + "\"");
            }
        }
       #endregion

        //----------------------------------------------------------
        #region ConnectToAddin
        public bool ConnectToAddin(object addinManager)
        {
            // Keep a reference to addin.
            mAddinManager = (SW3DEAddinContainer.ISW3DEAddinManager)addinManager;
            mSwApp = (SolidWorks.Interop.sldworks.ISldWorks)mAddinManager.GetSWApp();

            // Handler for CEF browser callbacks.
            mCefHandler = new SWX3DECEFBrowserHandler(mAddinManager);

            //--------------------------------------------------------------
            // Create Token for internal methods.
            string[] strName = { "325D0B92-545E-42D6-AD3B-1B76407E2543", "9CD2BDE4-3F75-4672-B682-10636A32E298" };
            // The token is kept for the lifetime of the connection because the same token must be
            // passed when the browser callback is unregistered on disconnect.
            mToken = ((ISldWorksDSInternal)mSwApp).GetToken("MakeAddin", strName);

            // Register the CEFBrowser callback.
            ((ISldWorksDSInternal)mSwApp).RegisterSwCEFBrowserCallback(
                    mToken,
                    mAddinManager.GetAddinID(),
                    (SwCEFBrowser)mAddinManager.GetPanelBrowserControl(),
                    mCefHandler);

            //------------------------------------------------
            SldWorksEventHandlerGlobal.SetAddinManager(mAddinManager);

            string passport = mAddinManager.GetPassportURL();
            // A non-empty test passport from the environment variable overrides the manager's
            // passport before events are attached, so the event handlers see the test value.
            if (SWX3DEPrintJavaScriptObjectApi.getTestPassport().Length > 0) // use test passport for debug build.
                passport = SWX3DEPrintJavaScriptObjectApi.getTestPassport();

            SldWorksEventHandlerGlobal.AttachSldWorksEvents(mSwApp, 
                                                     mAddinManager.GetMyAppPublicServices(), 
                                                     passport);

            //------------------------------------------------------------
            SolidWorks.Interop.sldworks.ModelDoc2 modelDoc = mSwApp.ActiveDoc;

            // WPF resources are resolved against ResourceAssembly; it is set here only when still
            // unset so a value set by another component is not replaced.
            if (System.Windows.Application.ResourceAssembly == null)
            {
                System.Windows.Application.ResourceAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            }

            // The folder is deleted recursively, including everything inside it; nothing is done
            // when the path does not exist.
            string tempFolder = SWAddinComponent.GetInstallerFolder();
            if (Directory.Exists(tempFolder))
            {
                Directory.Delete(tempFolder, true);
            }

            return true;
        }
       #endregion

        //----------------------------------------------------------
        #region DisconnectFromAddin
        public bool DisconnectFromAddin()
        {
            ((ISldWorksDSInternal)mSwApp).UnRegisterSwCEFBrowserCallback(
                    mToken,
                    mAddinManager.GetAddinID(),
                    (SwCEFBrowser)mAddinManager.GetPanelBrowserControl(),
                    mCefHandler);

            // The JavaScript object is released only after the browser callback is unregistered,
            // so no callback reaches a handler that no longer has its object.
            mCefHandler.UnregisterJavaScriptObject();

            SldWorksEventHandlerGlobal.DetachSldWorksEvents();

            //------------------------------------------------------------
            // Take care of cleanup.
            mSwApp = null;
            mAddinManager = null;

            mCefHandler = null;
            // The collect and finalizer passes run twice because finalizers from the first pass
            // can free more COM wrappers that are only collected on the second pass.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return true;
        }
        #endregion
    }

    //********************************************************************************

    [Guid("9E5E5FB2-219D-4ee7-AB27-E4DBED8E123E")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class SWX3DEPrintJavaScriptObjectApi : ISWX3DEPrintJavaScriptObject
    {
        SolidWorks.Interop.sldworks.ISldWorks mSwApp;
        SW3DEAddinContainer.ISW3DEAddinManager mAddinManager;
        SWX3DECEFBrowserHandler mCefHandler;
        //----------------------------------------------------------
        // This is the JavaScript Object.
        public SWX3DEPrintJavaScriptObjectApi(object browserHandler)
        {
            mCefHandler = (SWX3DECEFBrowserHandler)browserHandler;
            mAddinManager = mCefHandler.mAddinManager;
            mSwApp = (SolidWorks.Interop.sldworks.ISldWorks)mAddinManager.GetSWApp();
        }

        public void uploadProduct()
        {
            mCefHandler.uploadProduct();
        }

        public void SetPlatformCurrentLanguage(String iLang)
        {
            mCefHandler.SetPlatformCurrentLanguage(iLang);
        }
        //------------------------------------------------------
        #region ImmersiveRequestPart
        public void ImmersiveRequestPart()
        {
            // When no file is picked the page is told the request was cancelled, so it never waits
            // for an ADD_PARTS message that will not arrive.
            bool filePicked = SldWorksEventHandlerGlobal.AddPart();

            if (filePicked)
            {
                // Required only for IMMERSIVE because parts are from SWPlatform and 
                // NOT from local file system.
                string partsJSON = SldWorksEventHandlerGlobal.SerializeSelections();

                //  There is a bug in CATUI -> IN2B_Interface.cpp (CATIAV5) : if the response is an empty array, 
                //  the javascript callback for ADDIN::ADD_BO will not be executed because IN2B_Browser::Publish()
                //  will return earlier (by the check: if((  NULL != In2BIGenericParams)&&( In2BIGenericParams->GetSize() ))).

                //  In this SW case, Publish() in CATUI will return earlier for both cases. But it seems to works in X-Apps.
                //  Just be careful about it, and always at least 1 element in the array if you want the callback to work smoothly.
                String script_notification = "_sw_publish('ADDIN::ADD_PARTS', JSON.parse(" + ToJsStringLiteral(partsJSON) + "));";
                mAddinManager.ExecuteJSOnBrowser(script_notification);
            }
            else
            {
                String script_cancelled = "_sw_publish('ADDIN::REQUEST_PART_CANCELED', null);";
                mAddinManager.ExecuteJSOnBrowser(script_cancelled);
            }
        }
        #endregion

        public void ImmersiveRemovePart(string iID)
        {
            SldWorksEventHandlerGlobal.RemovePart(iID);
        }

        // Encodes text as a quoted JavaScript string literal.
        private static string ToJsStringLiteral(string text)
        {
            // Null is serialized as an empty string, so the generated script always holds a valid
            // quoted literal and never the bare word null.
            return new JavaScriptSerializer().Serialize(text ?? "");
        }

        //--------------------------------------------------------------------------------
        // This is for test version of passport (persistence, multiple sessions, etc)
        // * The test version is provided via env variable.
        // 
        public static string getTestPassport()
        {
            string test_passport = "";

            // A missing or empty variable leaves the result as an empty string, which callers read
            // as "no test passport".
            string temp = System.Environment.GetEnvironmentVariable("SW3DEXPERIENCEAddin_MakeTestPassportURL");
            if (temp != null && temp.Length > 0)
                test_passport = temp;

            return test_passport;
        }

        // NOTE: Not required for Make. It is used in case where we upload to SWYM domain.
        public static string getCASCookieFromTenantPassport()
        {
            string iPassport = SWX3DECEFBrowserHandler.getMakeTenantPassport();
            string iTenant = SWX3DECEFBrowserHandler.getMakeTenant();
            return getCASCookieFromPassport(iPassport, iTenant);
        }

        public static string getCASCookieFromTestPassport()
        {
            string test_passport = getTestPassport();
            string test_tenant = SWX3DECEFBrowserHandler.getMakeTestTenant();
            return getCASCookieFromPassport(test_passport, test_tenant);
        }

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern string SW3DEAddinManager_SW3DEGetPassportCASCookieFromCefBrowser(
                    [MarshalAs(UnmanagedType.BStr)] string iPassportUrl,
                    [MarshalAs(UnmanagedType.BStr)] string iTenant);

        public static string getCASCookieFromPassport(string iPassport, string iTenant)
        {
            string cookie_key_val = SW3DEAddinManager_SW3DEGetPassportCASCookieFromCefBrowser(iPassport, iTenant);

            // The native call returns the cookie as "name=value"; only the part after the first
            // '=' is kept, so "CASTGC=abc=1" yields "abc=1". Text without '=' is returned
            // unchanged, and an empty result means no cookie was obtained.
            int index_key_val = cookie_key_val.IndexOf("=");
            if (index_key_val >= 0)
                cookie_key_val = cookie_key_val.Substring(index_key_val + 1);

            return cookie_key_val;
        }

        public void ImmersiveRequestDriveDocuments(string iFiles)
        {
            string sPassport = mAddinManager.GetPassportURL();
            string sCASCookie = mAddinManager.GetCASCookie();
            string sTenant = mAddinManager.GetTenant();

            // If we succesfully got swym passport, use it.
            string swym_passport = SWX3DECEFBrowserHandler.getMakeTenantPassport();
            string swym_tenant = SWX3DECEFBrowserHandler.getMakeTenant();
            // The Make tenant passport replaces the manager's passport, tenant and cookie only
            // when both are non-empty and a non-empty cookie comes back; otherwise the manager's
            // values are used unchanged.
            if (swym_passport.Length > 0 && swym_tenant.Length > 0)
            {
                // At most two attempts are made, with no delay between them; the loop stops at the
                // first non-empty cookie.
                for (int i = 0; i < 2; i++) // Try couple times
                {
                    string swym_cas = getCASCookieFromPassport(swym_passport, swym_tenant);
                    if (swym_cas.Length > 0)
                    {
                        sPassport = swym_passport;
                        sTenant = swym_tenant;
                        sCASCookie = swym_cas;
                        break;
                    }
                }
            }

            // An empty result from the upload is treated as a cancel, so the page gets
            // DRIVE_DOCUMENTS_CANCELED instead of an uploaded notice with no data.
            var makeJson = SldWorksEventHandlerGlobal.ImmersiveMakeUploadProducts(sPassport, sTenant, sCASCookie, iFiles);

            //  There is a bug in CATUI -> IN2B_Interface.cpp (CATIAV5) : if the response is an empty array, 
            //  the javascript callback for ADDIN::ADD_BO will not be executed because IN2B_Browser::Publish()
            //  will return earlier (by the check: if((  NULL != In2BIGenericParams)&&( In2BIGenericParams->GetSize() ))).

            //  In this SW case, Publish() in CATUI will return earlier for both cases. But it seems to works in X-Apps.
            //  Just be careful about it, and always at least 1 element in the array if you want the callback to work smoothly.
            if (makeJson.Length == 0)
            {
                String script_cancelled = "_sw_publish('ADDIN::DRIVE_DOCUMENTS_CANCELED', null);";
                mAddinManager.ExecuteJSOnBrowser(script_cancelled);
            }
            else
            {
                // The JSON is passed as a quoted string literal and parsed in the page, so quotes
                // or line breaks in it cannot end the script early.
                String script_notification = "_sw_publish('ADDIN::DRIVE_DOCUMENTS_UPLOADED', JSON.parse(" + ToJsStringLiteral(makeJson) + "));";
                mAddinManager.ExecuteJSOnBrowser(script_notification);
            }
        }

        public void ImmersiveApiReady()
        {
        }

        // This is different from the classic version
        // In the classic version of the SWGlobalProxyTH class
        // it was a Shell.open call
        // What we need is a way to notify the front end
        // whatever happened to the file that we have received.
        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void SW3DCompassPanelTaskPaneManager_WelcomePageNotify([MarshalAs(UnmanagedType.BStr)] String iParams);

        /// <summary>
        /// The file name is passed through unchanged to the native welcome-page handler.
        /// </summary>
        public void WelcomePageNotify(String fname)
        {
            SW3DCompassPanelTaskPaneManager_WelcomePageNotify(fname);
        }

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void SW3DCompassPanelTaskPaneManager_DoVersionUpdate([MarshalAs(UnmanagedType.BStr)] String iParams);

        public void DoVersionUpdate(String fname)
        {
            SW3DCompassPanelTaskPaneManager_DoVersionUpdate(fname);
        }

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern string SW3DCompassPanelResourceManager_GetMarketplaceWelcomeJSON([MarshalAs(UnmanagedType.BStr)] String iLang);

        /// <summary>
        /// Returns the welcome JSON from the native resource manager for the given language code.
        /// </summary>
        public String GetWelcomeResoruceByLanguage(String iLang)
        {
            return SW3DCompassPanelResourceManager_GetMarketplaceWelcomeJSON(iLang);
        }

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern string SW3DCompassPanelResourceManager_GetSWLanguageMapping([MarshalAs(UnmanagedType.VariantBool)] Boolean iSWLang);

        public string GetSWLanguageMapping(bool iSWLang)
        {
            return SW3DCompassPanelResourceManager_GetSWLanguageMapping(iSWLang);
        }

        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern void SW3DCompassPanelResourceManager_SWLogin();

        public void SWLogin()
        {
            SW3DCompassPanelResourceManager_SWLogin();
        }
    }
    //----------------------------------------------------------
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Wraps a raw window handle so it can be used as an owner for Windows Forms dialogs.
        /// </summary>
        public WindowWrapper(IntPtr handle) { Handle = handle; }
        public IntPtr Handle { get; }

        /// <summary>
        /// The owner for a dialog, or null for a zero handle, which Windows also takes as no owner
        /// (Mono, whose process main window handle is always zero, fails on an owner it does not know).
        /// </summary>
        public static WindowWrapper Of(IntPtr handle) { return handle == IntPtr.Zero ? null : new WindowWrapper(handle); }
    }

}
