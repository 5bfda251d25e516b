// Stand-in for the CAD application's add-in container and its embedded browsers (the task-pane
// panel and the mini panel under it). Plain classes: each add-in's adapters present them through
// that add-in's own interop interfaces. The container keeps its settings (from the settings file
// named on the host's command line), the drag-drop and UI-item handlers registered with it and the
// item callback ids it hands out, and prints the external opens and height changes asked of it.
// A browser keeps its URL, prints every script it is asked to run, keeps the script objects
// registered under a name, and navigates as a page load would: BeforeBrowse (which may cancel), then
// AddressChange, LoadStart and LoadEnd on the handler registered for it. A URL set by an add-in is
// navigated after the current callback returns, as the real browser loads it asynchronously.
//
// Settings file: "key = value" lines, '#' comments. Keys (default): platform_url
// (http://127.0.0.1:8080/), passport_url (http://127.0.0.1:8080/iam), tenant (empty),
// public_services and private_services (services JSON on one line, {"platforms":[]}), addin_id (7),
// transient_token (empty), cas_cookie (empty), language (en).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CadHost
{
    /// <summary>The callbacks a browser makes, as an adapter forwards them to one add-in's handler.</summary>
    public interface IBrowserHandler
    {
        bool BeforeBrowse(string url, bool redirect); // true cancels
        void AddressChange(string url);
        void LoadStart();
        void LoadEnd();
        bool BeforePopup(string url); // true lets the popup open
        string ResourceRedirect(string oldUrl, string newUrl);
    }

    public interface IDropHandler
    {
        void DragEnter(string text, bool onView, double x, double y, ref int cookie, ref int effect);
        void DragOver(string text, bool onView, double x, double y, int cookie, ref int effect);
        void Drop(string text, bool onView, double x, double y, int cookie, int effect);
    }

    public interface IItemHandler
    {
        bool IsListening(string id);
        void Click(string id);
        int EnableState(string id);
    }

    public class Browser
    {
        public readonly string Name;
        public string Url = "about:blank";
        public IBrowserHandler Handler;
        public readonly Dictionary<string, object> JsObjects = new Dictionary<string, object>();
        readonly Container container;
        readonly Queue<string> pending = new Queue<string>();

        public Browser(Container c, string name) { container = c; Name = name; }

        void Print(string s) { container.Print(Name + ": " + s); }

        public void Run(string script) { Print("script " + script); }

        /// <summary>An add-in sets the URL: it loads once the current callback has returned.</summary>
        public void SetUrl(string url) { Print("set url " + url); pending.Enqueue(url); }

        public void AddJsObject(string name, object o) { JsObjects[name] = o; Print("script object " + name + " registered"); }

        public void RemoveJsObject(string name) { Print(JsObjects.Remove(name) ? "script object " + name + " removed" : "no script object " + name); }

        /// <summary>Loads a URL as a page would, then the URLs set meanwhile (at most 10).</summary>
        public void Navigate(string url)
        {
            pending.Enqueue(url);
            for (int n = 0; pending.Count > 0; n++)
            {
                string next = pending.Dequeue();
                if (n == 10) { Print("stopped after 10 loads"); pending.Clear(); return; }
                if (Handler != null && Handler.BeforeBrowse(next, false)) { Print("navigation to " + next + " cancelled"); continue; }
                Url = next;
                Print("loaded " + next);
                if (Handler == null) continue;
                Handler.AddressChange(next);
                Handler.LoadStart();
                Handler.LoadEnd();
            }
        }

        /// <summary>The page changes its address without a load (in-page navigation): only AddressChange.</summary>
        public void ChangeAddress(string url)
        {
            Url = url;
            Print("address " + url);
            if (Handler != null) Handler.AddressChange(url);
        }

        /// <summary>The page opens a popup; the handler may keep it from opening.</summary>
        public void Popup(string url)
        {
            bool open = Handler == null || Handler.BeforePopup(url);
            Print(open ? "popup window opened at " + url : "popup " + url + " not opened");
        }

        public void Redirect(string oldUrl, string newUrl)
        {
            string url = Handler == null ? newUrl : Handler.ResourceRedirect(oldUrl, newUrl);
            Print("redirected " + oldUrl + " to " + url);
        }

        /// <summary>Loads the URLs an add-in set outside a page load (the host calls it after each command).</summary>
        public void Settle() { if (pending.Count > 0) Navigate(pending.Dequeue()); }
    }

    public class Container
    {
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>
        {
            { "platform_url", "http://127.0.0.1:8080/" }, { "passport_url", "http://127.0.0.1:8080/iam" }, { "tenant", "" },
            { "public_services", "{\"platforms\":[]}" }, { "private_services", "{\"platforms\":[]}" }, { "addin_id", "7" },
            { "transient_token", "" }, { "cas_cookie", "" }, { "language", "en" },
        };
        public readonly Browser Panel, Mini;
        public readonly List<IDropHandler> DropHandlers = new List<IDropHandler>();
        public readonly List<IItemHandler> ItemHandlers = new List<IItemHandler>();
        public Action<string> Print = s => { };
        int lastItemId;

        public Container()
        {
            Panel = new Browser(this, "panel");
            Mini = new Browser(this, "mini");
        }

        public void ReadSettings(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || eq < 0) continue;
                Settings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public string RequestItemId()
        {
            string id = (++lastItemId).ToString();
            Print("container: item callback id " + id);
            return id;
        }

        public void OpenExternal(string url) { Print("container: opened externally " + url); }

        public void SetMiniHeight(int height) { Print("container: mini panel height " + height); }
    }
}
