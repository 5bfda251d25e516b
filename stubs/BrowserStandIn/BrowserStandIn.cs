// Stand-in for the updater's embedded browser COM server (the swcefcomwrapper types) and the
// launcher that registers it. The real server draws a web browser in the updater's window; this one
// keeps the URL, prints every script it is asked to run, and on StartBrowser tells the registered
// handler of the address change and the load end, as a page that loaded would. It implements the
// updater's own interface types (compiled against LorviNix.exe), registers itself for the CLSID the
// updater creates through the stand-in COM runtime (libole32.so), then runs LorviNix.exe with the same
// arguments. Its cookie manager keeps and prints the cookies it is given. Settings (environment):
// BROWSER_POPUP names a URL for which the browser raises BeforePopupNotify once after the first
// load, as a page's popup would; BROWSER_ADDRESS is the address a load ends at (as after a
// redirect) instead of the URL it was given.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.swcefcomwrapper;

namespace BrowserStandIn
{
    public static class Launcher
    {
        [DllImport("ole32.dll")]
        static extern int CoRegisterClassObject(ref Guid clsid, IntPtr unknown, uint context, uint flags, out uint cookie);

        public static int Main(string[] args)
        {
            Guid clsid = new Guid("3DB0ECFC-7271-457C-9C7B-5B6D48A73A2B");
            uint cookie;
            int hr = CoRegisterClassObject(ref clsid, Marshal.GetIUnknownForObject(new Application()), 4, 1, out cookie);
            if (hr != 0) throw new COMException("CoRegisterClassObject", hr);
            return AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LorviNix.exe"), args);
        }

        internal static void Print(string line)
        {
            Console.WriteLine("browser: " + line);
            Console.Out.Flush();
        }
    }

    [ComVisible(true)]
    public class Application : SWCEFComApplication
    {
        public SWCEFComToken GetToken(string AppName, string Key) { return new Token(); }

        public SWCEFComSettings GetSwCEFComSettings(SWCEFComToken Token) { return new Settings(); }

        public SWCEFComCookieManager GetSwCEFComCookieManager(SWCEFComToken Token) { return new CookieManager(); }

        public void InitCef(SWCEFComToken Token, SWCEFComSettings Settings)
        {
            Launcher.Print("init locale=" + Settings.Locale + " debugport=" + Settings.RemoteDebuggingPort + " cache=" + Settings.CachePath);
        }

        public SWCEFComBrowser GetSwCEFBrowser(SWCEFComToken Token, int BrowserId) { return new Browser(); }

        public void RegisterSwCEFBrowserCallback(SWCEFComToken Token, int BrowserId, SWCEFComBrowser Browser, ISWCEFComBrowserHandler Handler)
        {
            ((Browser)Browser).Handler = Handler;
        }

        public void UnRegisterSwCEFBrowserCallback2(SWCEFComToken Token, int BrowserId, SWCEFComBrowser Browser, IntPtr OwnerWnd)
        {
            ((Browser)Browser).Handler = null;
            Launcher.Print("callback unregistered");
        }

        public void ExitCef(SWCEFComToken Token) { Launcher.Print("exit"); }
    }

    [ComVisible(true)]
    public class Token : SWCEFComToken
    {
    }

    [ComVisible(true)]
    public class Settings : SWCEFComSettings
    {
        public bool MultiThreadedMessageLoop { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public string Locale { get; set; }
        public bool PersistSessionCookies { get; set; }
        public string CachePath { get; set; }
    }

    [ComVisible(true)]
    public class Browser : SWCEFComBrowser
    {
        internal ISWCEFComBrowserHandler Handler;

        public string URL { get; set; }

        public void StartBrowser(long ParentWnd)
        {
            Launcher.Print("open " + URL);
            if (Handler == null) return;
            Handler.AddressChangeNotify(Environment.GetEnvironmentVariable("BROWSER_ADDRESS") ?? URL);
            Handler.LoadEndNotify(200);
            string popup = Environment.GetEnvironmentVariable("BROWSER_POPUP");
            if (popup == null) return;
            Environment.SetEnvironmentVariable("BROWSER_POPUP", null);
            bool allow = true;
            bool result = Handler.BeforePopupNotify(popup, ref allow);
            Launcher.Print("popup " + popup + " allowed=" + allow + " returned=" + result);
        }

        public void ResizeBrowser(int Width, int Height) { }

        public void ExecuteJS(string Script) { Launcher.Print("script " + Script); }
    }

    [ComVisible(true)]
    public class CookieManager : SWCEFComCookieManager
    {
        public readonly System.Collections.Generic.List<string> Cookies = new System.Collections.Generic.List<string>();

        public void SetUrlCookies(string URL, string[] Cookies)
        {
            foreach (string cookie in Cookies)
            {
                this.Cookies.Add(URL + " " + cookie);
                Launcher.Print("cookie " + URL + " " + cookie);
            }
        }
    }
}
