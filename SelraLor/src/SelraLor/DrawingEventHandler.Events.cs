/*
 * Part of DrawingEventHandler: attach subscribes the drawing's destroy, selection and rebuild
 * events and then returns the base class's result; detach removes the same three before calling
 * the base.
 */
using SolidWorks.Interop.sldworks;

namespace SelraLor
{
    public partial class DrawingEventHandler
    {
        public override bool AttachEventHandlers()
        {
            doc.DestroyNotify += new DDrawingDocEvents_DestroyNotifyEventHandler(OnDestroy);
            doc.NewSelectionNotify += new DDrawingDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            doc.RegenPostNotify += new DDrawingDocEvents_RegenPostNotifyEventHandler(OnRegenPost);
            return base.AttachEventHandlers();
        }

        public override bool DetachEventHandlers()
        {
            // Removing with a new delegate works because delegates to the same method and target
            // are equal, so this list must name exactly the events that attach added.
            doc.DestroyNotify -= new DDrawingDocEvents_DestroyNotifyEventHandler(OnDestroy);
            doc.NewSelectionNotify -= new DDrawingDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            doc.RegenPostNotify -= new DDrawingDocEvents_RegenPostNotifyEventHandler(OnRegenPost);
            return base.DetachEventHandlers();
        }
    }
}
