// Stand-in for the CAD application's documents: a plain in-memory model (no interop types), which
// the adapters of each add-in present through that add-in's own interop interfaces. It opens,
// activates, closes, selects, rebuilds and saves documents, keeps user preferences and the popup
// menu items added to it, and raises the application, document and view events.
//
// Document files are text, one entry a line ('#' starts a comment); names have no spaces, numbers
// are in SI units with '.' decimals, "k=v" options may come in any order:
//   unit mm                      the length unit shown to the user (mm, cm, m, in, ft; default mm)
//   material Steel               the part's material (for bodies that name none)
//   configuration Default        a configuration; the first is active (default: one named Default)
//   body NAME volume=V area=A box=X0,Y0,Z0,X1,Y1,Z1 [material=M] [mesh=1]
//                                a part's body: volume m³, area m², bounding box m; mesh=1 for a mesh body
//   component FILE [config=C] [at=X,Y,Z]
//                                an assembly's component (a drawing's shown model): the file (relative
//                                to this one), its configuration and its position in m
//   view scale=S origin=X,Y      the model view: S pixels per metre, the model origin at pixel X,Y
//                                (default 1000 and 0,0); a drop at pixel (x,y) lands at ((x-X)/S, (y-Y)/S, 0)
// The type follows the extension: .sldprt part, .sldasm assembly, .slddrw drawing; any other file
// (e.g. .step) loads as a part named after the file, and may hold none of these entries.
// Saving as .step/.stp or .stl exports the bodies instead: a STEP-like text with one entry a body,
// or an ASCII STL of each body's box. A document changed since it was saved is Dirty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CadHost
{
    public enum DocType { None = 0, Part = 1, Assembly = 2, Drawing = 3 }

    public class Body
    {
        public string Name, Material;
        public double Volume, Area;
        public double[] Box = new double[6];
        public bool Mesh;
    }

    public class Component
    {
        public string Name, File, Config;
        public double[] Position = new double[3];
    }

    public class View
    {
        public Document Document;
        public double Scale = 1000, OriginX, OriginY;
        public event Action<int> Destroyed;
        public event Action<int> Repainted;

        public void Destroy() { if (Destroyed != null) Destroyed(0); }
        public void Repaint() { if (Repainted != null) Repainted(0); }
    }

    /// <summary>One selected entity: its type (component, face, edge, vertex, feature, body) and name; in an
    /// assembly "COMPONENT/NAME" names an entity of that component (a component's name is FILE-N).</summary>
    public class Selected
    {
        public string Type, Name;
        public int TypeCode { get { return Model.SelectTypes[Type]; } }
    }

    public class MenuItem
    {
        public int DocType, SelectType, AddinId;
        public string Text, Callback, EnableCallback;
    }

    public class Document
    {
        public string Path, Title;
        public DocType Type;
        public string Unit = "mm", Material = "";
        public List<string> Configurations = new List<string>();
        public string ActiveConfiguration;
        public List<Body> Bodies = new List<Body>();
        public List<Component> Components = new List<Component>();
        public List<Selected> Selection = new List<Selected>();
        public View View;
        public bool Visible = true, Dirty;
        /// <summary>The document's own settings (user preferences) by name.</summary>
        public Dictionary<string, string> Preferences = new Dictionary<string, string>();
        public event Action Destroyed, SelectionChanged, Rebuilt;

        public static DocType TypeOf(string path)
        {
            switch (System.IO.Path.GetExtension(path).ToLowerInvariant())
            {
                case ".sldasm": return DocType.Assembly;
                case ".slddrw": return DocType.Drawing;
                default: return DocType.Part;
            }
        }

        public static Document Load(string path)
        {
            var doc = new Document { Path = System.IO.Path.GetFullPath(path), Title = System.IO.Path.GetFileName(path), Type = TypeOf(path) };
            doc.View = new View { Document = doc };
            bool native = System.IO.Path.GetExtension(path).StartsWith(".sld", StringComparison.OrdinalIgnoreCase);
            foreach (string raw in native ? File.ReadAllLines(path) : new string[0])
                doc.Apply(raw);
            if (doc.Configurations.Count == 0) doc.Configurations.Add("Default");
            doc.ActiveConfiguration = doc.Configurations[0];
            return doc;
        }

        /// <summary>Takes one entry of the format above; a body replaces the one of its name.</summary>
        public void Apply(string raw)
        {
            var doc = this;
            string[] w = raw.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length < 2) return;
            var o = w.Skip(w[0] == "view" ? 1 : 2).Select(x => x.Split(new[] { '=' }, 2)).ToDictionary(x => x[0], x => x.Length > 1 ? x[1] : "");
            Func<string, string, string> opt = (k, d) => o.ContainsKey(k) ? o[k] : d;
            switch (w[0])
            {
                case "unit": doc.Unit = w[1]; break;
                case "material": doc.Material = w[1]; break;
                case "configuration": doc.Configurations.Add(w[1]); break;
                case "body":
                    doc.Bodies.RemoveAll(b => b.Name == w[1]);
                    doc.Bodies.Add(new Body { Name = w[1], Volume = Num(opt("volume", "0")), Area = Num(opt("area", "0")),
                        Box = Nums(opt("box", "0,0,0,0,0,0")), Material = opt("material", null), Mesh = opt("mesh", "0") == "1" });
                    break;
                case "component":
                    doc.Components.Add(new Component { File = w[1], Name = System.IO.Path.GetFileNameWithoutExtension(w[1]) + "-" + (doc.Components.Count + 1),
                        Config = opt("config", "Default"), Position = Nums(opt("at", "0,0,0")) });
                    break;
                case "view":
                    doc.View.Scale = Num(opt("scale", "1000"));
                    double[] origin = Nums(opt("origin", "0,0"));
                    doc.View.OriginX = origin[0];
                    doc.View.OriginY = origin[1];
                    break;
            }
        }

        static double Num(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }
        static double[] Nums(string s) { return s.Split(',').Select(Num).ToArray(); }
        static string Text(double[] v) { return string.Join(",", v.Select(x => x.ToString("R", CultureInfo.InvariantCulture))); }

        /// <summary>Writes the document in the format above.</summary>
        public void Save(string path)
        {
            string ext = System.IO.Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".step" || ext == ".stp" || ext == ".stl") { File.WriteAllLines(path, Export(ext == ".stl")); return; }
            var w = new List<string> { "unit " + Unit };
            if (Material.Length > 0) w.Add("material " + Material);
            w.AddRange(Configurations.Select(c => "configuration " + c));
            w.AddRange(Bodies.Select(b => "body " + b.Name + " volume=" + Text(new[] { b.Volume }) + " area=" + Text(new[] { b.Area }) + " box=" + Text(b.Box)
                + (b.Material != null ? " material=" + b.Material : "") + (b.Mesh ? " mesh=1" : "")));
            w.AddRange(Components.Select(c => "component " + c.File + " config=" + c.Config + " at=" + Text(c.Position)));
            w.Add("view scale=" + Text(new[] { View.Scale }) + " origin=" + Text(new[] { View.OriginX, View.OriginY }));
            File.WriteAllLines(path, w);
        }

        IEnumerable<string> Export(bool stl)
        {
            var quads = new[] { 0, 2, 3, 1, 4, 5, 7, 6, 0, 1, 5, 4, 2, 6, 7, 3, 0, 4, 6, 2, 1, 3, 7, 5 };
            yield return stl ? "solid " + Title : "ISO-10303-21;\nHEADER;\nFILE_NAME('" + Title + "');\nENDSEC;\nDATA;";
            int n = 0;
            foreach (Body b in Bodies)
            {
                Func<int, string> corner = i => Text(new[] { b.Box[(i & 1) * 3], b.Box[1 + (i & 2) / 2 * 3], b.Box[2 + (i & 4) / 4 * 3] }).Replace(',', ' ');
                if (!stl) yield return "#" + ++n + "=BODY('" + b.Name + "'," + Text(new[] { b.Volume, b.Area }) + ",(" + Text(b.Box) + "));";
                else
                    for (int q = 0; q < 24; q += 4)
                        foreach (int[] t in new[] { new[] { 0, 1, 2 }, new[] { 0, 2, 3 } })
                            yield return "facet normal 0 0 0\nouter loop\n" + string.Join("\n", t.Select(i => "vertex " + corner(quads[q + i]))) + "\nendloop\nendfacet";
            }
            yield return stl ? "endsolid " + Title : "ENDSEC;\nEND-ISO-10303-21;";
        }

        public void Select(List<Selected> selection)
        {
            Selection = selection;
            if (SelectionChanged != null) SelectionChanged();
        }

        public void Rebuild() { if (Rebuilt != null) Rebuilt(); }
        public void Destroy() { View.Destroy(); if (Destroyed != null) Destroyed(); }
    }

    public class Model
    {
        /// <summary>The selection type codes the host's popup menus are keyed by.</summary>
        public static readonly Dictionary<string, int> SelectTypes = new Dictionary<string, int>
            { { "edge", 1 }, { "face", 2 }, { "vertex", 3 }, { "component", 20 }, { "feature", 22 }, { "body", 76 } };

        public List<Document> Documents = new List<Document>();
        public Document Active;
        public Dictionary<string, string> Preferences = new Dictionary<string, string>();
        public List<MenuItem> MenuItems = new List<MenuItem>();
        public Action<string> Print = s => { };

        public event Action ActiveDocChanged, ActiveModelDocChanged, Idle;
        public event Action<string, string> DocumentLoaded;
        public event Action<string> FileOpened;

        /// <summary>An open document by title or full path.</summary>
        public Document Find(string name)
        {
            return Documents.FirstOrDefault(d => string.Equals(d.Title, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(d.Path, Path.GetFullPath(name), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Opens a file and makes it active (an open one is only activated); null when it is missing.</summary>
        public Document Open(string path)
        {
            Document doc = Find(path);
            if (doc == null)
            {
                if (!File.Exists(path)) { Print("cannot open " + path + ": no such file"); return null; }
                doc = Document.Load(path);
                Documents.Add(doc);
                Print("opened " + doc.Type.ToString().ToLower() + " " + doc.Title + " (configurations " + string.Join(", ", doc.Configurations) + ")");
                if (DocumentLoaded != null) DocumentLoaded(doc.Title, doc.Path);
                if (FileOpened != null) FileOpened(doc.Path);
            }
            Activate(doc);
            return doc;
        }

        public void Activate(Document doc)
        {
            if (Active == doc) return;
            Active = doc;
            Print("active document " + doc.Title);
            if (ActiveDocChanged != null) ActiveDocChanged();
            if (ActiveModelDocChanged != null) ActiveModelDocChanged();
        }

        public void Close(Document doc)
        {
            doc.Destroy();
            Documents.Remove(doc);
            Print("closed " + doc.Title);
            if (Active == doc)
            {
                Active = null;
                if (Documents.Count > 0) Activate(Documents[Documents.Count - 1]);
            }
        }

        public bool ShowConfiguration(Document doc, string name)
        {
            if (!doc.Configurations.Contains(name)) { Print(doc.Title + " has no configuration " + name); return false; }
            doc.ActiveConfiguration = name;
            Print(doc.Title + " shows configuration " + name);
            return true;
        }

        /// <summary>Adds a file to an assembly as a component at a point (m) in a configuration.</summary>
        public Component Insert(Document assembly, string file, string config, double x, double y, double z)
        {
            if (!File.Exists(file)) { Print("cannot insert " + file + ": no such file"); return null; }
            var c = new Component { File = file, Config = config, Position = new[] { x, y, z },
                Name = Path.GetFileNameWithoutExtension(file) + "-" + (assembly.Components.Count + 1) };
            assembly.Components.Add(c);
            Print("inserted " + Path.GetFileName(file) + " into " + assembly.Title + " as " + c.Name + " configuration " + config
                + " at " + string.Join(",", c.Position.Select(v => v.ToString("0.###", CultureInfo.InvariantCulture))));
            return c;
        }

        public void Rebuild(Document doc) { Print("rebuilt " + doc.Title); doc.Rebuild(); }

        /// <summary>The document of an assembly's component: the open one of its file, else loaded hidden (as the application loads components).</summary>
        public Document ComponentDoc(Document assembly, Component c)
        {
            string path = Path.Combine(Path.GetDirectoryName(assembly.Path), c.File);
            Document d = Documents.FirstOrDefault(x => string.Equals(x.Path, Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase));
            if (d != null || !File.Exists(path)) return d;
            d = Document.Load(path);
            d.Visible = false;
            Documents.Add(d);
            Print("loaded " + d.Title + " for " + assembly.Title + " (hidden)");
            return d;
        }

        public void RaiseIdle() { if (Idle != null) Idle(); }
    }
}
