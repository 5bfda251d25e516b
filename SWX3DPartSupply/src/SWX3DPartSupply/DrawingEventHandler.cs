/*
 * Specializes the shared document handler for drawings, holding the document as a DrawingDoc;
 * OnDestroy detaches the event handlers before returning 0, and OnNewSelection only returns 0.
 */
namespace SWX3DPartSupply
{
    public partial class DrawingEventHandler : DocumentEventHandler
    {
        SolidWorks.Interop.sldworks.DrawingDoc doc;

        public DrawingEventHandler(SolidWorks.Interop.sldworks.ModelDoc2 modDoc, SWAddinComponent addin)
            : base(modDoc, addin)
        {
            doc = (SolidWorks.Interop.sldworks.DrawingDoc)this.document;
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
