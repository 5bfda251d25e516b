/*
 * Part of PartEventHandler: attach subscribes the part's destroy, selection and rebuild events and
 * then returns the base class's result; detach removes the same three before calling the base.
 */
using SolidWorks.Interop.sldworks;

namespace SelraLor
{
    public partial class PartEventHandler
    {
        public override bool AttachEventHandlers()
        {
            doc.DestroyNotify += new DPartDocEvents_DestroyNotifyEventHandler(OnDestroy);
            doc.NewSelectionNotify += new DPartDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            doc.RegenPostNotify += new DPartDocEvents_RegenPostNotifyEventHandler(OnRegenPost);
            return base.AttachEventHandlers();
        }

        public override bool DetachEventHandlers()
        {
            // Removing with a new delegate works because delegates to the same method and target
            // are equal, so this list must match the attach list.
            doc.DestroyNotify -= new DPartDocEvents_DestroyNotifyEventHandler(OnDestroy);
            doc.NewSelectionNotify -= new DPartDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            doc.RegenPostNotify -= new DPartDocEvents_RegenPostNotifyEventHandler(OnRegenPost);
            return base.DetachEventHandlers();
        }
    }
}
