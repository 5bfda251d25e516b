/*
 * Keeps the list of SolidWorks parts, and part components of assemblies, that the user has picked
 * for upload, and uploads them as STEP or STL files through SWX3DPrintApi. AddPart checks the
 * active document and adds either the whole part or the selected part components of an assembly.
 * RemovePart, ClearSelections, GetPart, UpdatePart and the serialize methods read or change that
 * same list. When SolidWorks closes a document, OnDestroyPart and OnDestroyAssembly drop the
 * stored document references, and OpenClosedModel reopens them silently before an upload.
 * UploadProducts walks the list, uploads the models it can reopen, restores the active document
 * and returns the resulting ids as JSON.
 */
namespace SelraLor
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Web.Script.Serialization;
    using System.Windows.Forms;

    using Lang;

    /// <summary>
    /// Holds one SolidWorks application handle and the selection list shared by every public
    /// method; all state lives in these two fields.
    /// </summary>
    public class SWXImmersiveMake
    {
        /// <summary>
        /// Selected models in the order they were added. Entries may hold null document references
        /// after their document closes, so readers check GetModelDoc before using it.
        /// </summary>
        List<SWXImmersiveMakeModel> mSelections;
        /// <summary>
        /// Native export that evaluates a script string in the add-in's hosted web page; used to
        /// publish the cancel event.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWHttpService_EvalJavaScript([MarshalAs(UnmanagedType.BStr)] string iEvalStr);
        /// <summary>
        /// Native export returning the platform language code, which AddPart passes to
        /// LangResourceManager before any message text is looked up.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string GetPlatformCurrentLanguage();
        /// <summary>
        /// Application handle used to read the active document, open closed documents and
        /// reactivate the previous document after uploads.
        /// </summary>
        private SolidWorks.Interop.sldworks.ISldWorks mSwApp = null;

        public SWXImmersiveMake(SolidWorks.Interop.sldworks.ISldWorks iSWApp)
        {
            mSwApp = iSWApp;
            mSelections = new List<SWXImmersiveMakeModel>();
        }

        public void ClearSelections()
        {
            mSelections.Clear();
        }
        /// <summary>
        /// Matches on path name, not object identity. The entry stays in the list with a null model
        /// doc, and the upload reopens the document silently.
        /// </summary>
        public void OnDestroyPart(SolidWorks.Interop.sldworks.PartDoc iPartDoc)
        {
            foreach( SWXImmersiveMakeModel lSel in mSelections)
            {
                if( lSel.IsPart())
                {
                    if (lSel.GetModelDoc() != null && lSel.GetModelDoc().GetPathName() == ((SolidWorks.Interop.sldworks.ModelDoc2)iPartDoc).GetPathName())
                    {
                        lSel.SetModelDoc(null);
                    }
                }
            }
        }
        /// <summary>
        /// Matches by path name, as OnDestroyPart does, but only for assembly-component entries.
        /// All three references are cleared so OpenClosedModel reopens the assembly, looks the
        /// component up again by its stored name and takes its model document.
        /// </summary>
        public void OnDestroyAssembly(SolidWorks.Interop.sldworks.AssemblyDoc iAssemDoc)
        {
            foreach (SWXImmersiveMakeModel lSel in mSelections)
            {
                if (!lSel.IsPart())
                {
                    if (lSel.GetAssemblyDoc() != null && ((SolidWorks.Interop.sldworks.ModelDoc2)lSel.GetAssemblyDoc()).GetPathName() == ((SolidWorks.Interop.sldworks.ModelDoc2)iAssemDoc).GetPathName())
                    {
                        lSel.SetAssemblyDoc(null);
                        lSel.SetComponent(null);
                        lSel.SetModelDoc(null);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns false unconditionally, so every branch guarded by it takes the non-old path: no
        /// format dialog, no unsaved-path check in AddPart, and per-model STEP/STL choice in
        /// UploadProducts.
        /// </summary>
        public bool IsOldWorkFlow()
        {
            bool lReturn = false;
            return lReturn;
        }
        /// <summary>
        /// Returns false only when the document has unsaved changes and the user answers No. A null
        /// document, a document with no pending changes, or a Yes answer (which saves first) all
        /// give true. GetSaveFlag is true when SolidWorks marks the document as needing a save.
        /// </summary>
        public bool IsDocumentSaved(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc)
        {
            bool lReturn = true;
            bool lMdocSaved = false;
            if (modelDoc != null)
                lMdocSaved = modelDoc.GetSaveFlag();
            DialogResult dlgResult = DialogResult.Retry;
            if (lMdocSaved == true)
            {

                string iTitle = LangResourceManager.Instance.GetString("Make");

                string iMessage = LangResourceManager.Instance.GetString("DocumentNeedsToBeSaved");
                // The prompt is parented to the SolidWorks main window so it stays in front of it;
                // YesNo offers no cancel, so only the two results below are expected.
                dlgResult = MessageBox.Show(WindowWrapper.Of(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle), iMessage, iTitle, MessageBoxButtons.YesNo, MessageBoxIcon.None);

                if ((modelDoc != null && dlgResult.Equals(DialogResult.Yes)))
                {
                    modelDoc.Save();
                    lReturn = true;
                }
                else if (dlgResult.Equals(DialogResult.No))
                    lReturn = false;
            }
            return lReturn;
        }
        
        /// <summary>
        /// The model must be a part, since it is cast straight to PartDoc. Counts visible solid
        /// bodies only; surface and mesh bodies do not count, which hasOnlyGraphicBody covers.
        /// </summary>
        public bool hasBody(SolidWorks.Interop.sldworks.ModelDoc2 iModel)
        {
            bool lReturn = false;
            SolidWorks.Interop.sldworks.PartDoc lPart = (SolidWorks.Interop.sldworks.PartDoc)iModel;
            dynamic lBodies = lPart.GetBodies2((int)SolidWorks.Interop.swconst.swBodyType_e.swSolidBody, true);
            if (lBodies != null && lBodies.Length > 0)
            {
                lReturn = true;
            }
            return lReturn;
        }

        /// <summary>
        /// Returns true when any MeshFeatureContainer in the top-level feature tree has a
        /// MeshBodyFeature sub-feature. It does not itself look for solid bodies; callers test
        /// hasBody first, so a part with both is treated as solid.
        /// </summary>
        public bool hasOnlyGraphicBody(SolidWorks.Interop.sldworks.ModelDoc2 iModel)
        {
            bool lReturn = false;
            SolidWorks.Interop.sldworks.PartDoc lPart = (SolidWorks.Interop.sldworks.PartDoc)iModel;

            SolidWorks.Interop.sldworks.Feature lFeat = lPart.FirstFeature();
            // IsOldWorkFlow returns false, so the feature walk always runs.
            if(IsOldWorkFlow())
                return false;

            while (lFeat != null) 
            { 
                String lFeatName = "MeshFeatureContainer";
                String lType = lFeat.GetTypeName2();

                if (lType == lFeatName) 
                { 
                    SolidWorks.Interop.sldworks.Feature lSubfeat = lFeat.GetFirstSubFeature();
                    while (lSubfeat != null) 
                    { 
                        String lMeshBodyName = "MeshBodyFeature";
                        String lMeshBodyType = lSubfeat.GetTypeName2();
                        if (lMeshBodyType == lMeshBodyName)
                            lReturn = true;
                        lSubfeat = lSubfeat.IGetNextSubFeature();
                    } 
                } 

                lFeat = lFeat.IGetNextFeature(); 
            } 

            return lReturn;

        }
        /// <summary>
        /// Compares document references with ==, unlike GetPart, which compares path name and
        /// configuration. AddPart uses this to refuse adding the same open part twice.
        /// </summary>
        public bool hasModel(SolidWorks.Interop.sldworks.ModelDoc2 iModel)
        {
            bool lReturn = false;
            foreach (SWXImmersiveMakeModel lMod in mSelections)
            {
                if (lMod.GetModelDoc() == iModel)
                {
                    lReturn = true;
                    break;
                }
            }

            return lReturn;
        }
        /// <summary>
        /// Returns only components whose model document is a part; selections that are not in a
        /// component, suppressed or lightweight components with no loaded model, and sub-assemblies
        /// are skipped.
        /// </summary>
        public List<SolidWorks.Interop.sldworks.Component2> GetSelectedComponents(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc)
        {
            List<SolidWorks.Interop.sldworks.Component2> lReturn = new List<SolidWorks.Interop.sldworks.Component2>();
            SolidWorks.Interop.sldworks.SelectionMgr lSelMgr = (SolidWorks.Interop.sldworks.SelectionMgr)modelDoc.SelectionManager;
            int lSelectedObjectCount = lSelMgr.GetSelectedObjectCount2(0);
            for (int lIter = 0; lIter < lSelectedObjectCount; lIter++)
            {
                // SelectionMgr indices start at 1, hence the offset from the zero-based loop
                // counter.
                SolidWorks.Interop.sldworks.Component2 lSelComp = (SolidWorks.Interop.sldworks.Component2)lSelMgr.GetSelectedObjectsComponent4(lIter + 1, 0);
                if (lSelComp != null)
                {
                    SolidWorks.Interop.sldworks.ModelDoc2 lModDoc = (SolidWorks.Interop.sldworks.ModelDoc2)lSelComp.GetModelDoc2();
                    if (lModDoc != null)
                    {
                        if (((SolidWorks.Interop.sldworks.IModelDoc2)lModDoc).GetType() == (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocPART)
                        {
                            // if it is a part then add to component to the list
                            lReturn.Add(lSelComp);
                        }
                    }
                }
            }

            return lReturn;
        }

        /// <summary>
        /// Adds an assembly-component entry for each selected part component not already present
        /// with the same path and referenced configuration. Returns true if at least one entry was
        /// added, so a selection made only of already-added parts returns false. Expects an
        /// assembly, as the document is cast to AssemblyDoc.
        /// </summary>
        public bool AddComponents(SolidWorks.Interop.sldworks.ModelDoc2 iModelDoc)
        {
            bool lSuccess = false;

            List<SolidWorks.Interop.sldworks.Component2> lSelComponents = GetSelectedComponents(iModelDoc);

            foreach (SolidWorks.Interop.sldworks.Component2 lComp in lSelComponents)
            {
                if (GetPart(lComp.GetModelDoc2(), lComp.ReferencedConfiguration) == null)
                {
                    SWXImmersiveMakeModel lMod = new SWXImmersiveMakeModel((SolidWorks.Interop.sldworks.AssemblyDoc)iModelDoc, lComp);
                    mSelections.Add(lMod);
                    lSuccess = true;
                }
            }

            return lSuccess;
        }
        /// <summary>
        /// Counts every selected object, parts or not; AddPart compares this with the result of
        /// AddComponents to choose its message.
        /// </summary>
        public int GetSelectedObjectCount(SolidWorks.Interop.sldworks.ModelDoc2 modelDoc)
        {
            SolidWorks.Interop.sldworks.SelectionMgr lSelMgr = (SolidWorks.Interop.sldworks.SelectionMgr)modelDoc.SelectionManager;
            return lSelMgr.GetSelectedObjectCount2(0);
        }

        /// <summary>
        /// Adds the active document, or its selected part components, to the list and reports
        /// failures in a message box. The language is read and applied first so every message below
        /// is localized. Returns true only when something new was added.
        /// </summary>
        public bool AddPart()
        {
            bool lSuccess = false;
            string lLanguage = GetPlatformCurrentLanguage();

            LangResourceManager lLangMgr = LangResourceManager.Instance;
            lLangMgr.Initialize(lLanguage);


            System.String lPathName = "";
            SolidWorks.Interop.sldworks.ModelDoc2 lModelDoc = mSwApp.ActiveDoc;
            if (lModelDoc == null)
            {
                string lMessage = "";
                if(SWX3DPrintApi.IsImmersiveMake())
                    lMessage = LangResourceManager.Instance.GetString("NoOpenDocumentImmersive");
                else
                    lMessage = LangResourceManager.Instance.GetString("NoOpenDocument");

                MessageBox.Show(WindowWrapper.Of(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle), lMessage);
                return lSuccess;
            }

            // A drawing gets the same message as having no document open, since only parts and
            // assemblies can be added.
            if (((SolidWorks.Interop.sldworks.IModelDoc2)lModelDoc).GetType() == (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocDRAWING)
            {
                string lMessage = "";
                if (SWX3DPrintApi.IsImmersiveMake())
                    lMessage = LangResourceManager.Instance.GetString("NoOpenDocumentImmersive");
                else
                    lMessage = LangResourceManager.Instance.GetString("NoOpenDocument");

                MessageBox.Show(WindowWrapper.Of(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle), lMessage);
                return lSuccess;
            }
            else if (((SolidWorks.Interop.sldworks.IModelDoc2)lModelDoc).GetType() == (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocASSEMBLY)
            {
                string lMessage = null;
                lSuccess = AddComponents(lModelDoc);
                // Here if lSuccess == false but itemcnt >0 then the user has probably selected
                // features and not parts hence the message
                int lItemCnt = GetSelectedObjectCount(lModelDoc);
                // Example: one sub-assembly selected gives a count of 1 and no part added, so the
                // LightWeightMode text is shown; with nothing selected the count is 0 and
                // NoSelectedPartComponents is shown instead.
                if (lSuccess == false)
                {
                    if (lItemCnt > 0 && lSuccess == false)
                    {
                        lMessage = LangResourceManager.Instance.GetString("LightWeightMode");
                    }
                    else if (lSuccess == false)
                    {
                        lMessage = LangResourceManager.Instance.GetString("NoSelectedPartComponents");
                    }
                    MessageBox.Show(WindowWrapper.Of(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle), lMessage);
                }
                return lSuccess;
            }



            if (((SolidWorks.Interop.sldworks.IModelDoc2)lModelDoc).GetType() == (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocPART)
            {
                // An unsaved part has an empty path name, which only the old-workflow check below
                // reacts to.
                lPathName = lModelDoc.GetPathName();

                if (IsOldWorkFlow() && lPathName.Length == 0)
                {
                    string lMessage = "";
                    if (SWX3DPrintApi.IsImmersiveMake())
                        lMessage = LangResourceManager.Instance.GetString("DocumentNotSavedImmersive");
                    else
                        lMessage = LangResourceManager.Instance.GetString("DocumentNotSaved");

                    MessageBox.Show(WindowWrapper.Of(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle), lMessage);
                    return lSuccess;
                }

                // Stops when the part has unsaved changes and the user declines to save.
                if (IsDocumentSaved(lModelDoc) == false)
                    return lSuccess;
            }

            // A part needs either a solid body or a mesh body to be uploadable as STEP or STL.
            if (hasBody(lModelDoc) == false && hasOnlyGraphicBody(lModelDoc) == false)
            {
                string lMessage = LangResourceManager.Instance.GetString("NoSolidBody");
                MessageBox.Show(WindowWrapper.Of(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle), lMessage);
                return lSuccess;
            }

            if (hasModel(lModelDoc) == false)
            {
                SWXImmersiveMakeModel lMod = new SWXImmersiveMakeModel(lModelDoc);
                mSelections.Add(lMod);
                lSuccess = true;
            }
            else
            {
                string lMessage = LangResourceManager.Instance.GetString("PartAlreadyAdded");
                MessageBox.Show(WindowWrapper.Of(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle), lMessage);
            }

            return lSuccess;
        }
        /// <summary>
        /// Removes the first entry whose id matches; nothing happens when none does. The break is
        /// required because continuing a foreach after List.Remove throws
        /// InvalidOperationException.
        /// </summary>
        public void RemovePart(string iID)
        {
            foreach(SWXImmersiveMakeModel lMod in mSelections)
            {
                if (lMod.id == iID)
                {
                    mSelections.Remove(lMod);
                    break;
                }
            }
        }
        
        /// <summary>
        /// Finds an entry by document path name and configuration name. Entries whose document is
        /// closed are skipped, so a closed document is not found until it is reopened.
        /// </summary>
        public SWXImmersiveMakeModel GetPart(SolidWorks.Interop.sldworks.ModelDoc2 iModDoc, string configName)
        {
            SWXImmersiveMakeModel lReturn =null;
            foreach (SWXImmersiveMakeModel lMod in mSelections)
            {
                if (lMod.GetModelDoc() != null)
                {
                    if (lMod.GetModelDoc().GetPathName() == iModDoc.GetPathName() && lMod.configuration == configName)
                    {
                        lReturn = lMod;
                        break;
                    }
                }
            }
            return lReturn;
        }
        /// <summary>
        /// Returns true only when a stored entry exists and differs, by its Equals, from a fresh
        /// model built from the document; the stored entry then takes the new data, keeping its
        /// place in the list.
        /// </summary>
        public bool UpdatePart(SolidWorks.Interop.sldworks.ModelDoc2 iModDoc, string configName)
        {
            bool lUpdate = false;
            SWXImmersiveMakeModel lModel = GetPart(iModDoc,configName);
            if (lModel == null)
                return lUpdate;
            
            SWXImmersiveMakeModel lTestModel = new SWXImmersiveMakeModel(iModDoc);

            lUpdate = (lModel.Equals(lTestModel) == false);
            if (lUpdate)
            {
                lModel.UpdateData(lTestModel);
            }
            
            return lUpdate;
        }

        /// <summary>
        /// Returns an empty string when no entry matches; otherwise the JSON that
        /// JavaScriptSerializer builds from the entry's public members.
        /// </summary>
        public string SerializePart(SolidWorks.Interop.sldworks.ModelDoc2 iModDoc, string configName)
        {
            string lSerializedPart = "";
            SWXImmersiveMakeModel lModel = GetPart(iModDoc, configName);
            if (lModel != null)
            {
                
                JavaScriptSerializer lSerializer = new JavaScriptSerializer();
                lSerializedPart = lSerializer.Serialize(lModel);
            }
            return lSerializedPart;
        }

        /// <summary>
        /// Returns true at once if the entry's model document is still set. Otherwise reopens the
        /// part by stored path, or the assembly by its path and then the component by its stored
        /// name. Documents open silently so no dialogs appear mid-upload. Each failure returns
        /// false but keeps what was already set, e.g. the assembly reference stays set when the
        /// component is not found.
        /// </summary>
        private bool OpenClosedModel(SWXImmersiveMakeModel iMod)
        {
            bool lSuccess = false;
            if (iMod.GetModelDoc() != null)
            {
                lSuccess = true;
                return lSuccess;
            }
            int lErr = 0;
            int lWarn = 0;
            if (iMod.IsPart() == true)
            {
                SolidWorks.Interop.sldworks.ModelDoc2 lModDoc = (SolidWorks.Interop.sldworks.ModelDoc2)mSwApp.OpenDoc6(iMod.GetPathName(), (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocPART, (int)SolidWorks.Interop.swconst.swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref lErr, ref lWarn);
                if (lModDoc == null)
                    return lSuccess;

                iMod.SetModelDoc(lModDoc);
            }
            else
            {
                SolidWorks.Interop.sldworks.ModelDoc2 lAssemDoc = (SolidWorks.Interop.sldworks.ModelDoc2)mSwApp.OpenDoc6(iMod.GetAssemblyPathName(), (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocASSEMBLY, (int)SolidWorks.Interop.swconst.swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref lErr, ref lWarn);
                if (lAssemDoc == null)
                    return lSuccess;

                iMod.SetAssemblyDoc((SolidWorks.Interop.sldworks.AssemblyDoc)lAssemDoc);
                SolidWorks.Interop.sldworks.Component2 lComp = ((SolidWorks.Interop.sldworks.AssemblyDoc)lAssemDoc).GetComponentByName(iMod.GetComponentName());
                if (lComp == null)
                    return lSuccess;
                iMod.SetComponent(lComp);
                SolidWorks.Interop.sldworks.ModelDoc2 lModDoc = (SolidWorks.Interop.sldworks.ModelDoc2)lComp.GetModelDoc2();
                if (lModDoc == null)
                    return lSuccess;
                iMod.SetModelDoc(lModDoc);
            }

            lSuccess = true;
            return lSuccess;
        }

        /// <summary>
        /// Publishes the cancel event with a null payload to the web page through the native script
        /// bridge.
        /// </summary>
        public void ImmersiveMakeCancelUploadProducts()
        {
            string lScript = "_sw_publish('ADDIN::DRIVE_DOCUMENTS_CANCELED', null);";
            SWHttpService_EvalJavaScript(lScript);
        }

        /// <summary>
        /// Extracts the optional supportedFormats value from the file-info JSON and passes it on to
        /// UploadProducts. That value is used only by the old-workflow format dialog, which does
        /// not run because IsOldWorkFlow returns false.
        /// </summary>
        public String ImmersiveMakeUploadProducts(String iPassport, String iTenant, String iCasCookie, String iFileInfo)
        {
            String lDriveIds = "";
            // First parse the filetypes into a supportedFormats object
            JavaScriptSerializer lSerializer = new JavaScriptSerializer();
            dynamic lFileData = lSerializer.Deserialize<dynamic>(iFileInfo);
            dynamic lSupportedFormats = null;
            try
            {
                // Deserialize<dynamic> yields a dictionary for a JSON object; a missing key
                // throws, which the catch turns into a null value.
                lSupportedFormats = lFileData["supportedFormats"];
            }
            catch
            {
                // sometimes this throws a warning saying file data does not have a property "supported formats"
            }
            lDriveIds = UploadProducts(iPassport, iTenant, iCasCookie, lSupportedFormats);

            return lDriveIds;
        }
        /// <summary>
        /// Returns an empty string if the user stops at the prompt. Otherwise it returns a JSON array
        /// of ext, id and driveId, which is "[]" when nothing uploaded; when anything throws, it holds
        /// the uploads finished before.
        /// </summary>
        public String UploadProducts(String iPassport, String iTenant, String iCasCookie, object iSupportedTypes)
        {
            String lDriveIds = "";
            // Default format; the non-old workflow replaces it per model below.
            string lExt = "STEP";

            // In this part we get the user's choice about the upload file format
            // first create the api object which shows the options dialog
            SWX3DPrintApi lApi = new SWX3DPrintApi();
            if (IsOldWorkFlow())
            {
                if (!lApi.uploadProductOptionDialog(mSwApp, ref lExt, iSupportedTypes))
                {
                    return lDriveIds;
                }
            }
            else
            {
                // Only the active document is checked for unsaved changes; declining to save ends
                // the upload with an empty string.
                if (IsDocumentSaved(mSwApp.ActiveDoc) == false)
                    return lDriveIds;
            }

            List<SWXImmersiveMakeUpload> lUpload = new List<SWXImmersiveMakeUpload>();


            // The previous cursor is saved so it can be put back after the loop, including after a
            // caught exception.
            System.Windows.Forms.Cursor lCurCursor = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Remembered because reopening closed models can change the active document.
                SolidWorks.Interop.sldworks.ModelDoc2 lOldDoc = (SolidWorks.Interop.sldworks.ModelDoc2)mSwApp.ActiveDoc;
                foreach (SWXImmersiveMakeModel lMod in mSelections)
                {
                    // Models that cannot be reopened are left out of the result without stopping
                    // the loop.
                    if (OpenClosedModel(lMod) == false)
                        continue;

                    if (IsOldWorkFlow() == false)
                    {
                        // STEP when the model has a solid body, STL when it has only mesh bodies.
                        // Otherwise lExt keeps its previous value: if the prior model was STL and
                        // this one has neither, it is uploaded as STL.
                        if(hasBody(lMod.GetModelDoc()))
                            lExt = "STEP";
                        else if( hasOnlyGraphicBody(lMod.GetModelDoc()))
                            lExt = "STL";
                    }

                    string lDriveId = lApi.uploadProductImmersive(mSwApp, lMod.GetModelDoc(), lMod.configuration, SldWorksEventHandlerGlobal.GetMyAppsURLs(), iPassport, iCasCookie, iTenant, lExt);
                    // An empty drive id means the upload produced nothing; that model is left out
                    // of the result.
                    if (lDriveId.Length == 0)
                    {
                        
                        continue;
                    }
                    else
                    {
                        SWXImmersiveMakeUpload lUp = new SWXImmersiveMakeUpload();
                        lUp.ext = lExt;
                        lUp.id = lMod.id;
                        lUp.driveId = lDriveId;

                        lUpload.Add(lUp);
                    }
                }
                // Brings the originally active document back to the front by its title; skipped if
                // an exception ended the loop first.
                if (lOldDoc != null)
                {
                    int lType = 0;
                    mSwApp.ActivateDoc2(lOldDoc.GetTitle(), true, ref lType);
                }
            }
            catch
            {
                // An exception keeps the ids of the uploads that finished before it.
            }

            // Serialized even after an exception, giving a JSON array of the uploads that
            // finished.
            JavaScriptSerializer lSerializer = new JavaScriptSerializer();
            lDriveIds = lSerializer.Serialize(lUpload);

            System.Windows.Forms.Cursor.Current = lCurCursor;

            return lDriveIds;
        }

        /// <summary>
        /// Serializes the whole selection list, closed entries included, with JavaScriptSerializer.
        /// </summary>
        public string SerializeSelections()
        {
            string lDriveIds = "";
            JavaScriptSerializer lSerializer = new JavaScriptSerializer();
            lDriveIds = lSerializer.Serialize(mSelections);
            return lDriveIds;
        }
    }
}
