using System.Runtime.InteropServices;

namespace SWX3DPartSupply
{
    //----------------------------------------------------------------
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("BE46982F-F8EF-4CE4-BEFB-6FD27251BBA9")]
    internal interface ISWX3DEPartSupplyDownloadJavaScriptObject
    {
        [DispId(1)]
        void SetDocumentHeight([In][MarshalAs(UnmanagedType.I4)] int iHeight);
        [DispId(2)]
        void OnBrowserWindowResizeNotify();
        [DispId(3)]
        void openExt([In][MarshalAs(UnmanagedType.BStr)] string fname);
        [DispId(4)]
        void removedownload([In][MarshalAs(UnmanagedType.I4)] int elemId);
        [DispId(5)]
        void PartSupplyClearDownloads();
        [DispId(6)]
        string GetWelcomeResoruceByLanguage([In][MarshalAs(UnmanagedType.BStr)] string iLang);
        [DispId(7)]
        string GetSWLanguageMapping([In][MarshalAs(UnmanagedType.Bool)] bool iSWLang);
        [DispId(8)]
        void SWLogin();
    }

    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("00DBA006-E3E1-449B-ADBC-E0A3E93EB6A5")]
    internal interface ISWX3DEPartSupplyJavaScriptObject
    {
        /// <summary>
        /// Page script passes both arguments as strings, marshalled as BSTR.
        /// </summary>
        [DispId(1)]
        void partsupplyMessageNotify([In][MarshalAs(UnmanagedType.BStr)] string iMethod, [In][MarshalAs(UnmanagedType.BStr)] string iData);

        [DispId(2)]
        void GoToPlatformHomeURL();

        [DispId(3)]
        void SetPartSupplyLoaded([In][MarshalAs(UnmanagedType.Bool)] bool iIsLoaded);
    }

    /// <summary>
    /// Opens or inserts a file dropped from the catalog (or found in the vault).
    /// </summary>
    public class SWX3DPartSupplyAPI
    {
        public SWX3DPartSupplyAPI()
        {
        }

        /// <summary>
        /// Dropped on a model view of the active assembly, the file is inserted into it as a
        /// component in configName, at the drop point mapped through that view, and the assembly
        /// is rebuilt. Dropped anywhere else, or with no assembly active, the file is opened in
        /// its own window in configName.
        /// </summary>
        public void DropFile(SolidWorks.Interop.sldworks.ISldWorks swApp, string filePath, bool isModelView, double x, double y, string configName)
        {
            SolidWorks.Interop.sldworks.ModelDoc2 activeDoc = swApp.ActiveDoc;
            if (isModelView && activeDoc != null && activeDoc.GetType() == (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocASSEMBLY)
            {
                SolidWorks.Interop.sldworks.IModelView view = (SolidWorks.Interop.sldworks.IModelView)activeDoc.ActiveView;
                double[] point = new double[] { x, y, 0.0 };
                if (view != null)
                {
                    // The view transform maps model to view; its inverse brings the drop point
                    // back to model space (row vector times rotation, scaled, then translated).
                    double[] t = (double[])view.Transform.Inverse().ArrayData;
                    point = new double[] {
                        (x * t[0] + y * t[3]) * t[12] + t[9],
                        (x * t[1] + y * t[4]) * t[12] + t[10],
                        (x * t[2] + y * t[5]) * t[12] + t[11] };
                }
                ((SolidWorks.Interop.sldworks.AssemblyDoc)activeDoc).AddComponent4(filePath, configName, point[0], point[1], point[2]);
                activeDoc.EditRebuild3();
                return;
            }

            int errors = 0;
            SolidWorks.Interop.sldworks.ModelDoc2 doc = swApp.LoadFile4(filePath, "r", null, ref errors);
            if (doc == null)
                return;
            if (!string.IsNullOrEmpty(configName))
                doc.ShowConfiguration2(configName);
            doc.Visible = true;
            swApp.ActivateDoc2(doc.GetTitle(), true, ref errors);
        }
    }
}
