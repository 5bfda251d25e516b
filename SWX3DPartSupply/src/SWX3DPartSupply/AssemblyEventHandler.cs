/*
 * Adds an assembly document's destroy and selection events to those that DocumentEventHandler
 * attaches, and removes all of them once the assembly reports it is destroyed.
 */
using SolidWorks.Interop.sldworks;

namespace SWX3DPartSupply
{
    public class AssemblyEventHandler : DocumentEventHandler
    {
        AssemblyDoc doc;

        public AssemblyEventHandler(ModelDoc2 modDoc, SWAddinComponent addin)
            : base(modDoc, addin)
        {
            // The cast throws InvalidCastException unless the document is an assembly. The typed
            // field is needed because the events are declared on AssemblyDoc.
            doc = (AssemblyDoc)this.document;
        }

        public override bool AttachEventHandlers()
        {
            doc.DestroyNotify += new DAssemblyDocEvents_DestroyNotifyEventHandler(OnDestroy);
            doc.NewSelectionNotify += new DAssemblyDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            return base.AttachEventHandlers();
        }

        public override bool DetachEventHandlers()
        {
            doc.DestroyNotify -= new DAssemblyDocEvents_DestroyNotifyEventHandler(OnDestroy);
            doc.NewSelectionNotify -= new DAssemblyDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            return base.DetachEventHandlers();
        }

        public int OnDestroy()
        {
            // Detaching here removes this handler's subscriptions and, through the base call, the
            // base class's as well.
            DetachEventHandlers();
            return 0;
        }

        public int OnNewSelection()
        {
            return 0;
        }
    }
}
