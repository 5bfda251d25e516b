/*
 * Binds a drawing document to the shared document-handler base. On destroy it detaches its event
 * handlers, while the regeneration and selection callbacks return 0 and take no action.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SelraLor
{
    public partial class DrawingEventHandler : DocumentEventHandler
    {

        private DrawingDoc doc;

        public DrawingEventHandler(ModelDoc2 modDoc, SldWorksEventHandler addin) : base(modDoc, addin)
        {
            // Casts the document held by the base class, so building this handler for a document
            // that is not a drawing throws InvalidCastException.
            this.doc = (DrawingDoc)document;
        }

        public int OnDestroy()
        {
            DetachEventHandlers();
            return 0;
        }

        public int OnRegenPost()
        {

            return 0;

        }

        public int OnNewSelection()
        {
            return 0;
        }

    }
}
