/*
 * Specializes the shared document handler for parts, holding the document as a PartDoc; OnDestroy
 * detaches the event handlers before returning 0, and OnNewSelection only returns 0.
 */
namespace SWX3DPartSupply
{
    public partial class PartEventHandler:DocumentEventHandler
    {
        SolidWorks.Interop.sldworks.PartDoc doc;

        public PartEventHandler(SolidWorks.Interop.sldworks.ModelDoc2 modDoc, SWAddinComponent addin)
            : base(modDoc, addin)
        {
            doc = (SolidWorks.Interop.sldworks.PartDoc)this.document;
        }

        public int OnDestroy()
        {
            DetachEventHandlers();
            return 0;
        }

        public int OnNewSelection()
        {
            return 0;
        }
    }
}
