using System.Collections;
using SolidWorks.Interop.sldworks;

namespace SWX3DPartSupply
{
    /// <summary>
    /// Events of one open document and of its model views. Subclasses wire the events of their
    /// document type on top of the model views wired here.
    /// </summary>
    public class DocumentEventHandler
    {
        protected ISldWorks iSwApp;
        protected ModelDoc2 document;
        protected SWAddinComponent userAddin;
        /// <summary>
        /// One DocView per model view, keyed by the view.
        /// </summary>
        protected Hashtable openModelViews = new Hashtable();

        public DocumentEventHandler(ModelDoc2 modDoc, SWAddinComponent addin)
        {
            document = modDoc;
            userAddin = addin;
            iSwApp = addin.SwApp;
        }

        public virtual bool AttachEventHandlers()
        {
            ConnectModelViews();
            return true;
        }

        /// <summary>
        /// Unwires the document and its views. The add-in's openDocs entry stays.
        /// </summary>
        public virtual bool DetachEventHandlers()
        {
            DisconnectModelViews();
            return true;
        }

        /// <summary>
        /// Gives each model view of the document that has none yet its DocView, wired to the
        /// view's DestroyNotify2 and RepaintNotify; views already connected are left as they are.
        /// </summary>
        public bool ConnectModelViews()
        {
            IModelView mView = (IModelView)document.GetFirstModelView();
            while (mView != null)
            {
                if (!openModelViews.Contains(mView))
                {
                    DocView dView = new DocView(userAddin, mView, this);
                    ModelView view = (ModelView)mView;
                    view.DestroyNotify2 += new DModelViewEvents_DestroyNotify2EventHandler(dView.OnDestroy);
                    view.RepaintNotify += new DModelViewEvents_RepaintNotifyEventHandler(dView.OnRepaint);
                    openModelViews.Add(mView, dView);
                }
                mView = (IModelView)mView.GetNext();
            }
            return true;
        }

        public bool DisconnectModelViews()
        {
            foreach (DictionaryEntry entry in openModelViews)
            {
                ModelView view = (ModelView)entry.Key;
                DocView dView = (DocView)entry.Value;
                view.DestroyNotify2 -= new DModelViewEvents_DestroyNotify2EventHandler(dView.OnDestroy);
                view.RepaintNotify -= new DModelViewEvents_RepaintNotifyEventHandler(dView.OnRepaint);
            }
            openModelViews.Clear();
            return true;
        }
    }
}
