// Stand-in CAD host: the commands a page, a user or the CAD application's add-in container would
// give the add-ins through the container (see Container.cs): loads, popups and redirects in the
// browsers, a page's calls into a registered script object, drag and drop, the popup menu.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CadHost
{
    public partial class Host
    {
        int dragCookie;

        Browser BrowserOf(ref string a)
        {
            string[] w = Split(a);
            if (w.Length > 1 && (w[0] == "mini" || w[0] == "panel")) { a = a.Substring(w[0].Length).Trim(); return w[0] == "mini" ? Container.Mini : Container.Panel; }
            return Container.Panel;
        }

        void RegisterContainerCommands()
        {
            Add("navigate", "navigate [mini] URL       loads a URL in the panel (or the mini panel) as a page link would", a => BrowserOf(ref a).Navigate(a));
            Add("address", "address [mini] URL        the page changes its address without a load (in-page navigation)", a => BrowserOf(ref a).ChangeAddress(a));
            Add("popup", "popup [mini] URL          the page opens a popup window", a => BrowserOf(ref a).Popup(a));
            Add("redirect", "redirect [mini] OLD NEW   a resource of the page is redirected", a =>
            {
                Browser b = BrowserOf(ref a);
                string[] w = Split(a);
                b.Redirect(w[0], w[1]);
            });
            Add("call", "call OBJECT METHOD ARG... a page calls a registered script object ('...' quotes an argument)", a => Call(Split(a)));
            Add("dragenter", "dragenter view|panel X,Y JSON   a drag with this text enters the model view or the panel", a => Drag("enter", a));
            Add("dragover", "dragover view|panel X,Y JSON    the drag moves", a => Drag("over", a));
            Add("drop", "drop view|panel X,Y JSON        the drag is dropped", a => Drag("drop", a));
            Add("menu", "menu [N]                  shows the popup menu for the active document's selection, or clicks its item N", a => Menu(a));
            Add("item", "item ID                   the container routes item callback ID to the UI-item handler that claims it", a => Item(a, true));
        }

        void Call(string[] w)
        {
            object o = null;
            Browser b = new[] { Container.Panel, Container.Mini }.FirstOrDefault(x => x.JsObjects.TryGetValue(w[0], out o));
            if (b == null) { Print("no script object " + w[0]); return; }
            MethodInfo m = o.GetType().GetMethods().FirstOrDefault(x => x.Name == w[1] && x.GetParameters().Length == w.Length - 2);
            if (m == null) { Print(b.Name + ": " + w[0] + " has no method " + w[1] + " taking " + (w.Length - 2) + " arguments"); return; }
            object[] args = m.GetParameters().Select((p, i) => Convert.ChangeType(w[i + 2], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            object result = m.Invoke(o, args);
            if (m.ReturnType != typeof(void)) Print(b.Name + ": " + w[0] + "." + w[1] + " returned " + result);
        }

        void Drag(string what, string a)
        {
            int space1 = a.IndexOf(' '), space2 = a.IndexOf(' ', space1 + 1);
            bool onView = a.Substring(0, space1) == "view";
            double[] xy = a.Substring(space1 + 1, space2 - space1 - 1).Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            string text = a.Substring(space2 + 1);
            foreach (IDropHandler h in Container.DropHandlers.ToList())
            {
                int effect = 0, cookie = 0;
                if (what == "enter") { h.DragEnter(text, onView, xy[0], xy[1], ref cookie, ref effect); dragCookie = cookie; }
                else if (what == "over") h.DragOver(text, onView, xy[0], xy[1], dragCookie, ref effect);
                else h.Drop(text, onView, xy[0], xy[1], dragCookie, 1);
                Print(what == "drop" ? "container: dropped" : "container: drag effect " + effect + (what == "enter" ? " cookie " + cookie : ""));
            }
        }

        static string IdOf(string callback)
        {
            int open = callback.IndexOf('(');
            return open < 0 ? "" : callback.Substring(open + 1).TrimEnd(')');
        }

        void Menu(string a)
        {
            Document d = Model.Active;
            if (d == null || d.Selection.Count == 0) { Print("cad: no selection, no popup menu"); return; }
            var items = Model.MenuItems.Where(i => i.DocType == (int)d.Type && i.SelectType == d.Selection[0].TypeCode).ToList();
            if (a.Length > 0) { Item(IdOf(items[int.Parse(a) - 1].Callback), false); return; }
            for (int i = 0; i < items.Count; i++)
            {
                IItemHandler h = Container.ItemHandlers.FirstOrDefault(x => x.IsListening(IdOf(items[i].EnableCallback)));
                Print("cad: popup menu " + (i + 1) + ": " + items[i].Text + (h == null ? " (no handler)" : " (enable state " + h.EnableState(IdOf(items[i].EnableCallback)) + ")"));
            }
            if (items.Count == 0) Print("cad: popup menu has no add-in items");
        }

        void Item(string id, bool showState)
        {
            IItemHandler h = Container.ItemHandlers.FirstOrDefault(x => x.IsListening(id));
            if (h == null) { Print("container: no handler claims item " + id); return; }
            if (showState) Print("container: item " + id + " enable state " + h.EnableState(id));
            Print("container: item " + id + " clicked");
            h.Click(id);
        }
    }
}
