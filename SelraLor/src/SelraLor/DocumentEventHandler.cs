using System.Collections;
using SolidWorks.Interop.sldworks;

namespace SelraLor
{
    /// <summary>
    /// Base of the per-document handlers. Keeps the document, the add-in and one DocView per model
    /// view of the document. Detaching also drops the document's openDocs entry.
    /// </summary>
    public class DocumentEventHandler
    {
        protected ISldWorks iSwApp;
        protected ModelDoc2 document;
        protected SldWorksEventHandler userAddin;
        // Model view -> its DocView, so the view events can be unwired again.
        private Hashtable openModelViews = new Hashtable();

        public DocumentEventHandler(ModelDoc2 modDoc, SldWorksEventHandler addin)
        {
            document = modDoc;
            userAddin = addin;
            iSwApp = userAddin.SwApp;
        }

        public virtual bool AttachEventHandlers()
        {
            return ConnectModelViews();
        }

        public virtual bool DetachEventHandlers()
        {
            DisconnectModelViews();
            userAddin.DetachModelEventHandler(document);
            return true;
        }

        /// <summary>
        /// Gives each model view not yet connected its DocView; views already connected are kept.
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
