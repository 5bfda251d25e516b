/*
 * Part of PartEventHandler: attach subscribes the part's destroy and selection events and then
 * returns the base class's result; detach removes both before calling the base.
 */
using SolidWorks.Interop.sldworks;

namespace SWX3DPartSupply
{
    public partial class PartEventHandler
    {
        public override bool AttachEventHandlers()
        {
            doc.DestroyNotify += new DPartDocEvents_DestroyNotifyEventHandler(OnDestroy);
            doc.NewSelectionNotify += new DPartDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            return base.AttachEventHandlers();
        }

        public override bool DetachEventHandlers()
        {
            // Removing with a new delegate works, because delegates to the same method and target
            // compare equal.
            doc.DestroyNotify -= new DPartDocEvents_DestroyNotifyEventHandler(OnDestroy);
            doc.NewSelectionNotify -= new DPartDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            return base.DetachEventHandlers();
        }
    }
}
