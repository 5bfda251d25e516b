// Stand-in CAD host: the commands on the document model (see Model.cs), as a user of the CAD
// application would open, activate, close and select.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CadHost
{
    public partial class Host
    {
        void RegisterModelCommands()
        {
            Add("open", "open FILE                 opens a document (part, assembly, drawing, or any other file as a part)", a => Model.Open(a));
            Add("activate", "activate TITLE            activates an open document", a =>
            {
                Document d = Model.Find(a);
                if (d == null) Print("cad: no open document " + a); else Model.Activate(d);
            });
            Add("close", "close [TITLE]             closes a document (the active one)", a =>
            {
                Document d = a.Length > 0 ? Model.Find(a) : Model.Active;
                if (d == null) Print("cad: no such document"); else Model.Close(d);
            });
            Add("select", "select [TYPE NAME]...     selects in the active document (TYPE: " + string.Join(", ", Model.SelectTypes.Keys) + "); none clears", a =>
            {
                string[] w = Split(a);
                var selection = new List<Selected>();
                for (int i = 0; i + 1 < w.Length; i += 2)
                {
                    if (!Model.SelectTypes.ContainsKey(w[i])) { Print("cad: no selection type " + w[i]); return; }
                    selection.Add(new Selected { Type = w[i], Name = w[i + 1] });
                }
                if (Model.Active == null) { Print("cad: no document"); return; }
                Model.Active.Select(selection);
                Print("cad: selected in " + Model.Active.Title + ": " + (selection.Count == 0 ? "nothing" : string.Join(", ", selection.Select(s => s.Type + " " + s.Name))));
            });
            Add("edit", "edit LINE                 changes the active document by one line of its file format (a body replaces the one of its name)", a =>
            {
                if (Model.Active == null) { Print("cad: no document"); return; }
                Model.Active.Apply(a);
                Model.Active.Dirty = true;
                Print("cad: " + Model.Active.Title + " changed: " + a);
            });
            Add("rebuild", "rebuild                   rebuilds the active document", a =>
            {
                if (Model.Active == null) Print("cad: no document"); else Model.Rebuild(Model.Active);
            });
            Add("docs", "docs                      lists the open documents (* active) and their components", a =>
            {
                foreach (Document d in Model.Documents)
                {
                    Print("cad: " + (d == Model.Active ? "* " : "  ") + d.Title + " " + d.Type.ToString().ToLower() + " configuration " + d.ActiveConfiguration + " " + d.Path);
                    foreach (Component c in d.Components)
                        Print("cad:     " + c.Name + " " + c.File + " configuration " + c.Config + " at "
                            + string.Join(",", c.Position.Select(v => v.ToString("0.###", CultureInfo.InvariantCulture))));
                }
            });
        }
    }
}
