using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.SW3DEAddinContainer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SWX3DPartSupply
{
    [Guid("F44C1DB0-A325-4287-A9CA-57B916791C3D"), ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SWX3DEDragDropHandler : SolidWorks.Interop.SW3DEAddinContainer.SW3DEDragDropHandler, SolidWorks.Interop.SW3DEAddinContainer.ISW3DEDragDropHandler
    {
        #region Variables

        ISldWorks mSwApp;
        SolidWorks.Interop.SW3DEAddinContainer.ISW3DEAddinManager mAddinManager;
        SWDSInternalLib.ISwCEFBrowser mCefBrowser;
        String mProtocol;
        String mFilePath;
        String mSource;
        bool mIs3DSpace;

        /// <summary>
        /// SWMarketplace.Drop processor function provided by SWMarketplcAddin.dll
        /// </summary>
        /// <param name="iService">Service keyword: 'PartSupply' for libCFG hosted API's, '3DSpace' for 3DX IP, "3DXContent" for 3DX contents for search panel and right click assemble mate operations</param>
        /// <param name="iFilePath">Path or Id to perform conversion operations on - e.g. '3dx://AP/<contentId>' </param>
        /// <param name="iIsModelView">If the drop happened in Model view(True) or in new window view(False)</param>
        /// <param name="iDropPointX">Window X coordinate of drop location</param>
        /// <param name="iDropPointY">Window Y coordinate of drop location</param>
        /// <param name="iConfigName">Configuration name for the model dropped. Useful when dropping from search panel with right click options</param>
        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern void ProcessPartsupplyDownLoadManagerDrop(
        [In(), MarshalAs(UnmanagedType.BStr)] System.String iService,
        [In(), MarshalAs(UnmanagedType.BStr)] System.String iFilePath, 
        [In(), MarshalAs(UnmanagedType.VariantBool)] bool iIsModelView,
        [In(), MarshalAs(UnmanagedType.R8)] System.Double iDropPointX, 
        [In(), MarshalAs(UnmanagedType.R8)] System.Double iDropPointY, 
        [In(), MarshalAs(UnmanagedType.BStr)] System.String iConfigName);

        /// <summary>
        /// Processor function to get EPDM filepath as per threeDXAppsEventsHandler code in SWMarketplaceaddin.cs
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return : MarshalAs(UnmanagedType.BStr)]
        static extern System.String SWPartSupplyEventsHandle_getPDMFilePath(
        [MarshalAs(UnmanagedType.BStr)] System.String downloadUrl);


        #endregion

        #region Custom functions

        /// <summary>
        /// Callback function for SOLIDWORKS 3D event and drag drop handler framework
        /// after SWDSInternalLib.ISwCEFBrowser is loaded after InActivate callback
        /// </summary>
        /// <param name="addinMgr">SW3DE parent container. Could be a Partsupply Plug-in tab or 3D Tab(Rhodium)</param>
        public SWX3DEDragDropHandler(object addinMgr)
        {
            //Assemble and initialize variables
            this.mAddinManager = (SolidWorks.Interop.SW3DEAddinContainer.ISW3DEAddinManager)addinMgr;

            //SoildWorks 3D event and drag drop handler registration
            mAddinManager.AddDragDropHandler(this);

            //Get Solidworks application and browserControl associated with Widget(browser control)
            this.mSwApp = mAddinManager.GetSWApp();
            // The browser and application are fetched after registration. Callbacks arriving in
            // between would see these fields as null.
            this.mCefBrowser = mAddinManager.GetPanelBrowserControl();
        }

        /// <summary>
        /// Function to parse JSON array of all dragged components from 3Dx xperience and returns the drag/drop type
        /// </summary>
        /// <param name="dataString">drop data provided by 3D event handler of SOLIDWORKS</param>
        /// <returns> drop type</returns>
        public dropDataType CheckDropTypeFromDataObject(string dataString)
        {
            // These fields are reset on every call, so a key missing from this drop data leaves its
            // field null rather than the value of the previous drag or drop.
            mIs3DSpace = false;
            mProtocol = null;
            mFilePath = null;
            mSource = null;
            dropDataType retType = dropDataType.none;
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // Deserialize throws on malformed JSON, and it sits outside the try blocks. The
            // exception therefore reaches the drag/drop caller instead of giving
            // dropDataType.none.
            var dataObject = (dynamic)serializer.Deserialize<object>(dataString);
            try
            {
                mProtocol = (string)dataObject["protocol"];
                var data = dataObject["data"]["items"][0];
                mFilePath = (string)data["filepath"]; //This is equivalent to the actual physical file-path in windows file-system
            }
            catch (Exception)
            {
            }
            // Only the download-manager protocol is tested here; its drops do not need the source
            // or service checks below, so they return before those fields are read.
            if (mProtocol == "SWDownloadManager")
            {
                retType = dropDataType.downloadManager;
                return retType;
            }
            // The protocol is read again because the first block may have thrown before assigning
            // it. Any missing key leaves mIs3DSpace false.
            try
            {
                mProtocol = (string)dataObject["protocol"];
                mSource = (string)dataObject["source"];
                var data = dataObject["data"]["items"][0];
                String serviceId = (string)data["serviceId"];
                mIs3DSpace = serviceId == "3DSpace";
            }
            catch (Exception)
            {
            }
            //dragged component case - 3DX IP, valid protocol and valid source in 3DX content
            if (!mIs3DSpace && mProtocol == "3DXContent")
            {
                // Only these three source values count as part-supply widget drops. Any other
                // 3DXContent source gives dropDataType.none, so DragEnter and DragOver show no
                // drop effect for it.
                if (mSource == "X3DPSLY_AP" || mSource == "X3DPSCR_AP" || mSource == "X3DPSCM_AP")
                {
                    retType = dropDataType.partSupplyWidget;
                }
            }
            return retType;
        }

        #endregion

        #region Drag and Drop Handler functions

        /// <summary>
        /// Callback function for Drop invoked by SolidWorks 3DE drop handler.
        /// </summary>
        /// <param name="iNotifySource">Object that sourced drag and drop - i.e. the browser object</param>
        /// <param name="iNotifySourceType">Notify Source type - Browser or window</param>
        /// <param name="DataObject">Drop data provided by 3D event handler of SOLIDWORKS</param>
        /// <param name="Cookie">Cookie that tracks the drop location in 3DEDragDrop callback function</param>
        /// <param name="DropEffect">Drop effect provided by 3DEDragDrop callback function</param>
        /// <param name="X">X Coordinate of the drop location in Notify source window</param>
        /// <param name="Y">Y Coordinate of the drop location in Notify source window</param>
        public void Drop(object iNotifySource, int iNotifySourceType, string DataObject, int Cookie, int DropEffect, double X, double Y)
        {
            // This call must come first. It fills mProtocol and mFilePath, and the
            // download-manager branch passes those to the native processor.
            dropDataType dataType = CheckDropTypeFromDataObject(DataObject);

            // This is computed before branching because both native paths and the failure message
            // use the same configuration name.
            string validatedConfigName = this.getDropDataConfigName(DataObject);

            if (dataType == dropDataType.downloadManager)
            {
                ProcessPartsupplyDownLoadManagerDrop(
                    this.mProtocol,
                    this.mFilePath,
                    iNotifySourceType != 0,
                    X,
                    Y,
                    validatedConfigName);
            }
            else if (dataType == dropDataType.partSupplyWidget)
            {
                // EPDM-connected items are tried first. They are resolved to a vault path and
                // opened directly. Only when no EPDM data is produced does the code fall through
                // to the download path.
                string epdmDropData = this.getEpdmDropData(DataObject);

                if(epdmDropData.Length > 0)
                {
                    // The native call returns a full path. Only its file name is used to look for
                    // a document that is already open.
                    String filepath = SWPartSupplyEventsHandle_getPDMFilePath(epdmDropData);

                    string pdmFileName = System.IO.Path.GetFileName(filepath);

                    // If a document with that name is already open, its own path replaces the
                    // vault path. This makes DropFile work on the loaded copy.
                    ModelDoc2 openDoc = this.mSwApp.GetOpenDocument(pdmFileName);

                    if(openDoc != null)
                    {
                        filepath = openDoc.GetPathName();
                    }

                    SWX3DPartSupplyAPI partSupplyApi = new SWX3DPartSupplyAPI();

                    partSupplyApi.DropFile(
                        this.mSwApp,
                        filepath,
                        iNotifySourceType != 0,
                        X,
                        Y,
                        validatedConfigName);

                    return;
                }

                // An empty string here means building the part-supply payload failed, for example
                // because a key was missing.
                string dropDataFormat = this.ConvertDropDataFormat(DataObject);

                if(dropDataFormat.Length > 0)
                {
                    ProcessPartsupplyDownLoadManagerDrop(
                    "PartSupply",
                    dropDataFormat,
                    iNotifySourceType != 0,
                    X,
                    Y,
                    validatedConfigName);

                    return;
                }

                // This is reached only when both the EPDM path and the conversion produce empty
                // strings. Download-manager drops never get this message.
                MessageBox.Show("Unable to open " + validatedConfigName);
            }
        }

        /// <summary>
        /// Callback function for DragEnter invoked by SolidWorks 3DE drop handler.
        /// </summary>
        /// <param name="iNotifySource">Object that sourced drag and drop - i.e. the browser object</param>
        /// <param name="iNotifySourceType">Notify Source type - Browser or window</param>
        /// <param name="DataObject">Drop data provided by 3D event handler of SOLIDWORKS</param>
        /// <param name="GrfKeyState">Provides information on hold keys during drag</param>
        /// <param name="X">X Coordinate of the drop location in Notify source window</param>
        /// <param name="Y">Y Coordinate of the drop location in Notify source window</param>
        /// <param name="Cookie">Cookie that tracks the drop location in 3DEDragDrop callback function</param>
        /// <param name="DropEffect">Drop effect provided by 3DEDragDrop callback function</param>
        public void DragEnter(object iNotifySource, int iNotifySourceType,
            string DataObject, int GrfKeyState, double X, double Y, ref int Cookie, ref int DropEffect)
        {
            // The cookie and effect are only set for recognized drops. For anything else, the
            // values passed in are left unchanged.
            if (CheckDropTypeFromDataObject(DataObject) != dropDataType.none)
            {
                DropEffect = 1;
                Cookie = 1;
            }
        }

        /// <summary>
        /// Callback function for DragLeave invoked by SolidWorks 3DE drop handler.
        /// </summary>
        /// <param name="iNotifySource">Object that sourced drag and drop - i.e. the browser object</param>
        /// <param name="iNotifySourceType">Notify Source type - Browser or window</param>
        public void DragLeave(object iNotifySource, int iNotifySourceType)
        {
            //nothing to do during drag leave at the moment
        }

        /// <summary>
        /// Callback function for DragOver invoked by SolidWorks 3DE drop handler.
        /// </summary>
        /// <param name="iNotifySource">Object that sourced drag and drop - i.e. the browser object</param>
        /// <param name="iNotifySourceType">Notify Source type - Browser or window</param>
        /// <param name="DataObject">Drop data provided by 3D event handler of SOLIDWORKS</param>
        /// <param name="GrfKeyState">Provides information on hold keys during drag</param>
        /// <param name="X">X Coordinate of the drop location in Notify source window</param>
        /// <param name="Y">Y Coordinate of the drop location in Notify source window</param>
        /// <param name="iCookie">Cookie that tracks the drop location in 3DEDragDrop callback function</param>
        /// <param name="DropEffect">Drop effect provided by 3DEDragDrop callback function</param>
        public void DragOver(object iNotifySource, int iNotifySourceType, string DataObject,
            int GrfKeyState, double X, double Y, int iCookie, ref int DropEffect)
        {
            if (CheckDropTypeFromDataObject(DataObject) != dropDataType.none)
            {
                DropEffect = 1;
            }
        }

        public String getDropDataConfigName(string dataString)
        {
            String configName = "";
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            var dataObject = (dynamic)serializer.Deserialize<object>(dataString);
            try
            {
                // Only the first item is used; any further dragged items are ignored. The label is
                // the fallback name. If the partNumber lookup throws, configName keeps the label.
                var data = dataObject["data"]["items"][0];
                configName = (String)data["opApi"]["label"];
                String partNumber = (String)data["opApi"]["attributes"]["partNumber"];
                partNumber = DownloadManager.GetValidatedConfigName(partNumber);

                // An empty or "n/a" validated part number is skipped, and the label is kept.
                if (partNumber.Length > 0 && partNumber != "n/a")
                {
                    configName = partNumber;
                }
            }
            catch (Exception)
            {
            }
            return configName;
        }

        public String getEpdmDropData(string dataString)
        {
            String epdmData = "";
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            var dataObject = (dynamic)serializer.Deserialize<object>(dataString);

            try
            {
                var data = dataObject["data"]["items"][0];

                var opApi = (Dictionary<String, object>)data["opApi"];

                // A missing connectorType key throws, and the method returns "". That empty value
                // tells Drop to use the download path.
                if ((string)opApi["connectorType"] == "epdm") //EPDM
                {
                    epdmData = serializer.Serialize(opApi); //serialize the Dictionary to a string
                    epdmData = epdmData.Replace("\\u0026", "&"); //replace unicode ampersand symbol(&amp;) with ampersand symbol(&)
                }
            }
            catch (Exception)
            {
            }
            return epdmData;
        }

        /// <summary>
        /// This returns a serialized PartSupplyDropData. Any missing key or failed cast yields "",
        /// which Drop treats as failure.
        /// </summary>
        public String ConvertDropDataFormat(string dataString)
        {
            String dropData = "";
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            var dataObject = (dynamic)serializer.Deserialize<object>(dataString);

            try
            {
                var data = dataObject["data"]["items"][0];

                var opApi = (Dictionary<String, object>)data["opApi"];

                PartSupplyDropData ret = new PartSupplyDropData();

                ret.id = (string)opApi["id"];

                ret.fileName = ret.id.Replace("ps://", "") + ".depricated";

                ret.displayPreview = (string)(data["displayPreview"]);

                ret.attributes = (Dictionary<String, object>)opApi["attributes"];

                // GetValidatedConfigName is given the raw partNumber. This value is not checked
                // for "n/a", unlike in getDropDataConfigName.
                ret.configName = DownloadManager.GetValidatedConfigName((String)ret.attributes["partNumber"]);

                ret.downloadUrl = (String)ret.attributes["downloadUrls"]["SOLIDWORKS"];

                // The SOLIDWORKS-only format list is widened to
                // SOLIDWORKS,STEP,SOLIDWORKS_Drawing. This only happens when the URL contains the
                // exact text "format3D=SOLIDWORKS&". Otherwise the URL is left unchanged.
                ret.downloadUrl = ret.downloadUrl.Replace("format3D=SOLIDWORKS&", "format3D=SOLIDWORKS,STEP,SOLIDWORKS_Drawing&");

                dropData = serializer.Serialize(ret); //serialize the drop data to a string
            }
            catch (Exception)
            {
            }
            return dropData;
        }

        /// <summary>
        /// This is the payload shape serialized for the "PartSupply" service of
        /// ProcessPartsupplyDownLoadManagerDrop. The property names become the JSON keys.
        /// </summary>
        public class PartSupplyDropData
        {
            public string id { get; set; } = "";
            public string downloadUrl { get; set; } = "";
            public string fileName { get; set; } = "";
            public string configName { get; set; } = "";
            public string displayPreview { get; set; } = "";
            /// <summary>
            /// This holds the opApi attributes dictionary unchanged, so every supplier attribute is
            /// serialized along with it.
            /// </summary>
            public dynamic attributes { get; set; }
        }

        #endregion

        /// <summary>
        /// none means the drop is rejected: no drag effect is shown and Drop does nothing.
        /// </summary>
        public enum dropDataType
        {
            none,
            downloadManager,
            partSupplyWidget,
        }
    }
}
