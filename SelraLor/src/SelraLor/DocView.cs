/*
 * Keeps one model view of a document together with the add-in, its application object and the
 * document handler that owns the view. Its destroy and repaint callbacks return 0 and take no
 * action.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SelraLor
{
    public class DocView
    {

        private ISldWorks iSwApp;
        SldWorksEventHandler userAddin;
        ModelView mView;
        private DocumentEventHandler parent;

        public DocView(SldWorksEventHandler addin, IModelView mv, DocumentEventHandler doc)
        {
            userAddin = addin;
            // The cast from IModelView to ModelView throws InvalidCastException if the view object
            // does not support that interface.
            mView = (ModelView)mv;
            iSwApp = userAddin.SwApp;
            parent = doc;
        }

        public int OnDestroy(int destroyType)
        {
            // Hidden, destroyed and any other notify types all return 0, so this switch changes no
            // result.
            switch (destroyType)
            {
                case ((int)swDestroyNotify_e.swDestroyNotifyHidden):
                    return 0;
                case ((int)swDestroyNotify_e.swDestroyNotifyDestroy):
                    return 0;
            }
            return 0;
        }

        public int OnRepaint(int repaintType)
        {
            return 0;
        }

    }
}
