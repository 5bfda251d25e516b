// Stand-in CAD host: adapters that present the document model (Model.cs) and the add-in container
// (Container.cs) through the print add-in's own embedded interop interfaces (SelraLor.dll,
// referenced under the extern alias SL), standing in for the CAD application's application,
// document, view, component, body, feature, selection, configuration and unit objects, its
// preferences, its internal browser services, and the container's manager. The application goes
// to the add-in as a COM object, as the real host hands it over. Documents are measured from the
// model: mass properties are the sums over the bodies (volume m³ at 3, area m² at 4, mass at 5 from
// the document's density preference, 1000 kg/m³ unless set); a part's features are one extrusion
// per solid body and, when it has mesh bodies, a mesh feature container with one mesh body
// feature each. Preferences are kept by their enum names (swSTLQuality ...).
extern alias SL;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using SL::SolidWorks.Interop.sldworks;
using SL::SolidWorks.Interop.swconst;
using SL::SolidWorks.Interop.SW3DEAddinContainer;
using SL::SWDSInternalLib;

namespace CadHost
{
    static class Measure
    {
        public static readonly CultureInfo C = CultureInfo.InvariantCulture;

        /// <summary>Centre of mass x, y, z (of the box centres), volume, area, mass; null without bodies.</summary>
        public static double[] Mass(ICollection<Body> bodies, double density)
        {
            if (bodies.Count == 0) return null;
            double v = bodies.Sum(b => b.Volume);
            Func<int, double> centre = i => v > 0 ? bodies.Sum(b => (b.Box[i] + b.Box[i + 3]) / 2 * b.Volume) / v : bodies.Average(b => (b.Box[i] + b.Box[i + 3]) / 2);
            return new[] { centre(0), centre(1), centre(2), v, bodies.Sum(b => b.Area), v * density };
        }

        /// <summary>The box around the bodies moved by an offset (zeros without bodies).</summary>
        public static double[] Box(ICollection<Body> bodies, double[] at)
        {
            var r = new double[6];
            for (int i = 0; i < 6 && bodies.Count > 0; i++)
                r[i] = (i < 3 ? bodies.Min(b => b.Box[i]) : bodies.Max(b => b.Box[i])) + at[i % 3];
            return r;
        }

        public static string Pref(Type names, int id) { return Enum.GetName(names, id) ?? id.ToString(); }
    }

    [ComVisible(true)]
    public class SlApp : SldWorks, ISldWorksDSInternal
    {
        readonly Model model;
        readonly Container container;
        readonly Dictionary<Document, SlDoc> docs = new Dictionary<Document, SlDoc>();
        public event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;
        public event DSldWorksEvents_DocumentLoadNotify2EventHandler DocumentLoadNotify2;
        public event DSldWorksEvents_FileNewNotify2EventHandler FileNewNotify2;
        public event DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler ActiveModelDocChangeNotify;
        public event DSldWorksEvents_FileOpenPostNotifyEventHandler FileOpenPostNotify;
        public event DSldWorksEvents_OnIdleNotifyEventHandler OnIdleNotify;

        public SlApp(Model m, Container c)
        {
            model = m;
            container = c;
            m.ActiveDocChanged += () => { if (ActiveDocChangeNotify != null) ActiveDocChangeNotify(); };
            m.ActiveModelDocChanged += () => { if (ActiveModelDocChangeNotify != null) ActiveModelDocChangeNotify(); };
            m.DocumentLoaded += (t, p) => { if (DocumentLoadNotify2 != null) DocumentLoadNotify2(t, p); };
            m.FileOpened += p => { if (FileOpenPostNotify != null) FileOpenPostNotify(p); };
            m.Idle += () => { if (OnIdleNotify != null) OnIdleNotify(); };
        }

        /// <summary>The one adapter of an open document (the add-in compares and keys by it).</summary>
        public SlDoc Doc(Document d)
        {
            if (d == null || !model.Documents.Contains(d)) return null;
            SlDoc a;
            if (!docs.TryGetValue(d, out a))
                docs[d] = a = d.Type == DocType.Assembly ? new SlAssembly(this, model, d) : d.Type == DocType.Drawing ? (SlDoc)new SlDrawing(this, model, d) : new SlPart(this, model, d);
            return a;
        }

        public object ActiveDoc { get { return Doc(model.Active); } }

        /// <summary>
        /// This only prints a line, unlike the SolidWorks ExitApp, which closes the application.
        /// </summary>
        public void ExitApp() { model.Print("asked to exit"); }

        string Get(Type names, int id, string otherwise)
        {
            string v;
            return model.Preferences.TryGetValue(Measure.Pref(names, id), out v) ? v : otherwise;
        }

        bool Set(Type names, int id, string value)
        {
            model.Preferences[Measure.Pref(names, id)] = value;
            model.Print("preference " + Measure.Pref(names, id) + " = " + value);
            return true;
        }

        public bool GetUserPreferenceToggle(int p) { return bool.Parse(Get(typeof(swUserPreferenceToggle_e), p, "False")); }
        public void SetUserPreferenceToggle(int p, bool on) { Set(typeof(swUserPreferenceToggle_e), p, on.ToString()); }
        public double GetUserPreferenceDoubleValue(int p) { return double.Parse(Get(typeof(swUserPreferenceDoubleValue_e), p, "0"), Measure.C); }
        public bool SetUserPreferenceDoubleValue(int p, double v) { return Set(typeof(swUserPreferenceDoubleValue_e), p, v.ToString("R", Measure.C)); }
        public int GetUserPreferenceIntegerValue(int p) { return int.Parse(Get(typeof(swUserPreferenceIntegerValue_e), p, "0")); }
        public bool SetUserPreferenceIntegerValue(int p, int v) { return Set(typeof(swUserPreferenceIntegerValue_e), p, v.ToString()); }

        public object GetFirstDocument() { return Doc(model.Documents.FirstOrDefault()); }

        public object ActivateDoc2(string Name, bool Silent, ref int Errors)
        {
            Document d = model.Find(Name);
            Errors = d == null ? 2 : 0;
            if (d != null) model.Activate(d);
            return Doc(d);
        }

        /// <summary>
        /// Type and Configuration are ignored in this stub, and Silent only adds a printed line,
        /// whereas SolidWorks uses Type for the document kind and opens the named configuration.
        /// </summary>
        public ModelDoc2 OpenDoc6(string FileName, int Type, int Options, string Configuration, ref int Errors, ref int Warnings)
        {
            if ((Options & (int)swOpenDocOptions_e.swOpenDocOptions_Silent) != 0) model.Print("open " + FileName + " silently");
            Document d = model.Open(FileName);
            Errors = d == null ? 2 : 0;
            Warnings = 0;
            return Doc(d);
        }

        public int GetDocumentCount() { return model.Documents.Count; }

        public object GetDocuments() { return model.Documents.Select(d => (object)Doc(d)).ToArray(); }

        public Token GetToken(string iName, object iIds)
        {
            model.Print("token for " + iName + " (" + string.Join(", ", ((Array)iIds).Cast<object>()) + ")");
            return new SlToken();
        }

        public void RegisterSwCEFBrowserCallback(Token iToken, int iAddinID, SwCEFBrowser iBrowser, SwCEFBrowserHandler iHandler)
        {
            Browser b = ((SlBrowser)iBrowser).Browser;
            b.Handler = new SlBrowserHandler(iHandler);
            container.Print("container: " + b.Name + " callbacks go to " + iHandler.GetType().Name + " of add-in " + iAddinID);
        }

        public void UnRegisterSwCEFBrowserCallback(Token iToken, int iAddinID, SwCEFBrowser iBrowser, SwCEFBrowserHandler iHandler)
        {
            Browser b = ((SlBrowser)iBrowser).Browser;
            bool mine = b.Handler is SlBrowserHandler && ((SlBrowserHandler)b.Handler).Handler == iHandler;
            if (mine) b.Handler = null;
            container.Print("container: " + b.Name + " callbacks of add-in " + iAddinID + (mine ? " unregistered" : " were not registered"));
        }
    }

    [ComVisible(true)]
    public class SlToken : Token
    {
    }

    [ComVisible(true)]
    public class SlDoc : ModelDoc2
    {
        static readonly string[] units = { "mm", "cm", "m", "in", "ft" };
        protected readonly SlApp app;
        protected readonly Model model;
        public readonly Document Document;
        readonly SlView view;

        public SlDoc(SlApp a, Model m, Document d)
        {
            app = a;
            model = m;
            Document = d;
            view = new SlView(d.View);
        }

        public object SelectionManager { get { return new SlSelection(app, model, Document); } set { } }
        public int LengthUnit { get { return Array.IndexOf(units, Document.Unit); } set { Document.Unit = units[value]; } }
        public string GetTitle() { return Document.Title; }
        public string GetPathName() { return Document.Path; }
        int IModelDoc2.GetType() { return (int)Document.Type; }

        public void Save()
        {
            Document.Save(Document.Path);
            Document.Dirty = false;
            model.Print(Document.Title + " saved");
        }

        string Pref(string name, string otherwise) { string v; return Document.Preferences.TryGetValue(name, out v) ? v : otherwise; }

        public void Note(string text) { model.Print(Document.Title + text); }

        public void SetPreference(string name, string value)
        {
            Document.Preferences[name] = value;
            Note(" preference " + name + " = " + value);
        }

        public int GetTessellationQuality() { return int.Parse(Pref("TessellationQuality", "0")); }
        public void SetTessellationQuality(int QualityNum) { SetPreference("TessellationQuality", QualityNum.ToString()); }

        public double GetUserPreferenceDoubleValue(int p)
        {
            return double.Parse(Pref(Measure.Pref(typeof(swUserPreferenceDoubleValue_e), p), p == (int)swUserPreferenceDoubleValue_e.swMaterialPropertyDensity ? "1000" : "0"), Measure.C);
        }

        public object GetFirstModelView() { return view; }

        public object GetNext()
        {
            int i = model.Documents.IndexOf(Document);
            return i + 1 < model.Documents.Count ? app.Doc(model.Documents[i + 1]) : null;
        }

        public bool GetSaveFlag() { return Document.Dirty; }
        public bool ShowConfiguration2(string ConfigurationName) { return model.ShowConfiguration(Document, ConfigurationName); }
        public object GetUserUnit(int UnitType) { return new SlUnit(UnitType == (int)swUserUnitsType_e.swLengthUnit ? Document.Unit : "deg"); }
        public void ClearSelection2(bool All) { Document.Selection = new List<Selected>(); }
        public ModelDocExtension Extension { get { return new SlExtension(this); } }
        public ConfigurationManager ConfigurationManager { get { return new SlConfigs(Document); } }
    }

    [ComVisible(true)]
    public class SlExtension : ModelDocExtension
    {
        readonly SlDoc doc;

        public SlExtension(SlDoc d) { doc = d; }

        /// <summary>
        /// Accuracy is ignored and only six values come back, whereas SolidWorks also returns the
        /// moments of inertia after the mass.
        /// </summary>
        public object GetMassProperties(int Accuracy, ref int Status)
        {
            double[] mass = Measure.Mass(doc.Document.Bodies, doc.GetUserPreferenceDoubleValue((int)swUserPreferenceDoubleValue_e.swMaterialPropertyDensity));
            Status = mass == null ? 1 : 0;
            return mass;
        }

        /// <summary>
        /// Version, Options and ExportData are ignored in this stub, whereas SolidWorks applies
        /// them when saving; here only IO or access errors set Errors to 1.
        /// </summary>
        public bool SaveAs(string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings)
        {
            Errors = Warnings = 0;
            try { doc.Document.Save(Name); }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                doc.Note(" not saved as " + Name + ": " + e.Message);
                Errors = 1;
                return false;
            }
            doc.Note(" saved as " + Name);
            return true;
        }

        public bool SetUserPreferenceInteger(int UserPreferenceValue, int UserPreferenceOption, int Value)
        {
            doc.SetPreference(Measure.Pref(typeof(swUserPreferenceIntegerValue_e), UserPreferenceValue), Value.ToString());
            return true;
        }
    }

    [ComVisible(true)]
    public class SlPart : SlDoc, PartDoc
    {
        public event DPartDocEvents_DestroyNotifyEventHandler DestroyNotify;
        public event DPartDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
        public event DPartDocEvents_RegenPostNotifyEventHandler RegenPostNotify;

        public SlPart(SlApp a, Model m, Document d) : base(a, m, d)
        {
            d.Destroyed += () => { if (DestroyNotify != null) DestroyNotify(); };
            d.SelectionChanged += () => { if (NewSelectionNotify != null) NewSelectionNotify(); };
            d.Rebuilt += () => { if (RegenPostNotify != null) RegenPostNotify(); };
        }

        /// <summary>
        /// BodyType and BVisibleOnly are ignored: solid bodies come back whatever type is asked for
        /// and mesh bodies never do, unlike SolidWorks, which filters by the requested type.
        /// </summary>
        public object GetBodies2(int BodyType, bool BVisibleOnly)
        {
            object[] solid = Document.Bodies.Where(b => !b.Mesh).Select(b => (object)new SlBody(new List<Body> { b }, Document.Material)).ToArray();
            return solid.Length > 0 ? solid : null;
        }

        public object GetPartBox(bool NoUpdate) { return Measure.Box(Document.Bodies, new double[3]); }

        /// <summary>
        /// The tree holds only these features, whereas a SolidWorks part's tree also holds items
        /// such as the origin and the reference planes.
        /// </summary>
        public object FirstFeature()
        {
            var features = Document.Bodies.Where(b => !b.Mesh).Select(b => new SlFeature("Extrusion", null)).ToList();
            var meshes = Document.Bodies.Where(b => b.Mesh).Select(b => new SlFeature("MeshBodyFeature", null)).ToList();
            if (meshes.Count > 0) features.Add(new SlFeature("MeshFeatureContainer", SlFeature.Chain(meshes)));
            return SlFeature.Chain(features);
        }
    }

    [ComVisible(true)]
    public class SlAssembly : SlDoc, AssemblyDoc
    {
        public event DAssemblyDocEvents_DestroyNotifyEventHandler DestroyNotify;
        public event DAssemblyDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
        public event DAssemblyDocEvents_RegenPostNotifyEventHandler RegenPostNotify;
        public event DAssemblyDocEvents_ComponentStateChangeNotifyEventHandler ComponentStateChangeNotify;
        public event DAssemblyDocEvents_ComponentStateChangeNotify2EventHandler ComponentStateChangeNotify2;
        public event DAssemblyDocEvents_ComponentDisplayStateChangeNotifyEventHandler ComponentDisplayStateChangeNotify;
        public event DAssemblyDocEvents_ComponentVisualPropertiesChangeNotifyEventHandler ComponentVisualPropertiesChangeNotify;

        public SlAssembly(SlApp a, Model m, Document d) : base(a, m, d)
        {
            d.Destroyed += () => { if (DestroyNotify != null) DestroyNotify(); };
            d.SelectionChanged += () => { if (NewSelectionNotify != null) NewSelectionNotify(); };
            d.Rebuilt += () => { if (RegenPostNotify != null) RegenPostNotify(); };
        }

        public Component2 GetComponentByName(string CompName)
        {
            Component c = Document.Components.FirstOrDefault(x => x.Name == CompName);
            return c == null ? null : new SlComponent(app, model, Document, c);
        }
    }

    [ComVisible(true)]
    public class SlDrawing : SlDoc, DrawingDoc
    {
        public event DDrawingDocEvents_DestroyNotifyEventHandler DestroyNotify;
        public event DDrawingDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
        public event DDrawingDocEvents_RegenPostNotifyEventHandler RegenPostNotify;

        public SlDrawing(SlApp a, Model m, Document d) : base(a, m, d)
        {
            d.Destroyed += () => { if (DestroyNotify != null) DestroyNotify(); };
            d.SelectionChanged += () => { if (NewSelectionNotify != null) NewSelectionNotify(); };
            d.Rebuilt += () => { if (RegenPostNotify != null) RegenPostNotify(); };
        }
    }

    [ComVisible(true)]
    public class SlView : ModelView
    {
        public event DModelViewEvents_DestroyNotify2EventHandler DestroyNotify2;
        public event DModelViewEvents_RepaintNotifyEventHandler RepaintNotify;

        public SlView(View v)
        {
            v.Destroyed += t => { if (DestroyNotify2 != null) DestroyNotify2(t); };
            v.Repainted += t => { if (RepaintNotify != null) RepaintNotify(t); };
        }

        /// <summary>
        /// This always returns null, so each document has exactly one view, whereas SolidWorks can
        /// return further views of the same document.
        /// </summary>
        public object GetNext() { return null; }
    }

    /// <summary>A component: its part's document (loaded hidden when not open), body, box and material.</summary>
    [ComVisible(true)]
    public class SlComponent : Component2
    {
        readonly SlApp app;
        readonly Model model;
        readonly Document assembly;
        readonly Component c;

        public SlComponent(SlApp a, Model m, Document asm, Component component)
        {
            app = a;
            model = m;
            assembly = asm;
            c = component;
        }

        Document Part { get { return model.ComponentDoc(assembly, c); } }
        public string Name2 { get { return c.Name; } }
        public string ReferencedConfiguration { get { return c.Config; } }
        public string GetPathName() { return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(assembly.Path), c.File)); }
        public object GetModelDoc2() { return app.Doc(Part); }

        public object GetBody()
        {
            List<Body> solid = Part == null ? new List<Body>() : Part.Bodies.Where(b => !b.Mesh).ToList();
            return solid.Count > 0 ? new SlBody(solid, Part.Material) : null;
        }

        public object GetBox(bool IncludeRefPlanes, bool IncludeSketches) { return Part == null ? null : Measure.Box(Part.Bodies, c.Position); }
        public string GetMaterialIdName() { return Part == null ? "" : new SlBody(Part.Bodies, Part.Material).GetMaterialIdName(); }
    }

    [ComVisible(true)]
    public class SlBody : Body2
    {
        readonly List<Body> bodies;
        readonly string material;

        public SlBody(List<Body> b, string partMaterial) { bodies = b; material = partMaterial; }

        /// <summary>
        /// Density is used, but only the same six values come back; SolidWorks also returns moments
        /// of inertia here.
        /// </summary>
        public object GetMassProperties(double Density) { return Measure.Mass(bodies, Density); }
        public string GetMaterialIdName() { return bodies.Select(b => b.Material).FirstOrDefault(m => m != null) ?? material; }
    }

    [ComVisible(true)]
    public class SlFeature : Feature
    {
        readonly string type;
        readonly SlFeature first;
        SlFeature next;

        public SlFeature(string typeName, SlFeature firstSub) { type = typeName; first = firstSub; }

        /// <summary>Links the features in order and gives the first (null for none).</summary>
        public static SlFeature Chain(List<SlFeature> features)
        {
            for (int i = 0; i + 1 < features.Count; i++) features[i].next = features[i + 1];
            return features.FirstOrDefault();
        }

        public string GetTypeName2() { return type; }
        public object GetFirstSubFeature() { return first; }
        public Feature IGetNextSubFeature() { return next; }
        public Feature IGetNextFeature() { return next; }
    }

    /// <summary>The selection: a selected component, or an entity named "COMPONENT/NAME", gives its component.</summary>
    [ComVisible(true)]
    public class SlSelection : SelectionMgr
    {
        readonly SlApp app;
        readonly Model model;
        readonly Document doc;

        public SlSelection(SlApp a, Model m, Document d) { app = a; model = m; doc = d; }

        /// <summary>
        /// Mark is ignored and every selection is counted, whereas SolidWorks counts only
        /// selections with that mark unless Mark is -1.
        /// </summary>
        public int GetSelectedObjectCount2(int Mark) { return doc.Selection.Count; }

        public object GetSelectedObjectsComponent4(int Index, int Mark)
        {
            Selected s = doc.Selection[Index - 1];
            string name = s.Type == "component" ? s.Name : s.Name.Contains("/") ? s.Name.Substring(0, s.Name.IndexOf('/')) : null;
            Component c = doc.Components.FirstOrDefault(x => x.Name == name);
            return c == null ? null : new SlComponent(app, model, doc, c);
        }
    }

    [ComVisible(true)]
    public class SlConfigs : ConfigurationManager
    {
        readonly Document doc;

        public SlConfigs(Document d) { doc = d; }

        public Configuration ActiveConfiguration { get { return new SlConfig(doc.ActiveConfiguration); } }
    }

    [ComVisible(true)]
    public class SlConfig : Configuration
    {
        public SlConfig(string name) { Name = name; }

        public string Name { get; private set; }
    }

    /// <summary>A display unit: user units per system unit (metres, radians) and text both ways.</summary>
    [ComVisible(true)]
    public class SlUnit : UserUnit
    {
        static readonly Dictionary<string, double> factors = new Dictionary<string, double>
            { { "mm", 1000 }, { "cm", 100 }, { "m", 1 }, { "in", 1 / 0.0254 }, { "ft", 1 / 0.3048 }, { "deg", 180 / Math.PI } };
        readonly string unit;

        public SlUnit(string u) { unit = u; }

        public double GetConversionFactor() { return factors[unit]; }

        /// <summary>
        /// ShowDualUnits is ignored, so a second unit is never shown, unlike SolidWorks when dual
        /// units are asked for.
        /// </summary>
        public string ConvertToUserUnit(double ValueIn, bool ShowUnits, bool ShowDualUnits)
        {
            return (ValueIn * factors[unit]).ToString("0.########", Measure.C) + (ShowUnits ? unit : "");
        }

        public bool ConvertToSystemValue(string TextIn, ref double ValueOut)
        {
            double v;
            if (!double.TryParse(TextIn.Replace(unit, "").Trim(), NumberStyles.Float, Measure.C, out v)) return false;
            ValueOut = v / factors[unit];
            return true;
        }
    }

    [ComVisible(true)]
    public class SlBrowser : SwCEFBrowser
    {
        public readonly Browser Browser;

        public SlBrowser(Browser b) { Browser = b; }

        public void ExecuteJS(string iScript) { Browser.Run(iScript); }

        public void RemoveJSHandler(string iObjectName, object iFunComObject) { Browser.RemoveJsObject(iObjectName); }
    }

    /// <summary>The container's manager as the print add-in sees it.</summary>
    [ComVisible(true)]
    public class SlManager : ISW3DEAddinManager
    {
        readonly Container c;
        readonly object app;
        readonly SlBrowser panel;

        public SlManager(Container container, object appComObject)
        {
            c = container;
            app = appComObject;
            panel = new SlBrowser(c.Panel);
        }

        public object GetSWApp() { return app; }
        public object GetPanelBrowserControl() { return panel; }
        public string GetMyAppPublicServices() { return c.Settings["public_services"]; }
        public string GetMyAppPrivateServices() { return c.Settings["private_services"]; }
        public string GetPassportURL() { return c.Settings["passport_url"]; }
        public string GetCASCookie() { return c.Settings["cas_cookie"]; }
        public string GetTenant() { return c.Settings["tenant"]; }
        public int GetAddinID() { return int.Parse(c.Settings["addin_id"]); }
        public string GetPlatformCurrentLanguage() { return c.Settings["language"]; }

        public void SetPlatformCurrentLanguage(string iLang)
        {
            c.Settings["language"] = iLang;
            c.Print("container: platform language " + iLang);
        }

        public void OpenURLExternal(string iURL) { c.OpenExternal(iURL); }
        public void AddJSHandlerToPanelBrowser(string iObjectName, object iFunComObject) { c.Panel.AddJsObject(iObjectName, iFunComObject); }
        public void SetPanelBrowserURL(string iURL) { c.Panel.SetUrl(iURL); }
        public string GetPanelBrowserURL() { return c.Panel.Url; }
        public void ExecuteJSOnBrowser(string iJsScript) { c.Panel.Run(iJsScript); }
    }

    public class SlBrowserHandler : IBrowserHandler
    {
        public readonly SwCEFBrowserHandler Handler;

        public SlBrowserHandler(SwCEFBrowserHandler h) { Handler = h; }

        public bool BeforeBrowse(string url, bool redirect)
        {
            bool cancel = false;
            // UserGesture is always reported as true in this stub, while a real browser reports
            // whether the user started the navigation.
            Handler.BeforeBrowseNotify(url, true, redirect, ref cancel);
            return cancel;
        }

        public void AddressChange(string url) { Handler.AddressChangeNotify(url); }
        /// <summary>
        /// The transition type is always 0 here, while a real browser passes the actual kind of
        /// navigation.
        /// </summary>
        public void LoadStart() { Handler.LoadStartNotify(0); }
        /// <summary>
        /// The status is always 0 here, while a real browser passes the page's HTTP status.
        /// </summary>
        public void LoadEnd() { Handler.LoadEndNotify(0); }

        public bool BeforePopup(string url)
        {
            bool go = true;
            Handler.BeforePopupNotify(url, ref go);
            return go;
        }

        public string ResourceRedirect(string oldUrl, string newUrl)
        {
            // The status code is always 302 here, whatever redirect a real server sent.
            Handler.ResourceRedirectNotify(oldUrl, ref newUrl, 302);
            return newUrl;
        }
    }
}
