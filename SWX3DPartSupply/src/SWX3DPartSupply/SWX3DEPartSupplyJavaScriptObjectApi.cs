/*
 * Receives messages from the part-supply page script and forwards them to the native library,
 * adding bookkeeping in two cases. A "ready" message sets the add-in's static ready flag and
 * triggers the top-bar notification on the browser handler, then is forwarded like any other
 * message. GoToPlatformHomeURL points the panel browser at a home URL obtained from native code.
 * SetPartSupplyLoaded acts only in preview widget mode, where it passes the loaded state to the
 * native HTTP service and to the add-in.
 */
using System;
using SWDSInternalLib;
using SolidWorks.Interop.sldworks;
using System.Runtime.InteropServices;
using SolidWorks.Interop.SW3DEAddinContainer;

namespace SWX3DPartSupply
{
    [Guid("4FB48928-FEE8-4C6B-B0B9-2188BE798A0B")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class SWX3DEPartSupplyJavaScriptObjectApi : ISWX3DEPartSupplyJavaScriptObject
    {
        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern void ProcessPartsupplyMessageNotify([In] [MarshalAs(UnmanagedType.BStr)] string iMethod, [In] [MarshalAs(UnmanagedType.BStr)] string iData);

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.BStr)]
        static extern string SW3DCompassPanelResourceManager_GetPlatformHomeURL();

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern void SWHttpService_SetPartSupplyApiReady([MarshalAs(UnmanagedType.VariantBool)] bool iReady);

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern void SWHttpService_SetPartSupplyLoaded([MarshalAs(UnmanagedType.VariantBool)] bool iLoaded);


        SolidWorks.Interop.sldworks.ISldWorks mSwApp;
        SolidWorks.Interop.SW3DEAddinContainer.ISW3DEAddinManager mAddinManager;

        public SWX3DEPartSupplyJavaScriptObjectApi(object addinMgr)
        {
            mAddinManager = (SolidWorks.Interop.SW3DEAddinContainer.ISW3DEAddinManager)addinMgr;
            mSwApp = mAddinManager.GetSWApp();
        }

        public void partsupplyMessageNotify(string iMethod, string iData)
        {
            // The comparison is exact and case-sensitive, so "Ready" takes only the forwarding
            // path; the flag is set before the top-bar call runs.
            if (iMethod == "ready")
            {
                SWAddinComponent.mIsPartSupplyReady = true;
                SWX3DECEFBrowserHandler.ProcessPartsupplyTopbarNotify();
            }

            ProcessPartsupplyMessageNotify(iMethod, iData);
        }

        public void GoToPlatformHomeURL()
        {
           mAddinManager.SetPanelBrowserURL(SW3DCompassPanelResourceManager_GetPlatformHomeURL());
        }

        public void SetPartSupplyLoaded(bool iIsLoaded)
        {
            if(SWX3DECEFBrowserHandler.SW3DCompassPanelResourceManager_IsPreviewWidgetMode())
            {
                // A false value clears the api-ready state first, so unloading sends two false
                // values, while a true value leaves api-ready unchanged.
                if(!iIsLoaded)
                {
                    SWHttpService_SetPartSupplyApiReady(false);
                }
                SWHttpService_SetPartSupplyLoaded(iIsLoaded);
                SWAddinComponent.SetPartSupplyLoaded(iIsLoaded);
            }
        }
    }
}
