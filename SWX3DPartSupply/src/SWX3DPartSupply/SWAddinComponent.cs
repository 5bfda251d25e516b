/*
 * Implements a COM-visible add-in component that the host's add-in manager drives through
 * ConnectToAddin and DisconnectFromAddin. Connecting stores the manager and host application,
 * builds the browser, mini-browser, drag-and-drop and UI item handlers, and registers browser
 * callbacks under a token. It also adds one context-menu item for parts and assemblies, and
 * disconnecting undoes these steps and releases the COM references. Per-document event handlers
 * are kept in openDocs, keyed by ModelDoc2, and are added as the open document list is walked.
 */
namespace SWX3DPartSupply
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Runtime.InteropServices;
    using SolidWorks.Interop.sldworks;
    using SolidWorks.Interop.swconst;
    using SolidWorks.Interop.SW3DEAddinContainer;
    using SWDSInternalLib;
    [
        Guid("6E2F72E9-D0F2-4728-98ED-F8019D317A28"),
        ComVisible(true)
    ]
    public partial class SWAddinComponent : ISW3DEAddinComponent
    {
        /// <summary>
        /// Must stay equal to the Guid attribute on the class. Both registration functions build
        /// the registry key name from it, so changing only one leaves a key that nothing matches.
        /// </summary>
        private static string swguid = "6E2F72E9-D0F2-4728-98ED-F8019D317A28";
        ISldWorks mSwApp;
        int mAddinID;
        /// <summary>
        /// Maps each tracked ModelDoc2 to its DocumentEventHandler. ConnectToAddin replaces it with
        /// a new empty table, so documents tracked before connecting are dropped.
        /// </summary>
        Hashtable openDocs = new Hashtable();
        /// <summary>
        /// Obtained in ConnectToAddin. The same token must be passed back when DisconnectFromAddin
        /// unregisters the browser callbacks.
        /// </summary>
        SWDSInternalLib.Token mCefToken;
        SWDSInternalLib.Token mDragDropToken;
        ISW3DEAddinManager mAddinManager;
        SWX3DECEFBrowserHandler mCefHandler;
        SWX3DEDragDropHandler mDragDropHandler;
        SWX3DEUiItemHandler mUiItemHandler;
        SWX3DEMiniCEFBrowserHandler mMiniCefHandler;
        private SldWorks SwEventPtr = null;
        /// <summary>
        /// Static and set by AddPopupMenu from the manager. It is embedded in the callback strings
        /// given to the host for the menu item.
        /// </summary>
        public static string mCallbackItemID;
        /// <summary>
        /// Menu text and callback names shared by AddPopupMenu and RemovePopupMenu. Only
        /// AddPopupMenu appends the "(id)" suffix to the two callback names.
        /// </summary>
        private string mMenu = "Find Similar in PartSupply";
        private string mCallback = "OnAddinContainerItemCallback";
        private string mEnableCallback = "OnAddinContainerEnableItemCallback";
        /// <summary>
        /// Native cdecl export whose BSTR result is marshaled into a managed string.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string GetPartSupplyLoadManagerHtmlFile();

        public ISldWorks SwApp
        {
            get { return mSwApp; }
        }

        public Hashtable OpenDocs
        {
            get { return openDocs; }
        }

        public static bool mIsPartSupplyReady = false;
        public static bool mIsPartSupplyLoaded = false;

        /// <summary>
        /// Outside preview widget mode the component counts as loaded whatever the flag holds. Only
        /// in that mode does mIsPartSupplyLoaded, set through SetPartSupplyLoaded, decide the
        /// answer.
        /// </summary>
        public static bool IsPartSupplyLoaded()
        {
            if (!SWX3DECEFBrowserHandler.SW3DCompassPanelResourceManager_IsPreviewWidgetMode())
                return true;

            return mIsPartSupplyLoaded;
        }

        public static void SetPartSupplyLoaded(bool iLoaded)
        {
            mIsPartSupplyLoaded = iLoaded;
        }

        /// <summary>
        /// Runs during COM registration and writes a key under HKEY_LOCAL_MACHINE. Any exception is
        /// written to the console and shown in a message box instead of propagating, so
        /// registration reports no failure to its caller.
        /// </summary>
        [ComRegisterFunction()]
        public static void RegisterFunction(Type t)
        {
            try
            {
                Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
                string key = @"SOFTWARE\SolidWorks\SW3DEAddinComponents\{" + swguid + "}";
                // CreateSubKey opens the key if it already exists, so registering again overwrites
                // the values rather than failing.
                using (Microsoft.Win32.RegistryKey addinkey = hklm.CreateSubKey(key))
                {
                    // A null name sets the key's default value, here the integer 0.
                    addinkey.SetValue(null, 0);
                    addinkey.SetValue("Description", "3DEXPERIENCE Make addin component");
                    addinkey.SetValue("Title", "3DEXPERIENCE Make addin component");
                }
            }
            catch (NullReferenceException nl)
            {
                Console.WriteLine("There was a problem registering this dll: SWattr is null. \n\"" + nl.Message + "\"");
                System.Windows.Forms.MessageBox.Show("There was a problem registering this dll: SWattr is null.\n\"" + nl.Message + "\"");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                System.Windows.Forms.MessageBox.Show("There was a problem registering the function: \n\"" + e.Message + "\"");
            }
        }

        /// <summary>
        /// Called by COM unregistration; removes the key RegisterFunction created. DeleteSubKey
        /// throws if the key is missing, and that error is caught and shown in a message box.
        /// </summary>
        [ComUnregisterFunction()]
        public static void UnregisterFunction(Type t)
        {
            try
            {
                Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
                string key = @"SOFTWARE\SolidWorks\SW3DEAddinComponents\{" + swguid + "}";
                hklm.DeleteSubKey(key);
            }
            catch (NullReferenceException nl)
            {
                Console.WriteLine("There was a problem unregistering this dll: " + nl.Message);
                System.Windows.Forms.MessageBox.Show("There was a problem unregistering this dll: \n\"" + nl.Message + "\"");
            }
            catch (Exception e)
            {
                Console.WriteLine("There was a problem unregistering this dll: " + e.Message);
                System.Windows.Forms.MessageBox.Show("There was a problem unregistering this dll: \n\"" + e.Message + "\"");
            }
        }

        /// <summary>
        /// Left empty because COM needs a public parameterless constructor. All setup waits for
        /// ConnectToAddin, so no member may be used before that call.
        /// </summary>
        public SWAddinComponent()
        {

        }
		
        #region ISW3DEAddinComponent Members

        /// <summary>
        /// The cast throws if the argument is not an ISW3DEAddinManager. The order matters: the
        /// manager must be stored before the handlers are built from it, and mSwApp and mAddinID
        /// must be set before AddPopupMenu reads them. The shown code always returns true.
        /// </summary>
        public bool ConnectToAddin(object addinManager)
        {
            mAddinManager = (ISW3DEAddinManager)addinManager;
            mSwApp = (ISldWorks)mAddinManager.GetSWApp();
            mCefHandler = new SWX3DECEFBrowserHandler(mAddinManager);
            mMiniCefHandler = new SWX3DEMiniCEFBrowserHandler(mAddinManager);
            mDragDropHandler = new SWX3DEDragDropHandler(mAddinManager);
            mUiItemHandler = new SWX3DEUiItemHandler(mAddinManager);
            mAddinID = mAddinManager.GetAddinID();
            SWXHTTPUtils.SWXHTTPService.setAddinManager(mAddinManager);
            // Callback handler for browser
            ISldWorksDSInternal swDSInternal = (ISldWorksDSInternal)mSwApp;
            string[] iIds = new string[] { "325D0B92-545E-42D6-AD3B-1B76407E2543", "9CD2BDE4-3F75-4672-B682-10636A32E298" };
            // One token covers callbacks for both the panel browser and the mini browser.
            // DisconnectFromAddin must pass the identical token, browsers and handler objects to
            // unregister them.
            mCefToken = swDSInternal.GetToken("PartSupplyAddin", iIds);
            swDSInternal.RegisterSwCEFBrowserCallback(mCefToken, mAddinManager.GetAddinID(), (SwCEFBrowser)mAddinManager.GetPanelBrowserControl(), mCefHandler);
            swDSInternal.RegisterSwCEFBrowserCallback(mCefToken, mAddinManager.GetAddinID(), (SwCEFBrowser)mAddinManager.GetPanelMiniBrowserControl(), mMiniCefHandler);

            // Callback handler for drag and drop
            iIds[0] = "6836656F-BA68-46D7-BE54-3EF4F2AC3FE1";
            iIds[1] = "281EE3DF-A42D-4399-AEDC-2487244D1AF7";
            // Second token under the same name, obtained with the replaced pair of ids and stored
            // for drag and drop.
            mDragDropToken = swDSInternal.GetToken("PartSupplyAddin", iIds);

            GetPartSupplyLoadManagerHtmlFile();
            mAddinManager.GetPanelMiniBrowserControl();

            // Holds the host application as the SldWorks class type, next to the interface held in
            // mSwApp. DisconnectFromAddin releases both.
            SwEventPtr = (SldWorks)mSwApp;
            openDocs = new Hashtable();

            AddPopupMenu();

            return true;
        }

        /// <summary>
        /// Calling this before ConnectToAddin throws, because mAddinManager is still null. The
        /// script flag is sent to the mini browser first, while its callbacks are still registered.
        /// The shown code always returns true.
        /// </summary>
        public bool DisconnectFromAddin()
        {
            mAddinManager.ExecuteJSOnMiniBrowser("swPartSupplyExited=true");
            ISldWorksDSInternal swDSInternal = (ISldWorksDSInternal)mSwApp;
            swDSInternal.UnRegisterSwCEFBrowserCallback(mCefToken, mAddinManager.GetAddinID(), (SwCEFBrowser)mAddinManager.GetPanelBrowserControl(), mCefHandler);
            swDSInternal.UnRegisterSwCEFBrowserCallback(mCefToken, mAddinManager.GetAddinID(), (SwCEFBrowser)mAddinManager.GetPanelMiniBrowserControl(), mMiniCefHandler);

            mCefHandler.UnregisterJavaScriptObject();
            mMiniCefHandler.UnregisterJavaScriptObject();

            // Must run before mSwApp is cleared below, because RemovePopupMenu returns early when
            // mSwApp is null and would then remove nothing.
            RemovePopupMenu();

            Marshal.ReleaseComObject(SwEventPtr);
            SwEventPtr = null;
            Marshal.ReleaseComObject(mSwApp);
            mSwApp = null;
            mAddinManager = null;
            mCefHandler = null;
            // The second collect-and-wait pass finalizes objects that became unreachable only
            // during the first pass's finalizers. This lets runtime wrappers release their COM
            // references before control returns to the host.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return true;
        }

        /// <summary>
        /// Registers the same item for eight cases: assemblies and parts, each with components,
        /// edges, faces and vertices selected. Drawings get no item. If RequestItemCallbackID
        /// returned "7", the callback becomes "OnAddinContainerItemCallback(7)" and the enable
        /// callback "OnAddinContainerEnableItemCallback(7)".
        /// </summary>
        private void AddPopupMenu()
        {
            if (mSwApp == null)
                return;

            mCallbackItemID = this.mAddinManager.RequestItemCallbackID();
            string callback = mCallback + "(" + mCallbackItemID + ")";
            string enableCallback = mEnableCallback + "(" + mCallbackItemID + ")";


            mSwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocASSEMBLY, mAddinID, (int)swSelectType_e.swSelCOMPONENTS,
                mMenu, callback, enableCallback, "", "");

            mSwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocASSEMBLY, mAddinID, (int)swSelectType_e.swSelEDGES,
                mMenu, callback, enableCallback, "", "");

            mSwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocASSEMBLY, mAddinID, (int)swSelectType_e.swSelFACES,
                mMenu, callback, enableCallback, "", "");

            mSwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocASSEMBLY, mAddinID, (int)swSelectType_e.swSelVERTICES,
                mMenu, callback, enableCallback, "", "");

            mSwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocPART, mAddinID, (int)swSelectType_e.swSelCOMPONENTS,
                mMenu, callback, enableCallback, "", "");

            mSwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocPART, mAddinID, (int)swSelectType_e.swSelEDGES,
                mMenu, callback, enableCallback, "", "");

            mSwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocPART, mAddinID, (int)swSelectType_e.swSelFACES,
                mMenu, callback, enableCallback, "", "");

            mSwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocPART, mAddinID, (int)swSelectType_e.swSelVERTICES,
                mMenu, callback, enableCallback, "", "");
        }

        /// <summary>
        /// Mirrors the eight document-type and selection-type pairs used by AddPopupMenu, passing
        /// the callback names without the id suffix.
        /// </summary>
        private void RemovePopupMenu()
        {
            if (mSwApp == null)
                return;

            string callback = mCallback;
            string enableCallback = mEnableCallback;

            mSwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocASSEMBLY, mAddinID, (int)swSelectType_e.swSelCOMPONENTS,
                mMenu, callback, enableCallback, "", "");
            mSwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocASSEMBLY, mAddinID, (int)swSelectType_e.swSelEDGES,
                mMenu, callback, enableCallback, "", "");
            mSwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocASSEMBLY, mAddinID, (int)swSelectType_e.swSelFACES,
                mMenu, callback, enableCallback, "", "");
            mSwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocASSEMBLY, mAddinID, (int)swSelectType_e.swSelVERTICES,
                mMenu, callback, enableCallback, "", "");

            mSwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocPART, mAddinID, (int)swSelectType_e.swSelCOMPONENTS,
                mMenu, callback, enableCallback, "", "");
            mSwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocPART, mAddinID, (int)swSelectType_e.swSelEDGES,
                mMenu, callback, enableCallback, "", "");
            mSwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocPART, mAddinID, (int)swSelectType_e.swSelFACES,
                mMenu, callback, enableCallback, "", "");
            mSwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocPART, mAddinID, (int)swSelectType_e.swSelVERTICES,
                mMenu, callback, enableCallback, "", "");
        }

        /// <summary>
        /// Hooks the application events first, then every document that is already open.
        /// </summary>
        public bool AttachEventHandlers()
        {
            AttachSwEvents();
            AttachEventsToAllDocuments();
            return true;
        }

        /// <summary>
        /// Walks the host's list through GetFirstDocument and GetNext. Untracked documents get a
        /// new handler, and tracked ones only reconnect their model views. Because of this, calling
        /// it again after an open or new-file event picks up new documents and views without
        /// attaching any handler twice.
        /// </summary>
        public void AttachEventsToAllDocuments()
        {
            ModelDoc2 modDoc = (ModelDoc2)mSwApp.GetFirstDocument();
            while (modDoc != null)
            {
                if (!openDocs.Contains(modDoc))
                    AttachModelDocEventHandler(modDoc);
                else if (openDocs.Contains(modDoc) == true)
                {
                    DocumentEventHandler docHandler = (DocumentEventHandler)openDocs[modDoc];
                    if (docHandler != null)
                        docHandler.ConnectModelViews();
                }
                modDoc = (ModelDoc2)modDoc.GetNext();
            }
        }

        /// <summary>
        /// Returns false for a null document or for any type other than part, assembly or drawing.
        /// It returns true when a handler is added or the document is already tracked, and an
        /// existing handler is never replaced.
        /// </summary>
        public bool AttachModelDocEventHandler(ModelDoc2 modDoc)
        {
            if (modDoc == null)
                return false;

            DocumentEventHandler docHandler = null;

            if (!openDocs.Contains(modDoc))
            {
                switch (modDoc.GetType())
                {
                    case (int)swDocumentTypes_e.swDocPART:
                        {
                            docHandler = new PartEventHandler(modDoc, this);
                            break;
                        }
                    case (int)swDocumentTypes_e.swDocASSEMBLY:
                        {
                            docHandler = new AssemblyEventHandler(modDoc, this);
                            break;
                        }
                    case (int)swDocumentTypes_e.swDocDRAWING:
                        {
                            docHandler = new DrawingEventHandler(modDoc, this);
                            break;
                        }
                    default:
                        {
                            //Unsupported document type
                            return false;
                        }
                }
                // Attaching comes before Add, so if attaching throws the document stays out of the
                // table and a later walk tries it again.
                docHandler.AttachEventHandlers();
                openDocs.Add(modDoc, docHandler);
            }
            return true;
        }

        /// <summary>
        /// <para>This methods detaches the modDoc ModelDoc2</para>
        /// <para>and releases its wrapped event handler</para>
        /// </summary>
        public bool DetachModelEventHandler(ModelDoc2 modDoc)
        {
            // The handler is not detached here; only the table entry is removed.
            openDocs.Remove(modDoc);
            return true;
        }

        /// <summary>
        /// The keys are copied into an array first, so the loop runs over a snapshot. If a
        /// handler's detach removed its document from openDocs, enumerating openDocs.Keys directly
        /// would throw InvalidOperationException. The entries stay in the table after their
        /// handlers are detached.
        /// </summary>
        public bool DetachEventHandlers()
        {
            DetachSwEvents();

            //Close events for all documents that were left open
            Object[] keys = new Object[openDocs.Count];

            //Copy the keys (the document pointers) to a key array
            openDocs.Keys.CopyTo(keys, 0);

            //Now use them to access the hashtable cells
            foreach (ModelDoc2 modDoc in keys)
            {
                //Remove the event handlers attached to this document
                ((DocumentEventHandler)openDocs[modDoc]).DetachEventHandlers();
            }
            return true;
        }

        public int OnDocChange()
        {
            if (mSwApp.ActiveDoc != null)
            {
                ModelDoc2 ModDoc = (ModelDoc2)mSwApp.ActiveDoc;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 without touching any state, as do OnModelChange and OnIdleNotify.
        /// </summary>
        public int OnDocLoad(string docTitle, string docPath)
        {
            return 0;
        }

        /// <summary>
        /// Walks every open document rather than only FileName, which costs little because already
        /// tracked documents only reconnect their views.
        /// </summary>
        private int FileOpenPostNotify(string FileName)
        {
            //Attach events to any documents loaded using the Open command
            AttachEventsToAllDocuments();
            return 0;
        }

        /// <summary>
        /// Ignores its arguments and walks every open document, picking up the new one through
        /// AttachEventsToAllDocuments.
        /// </summary>
        public int OnFileNew(object newDoc, int docType, string templateName)
        {
            //Attach events to a document loaded from a template
            AttachEventsToAllDocuments();
            return 0;
        }
        public int OnModelChange()
        {
            return 0;
        }

        public int OnIdleNotify()
        {
            return 0;
        }
        #endregion
    }
}
