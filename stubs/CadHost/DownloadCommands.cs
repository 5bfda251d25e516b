// Stand-in CAD host: the calls the CAD application's native side makes on the catalog add-in's
// download classes. It owns the download window, so it creates the add-in's PartSupplyEventHandler
// control (getApp answers the host's application) and prints each Downloaded event ("download:");
// it hands on the catalog's open/insert/replace/download requests, the download list's cancel,
// clear, show-in-folder and choose-folder calls, and calls SWXHTTPService's passport helpers
// ("passport:"). Requests go out through http_proxy (e.g. to stubs/WebStandIn).
extern alias PS;
using System;
using System.Linq;
using System.Net;
using System.Threading;
using PS::SWX3DPartSupply;
using PS::SWXHTTPUtils;

namespace CadHost
{
    public partial class Host
    {
        PartSupplyEventHandler downloads;
        readonly SWXHTTPService passport = new SWXHTTPService();

        PartSupplyEventHandler Downloads
        {
            get
            {
                if (downloads != null) return downloads;
                if (psApp == null) psApp = new PsApp(Model, Container);
                downloads = new PartSupplyEventHandler();
                downloads.getApp = () => psApp;
                downloads.Downloaded += (s, e) => Print("download: " + e.FileName + " mode " + e.Mode + " index " + e.IndexNo + " configuration " + e.configName);
                return downloads;
            }
        }

        void RegisterDownloadCommands()
        {
            // Mono keeps a connection busy while a response is unclosed (SWXHTTPService closes none);
            // with the default limit of 2 per server the third request would wait for its timeout.
            ServicePointManager.DefaultConnectionLimit = 100;
            Add("download", "download MODE PASSURL JSON   a catalog request (MODE: download, open, insert, replace) to handlePartSupplyOperation", a =>
            {
                string[] w = a.Split(new[] { ' ' }, 3);
                var mode = (CommandMode)Enum.Parse(typeof(CommandMode), w[0] == "download" ? "eDownloadOnly" : "e" + w[0], true);
                // handlePartSupplyOperation is async void: it posts what it throws to the caller's
                // context, and Mono's Windows Forms context drops it; this one prints it.
                PartSupplyEventHandler handler = Downloads;
                SynchronizationContext previous = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(new PrintingContext { Host = this });
                try { handler.handlePartSupplyOperation(mode, w[1], w[2]); }
                finally { SynchronizationContext.SetSynchronizationContext(previous); }
            });
            Add("testinsert", "testinsert                the download window's sample insert (testInsert)", a => Downloads.testInsert());
            Add("testreplace", "testreplace               the download window's sample replace (testReplace)", a => Downloads.testReplace());
            Add("canceldownload", "canceldownload ID         the download list's cancel", a => Downloads.cancelDownload(int.Parse(a)));
            Add("cleardownloads", "cleardownloads            the download list's clear", a => Downloads.partSupplyClearDownloads());
            Add("showinfolder", "showinfolder PATH         the download list's show in folder (explorer.exe /select)", a => Downloads.openInExplorer(a));
            Add("choosefolder", "choosefolder              the download list's choose-folder call (part_supply_set_download_folder)", a => Downloads.part_supply_set_download_folder());
            Add("downloadfolder", "downloadfolder [PATH]     prints (or stores) the download folder of the registry", a =>
            {
                if (a.Length > 0) Downloads.setDownloadFolderLocation(a);
                Print("download folder: " + (Downloads.getDownloadFolderLocation() ?? "(none)"));
            });
            Add("passport", "passport CALL ARG...      calls SWXHTTPService: userid|language PASSPORT CAS, setlanguage PASSPORT CAS LANG, get|platformdata|version|entitlement URL PASSPORT CAS, proxyurl PASSPORT, proxy JSON URL, cookies PASSPORT CAS [TENANT]", a => Passport(Split(a)));
        }

        void Passport(string[] w)
        {
            string r;
            switch (w[0])
            {
                case "userid": r = passport.GetUserID(w[1], w[2]); break;
                case "language": r = passport.GetUserLanguage(w[1], w[2]); break;
                case "setlanguage": r = passport.SetPassportLanguage(w[1], w[2], w[3]); break;
                case "get": r = passport.HttpRequestGet(w[1], w[2], w[3]); break;
                case "platformdata": r = passport.GetUserPlatformData(w[1], w[2], w[3]); break;
                case "version": r = passport.GetPlatformVersion(w[1], w[2], w[3]); break;
                case "entitlement": r = passport.GetEntitlement(w[1], w[2], w[3]); break;
                case "proxyurl": r = passport.GetProxyUrl(w[1]); break;
                case "proxy":
                    passport.InitProxyCredential(w[1]);
                    var request = (HttpWebRequest)WebRequest.Create(w[2]);
                    SWXHTTPService.SetProxy(ref request);
                    var credential = request.Proxy == null ? null : request.Proxy.Credentials as NetworkCredential;
                    r = "proxy " + SWXHTTPService.hasProxy() + ", a request's proxy credentials " + (credential == null ? "none" : credential.UserName + "/" + credential.Password);
                    break;
                case "cookies":
                    var container = new CookieContainer();
                    SWXHTTPService.SetCasCookieToContainer(container, w[1], w[2], w.Length > 3 ? w[3] : "");
                    var uri = new Uri(w[1]);
                    r = string.Join("; ", container.GetCookies(uri).Cast<Cookie>().Select(c => c.Name + "=" + c.Value + " (" + c.Domain + ")"));
                    break;
                default: Print("passport: no call " + w[0]); return;
            }
            Print("passport: " + w[0] + " = " + r);
        }
    }

    /// <summary>Runs what is posted to it at once and prints what that throws.</summary>
    class PrintingContext : SynchronizationContext
    {
        public Host Host;

        public override void Post(SendOrPostCallback d, object state)
        {
            try { d(state); }
            catch (Exception e) { Host.Print("error: " + e.GetType().Name + ": " + e.Message); }
        }
    }
}
