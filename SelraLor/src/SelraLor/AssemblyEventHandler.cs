/*
 * Watches an assembly document. Besides the base class's events, it subscribes destroy, selection,
 * rebuild and four component-change events. It answers each component change by asking userAddin
 * to attach handlers to that component's own document. The two state-change events forward the
 * state the component moved to; the display-state and visual-property events carry no state and
 * are treated as a component that became resolved.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SelraLor
{
    public class AssemblyEventHandler : DocumentEventHandler
    {

        private AssemblyDoc doc;

        public AssemblyEventHandler(ModelDoc2 modDoc, SldWorksEventHandler addin) : base(modDoc, addin)
        {
            // The cast throws InvalidCastException unless the document is an assembly.
            this.doc = (AssemblyDoc)document;
        }

        public override bool AttachEventHandlers()
        {
            // Each event added here needs a matching removal in DetachEventHandlers; if one is
            // missed, the document keeps calling this handler after detach.
            doc.DestroyNotify += new DAssemblyDocEvents_DestroyNotifyEventHandler(OnDestroy);
            doc.NewSelectionNotify += new DAssemblyDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            doc.RegenPostNotify += new DAssemblyDocEvents_RegenPostNotifyEventHandler(OnRegenPost);
            doc.ComponentStateChangeNotify += new DAssemblyDocEvents_ComponentStateChangeNotifyEventHandler(ComponentStateChangeNotify);
            doc.ComponentStateChangeNotify2 += new DAssemblyDocEvents_ComponentStateChangeNotify2EventHandler(ComponentStateChangeNotify2);
            doc.ComponentDisplayStateChangeNotify += new DAssemblyDocEvents_ComponentDisplayStateChangeNotifyEventHandler(ComponentDisplayStateChangeNotify);
            doc.ComponentVisualPropertiesChangeNotify += new DAssemblyDocEvents_ComponentVisualPropertiesChangeNotifyEventHandler(ComponentVisualPropertiesChangeNotify);
            return base.AttachEventHandlers();
        }

        public override bool DetachEventHandlers()
        {
            // A new delegate removes the one added earlier, because delegates to the same method
            // and target compare equal.
            doc.DestroyNotify -= new DAssemblyDocEvents_DestroyNotifyEventHandler(OnDestroy);
            doc.NewSelectionNotify -= new DAssemblyDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            doc.RegenPostNotify -= new DAssemblyDocEvents_RegenPostNotifyEventHandler(OnRegenPost);
            doc.ComponentStateChangeNotify -= new DAssemblyDocEvents_ComponentStateChangeNotifyEventHandler(ComponentStateChangeNotify);
            doc.ComponentStateChangeNotify2 -= new DAssemblyDocEvents_ComponentStateChangeNotify2EventHandler(ComponentStateChangeNotify2);
            doc.ComponentDisplayStateChangeNotify -= new DAssemblyDocEvents_ComponentDisplayStateChangeNotifyEventHandler(ComponentDisplayStateChangeNotify);
            doc.ComponentVisualPropertiesChangeNotify -= new DAssemblyDocEvents_ComponentVisualPropertiesChangeNotifyEventHandler(ComponentVisualPropertiesChangeNotify);
            return base.DetachEventHandlers();
        }

        /// <summary>
        /// The assembly's components leave the shared list before its handlers are detached.
        /// </summary>
        public int OnDestroy()
        {
            SldWorksEventHandler.OnDestroyAssembly(this.doc);
            DetachEventHandlers();
            return 0;
        }

        /// <summary>
        /// Selection changes are received but cause no action.
        /// </summary>
        public int OnNewSelection()
        {
            return 0;
        }

        /// <summary>
        /// Listed components are parts with handlers of their own, which report their changes.
        /// </summary>
        public int OnRegenPost()
        {
            return 0;
        }

        /// <summary>
        /// A component whose document becomes loaded (resolved) gets that document's handlers.
        /// </summary>
        protected int ComponentStateChange(object componentModel, short newCompState)
        {
            // The cast throws InvalidCastException if componentModel is not a ModelDoc2; a null
            // passes the cast and is handed on as null.
            ModelDoc2 modDoc = (ModelDoc2)componentModel;
            // Only the two resolved states attach handlers. Any other state, such as suppressed or
            // lightweight, falls through and changes nothing, and handlers already attached are
            // not removed here.
            switch ((swComponentSuppressionState_e)newCompState)
            {
                case swComponentSuppressionState_e.swComponentFullyResolved:
                case swComponentSuppressionState_e.swComponentResolved:
                    // Display and visual-property changes also land here, so this call happens
                    // once per event, not once per document, and can repeat for the same document.
                    userAddin.AttachEventsToDocument(modDoc);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// The old state is dropped; only the state the component moved to decides what happens.
        /// </summary>
        public int ComponentStateChangeNotify(object componentModel, short oldCompState, short newCompState)
        {
            return ComponentStateChange(componentModel, newCompState);
        }

        /// <summary>
        /// CompName is dropped as well, so both state events take one path and behave alike.
        /// </summary>
        public int ComponentStateChangeNotify2(object componentModel, string CompName, short oldCompState, short newCompState)
        {
            return ComponentStateChange(componentModel, newCompState);
        }

        public int ComponentDisplayStateChangeNotify(object Component)
        {
            // This event carries no suppression state, so swComponentResolved is passed to reach
            // the attaching branch. The cast to Component2 throws if the event passes another kind
            // of object.
            return ComponentStateChange((ModelDoc2)((Component2)Component).GetModelDoc2(), (short)swComponentSuppressionState_e.swComponentResolved);
        }

        public int ComponentVisualPropertiesChangeNotify(object Component)
        {
            return ComponentStateChange((ModelDoc2)((Component2)Component).GetModelDoc2(), (short)swComponentSuppressionState_e.swComponentResolved);
        }

    }
}
