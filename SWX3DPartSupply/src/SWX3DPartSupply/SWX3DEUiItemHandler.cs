/*
 * COM-visible handler that the 3D container add-in manager calls for UI item events. It registers
 * itself on construction and reacts only to the item ID held in SWAddinComponent.mCallbackItemID.
 * Click and enable-state callbacks are forwarded to native functions exported by
 * SWMarketplaceAddin.dll.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.SW3DEAddinContainer;
using System;
using System.Runtime.InteropServices;

namespace SWX3DPartSupply
{
    [Guid("2FA43AB9-2B35-4FD3-9002-94CDE759C41E")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class SWX3DEUiItemHandler : SW3DEUiItemHandler, ISW3DEUiItemHandler
    {
        private ISW3DEAddinManager mAddinManager;
        private ISldWorks mSwApp;

        #region DLL Import

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SWPartSupplyDownloadManager_OnFindSimular")]
        private static extern bool SWPartSupplyDownloadManager_OnFindSimular();

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SWPartSupplyDownloadManager_OnUpdateFindSimilar")]
        private static extern int SWPartSupplyDownloadManager_OnUpdateFindSimilar(ISldWorks swApp);

        #endregion DLL Import

        /// <summary>
        /// The argument must implement ISW3DEAddinManager or the cast throws; the SolidWorks
        /// application is cached for the enable-state query.
        /// </summary>
        public SWX3DEUiItemHandler(object addinMgr)
        {
            mAddinManager = (ISW3DEAddinManager)addinMgr;

            mAddinManager.AddUiItemHandler(this);
            mSwApp = mAddinManager.GetSWApp();
        }

        public bool IsListeningToContainerItemCallback(string iItemID)
        {
            if (SWAddinComponent.mCallbackItemID == iItemID)
            {
                return true;
            }
            return false;
        }

        public void OnAddinContainerItemCallback(string iItemID)
        {
            if (SWAddinComponent.mCallbackItemID != iItemID)
            {
                return;
            }

            // When the part-supply panel is not yet ready, the panel browser is pointed at the
            // part-supply URL before the native find-similar call runs.
            if (!SWAddinComponent.mIsPartSupplyReady)
                mAddinManager.SetPanelBrowserURL(SWX3DECEFBrowserHandler.getPartSupplyUrl());

            SWPartSupplyDownloadManager_OnFindSimular();
        }

        /// <summary>
        /// Returns 0 for every other item ID; for the watched item the native function decides the
        /// state from the SolidWorks application.
        /// </summary>
        public int OnAddinContainerEnableItemCallback(string iItemID)
        {
            int enabledState = 0;
            if (SWAddinComponent.mCallbackItemID != iItemID)
            {
                return enabledState;
            }
            enabledState = SWPartSupplyDownloadManager_OnUpdateFindSimilar(mSwApp);
            return enabledState;
        }
    }
}
