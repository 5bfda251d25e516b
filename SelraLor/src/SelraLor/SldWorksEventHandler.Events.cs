/*
 * Part of SldWorksEventHandler: adds its handlers to six application events of SwEventPtr and
 * removes the same six, and both methods always return true. Attach and detach must stay paired,
 * because a second attach doubles every callback.
 */
using SolidWorks.Interop.sldworks;

namespace SelraLor
{
    public partial class SldWorksEventHandler
    {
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
            // Each removal uses a new delegate, which matches the one added since delegates to the
            // same method and target compare equal. An event left out here keeps calling this
            // object after detach.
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
