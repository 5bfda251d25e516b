// Stand-in CAD host: adapters that present the document model (Model.cs) and the add-in container
// (Container.cs) through the catalog add-in's own embedded interop interfaces (SWX3DPartSupply.dll,
// referenced under the extern alias PS), standing in for the CAD application's application,
// document, view and transform objects, its internal browser services, and the container's
// manager. The application goes to the add-in as a COM object, as the real host hands it over, so
// that the add-in's Marshal.ReleaseComObject works. "connect partsupply" / "disconnect partsupply".
extern alias PS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using PS::SolidWorks.Interop.sldworks;
using PS::SolidWorks.Interop.SW3DEAddinContainer;
using PS::SWDSInternalLib;

namespace CadHost
{
    public partial class Host
    {
        PsApp psApp;
        PsManager psManager;
        PS::SWX3DPartSupply.SWAddinComponent partSupply;

        void RegisterPartSupply()
        {
            Addins["partsupply"] = new Addin { Connect = ConnectPartSupply, Disconnect = DisconnectPartSupply };
        }

        bool ConnectPartSupply()
        {
            if (psApp == null) psApp = new PsApp(Model, Container);
            IntPtr unknown = Marshal.GetIUnknownForObject(psApp);
            object app = Marshal.GetTypedObjectForIUnknown(unknown, typeof(object).Assembly.GetType("System.__ComObject"));
            Marshal.Release(unknown);
            psManager = new PsManager(Container, psApp, app);
            partSupply = new PS::SWX3DPartSupply.SWAddinComponent();
            bool ok = partSupply.ConnectToAddin(psManager);
            Print("cad: COM references to the application: " + Marshal.Release(Marshal.GetIUnknownForObject(psApp)));
            return ok;
        }

        bool DisconnectPartSupply()
        {
            bool ok = partSupply.DisconnectFromAddin();
            Container.DropHandlers.RemoveAll(h => psManager.Handlers.Contains(h));
            Container.ItemHandlers.RemoveAll(h => psManager.Handlers.Contains(h));
            Print("container: partsupply's drag-drop and UI-item handlers dropped");
            Print("cad: COM references to the application left: " + Marshal.Release(Marshal.GetIUnknownForObject(psApp)));
            partSupply = null;
            return ok;
        }
    }

    static class Names
    {
        public static string Doc(int type) { return ((DocType)type).ToString().ToLower(); }
        public static string Select(int type) { return CadHost.Model.SelectTypes.FirstOrDefault(p => p.Value == type).Key ?? type.ToString(); }
    }

    [ComVisible(true)]
    public class PsApp : SldWorks, ISldWorksDSInternal
    {
        readonly Model model;
        readonly Container container;
        readonly Dictionary<Document, PsDoc> docs = new Dictionary<Document, PsDoc>();
        public event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;
        public event DSldWorksEvents_DocumentLoadNotify2EventHandler DocumentLoadNotify2;
        public event DSldWorksEvents_FileNewNotify2EventHandler FileNewNotify2;
        public event DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler ActiveModelDocChangeNotify;
        public event DSldWorksEvents_FileOpenPostNotifyEventHandler FileOpenPostNotify;
        public event DSldWorksEvents_OnIdleNotifyEventHandler OnIdleNotify;

        public PsApp(Model m, Container c)
        {
            model = m;
            container = c;
            m.ActiveDocChanged += () => { if (ActiveDocChangeNotify != null) ActiveDocChangeNotify(); };
            m.ActiveModelDocChanged += () => { if (ActiveModelDocChangeNotify != null) ActiveModelDocChangeNotify(); };
            m.DocumentLoaded += (t, p) => { if (DocumentLoadNotify2 != null) DocumentLoadNotify2(t, p); };
            m.FileOpened += p => { if (FileOpenPostNotify != null) FileOpenPostNotify(p); };
            m.Idle += () => { if (OnIdleNotify != null) OnIdleNotify(); };
        }

        /// <summary>The one adapter of a document (the add-in keys its tables by it).</summary>
        public PsDoc Doc(Document d)
        {
            if (d == null || !model.Documents.Contains(d)) return null;
            PsDoc a;
            if (!docs.TryGetValue(d, out a))
                docs[d] = a = d.Type == DocType.Assembly ? new PsAssembly(this, model, d) : d.Type == DocType.Drawing ? (PsDoc)new PsDrawing(this, model, d) : new PsPart(this, model, d);
            return a;
        }

        public object ActiveDoc { get { return Doc(model.Active); } }

        public object GetFirstDocument() { return Doc(model.Documents.FirstOrDefault()); }

        /// <summary>
        /// ArgString and ImportData are ignored, so files always open as the model opens them; the
        /// real application uses these arguments for its import options.
        /// </summary>
        public object LoadFile4(string FileName, string ArgString, object ImportData, ref int Errors)
        {
            Document d = model.Open(FileName);
            Errors = d == null ? 2 : 0;
            return Doc(d);
        }

        /// <summary>
        /// Silent is ignored because this host shows no dialogs; in the real application it decides
        /// whether an error is shown to the user.
        /// </summary>
        public object ActivateDoc2(string Name, bool Silent, ref int Errors)
        {
            Document d = model.Find(Name);
            Errors = d == null ? 2 : 0;
            if (d != null) model.Activate(d);
            return Doc(d);
        }

        /// <summary>
        /// A preview is never produced; every call prints a note and returns null, while the real
        /// application returns the file's stored preview picture when the file has one.
        /// </summary>
        public PS::stdole.IPictureDisp GetPreviewBitmap(string FileName, string ConfigName)
        {
            model.Print("no preview bitmap for " + FileName);
            return null;
        }

        public object GetOpenDocument(string Name) { return Doc(model.Find(Name)); }

        /// <summary>
        /// HintString and BitmapFileName are not stored, so the item has no hint or icon, unlike in
        /// the real application. The method returns 1 whatever the arguments.
        /// </summary>
        public int AddMenuPopupItem3(int DocType, int Identifier, int SelectType, string PopupItemName, string CallbackFcnAndModule, string CustomNames, string HintString, string BitmapFileName)
        {
            model.MenuItems.Add(new MenuItem { DocType = DocType, AddinId = Identifier, SelectType = SelectType, Text = PopupItemName, Callback = CallbackFcnAndModule, EnableCallback = CustomNames });
            model.Print("menu item \"" + PopupItemName + "\" added for " + Names.Doc(DocType) + " " + Names.Select(SelectType) + ": " + CallbackFcnAndModule + ", " + CustomNames);
            return 1;
        }

        public bool RemoveMenuPopupItem2(int DocType, int Identifier, int SelectType, string PopupItemName, string CallbackFcnAndModule, string CustomNames, string HintString, string BitmapFileName)
        {
            int n = model.MenuItems.RemoveAll(i => i.DocType == DocType && i.AddinId == Identifier && i.SelectType == SelectType && i.Text == PopupItemName);
            model.Print("menu item \"" + PopupItemName + "\" " + (n > 0 ? "removed" : "not found") + " for " + Names.Doc(DocType) + " " + Names.Select(SelectType));
            return n > 0;
        }

        public Token GetToken(string Caller, object Ids)
        {
            model.Print("token for " + Caller + " (" + string.Join(", ", ((Array)Ids).Cast<object>()) + ")");
            return new PsToken();
        }

        public bool RegisterSwCEFBrowserCallback(Token Token, int AddinID, SwCEFBrowser Browser, SwCEFBrowserHandler Handler)
        {
            Browser b = ((PsBrowser)Browser).Browser;
            b.Handler = new PsBrowserHandler(Handler);
            container.Print("container: " + b.Name + " callbacks go to " + Handler.GetType().Name + " of add-in " + AddinID);
            return true;
        }

        public bool UnRegisterSwCEFBrowserCallback(Token Token, int AddinID, SwCEFBrowser Browser, SwCEFBrowserHandler Handler)
        {
            Browser b = ((PsBrowser)Browser).Browser;
            bool mine = b.Handler is PsBrowserHandler && ((PsBrowserHandler)b.Handler).Handler == Handler;
            if (mine) b.Handler = null;
            container.Print("container: " + b.Name + " callbacks of add-in " + AddinID + (mine ? " unregistered" : " were not registered"));
            return mine;
        }
    }

    [ComVisible(true)]
    public class PsToken : Token
    {
    }

    [ComVisible(true)]
    public class PsDoc : ModelDoc2
    {
        protected readonly PsApp app;
        protected readonly Model model;
        public readonly Document Document;
        readonly PsView view;

        public PsDoc(PsApp a, Model m, Document d)
        {
            app = a;
            model = m;
            Document = d;
            view = new PsView(d.View);
        }

        /// <summary>
        /// The selection manager is always null here and a value set is dropped, whereas the real
        /// application's document gives its selection manager object.
        /// </summary>
        public object SelectionManager { get { return null; } set { } }
        public object ActiveView { get { return view; } set { } }
        public string GetTitle() { return Document.Title; }
        public string GetPathName() { return Document.Path; }
        int IModelDoc2.GetType() { return (int)Document.Type; }

        public bool Visible
        {
            get { return Document.Visible; }
            set { Document.Visible = value; model.Print(Document.Title + (value ? " shown" : " hidden")); }
        }

        public object GetFirstModelView() { return view; }

        public object GetNext()
        {
            int i = model.Documents.IndexOf(Document);
            return i + 1 < model.Documents.Count ? app.Doc(model.Documents[i + 1]) : null;
        }

        public bool ShowConfiguration2(string ConfigurationName) { return model.ShowConfiguration(Document, ConfigurationName); }

        /// <summary>
        /// This always returns true after the rebuild, whereas the real call returns false when the
        /// rebuild fails.
        /// </summary>
        public bool EditRebuild3() { model.Rebuild(Document); return true; }

        public ModelDocExtension Extension { get { return null; } }

        /// <summary>
        /// Version and Options are ignored, and the save always reports success with no errors or
        /// warnings. The real call applies those options, and when a save fails it returns false
        /// and sets error flags.
        /// </summary>
        public bool SaveAs4(string Name, int Version, int Options, ref int Errors, ref int Warnings)
        {
            Document.Save(Name);
            model.Print(Document.Title + " saved as " + Name);
            Errors = Warnings = 0;
            return true;
        }
    }

    [ComVisible(true)]
    public class PsPart : PsDoc, PartDoc
    {
        public event DPartDocEvents_DestroyNotifyEventHandler DestroyNotify;
        public event DPartDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;

        public PsPart(PsApp a, Model m, Document d) : base(a, m, d)
        {
            d.Destroyed += () => { if (DestroyNotify != null) DestroyNotify(); };
            d.SelectionChanged += () => { if (NewSelectionNotify != null) NewSelectionNotify(); };
        }
    }

    [ComVisible(true)]
    public class PsAssembly : PsDoc, AssemblyDoc
    {
        public event DAssemblyDocEvents_DestroyNotifyEventHandler DestroyNotify;
        public event DAssemblyDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;

        public PsAssembly(PsApp a, Model m, Document d) : base(a, m, d)
        {
            d.Destroyed += () => { if (DestroyNotify != null) DestroyNotify(); };
            d.SelectionChanged += () => { if (NewSelectionNotify != null) NewSelectionNotify(); };
        }

        public object AddComponent4(string CompName, string ConfigName, double X, double Y, double Z)
        {
            return model.Insert(Document, CompName, ConfigName, X, Y, Z);
        }
    }

    [ComVisible(true)]
    public class PsDrawing : PsDoc, DrawingDoc
    {
        public event DDrawingDocEvents_DestroyNotifyEventHandler DestroyNotify;
        public event DDrawingDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;

        public PsDrawing(PsApp a, Model m, Document d) : base(a, m, d)
        {
            d.Destroyed += () => { if (DestroyNotify != null) DestroyNotify(); };
            d.SelectionChanged += () => { if (NewSelectionNotify != null) NewSelectionNotify(); };
        }
    }

    [ComVisible(true)]
    public class PsView : ModelView
    {
        readonly View view;
        public event DModelViewEvents_DestroyNotify2EventHandler DestroyNotify2;
        public event DModelViewEvents_RepaintNotifyEventHandler RepaintNotify;

        public PsView(View v)
        {
            view = v;
            v.Destroyed += t => { if (DestroyNotify2 != null) DestroyNotify2(t); };
            v.Repainted += t => { if (RepaintNotify != null) RepaintNotify(t); };
        }

        public object GetNext() { return null; }

        /// <summary>Model to view: no rotation, scaled to pixels, the origin moved to its pixel.</summary>
        public MathTransform Transform
        {
            get { return new PsTransform(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, view.OriginX, view.OriginY, 0, view.Scale, 0, 0, 0 }); }
            set { }
        }

        /// <summary>
        /// The handle is always 0 here, where the real view returns the handle of its window.
        /// </summary>
        public long GetViewHWndx64() { return 0; }
    }

    /// <summary>A transform as the interop declares it: a row-vector rotation, a translation, a scale.</summary>
    [ComVisible(true)]
    public class PsTransform : MathTransform
    {
        readonly double[] t;

        public PsTransform(double[] data) { t = data; }

        public object ArrayData { get { return t.Clone(); } }

        /// <summary>p' = (p R) s + T inverted: p = (p' R^T) / s - (T R^T) / s.</summary>
        public MathTransform Inverse()
        {
            var r = new double[16];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    r[i * 3 + j] = t[j * 3 + i];
            for (int j = 0; j < 3; j++)
                r[9 + j] = -(t[9] * r[j] + t[10] * r[3 + j] + t[11] * r[6 + j]) / t[12];
            r[12] = 1 / t[12];
            return new PsTransform(r);
        }
    }

    [ComVisible(true)]
    public class PsBrowser : SwCEFBrowser
    {
        public readonly Browser Browser;

        public PsBrowser(Browser b) { Browser = b; }

        public void ExecuteJS(string Script) { Browser.Run(Script); }

        public void RemoveJSHandler(string Name, object Handler) { Browser.RemoveJsObject(Name); }
    }

    /// <summary>The container's manager as the catalog add-in sees it.</summary>
    [ComVisible(true)]
    public class PsManager : ISW3DEAddinManager
    {
        readonly Container c;
        readonly object app;
        readonly PsBrowser panel, mini;
        /// <summary>The drag-drop and UI-item handlers this add-in registered.</summary>
        public readonly List<object> Handlers = new List<object>();

        public PsManager(Container container, PsApp a, object appComObject)
        {
            c = container;
            app = appComObject;
            panel = new PsBrowser(c.Panel);
            mini = new PsBrowser(c.Mini);
        }

        public object GetSWApp() { return app; }
        public object GetPanelBrowserControl() { return panel; }
        public object GetPanelMiniBrowserControl() { return mini; }
        public string GetPlatformURL() { return c.Settings["platform_url"]; }
        public string GetMyAppPublicServices() { return c.Settings["public_services"]; }
        public string GetMyAppPrivateServices() { return c.Settings["private_services"]; }
        public string GetPassportURL() { return c.Settings["passport_url"]; }
        public string GetTenant() { return c.Settings["tenant"]; }
        public int GetAddinID() { return int.Parse(c.Settings["addin_id"]); }
        public void SetPanelMiniBrowserHeight(int iHeight) { c.SetMiniHeight(iHeight); }
        public void OpenURLExternal(string iURL) { c.OpenExternal(iURL); }
        public void AddJSHandlerToPanelBrowser(string iObjectName, object iFunComObject) { c.Panel.AddJsObject(iObjectName, iFunComObject); }
        public void AddJSHandlerToPanelMiniBrowser(string iObjectName, object iFunComObject) { c.Mini.AddJsObject(iObjectName, iFunComObject); }
        public void SetPanelBrowserURL(string iURL) { c.Panel.SetUrl(iURL); }
        public string GetPanelBrowserURL() { return c.Panel.Url; }
        public void ExecuteJSOnBrowser(string iJsScript) { c.Panel.Run(iJsScript); }
        public void ExecuteJSOnMiniBrowser(string iJsScript) { c.Mini.Run(iJsScript); }
        public string RequestItemCallbackID() { return c.RequestItemId(); }
        public string GetTransientToken() { return c.Settings["transient_token"]; }

        public void AddDragDropHandler(object iDragDropHandler)
        {
            var h = new PsDropHandler((ISW3DEDragDropHandler)iDragDropHandler);
            c.DropHandlers.Add(h);
            Handlers.Add(h);
            c.Print("container: drag-drop handler " + iDragDropHandler.GetType().Name + " added");
        }

        public void AddUiItemHandler(object iUiItemHandler)
        {
            var h = new PsItemHandler((ISW3DEUiItemHandler)iUiItemHandler);
            c.ItemHandlers.Add(h);
            Handlers.Add(h);
            c.Print("container: UI-item handler " + iUiItemHandler.GetType().Name + " added");
        }
    }

    public class PsBrowserHandler : IBrowserHandler
    {
        public readonly SwCEFBrowserHandler Handler;

        public PsBrowserHandler(SwCEFBrowserHandler h) { Handler = h; }

        public bool BeforeBrowse(string url, bool redirect)
        {
            bool cancel = false;
            Handler.BeforeBrowseNotify(url, true, redirect, ref cancel);
            return cancel;
        }

        public void AddressChange(string url) { Handler.AddressChangeNotify(url); }
        public void LoadStart() { Handler.LoadStartNotify(0); }
        public void LoadEnd() { Handler.LoadEndNotify(0); }

        public bool BeforePopup(string url)
        {
            bool go = true;
            Handler.BeforePopupNotify(url, ref go);
            return go;
        }

        public string ResourceRedirect(string oldUrl, string newUrl)
        {
            Handler.ResourceRedirectNotify(oldUrl, ref newUrl, 302);
            return newUrl;
        }
    }

    public class PsDropHandler : IDropHandler
    {
        readonly ISW3DEDragDropHandler h;

        public PsDropHandler(ISW3DEDragDropHandler handler) { h = handler; }

        public void DragEnter(string text, bool onView, double x, double y, ref int cookie, ref int effect) { h.DragEnter(null, onView ? 1 : 0, text, 0, x, y, ref cookie, ref effect); }
        public void DragOver(string text, bool onView, double x, double y, int cookie, ref int effect) { h.DragOver(null, onView ? 1 : 0, text, 0, x, y, cookie, ref effect); }
        public void Drop(string text, bool onView, double x, double y, int cookie, int effect) { h.Drop(null, onView ? 1 : 0, text, cookie, effect, x, y); }
    }

    public class PsItemHandler : IItemHandler
    {
        readonly ISW3DEUiItemHandler h;

        public PsItemHandler(ISW3DEUiItemHandler handler) { h = handler; }

        public bool IsListening(string id) { return h.IsListeningToContainerItemCallback(id); }
        public void Click(string id) { h.OnAddinContainerItemCallback(id); }
        public int EnableState(string id) { return h.OnAddinContainerEnableItemCallback(id); }
    }
}
