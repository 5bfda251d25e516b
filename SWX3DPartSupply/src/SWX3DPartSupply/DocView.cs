/*
 * Wraps one model view for the add-in, holding the view, the add-in, the add-in's application
 * object and the owning document handler; both notifications return 0 for every input.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SWX3DPartSupply
{
    public class DocView
    {
        SolidWorks.Interop.sldworks.ISldWorks iSwApp;
        SolidWorks.Interop.sldworks.ModelView mView;
        DocumentEventHandler parent;
        SWAddinComponent userAddin;        

        public DocView(SWAddinComponent addin, SolidWorks.Interop.sldworks.IModelView mv, DocumentEventHandler doc)
        {
            userAddin = addin;
            // The view arrives as an interface and is cast to the concrete ModelView class, so an
            // object that is not one fails here with InvalidCastException.
            mView = (SolidWorks.Interop.sldworks.ModelView)mv;
            iSwApp = userAddin.SwApp;

            parent = doc;
        }
        public int OnDestroy(int destroyType)
		{      
            if (destroyType != (int)swDestroyNotifyType_e.swDestroyNotifyDestroy)
                return 0;

            return 0;
		}
        public int OnRepaint(int repaintType)
        {            
            return 0;
        }
    }
}
