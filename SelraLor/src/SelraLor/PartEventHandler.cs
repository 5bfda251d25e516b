/*
 * After each regeneration, asks the shared immersive-make list whether this part changed under its
 * active configuration. If it did, it sends the part's serialized data to a browser page as a
 * published JavaScript event. The script goes through the add-in manager when the native export
 * reports a CEF browser, and through the native eval export otherwise. On destroy, the part is
 * taken out of the list before the handlers are detached.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace SelraLor
{
    public partial class PartEventHandler : DocumentEventHandler
    {

        private PartDoc doc;

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool IsSWCEFBrowser();

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void SWHttpService_EvalJavaScript([MarshalAs(UnmanagedType.BStr)] string iEvalStr);

        public PartEventHandler(ModelDoc2 modDoc, SldWorksEventHandler addin) : base(modDoc, addin)
        {
            this.doc = (PartDoc)document;
        }

        public int OnDestroy()
        {
            SldWorksEventHandler.immersiveModelList.OnDestroyPart(this.doc);
            DetachEventHandlers();
            return 0;
        }

        public int OnRegenPost()
        {
            ModelDoc2 modDoc = (ModelDoc2)this.doc;

            ConfigurationManager cfgMgr = modDoc.ConfigurationManager;
            Configuration cfg = cfgMgr.ActiveConfiguration;

            // Changes are tracked per configuration name, so the same part under another active
            // configuration counts as a separate entry.
            if (SldWorksEventHandler.immersiveModelList.UpdatePart(modDoc, cfg.Name))
            {
                string partInfo = SldWorksEventHandler.immersiveModelList.SerializePart(modDoc, cfg.Name);

                // Serializing a string gives a quoted JavaScript string literal, so the page
                // parses the JSON text back into an object. For example, {"a":1} becomes
                // "{\"a\":1}".
                string partInfoLiteral = new JavaScriptSerializer().Serialize(partInfo);
                string javascripts = "_sw_publish('ADDIN::UPDATE_PART', JSON.parse("+ partInfoLiteral +"));";
                if (IsSWCEFBrowser())
                {
                    SldWorksEventHandlerGlobal.GetAddinManager().ExecuteJSOnBrowser(javascripts);
                }
                else
                {
                   SWHttpService_EvalJavaScript(javascripts);
                }
            }
            return 0;
        }

        public int OnNewSelection()
        {
            return 0;
        }

    }
}
