/*
 * Part of SWAddinComponent: adds its handlers to six events of SwEventPtr and removes the same
 * six, and both methods always return true. Calls must stay paired. Attaching twice makes each
 * event call its handler twice, and a single detach then removes only one of the two
 * subscriptions.
 */
namespace SWX3DPartSupply
{
    using SolidWorks.Interop.sldworks;

    public partial class SWAddinComponent
    {
        /// <summary>
        /// Wires the application's six events to this component's handlers.
        /// </summary>
        public bool AttachSwEvents()
        {
            SwEventPtr.ActiveDocChangeNotify += new DSldWorksEvents_ActiveDocChangeNotifyEventHandler(OnDocChange);
            SwEventPtr.DocumentLoadNotify2 += new DSldWorksEvents_DocumentLoadNotify2EventHandler(OnDocLoad);
            SwEventPtr.FileNewNotify2 += new DSldWorksEvents_FileNewNotify2EventHandler(OnFileNew);
            SwEventPtr.ActiveModelDocChangeNotify += new DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler(OnModelChange);
            SwEventPtr.FileOpenPostNotify += new DSldWorksEvents_FileOpenPostNotifyEventHandler(FileOpenPostNotify);
            SwEventPtr.OnIdleNotify += new DSldWorksEvents_OnIdleNotifyEventHandler(OnIdleNotify);
            return true;
        }

        public bool DetachSwEvents()
        {
            // Each removal builds a new delegate, which still matches the one added because
            // delegates to the same method and target compare equal. A handler left out of this
            // list would keep firing after detach.
            SwEventPtr.ActiveDocChangeNotify -= new DSldWorksEvents_ActiveDocChangeNotifyEventHandler(OnDocChange);
            SwEventPtr.DocumentLoadNotify2 -= new DSldWorksEvents_DocumentLoadNotify2EventHandler(OnDocLoad);
            SwEventPtr.FileNewNotify2 -= new DSldWorksEvents_FileNewNotify2EventHandler(OnFileNew);
            SwEventPtr.ActiveModelDocChangeNotify -= new DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler(OnModelChange);
            SwEventPtr.FileOpenPostNotify -= new DSldWorksEvents_FileOpenPostNotifyEventHandler(FileOpenPostNotify);
            SwEventPtr.OnIdleNotify -= new DSldWorksEvents_OnIdleNotifyEventHandler(OnIdleNotify);
            return true;
        }
    }
}
