/*
 * Wires up application-level events and keeps a table that maps each open model document to its
 * document handler. AttachSldWorksEvents stores the application, creates the shared static
 * immersive-make list and hooks application events. AttachEventsToDocument creates one part,
 * assembly or drawing handler per document, keyed by the document. DetachSldWorksEvents unhooks
 * everything, releases the COM references and clears the shared list, so call it only after
 * attach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Runtime.InteropServices;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SelraLor
{
    public partial class SldWorksEventHandler
    {

        private ISldWorks mSwApp = null;
        /// <summary>
        /// Keys are ModelDoc2 objects and values are DocumentEventHandler instances. Because of the
        /// Contains check before adding, each document has at most one handler.
        /// </summary>
        private Hashtable openDocs = new Hashtable();
        private SldWorks SwEventPtr = null;

        /// <summary>
        /// This list is static and shared by every instance. It is null before attach and after
        /// detach, so the static forwarders below throw NullReferenceException outside that window.
        /// </summary>
        public static SWXImmersiveMake immersiveModelList { get; set; }
        public static bool EnableImmersiveMake { get; set; }

        public static void OnDestroyPart(PartDoc iPartDoc)
        {
            immersiveModelList.OnDestroyPart(iPartDoc);
        }

        public static void OnDestroyAssembly(AssemblyDoc iAssemDoc)
        {
            immersiveModelList.OnDestroyAssembly(iAssemDoc);
        }

        public void AttachSldWorksEvents(ISldWorks swApp)
        {
            mSwApp = swApp;
            immersiveModelList = new SWXImmersiveMake(swApp);
            SwEventPtr = (SldWorks)mSwApp;
            // A new table replaces the old one, so attaching again starts with no document
            // handlers.
            openDocs = new Hashtable();
            AttachEventHandlers();
        }

        public void DetachSldWorksEvents()
        {
            DetachEventHandlers();

            // These references are released only after DetachEventHandlers has run, so the event
            // pointer is still set while events are unhooked.
            Marshal.ReleaseComObject(SwEventPtr);
            SwEventPtr = null;
            Marshal.ReleaseComObject(mSwApp);
            mSwApp = null;
            immersiveModelList = null;
        }

        public ISldWorks SwApp
        {
            get
            {
                return mSwApp;
            }
        }

        public Hashtable OpenDocs
        {
            get
            {
                return openDocs;
            }
        }

        public bool AttachEventHandlers()
        {
            AttachSwEvents();
            return true;
        }

        public void AttachEventsToAllDocuments()
        {
            // Walks the application's document chain from the first document through GetNext until
            // GetNext returns null.
            var modDoc = (ModelDoc2)mSwApp.GetFirstDocument();
            while (modDoc != null)
            {
                AttachEventsToDocument(modDoc);
                modDoc = (ModelDoc2)modDoc.GetNext();
            }
        }

        public void AttachEventsToDocument(ModelDoc2 modDoc)
        {
            if (modDoc == null) return;

            // A document that is already tracked only gets its model views reconnected; no second
            // handler is created.
            if (!openDocs.Contains(modDoc))
            {
                AttachModelDocEventHandler(modDoc);
            }
            else
            {
                DocumentEventHandler handler = (DocumentEventHandler)openDocs[modDoc];
                if (handler != null)
                {
                    handler.ConnectModelViews();
                }
            }
        }

        public bool AttachModelDocEventHandler(ModelDoc2 modDoc)
        {
            if (modDoc == null) return false;

            DocumentEventHandler docHandler = null;

            if (!openDocs.Contains(modDoc))
            {
                // ModelDoc2.GetType returns the SolidWorks document type as an int, which is
                // compared against swDocumentTypes_e.
                switch (modDoc.GetType())
                {
                    case ((int)swDocumentTypes_e.swDocPART):
                        {
                            docHandler = new PartEventHandler(modDoc, this);
                            break;
                        }
                    case ((int)swDocumentTypes_e.swDocASSEMBLY):
                        {
                            docHandler = new AssemblyEventHandler(modDoc, this);
                            break;
                        }
                    case ((int)swDocumentTypes_e.swDocDRAWING):
                        {
                            docHandler = new DrawingEventHandler(modDoc, this);
                            break;
                        }
                    default:
                        {
                            // Nothing is stored for an unsupported type. A document that is
                            // already tracked falls through and returns true without any change.
                            return false; //Unsupported document type
                        }
                }

                // The handler attaches its events before it is stored, so a failure here leaves no
                // table entry.
                docHandler.AttachEventHandlers();
                openDocs.Add(modDoc, docHandler);
            }

            return true;
        }

        public bool DetachModelEventHandler(ModelDoc2 modDoc)
        {
            // Only the table entry is dropped; this does not detach the handler's events. Removing
            // a key that is not present does nothing.
            openDocs.Remove(modDoc);
            return true;
        }

        public bool DetachEventHandlers()
        {
            DetachSwEvents();

            //Close events for open documents
            DocumentEventHandler docHandler;
            int numKeys = openDocs.Count;
            // Keys are copied into an array first, so the table can change while the loop runs.
            object[] keys = new Object[numKeys];

            //Remove all document event handlers
            openDocs.Keys.CopyTo(keys, 0);
            foreach (ModelDoc2 key in keys)
            {
                docHandler = (DocumentEventHandler)openDocs[key];
                docHandler.DetachEventHandlers(); //This also removes the item from the hastable
            }

            return true;
        }

        public int OnDocChange()
        {
            // Both paths return 0.
            if (mSwApp.ActiveDoc == null)
                return 0;

            return 0;
        }

        public int OnDocLoad(string docTitle, string docPath)
        {
            return 0;
        }

        private int FileOpenPostNotify(string FileName)
        {
            return (0);
        }

        public int OnFileNew(object newDoc, int docType, string templateName)
        {
            return 0;
        }

        public int OnModelChange()
        {
            return 0;
        }

        public int OnIdleNotify()
        {
            return 0;
        }

    }
}
