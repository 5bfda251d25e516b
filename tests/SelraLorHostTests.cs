/*
 * Each test writes settings naming two tenants plus several documents, and starts the host with
 * HOME inside the test folder and the page parameters in its environment. Start types "connect
 * make" at once. Run feeds the commands and returns only what followed the connect, and Session
 * first loads the first tenant's print page. Tests that upload pass a WebServer as http_proxy, so
 * tickets, drive files and its request log can be checked afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Tests.Support;
using Xunit;

// The print add-in's jobs as the stand-in CAD host (stubs/CadHost) joins its classes: each test
// feeds the host commands ("connect make", page loads, the page's calls into sw3DPrintConnector,
// document edits) and reads what the add-in did (scripts, URLs, dialogs, native calls, uploads).
public class SelraLorHostTests : IDisposable
{
    /// <summary>
    /// R1's mppresentation service sits on Print1 and R2's on Print2, so each print origin names
    /// its tenant.
    /// </summary>
    const string Print1 = "http://r1-eu1-3dprint.platform.test", Print2 = "http://r2-eu1-3dprint.platform.test";
    /// <summary>
    /// Params reaches the add-in as SWMP_MAKE_PAGE_PARAMS. The expected landing URLs are a print
    /// origin plus Params.
    /// </summary>
    const string Params = "/welcome?source=solidworks&utm_medium=NATIVE_APP";
    /// <summary>
    /// Both commands end in a newline, so tests join them freely. The upload asks for STEP and STL
    /// documents.
    /// </summary>
    const string Request = "call sw3DPrintConnector ImmersiveRequestPart\n";
    const string Upload = "call sw3DPrintConnector ImmersiveRequestDriveDocuments '{\"supportedFormats\":[\"STEP\",\"STL\"]}'\n";
    readonly string dir = Path.Combine(Path.GetTempPath(), "makehost" + Guid.NewGuid().ToString("N"));

    public SelraLorHostTests()
    {
        Directory.CreateDirectory(Path.Combine(dir, "home", "Downloads"));
        // R1 (the container's tenant) has no drive; R2 has one.
        File.WriteAllText(Path.Combine(dir, "settings.txt"), "passport_url = http://r1-eu1.iam.platform.test\ntenant = R1\ncas_cookie = CASTGC=TGT-standin\n"
            + "public_services = {\"platforms\":[{\"id\":\"R1\",\"services\":[{\"id\":\"mppresentation\",\"url\":\"" + Print1 + "/api\"},{\"id\":\"3dpassport\",\"url\":\"http://r1-eu1.iam.platform.test\"}]},"
            + "{\"id\":\"R2\",\"services\":[{\"id\":\"3DDrive\",\"url\":\"http://r2-eu1-drive.platform.test/enovia\"},{\"id\":\"mppresentation\",\"url\":\"" + Print2 + "/api\"}]}]}\n");
        // Values are in metres. Reported in mm, the volume 1.005e-6 becomes 1004.9999999999999
        // (floating-point), the area becomes 603 and the box becomes 8,8,20.
        File.WriteAllText(Path.Combine(dir, "bolt.sldprt"), "material Steel\nconfiguration M8x20\nconfiguration M8x30\nbody Shank volume=1.005e-6 area=6.03e-4 box=-0.004,-0.004,0,0.004,0.004,0.02\n");
        // An inch part with a mesh body only. Its values are still in metres, so it reports volume
        // 2000, surface 1000 and box 10,20,30, and the mesh body passes the body check.
        File.WriteAllText(Path.Combine(dir, "mesh.sldprt"), "unit in\nbody Scan volume=2e-6 area=1e-3 box=0,0,0,0.01,0.02,0.03 mesh=1\n");
        // No body at all, so a request gives the "no solid or mesh body" dialog.
        File.WriteAllText(Path.Combine(dir, "empty.sldprt"), "unit mm\n");
        // The host names these components bolt-1 (M8x20), bolt-2 (M8x30) and then the mesh part.
        File.WriteAllText(Path.Combine(dir, "frame.sldasm"), "component bolt.sldprt config=M8x20\ncomponent bolt.sldprt config=M8x30 at=0.05,0,0\ncomponent mesh.sldprt\n");
        // A drawing counts as no open document for a part request.
        File.WriteAllText(Path.Combine(dir, "sheet.slddrw"), "component bolt.sldprt\n");
    }

    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>Starts a host that has connected the add-in; environment entries are NAME=value.</summary>
    ChildProgram Start(params string[] env)
    {
        // The test's own NAME=value entries come after HOME and the page parameters.
        var host = new ChildProgram("stubs/CadHost/bin/" + ChildProgram.Build + "/net48/CadHost.exe", "\"" + Path.Combine(dir, "settings.txt") + "\"",
            new[] { "HOME=" + Path.Combine(dir, "home"), "SWMP_MAKE_PAGE_PARAMS=" + Params }.Concat(env).ToArray());
        // The connect is written before any Feed, so every command fed later runs on a connected
        // add-in.
        host.Process.StandardInput.WriteLine("connect make");
        return host;
    }

    /// <summary>Runs a host session (DIR stands for the test's folder) and gives its output after the connect.</summary>
    string Run(string commands, params string[] env)
    {
        using (ChildProgram host = Start(env))
        {
            string o = host.Feed((commands + "\nquit\n").Replace("DIR", dir), 120);
            // Finds the "> connect make" echo, then the next "\n> " after it, and keeps from that
            // '>' on, so the text starts at the first test command.
            return o.Substring(o.IndexOf("\n> ", o.IndexOf("> connect make")) + 1);
        }
    }

    /// <summary>A session that first loads the print page (its first tenant's welcome page).</summary>
    string Session(string commands, params string[] env) { return Run("navigate " + Print1 + "/welcome?connect\n" + commands, env); }

    static int Count(string output, string text) { return Regex.Matches(output, Regex.Escape(text)).Count; }

    /// <summary>
    /// Cuts from the echo of the given command to the end. A command that was never echoed makes
    /// IndexOf return -1, and Substring then throws.
    /// </summary>
    static string After(string output, string command) { return output.Substring(output.IndexOf("> " + command)); }

    [Fact]
    public void ConnectFailsOnWpfAndTheHostStandsIn()
    {
        string o;
        // Start has already sent one connect, so the second connect in the feed gives "already
        // connected".
        using (ChildProgram host = Start())
            o = host.Feed("connect make\nnavigate " + Print1 + "/welcome?connect\ndisconnect make\nquit\n");
        Assert.Contains("make: ConnectToAddin failed: FileNotFoundException: Could not load file or assembly 'PresentationFramework", o);
        Assert.Contains("container: panel callbacks go to SWX3DECEFBrowserHandler of the print add-in", o);
        Assert.Contains("make: ConnectToAddin failed; the host stood in for it", o);
        Assert.Contains("panel: script object sw3DPrintConnector registered", o);
        Assert.Contains("make is already connected", o);
        string off = After(o, "disconnect make");
        Assert.Contains("make: DisconnectFromAddin failed: NullReferenceException", off);
        Assert.Contains("panel: script object sw3DPrintConnector removed", off);
        Assert.Contains("panel: script object swAddinContainerHelper removed", off);
        Assert.Contains("cad: COM references to the application left: 0", off);
    }

    [Fact]
    public void PanelNavigationFollowsThePrintSite()
    {
        string o = Session("address " + Print1 + "/welcome?connect\nnavigate " + Print1 + "/my-prints?source=solidworks\nnavigate " + Print1 + "/materials?source=solidworks\n"
            + "navigate " + Print1 + "/print/config/7\npopup " + Print1 + "/welcome\nnavigate mailto:help@print.test\n"
            + "navigate http://r1-eu1-space.platform.test/?addinmode=1#app:X3DDRIV_AP\nnavigate " + Print1 + "/welcome/compass-world/\nwait 4.5");
        // The welcome?connect load is cancelled and reloaded as the tenant's page with Params.
        Assert.Contains("panel: navigation to " + Print1 + "/welcome?connect cancelled\npanel: loaded " + Print1 + Params, o);
        Assert.Contains("_sw_publish('ADDIN::READY', null);", o);
        Assert.Contains("native: SWHttpService_Navigate(\"" + Print1 + Params + "\", 1000)", After(o, "address"));
        string prints = After(o, "navigate " + Print1 + "/my-prints");
        // My-prints and materials open externally without their source query, and each then sends
        // the panel back: my-prints to the Params page, materials to the welcome?connect page.
        Assert.Contains("native: SWHttpService_NavigateExternal(\"" + Print1 + "/my-prints\", 2000)\nnative: SWHttpService_Navigate(\"" + Print1 + Params + "\", 1000)", prints);
        Assert.Contains("native: SWHttpService_NavigateExternal(\"" + Print1 + "/materials\", 2000)\nnative: SWHttpService_Navigate(\"" + Print1 + "/welcome?connect\", 1000)", prints);
        Assert.DoesNotContain("print/config/7\", 2000", o);
        Assert.Contains("panel: popup " + Print1 + "/welcome not opened", o);
        Assert.Contains("container: opened externally mailto:help@print.test\npanel: set url " + Print1 + Params + "\npanel: navigation to mailto:help@print.test cancelled", o);
        // The space URL opens externally with addinmode=1 removed, and the panel then goes home.
        Assert.Contains("container: opened externally http://r1-eu1-space.platform.test/#app:X3DDRIV_AP\nnative: SWHttpService_GoToHomeUrl()", o);
        Assert.Contains("_sw_subscribe('ADDIN::REQUEST_PART', function() { sw3DPrintConnector.ImmersiveRequestPart(); });", o);
        // The wall of apps is no print page: no page events, no navigation.
        string wall = After(o, "navigate " + Print1 + "/welcome/compass-world/");
        // Only the part before the wait is checked for page events; the tab clicks come after it.
        Assert.DoesNotContain("swRegisterInterval", wall.Substring(0, wall.IndexOf("> wait")));
        Assert.DoesNotContain("SWHttpService_Navigate", wall);
        // The three tab clicks come once, 3 seconds after the last load.
        foreach (string tab in new[] { "swWorldClickInterval", "swBusinessModelClickInterval", "swTradingClickInterval" })
            Assert.Equal(1, Count(After(o, "wait"), "script (function(){var " + tab));
        Assert.DoesNotContain("ClickInterval", o.Substring(0, o.IndexOf("> wait")));
    }

    [Fact]
    public void RequestPartAddsPartsAndComponentsWithItsMessages()
    {
        // A request on no document or on the drawing gives the no-document dialog, and a repeat on
        // bolt gives the already-added one. The emptied part needs a body and a save before it is
        // added. In the assembly, a feature selection and a component selection are tried as well.
        // Each refusal publishes the cancel event, which is where the count of 7 comes from.
        string o = Session(Request + "open DIR/sheet.slddrw\n" + Request + "open DIR/bolt.sldprt\n" + Request + Request + "open DIR/empty.sldprt\n" + Request
            + "edit body Cube volume=1e-6 area=6e-4 box=0,0,0,0.01,0.01,0.01\nanswer No\n" + Request + "answer Yes\n" + Request
            + "open DIR/frame.sldasm\n" + Request + "select feature Plane1\n" + Request + "select component bolt-1 face bolt-2/Face1\n" + Request);
        Assert.Equal(2, Count(o, "dialog: No open document. Open a part, or select part components in an assembly, and try again."));
        Assert.Contains("panel: script _sw_publish('ADDIN::ADD_PARTS', JSON.parse(\"[{\\\"name\\\":\\\"bolt(M8x20)\\\",\\\"id\\\":\\\"", o);
        // The floating-point volume from 1.005e-6 m³ shows that values are scaled, not rounded.
        Assert.Contains("\\\"unit\\\":\\\"mm\\\",\\\"material\\\":\\\"Steel\\\",\\\"configuration\\\":\\\"M8x20\\\",\\\"volume\\\":1004.9999999999999,\\\"surface\\\":603,\\\"boundingbox\\\":[8,8,20]}", o);
        Assert.Contains("dialog: This part has already been added.", o);
        Assert.Contains("dialog: The part has no solid or mesh body.", o);
        Assert.Contains("dialog: Make: The document has unsaved changes. Save it now?\ndialog: clicked No\npanel: script _sw_publish('ADDIN::REQUEST_PART_CANCELED', null);", o);
        Assert.Contains("dialog: clicked Yes\ncad: empty.sldprt saved\npanel: script _sw_publish('ADDIN::ADD_PARTS'", o);
        // Answering Yes wrote the edited body to disk.
        Assert.Contains("body Cube", File.ReadAllText(Path.Combine(dir, "empty.sldprt")));
        Assert.Contains("dialog: No part component is selected.", o);
        Assert.Contains("dialog: No new part component is selected.", o);
        Assert.Equal(7, Count(o, "REQUEST_PART_CANCELED"));
        // bolt-1 repeats the listed part in M8x20 and is skipped; bolt-2 (through its face) is added once.
        string last = After(o, "select component");
        Assert.Equal(1, Count(last, "bolt(M8x30)"));
        Assert.Equal(1, Count(last, "bolt(M8x20)"));
    }

    [Fact]
    public void RemovePartDropsOnlyTheNamedEntry()
    {
        using (ChildProgram host = Start())
        {
            // Commands are written straight to the host, not through Feed, so the generated id can
            // be read from the output before the session goes on. WaitForOutput waits until the
            // mesh entry has been published.
            host.Process.StandardInput.WriteLine("navigate " + Print1 + "/welcome?connect\nopen " + dir + "/bolt.sldprt\n" + Request + "open " + dir + "/mesh.sldprt\n" + Request);
            Assert.True(host.WaitForOutput("mesh(Default)"));
            // Captures the id of the bolt(M8x20) entry from the escaped JSON in the publish
            // script.
            string id = Regex.Match(host.Output, "bolt\\(M8x20\\)\\\\\",\\\\\"id\\\\\":\\\\\"([-0-9a-f]+)").Groups[1].Value;
            // An unknown id is tried first; the list printed after it must still hold both
            // entries.
            string o = host.Feed("call sw3DPrintConnector ImmersiveRemovePart no-such-id\nglobal SerializeSelections\ncall sw3DPrintConnector ImmersiveRemovePart " + id + "\nglobal SerializeSelections\nquit\n");
            string[] lists = Regex.Matches(o, "make: SerializeSelections returned (.*)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            Assert.Contains(id, lists[0]);
            Assert.Contains("mesh(Default)", lists[0]);
            Assert.DoesNotContain(id, lists[1]);
            Assert.Contains("mesh(Default)", lists[1]);
        }
    }

    [Fact]
    public void DriveDocumentsAreUploadedThroughCas()
    {
        using (var web = new WebServer())
        {
            // After the first upload, the material edit leaves unsaved changes, and answering No
            // cancels the second upload. The global call then cancels uploads again through the
            // native side.
            string o = Session("open DIR/bolt.sldprt\n" + Request + "open DIR/mesh.sldprt\n" + Request + Upload
                + "edit material Oak\nanswer No\n" + Upload + "global ImmersiveMakeCancelUploadProducts", "http_proxy=" + web.Proxy);
            // The captures are the STEP drive id and then the STL drive id, in that order.
            Match up = Regex.Match(o, "DRIVE_DOCUMENTS_UPLOADED', JSON.parse\\(\"\\[\\{\\\\\"ext\\\\\":\\\\\"STEP\\\\\",\\\\\"driveId\\\\\":\\\\\"(\\w+)\\\\\".*\\{\\\\\"ext\\\\\":\\\\\"STL\\\\\",\\\\\"driveId\\\\\":\\\\\"(\\w+)\\\\\"");
            Assert.True(up.Success, o);
            string drive = Path.Combine(web.Folder, "drive");
            // The uploaded STEP name is the part name, an underscore and ten digits.
            Assert.Matches("^bolt_\\d{10}\\.STEP$", Path.GetFileName(Directory.GetFiles(Path.Combine(drive, up.Groups[1].Value), "*.STEP").Single()));
            // The STL begins with the text "solid mesh.sldprt".
            Assert.StartsWith("solid mesh.sldprt", File.ReadAllText(Directory.GetFiles(Path.Combine(drive, up.Groups[2].Value), "*.STL").Single()));
            // The container's tenant R1 has no drive and refuses; R2 takes the documents.
            Assert.Contains("\"tenant\":\"R2\"", File.ReadAllText(Path.Combine(drive, up.Groups[1].Value, "document.json")));
            Assert.Contains("ticket?tenant=R1", web.Log);
            // The two exported files stay in the Downloads folder under the test's HOME.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(dir, "home", "Downloads")).Length);
            Assert.Contains("dialog: clicked No\npanel: script _sw_publish('ADDIN::DRIVE_DOCUMENTS_CANCELED', null);", o);
            // The global cancel publishes through the host's script evaluation, unlike the dialog
            // cancel above it.
            Assert.Contains("native: SWHttpService_EvalJavaScript(\"_sw_publish('ADDIN::DRIVE_DOCUMENTS_CANCELED', null);\")", o);
        }
    }

    [Fact]
    public void RebuildPublishesChangesAndClosedEntriesAreReopened()
    {
        using (var web = new WebServer())
        {
            // The second rebuild follows no edit. Closing both documents before the upload forces
            // the add-in to reopen them.
            string o = Session("open DIR/bolt.sldprt\n" + Request + "edit body Shank volume=2e-6 area=6.03e-4 box=-0.004,-0.004,0,0.004,0.004,0.02\nrebuild\nrebuild\n"
                + "open DIR/frame.sldasm\nselect component bolt-2\n" + Request + "close bolt.sldprt\nclose frame.sldasm\n" + Upload, "http_proxy=" + web.Proxy);
            // Only the first rebuild changed a value, so only it publishes an update.
            Assert.Equal(1, Count(o, "UPDATE_PART"));
            Assert.Contains("cad: rebuilt bolt.sldprt\npanel: script _sw_publish('ADDIN::UPDATE_PART', JSON.parse(\"{\\\"name\\\":\\\"bolt(M8x20)\\\"", o);
            Assert.Contains("\\\"volume\\\":2000,", After(o, "rebuild"));
            string up = After(o, "call sw3DPrintConnector ImmersiveRequestDriveDocuments");
            Assert.Contains("cad: open " + dir + "/bolt.sldprt silently", up);
            Assert.Contains("cad: open " + dir + "/frame.sldasm silently", up);
            // The reopened bolt is switched to M8x30 so that the assembly entry is exported in its
            // own configuration.
            Assert.Contains("cad: bolt.sldprt shows configuration M8x30", up);
            // Both bolt entries, M8x20 and M8x30, are uploaded as STEP.
            Assert.Equal(2, Count(up, "\\\"ext\\\":\\\"STEP\\\",\\\"driveId\\\""));
        }
    }

    [Fact]
    public void PartDataIsInMillimetresAndComparedWithoutMaterial()
    {
        // The mesh box change and then its area change each count as an update. The bolt's
        // material change with a rebuild does not.
        string o = Session("open DIR/mesh.sldprt\n" + Request + "edit body Scan volume=2e-6 area=1e-3 box=0,0,0,0.01,0.02,0.04 mesh=1\nrebuild\n"
            + "edit body Scan volume=2e-6 area=2e-3 box=0,0,0,0.01,0.02,0.04 mesh=1\nrebuild\nopen DIR/bolt.sldprt\n" + Request + "edit material Oak\nrebuild\n"
            + "open DIR/frame.sldasm\nselect component bolt-1 component bolt-2\n" + Request);
        // An inch part is reported in mm: m³ x 1e9, m² x 1e6, box extents x 1000; its configuration is in its name.
        Assert.Contains("\\\"name\\\":\\\"mesh(Default)\\\",\\\"id\\\":", o);
        Assert.Contains("\\\"unit\\\":\\\"mm\\\",\\\"material\\\":\\\"\\\",\\\"configuration\\\":\\\"Default\\\",\\\"volume\\\":2000,\\\"surface\\\":1000,\\\"boundingbox\\\":[10,20,30]", o);
        // A changed box or area is an update; a changed material alone is not.
        Assert.Equal(2, Count(o, "UPDATE_PART"));
        Assert.Contains("\\\"boundingbox\\\":[10,20,40]", After(o, "edit body Scan volume=2e-6 area=1e-3"));
        Assert.Contains("\\\"surface\\\":2000,", After(o, "edit body Scan volume=2e-6 area=2e-3"));
        // Everything after opening bolt, including the material rebuild, holds no update.
        Assert.DoesNotContain("UPDATE_PART", After(o, "open " + dir + "/bolt.sldprt"));
        // One file in two configurations gives two entries; bolt-1 repeats the listed part.
        string asm = After(o, "select component");
        Assert.Equal(1, Count(asm, "bolt(M8x20)"));
        Assert.Equal(1, Count(asm, "bolt(M8x30)"));
    }

    [Fact]
    public void MakeUrlsMatchTheTenantsOfTheServices()
    {
        // Run, not Session, so no print page has loaded and no tenant is matched when the first
        // popup comes.
        string o = Run("popup https://make.3dexperience.3ds.com/welcome\npopup " + Print2 + "/welcome\nnavigate " + Print2 + "/shop\n"
            + "popup http://r3-eu1-3dprint.platform.test/welcome\npopup " + Print2 + "/welcome/compass-world/");
        // Nothing matched yet: the first tenant's print URL; then the second tenant's.
        Assert.Contains("panel: set url " + Print1 + Params + "\npanel: popup https://make.3dexperience.3ds.com/welcome not opened", o);
        Assert.Contains("panel: set url " + Print2 + Params + "\npanel: popup " + Print2 + "/welcome not opened", o);
        Assert.Contains("panel: loaded " + Print2 + "/shop", o);
        Assert.Contains("native: SWHttpService_NavigateExternal(\"" + Print2 + "/shop\", 2000)\nnative: SWHttpService_Navigate(\"" + Print2 + Params + "\", 1000)", o);
        Assert.Contains("panel: popup window opened at http://r3-eu1-3dprint.platform.test/welcome", o);
        Assert.Contains("panel: popup window opened at " + Print2 + "/welcome/compass-world/", o);
        // A matched tenant holds through later notifications (the page's upload asks for its ticket): the second
        // tenant through a popup elsewhere; the production tenant, known to no service, through its page's loads.
        string upload = "\nopen DIR/bolt.sldprt\ndialog click OK\ncall sw3DPrintConnector uploadProduct";
        using (var web = new WebServer())
        {
            // Print2 is matched first; the popup to an unrelated host must not switch the ticket
            // to R1.
            Run("navigate " + Print2 + "/welcome?connect\npopup http://help.platform.test/faq" + upload, "http_proxy=" + web.Proxy);
            Assert.Contains("ticket?tenant=R2", web.Log);
            Assert.DoesNotContain("ticket?tenant=R1", web.Log);
            // A host known to no service still becomes the panel URL, and its ticket carries the
            // tenant text asserted below.
            string production = Run("popup https://tenant-eu1-3dprint.platform.example/welcome" + upload, "http_proxy=" + web.Proxy);
            Assert.Contains("panel: set url https://tenant-eu1-3dprint.platform.example" + Params + "\n", production);
            Assert.Contains("ticket?tenant=TENANT_ID_PLACEHOLDER", web.Log);
        }
        // A test URL setting overrides every tenant.
        string test = Run("popup http://print.test.example/welcome\npopup " + Print2 + "/welcome", "SW3DEXPERIENCEAddin_MakeTestUrl=http://print.test.example");
        Assert.Contains("panel: popup http://print.test.example/welcome not opened", test);
        Assert.Equal(2, Count(test, "panel: set url http://print.test.example" + Params));
        // Services without platforms match no URL: the popup opens.
        Assert.Contains("panel: popup window opened at " + Print2 + "/welcome", Run("set private_services {}\npopup " + Print2 + "/welcome"));
    }

    [Fact]
    public void TenantCasCookieIsTheValueAfterItsName()
    {
        // The same ticket text is given to the server and to the cookie setting below.
        using (var web = new WebServer("--tgt TGT-a=1"))
        {
            // An empty set clears the cookie from the settings file, so only the SWMP_COOKIES
            // entry can supply it.
            string commands = "set cas_cookie\nopen DIR/bolt.sldprt\n" + Request + Upload;
            // The cookie value holds its own '=' ("TGT-a=1"). Everything after the first
            // "CASTGC_r1=" is kept, so the upload succeeds.
            string o = Session(commands, "http_proxy=" + web.Proxy, "SWMP_COOKIES=r1-eu1.iam.platform.test CASTGC_r1=TGT-a=1");
            Assert.Contains("DRIVE_DOCUMENTS_UPLOADED', JSON.parse(\"[{\\\"ext\\\":\\\"STEP\\\",\\\"driveId\\\"", o);
            // A cookie of another passport host is not the tenant's: no cookie, no upload.
            o = Session(commands, "http_proxy=" + web.Proxy, "SWMP_COOKIES=r2-eu1.iam.platform.test CASTGC_r1=TGT-a=1");
            // With the cookie filed under another passport host, the upload still publishes, but
            // with an empty list.
            Assert.Contains("DRIVE_DOCUMENTS_UPLOADED', JSON.parse(\"[]\"));", o);
        }
    }
}
