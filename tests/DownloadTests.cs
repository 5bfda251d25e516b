using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using SWX3DPartSupply;
using Tests.Support;
using Xunit;

/// <summary>
/// The web stand-in for the download and passport tests, reached in-process as the default proxy.
/// dl.test wants the cookie sess=abc; rd.test answers through two cookie-setting redirects.
/// </summary>
public sealed class WebFixture : IDisposable
{
    /// <summary>
    /// One server serves the whole collection, so its log keeps growing across tests; assertions on
    /// Web.Log therefore use Contains and never equality.
    /// </summary>
    public readonly WebServer Web = new WebServer("--require-cookie dl.test:sess=abc --redirect rd.test:2 --version 2026x.1 --platforms OnPremise,R1 --entitlements ENT1");

    public WebFixture()
    {
        WebRequest.DefaultWebProxy = new WebProxy(Web.Proxy);
        // Mono keeps a connection busy while a response is unclosed (SWXHTTPService leaves the
        // response of an error status, carried by its WebException, unclosed).
        ServicePointManager.DefaultConnectionLimit = 100;
        // Each entry's content is its own name, so a test can tell which entry became the main
        // file by reading it back.
        Zip("dl.test/bracket.zip", "pkg/sub/bracket.sldprt", "pkg/readme.txt");
        Zip("dl.test/bolt.zip", "bolt.step");
        Zip("dl.test/a.zip", "a.stp");
        Zip("dl.test/asm.zip", "parts/wheel.sldprt", "parts/axle.sldprt", "cart.SLDASM");
        Zip("dl.test/cat.zip", "c/gear.CATPart", "c/box.CATProduct");
        Zip("rd.test/bolt.zip", "bolt.sldprt");
        // Plain text under a .zip name, which the extraction cannot open.
        File.WriteAllText(Path.Combine(Web.Files, "dl.test", "notzip.zip"), "plain text");
    }

    void Zip(string name, params string[] entries)
    {
        string path = Path.Combine(Web.Files, name);
        // Names carry the host as their first folder ("dl.test/..."), which must exist before the
        // zip is created.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            foreach (string e in entries)
                using (var w = new StreamWriter(zip.CreateEntry(e).Open())) w.Write(e);
    }

    public void Dispose()
    {
        WebRequest.DefaultWebProxy = null;
        Web.Dispose();
    }
}

/// <summary>
/// Every class marked [Collection("web")] shares the single WebFixture, and xUnit runs the tests of
/// one collection one after another.
/// </summary>
[CollectionDefinition("web")]
public class WebCollection : ICollectionFixture<WebFixture> { }

// DownloadManager against the web stand-in: download, extraction, hand-over, error infos, cancel.
// Run with MONO_IOMAP=all (the code joins paths with '\').
[Collection("web")]
public class DownloadTests : IDisposable
{
    /// <summary>
    /// A fresh, uniquely named folder per test instance, deleted recursively in Dispose, so name
    /// suffixes like "(1)" only count this test's own downloads.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dl" + Guid.NewGuid().ToString("N"))).FullName;
    readonly WebServer web;

    public DownloadTests(WebFixture fixture) { web = fixture.Web; }

    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>
    /// name is the package's zip name and attributeName becomes the main file's name (BR-100 gives
    /// BR-100.sldprt); configName is fixed so results can be checked against "Default/Rev2".
    /// </summary>
    static string Json(string url, string name = "x.zip", string attributeName = "MAIN") =>
        "{\"downloadUrl\":\"" + url + "\",\"fileName\":\"" + name + "\",\"configName\":\"Default/Rev2\",\"attributes\":{\"fileName\":\"" + attributeName + "\",\"partNumber\":\"PN-1\"}}";

    DownloadManager Manager(string json, string folder = null)
    {
        CommandMode mode = CommandMode.eInsert;
        // The index 42 set here comes back in the event as the string "42".
        return new DownloadManager(json, "http://passport.test/iam", folder ?? dir, ref mode) { iIndexNo = 42 };
    }

    /// <summary>Starts the download and gives every DownloadDone it raises (waits for the first).</summary>
    static DownloadDoneEventArgs[] Run(DownloadManager m, string cookies = "sess=abc", bool cancel = false)
    {
        // A concurrent queue, since DownloadDone may be raised on another thread than the test's.
        var done = new System.Collections.Concurrent.ConcurrentQueue<DownloadDoneEventArgs>();
        m.DownloadDone += (s, e) => done.Enqueue(e);
        m.startDownload(cookies);
        if (cancel) m.cancelDownload();
        // Waits at most 300 × 50 ms = 15 s for the first event, then 200 ms more, so that a second
        // DownloadDone is also caught and fails the callers' Single().
        for (int i = 0; i < 300 && done.IsEmpty; i++) Thread.Sleep(50);
        Thread.Sleep(200);
        return done.ToArray();
    }

    /// <summary>
    /// Turns the manager's '\' paths relative to dir: dir + "\bracket_part\BR-100.sldprt" gives
    /// "bracket_part/BR-100.sldprt".
    /// </summary>
    string Rel(string path) => path.Replace('\\', '/').Substring(dir.Length + 1);

    [Fact]
    public void DownloadExtractsTheZipAndNamesTheMainFileAfterTheAttribute()
    {
        var m = Manager(Json("http://dl.test/bracket.zip", "bracket.zip", "BR-100"));
        DownloadDoneEventArgs e = Run(m).Single();
        Assert.Equal(DownloadStatus.eSuccess, e.DownloadStatus);
        Assert.Equal(DownloadErrorInfo.eNoErrorInformation, e.ErrorInfo);
        // Folder "bracket_part" comes from the entry "bracket.sldprt" with its last seven
        // characters cut; the main file keeps its extension but takes the attribute's name.
        Assert.Equal("bracket_part/BR-100.sldprt", Rel(e.DownloadFile));
        Assert.Equal("pkg/sub/bracket.sldprt", File.ReadAllText(e.DownloadFile));
        Assert.True(File.Exists(Path.Combine(dir, "bracket_part", "readme.txt")));
        // Extraction flattens subfolders (pkg/readme.txt lands in bracket_part), and the
        // downloaded zip is removed, leaving only the folder.
        Assert.Equal(new[] { "bracket_part" }, Directory.GetFileSystemEntries(dir).Select(Rel));
        Assert.Equal(("42", CommandMode.eInsert, "Default/Rev2"), (e.IndexNo, e.Operation, e.configName));
    }

    [Fact]
    public void FolderIsTheFirstEntryLessSevenCharactersUnlessAnAssemblyIsPresent()
    {
        // "bolt.step" (9 characters) less seven gives "bo"; "a.stp" (5 characters) is kept whole.
        Assert.Equal("bo_part/B.step", Rel(Run(Manager(Json("http://dl.test/bolt.zip", "bolt.zip", "B"))).Single().DownloadFile));
        Assert.Equal("a.stp_part/A.stp", Rel(Run(Manager(Json("http://dl.test/a.zip", "a.zip", "A"))).Single().DownloadFile));
        DownloadDoneEventArgs e = Run(Manager(Json("http://dl.test/asm.zip", "asm.zip", "CART-9"))).Single();
        // With an assembly in the package, the folder is "cart_assembly", the assembly is the main
        // file, and the parts are extracted beside it.
        Assert.Equal("cart_assembly/CART-9.SLDASM", Rel(e.DownloadFile));
        Assert.True(File.Exists(Path.Combine(dir, "cart_assembly", "wheel.sldprt")));
        Assert.True(File.Exists(Path.Combine(dir, "cart_assembly", "axle.sldprt")));
        // a second download of the same package gets the next free folder name
        Assert.Equal("bo_part(1)/B.step", Rel(Run(Manager(Json("http://dl.test/bolt.zip", "bolt.zip", "B"))).Single().DownloadFile));
        // two downloads of it started together each get their own zip file
        var (first, second) = (Manager(Json("http://dl.test/bolt.zip", "bolt.zip", "B")), Manager(Json("http://dl.test/bolt.zip", "bolt.zip", "B")));
        // DownloadFile is already set by the constructor: the second manager finds "bolt.zip"
        // reserved and gets "bolt.zip(1)".
        Assert.Equal(("bolt.zip", "bolt.zip(1)"), (Rel(first.DownloadFile), Rel(second.DownloadFile)));
        // The folder counter continues from bo_part(1), created earlier in this same test.
        Assert.Equal(("bo_part(2)/B.step", "bo_part(3)/B.step"), (Rel(Run(first).Single().DownloadFile), Rel(Run(second).Single().DownloadFile)));
    }

    [Fact]
    public void CatiaFilesAreHandedOverAndReportedOnceWithTheProduct()
    {
        DownloadDoneEventArgs e = Run(Manager(Json("http://dl.test/cat.zip", "cat.zip", "GEARBOX"))).Single();
        Assert.Equal(DownloadStatus.eSuccess, e.DownloadStatus);
        // The CATProduct is the one reported file, while the CATPart in the same folder is renamed
        // after the attribute.
        Assert.Equal("gear._part/box.CATProduct", Rel(e.DownloadFile));
        Assert.True(File.Exists(Path.Combine(dir, "gear._part", "GEARBOX.CATPart")));
    }

    [Fact]
    public void ErrorsAreReportedWithTheInfoMonoGives()
    {
        // Mono's texts ("Error: ConnectFailure", "Error: NameResolutionFailure") are not the English
        // ones matched, so an unreachable server is a server error here.
        foreach (var (json, cookies) in new[] {
            (Json("http://dl.test/missing.zip"), "sess=abc"),
            (Json("http://dl.test/bolt.zip"), "sess=wrong"),
            (Json("http://127.0.0.1:1/bolt.zip"), "sess=abc") })
        {
            DownloadDoneEventArgs e = Run(Manager(json), cookies).Single();
            // A missing file, a wrong cookie and a closed port all come out as eServerError.
            Assert.Equal((DownloadStatus.eError, DownloadErrorInfo.eServerError), (e.DownloadStatus, e.ErrorInfo));
        }
        var m = Manager(Json("http://dl.test/bolt.zip"));
        // Calls the completion callback directly with the English message, the only way to reach
        // eServerUnreachable here.
        m.downLoadDoneCallBack(null, new AsyncCompletedEventArgs(new WebException("Unable to connect to the remote server"), false, null));
        Assert.Equal(DownloadErrorInfo.eServerUnreachable, m.mDownloadErrorInfo);

        DownloadDoneEventArgs notZip = Run(Manager(Json("http://dl.test/notzip.zip", "notzip.zip"))).Single();
        Assert.Equal((DownloadStatus.eError, DownloadErrorInfo.eUnableToCreateOutFile), (notZip.DownloadStatus, notZip.ErrorInfo));
        // A failed extraction leaves no zip file behind.
        Assert.False(File.Exists(Path.Combine(dir, "notzip.zip")));

        // A download folder that does not exist is already reported by the constructor, before
        // anything is downloaded.
        Assert.Equal(DownloadErrorInfo.eUnableToCreateOutFile, Manager(Json("http://dl.test/bolt.zip"), Path.Combine(dir, "missing")).mDownloadErrorInfo);
        string gone = Directory.CreateDirectory(Path.Combine(dir, "gone")).FullName;
        var unwritable = Manager(Json("http://dl.test/bolt.zip"), gone);
        // The folder exists when the manager is made, so construction succeeds; the write then
        // fails during the download.
        Directory.Delete(gone, true); // with the zip file the manager made there
        Assert.Equal(DownloadErrorInfo.eServerError, Run(unwritable).Single().ErrorInfo);
    }

    [Fact]
    public void CancelReportsACancelledDownload()
    {
        // A server that takes the request and never answers, so the cancel always comes first.
        var silent = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            string url = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/bracket.zip";
            DownloadDoneEventArgs e = Run(Manager(Json(url)), cancel: true).Single();
            Assert.Equal(DownloadStatus.eCancelled, e.DownloadStatus);
        }
        finally
        {
            silent.Stop();
        }
    }

    [Fact]
    public void CookiesOfStartDownloadAndOfRedirectsAreSentOn()
    {
        // startDownload sends its text as the Cookie header, and keeps the plain name=value pairs
        // for the manual redirection, which adds the cookie each redirect sets (its expiry date's
        // comma is no cookie boundary).
        var m = Manager(Json("http://rd.test/bolt.zip"));
        // Malformed pairs on purpose: per the log, "tok=a=b" and "y=" are still sent as the Cookie
        // header, and "=x" has no name.
        Run(m, "sess=abc;tok=a=b;=x;y=");
        // Called directly to check the redirection path; "PK" is how a zip file starts.
        string body = m.webRequestManualRedirection("http://rd.test/bolt.zip");
        Assert.StartsWith("PK", body);
        string log = web.Log;
        Assert.Contains("GET rd.test/bolt.zip cookies=sess,tok,y ->", log);
        // The redirected requests keep only the plain pair sess from the start text, and each
        // hop's cookie is added as the log shows, with hop1 and hop2 each appearing twice by the
        // final 200.
        Assert.Contains("GET rd.test/bolt.zip cookies=sess,hop1,hop1 -> 302", log);
        Assert.Contains("GET rd.test/bolt.zip cookies=sess,hop1,hop2,hop1,hop2 -> 200", log);
    }
}

// The download window's calls as the stand-in CAD host's native side makes them (stubs/CadHost,
// DownloadCommands.cs), with its own HOME (Mono's registry) and the stand-in explorer.exe on PATH.
public class DownloadHostTests : IDisposable
{
    /// <summary>
    /// A private HOME, so Mono's registry (values.xml below) is written here instead of the user's.
    /// </summary>
    readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dlhost" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() { Directory.Delete(home, true); }

    string Session(string commands)
    {
        using (var host = new ChildProgram("stubs/CadHost/bin/" + ChildProgram.Build + "/net48/CadHost.exe", "", "HOME=" + home,
            "PATH=" + Path.Combine(ChildProgram.Root, "stubs/windows") + ":" + Environment.GetEnvironmentVariable("PATH")))
            return host.Feed(commands.Replace("HOME", home) + "\nquit\n");
    }

    [Fact]
    public void CatalogRequestStopsAtTheFolderAccessCheckAndTheSampleInsertIsReported()
    {
        // The first request comes before any download folder is chosen and the second after one;
        // testinsert then reports the sample insert.
        string o = Session("download open http://passport.test/iam {\"downloadUrl\":\"http://dl.test/a.zip\",\"fileName\":\"a.zip\",\"attributes\":{\"fileName\":\"A\"}}\n"
            + "downloadfolder HOME\ndownload open http://passport.test/iam {\"downloadUrl\":\"http://dl.test/a.zip\",\"fileName\":\"a.zip\",\"attributes\":{\"fileName\":\"A\"}}\ntestinsert");
        Assert.Contains("dialog: Download folder: Choose a download folder", o);
        Assert.Contains("error: PlatformNotSupportedException", o);
        Assert.Contains("native: SWPartSupplyDownloadManager_EvalJavaScript(\"updateDwnldBlock('123','Done','C:/Users/sampleuser/Downloads/d-5-12-8-11_part/d-5-12-8-11.SLDPRT','d-5-12-8-11.SLDPRT','part','');\\n\")", o);
        Assert.Contains("download: C:\\Users\\sampleuser\\Downloads\\d-5-12-8-11_part\\d-5-12-8-11.SLDPRT mode eInsert index 123 configuration", o);
    }

    [Fact]
    public void DownloadListCallsClearShowAndChooseTheFolder()
    {
        File.WriteAllText(Path.Combine(home, "a.sldprt"), "");
        string o = Session("downloadfolder\ndownloadfolder HOME\ncanceldownload 5\ncleardownloads\nshowinfolder HOME/none.sldprt\nshowinfolder HOME/a.sldprt\nchoosefolder\ndownloadfolder\ndownloadfolder /\nchoosefolder");
        Assert.Contains("download folder: (none)", o);
        // The folder chosen with "downloadfolder HOME" is read back once right after being set and
        // again later, after choosefolder.
        Assert.Equal(2, o.Split('\n').Count(l => l.StartsWith("download folder: " + home)));
        Assert.True(File.Exists(Path.Combine(home, ".mono/registry/CurrentUser/software/solidworks/partsupply/values.xml")));
        Assert.Contains("> cleardownloads\nnative: SWPartSupplyDownloadManager_HideWindow()\n> showinfolder", o);
        // Only the existing file opens explorer; none.sldprt does not.
        Assert.Single(o.Split('\n'), l => l.StartsWith("explorer.exe "));
        // The path is handed to explorer with '\' separators.
        Assert.Contains("explorer.exe /select, " + (home + "/a.sldprt").Replace('/', '\\'), o);
        // also when the stored folder is a root, which has no parent
        Assert.Equal(2, o.Split('\n').Count(l => l == "dialog: Browse For Folder: Cancel | OK | Make New Folder |  | Please choose a download location"));
    }
}
