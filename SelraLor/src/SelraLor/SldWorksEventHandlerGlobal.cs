/*
 * Holds process-wide static state: one application event handler, the add-in manager and two URL
 * strings supplied at attach time. Each AttachSldWorksEvents call replaces the handler and both
 * URLs. DetachSldWorksEvents needs an earlier attach because it dereferences the handler. The
 * other methods pass page requests for upload, cancel and part selection straight through to the
 * shared parts list.
 */
using System.Windows;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using SWX3DPartSupply;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.SW3DEAddinContainer;

namespace SelraLor
{
    /// <summary>
    /// Static entry point for the page and the add-in manager. Every parts-list call forwards to
    /// SldWorksEventHandler.immersiveModelList, which is null before AttachSldWorksEvents and after
    /// DetachSldWorksEvents.
    /// </summary>
    public class SldWorksEventHandlerGlobal
    {
        public static SldWorksEventHandler mSWEventHandler = null;
        /// <summary>
        /// Set separately through SetAddinManager and null until then. PartEventHandler uses it to
        /// run script when the browser is CEF.
        /// </summary>
        private static ISW3DEAddinManager mAddinManager = null;

        public static void SetAddinManager(ISW3DEAddinManager iAddinManager)
        {
            mAddinManager = iAddinManager;
        }

        public static ISW3DEAddinManager GetAddinManager()
        {
            return mAddinManager;
        }

        private static string mMyAppsURLs = null;
        public static string GetMyAppsURLs()
        {
            return mMyAppsURLs;
        }

        private static string mPassportURL = null;
        public static string GetPassportURL()
        {
            return mPassportURL;
        }

        public static void AttachSldWorksEvents(ISldWorks swApp, string iMyAppsURLs, string iPassportURL)
        {
            mMyAppsURLs = iMyAppsURLs;
            mPassportURL = iPassportURL;
            // A new handler is created on every call; any earlier handler is not detached here.
            mSWEventHandler = new SldWorksEventHandler();
            mSWEventHandler.AttachSldWorksEvents(swApp);
        }
        public static void DetachSldWorksEvents()
        {
            // Throws NullReferenceException when called without a prior attach or when called
            // twice.
            mSWEventHandler.DetachSldWorksEvents();
            mSWEventHandler = null;
        }
        public static string ImmersiveMakeUploadProducts(string iPassport, string iTenant, string iCASCookie, string iFileInfo)
        {
            // The result from the parts list is returned unchanged.
            return SldWorksEventHandler.immersiveModelList.ImmersiveMakeUploadProducts(iPassport, iTenant, iCASCookie,iFileInfo);
        }
        public static void ImmersiveMakeCancelUploadProducts()
        {
            SldWorksEventHandler.immersiveModelList.ImmersiveMakeCancelUploadProducts();
        }
        public static bool AddPart()
        {
            return SldWorksEventHandler.immersiveModelList.AddPart();
        }
        public static void RemovePart(string iID)
        {
            SldWorksEventHandler.immersiveModelList.RemovePart(iID);
        }
        public static string SerializeSelections()
        {
            return SldWorksEventHandler.immersiveModelList.SerializeSelections();
        }
        public static void ClearImmersiveMake()
        {
            SldWorksEventHandler.immersiveModelList.ClearSelections();
        }
    }
}
