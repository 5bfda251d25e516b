/*
 * Each test writes a settings file and two small CAD documents into its own temporary folder, then
 * runs one host process through Session. Session always opens the part, then the assembly, and
 * connects the add-in before the test's commands run, so the assembly is the active document when
 * those commands start. The host echoes each command as "> command". Tests check its whole
 * transcript by substring, by counting with Count, or by collecting regex captures in order, and
 * they cut the transcript at an echo to check only what followed that step.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Tests.Support;
using Xunit;

// The catalog add-in's jobs as the stand-in CAD host (stubs/CadHost) joins its classes: each test
// feeds the host commands and reads what the add-in did (scripts, URLs, native calls, documents).
public class SWX3DPartSupplyHostTests : IDisposable
{
    /// <summary>
    /// Platform ends in a slash, so tests append fragments and paths straight onto it. Catalog has
    /// no slash, so the settings add "/api" to it and the expected URLs add "/" or page parameters.
    /// </summary>
    const string Platform = "https://r1132100968447-eu1-space.platform.example/";
    const string Catalog = "https://r1132100968447-eu1-3dpsp.platform.example";
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh folder. The "N" format
    /// gives 32 hex digits with no hyphens.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "cadhost" + Guid.NewGuid().ToString("N"));

    public SWX3DPartSupplyHostTests()
    {
        Directory.CreateDirectory(dir);
        // The public list ties the tenant to the catalog service at Catalog + "/api". The private
        // list adds a second platform whose service id differs only in case.
        // CatalogUrlFollowsTheMatchedTenant relies on both lists: a popup to that private host is
        // sent to that host's own catalog URL.
        File.WriteAllText(Path.Combine(dir, "settings.txt"), "platform_url = " + Platform + "\npassport_url = https://r1132100968447-eu1.iam.platform.example\n"
            + "tenant = R1132100968447\npublic_services = {\"platforms\":[{\"id\":\"R1132100968447\",\"services\":[{\"id\":\"OnePartWrapper\",\"url\":\"" + Catalog + "/api\"}]}]}\n"
            + "private_services = {\"platforms\":[{\"id\":\"OnPrem1\",\"services\":[{\"id\":\"onepartwrapper\",\"url\":\"https://parts.corp.example/onepart\"}]}]}\n");
        // Two configurations let drops pick M8x30 by part number while the assembly uses M8x20.
        File.WriteAllText(Path.Combine(dir, "bolt.sldprt"), "configuration M8x20\nconfiguration M8x30\n");
        // The host names this single component bolt-1, so the next insertion is bolt-2. The view
        // scale and origin decide where a view drop lands: DragAndDrop expects point 300,250 to
        // become 0.1,0.1,0.
        File.WriteAllText(Path.Combine(dir, "frame.sldasm"), "component bolt.sldprt config=M8x20\nview scale=2000 origin=100,50\n");
    }

    /// <summary>
    /// The delete is recursive, so it also removes subfolders such as the vault folder that
    /// WidgetPayloadAndVaultDrops creates.
    /// </summary>
    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>Runs a host session (DIR stands for the test's folder) and gives its output.</summary>
    string Session(string commands)
    {
        // The settings path is quoted so a temporary path that contains spaces stays one argument.
        using (var host = new ChildProgram("stubs/CadHost/bin/" + ChildProgram.Build + "/net48/CadHost.exe", "\"" + Path.Combine(dir, "settings.txt") + "\""))
            return host.Feed(("open DIR/bolt.sldprt\nopen DIR/frame.sldasm\nconnect partsupply\n" + commands + "\nquit\n").Replace("DIR", dir));
    }

    /// <summary>
    /// Regex.Escape makes the text count literally even when it holds parentheses, dots or quotes.
    /// Matches do not overlap.
    /// </summary>
    static int Count(string output, string text) { return Regex.Matches(output, Regex.Escape(text)).Count; }

    [Fact]
    public void ConnectRegistersTheAddinAndDisconnectUndoesIt()
    {
        // Both the panel and the mini panel are loaded before the disconnect, so the disconnect
        // has scripts to run and script objects to remove in each.
        string o = Session("navigate " + Platform + "#app:ENOWSES_AP\nnavigate mini file:///tmp/partsupply/html/loadmanager.html\ndisconnect partsupply");
        Assert.Contains("cad: token for PartSupplyAddin (325D0B92-545E-42D6-AD3B-1B76407E2543, 9CD2BDE4-3F75-4672-B682-10636A32E298)", o);
        Assert.Contains("cad: token for PartSupplyAddin (6836656F-BA68-46D7-BE54-3EF4F2AC3FE1, 281EE3DF-A42D-4399-AEDC-2487244D1AF7)", o);
        Assert.Contains("container: panel callbacks go to SWX3DECEFBrowserHandler of add-in 7", o);
        Assert.Contains("container: mini callbacks go to SWX3DEMiniCEFBrowserHandler of add-in 7", o);
        Assert.Contains("container: drag-drop handler SWX3DEDragDropHandler added", o);
        Assert.Contains("container: UI-item handler SWX3DEUiItemHandler added", o);
        // Two document kinds times four selection kinds give the 8 registrations. The exact count
        // asserted below rules out any further menu item.
        foreach (string doc in new[] { "assembly", "part" })
            foreach (string sel in new[] { "component", "edge", "face", "vertex" })
            {
                Assert.Contains("cad: menu item \"Find Similar in PartSupply\" added for " + doc + " " + sel + ": OnAddinContainerItemCallback(1), OnAddinContainerEnableItemCallback(1)", o);
                Assert.Contains("cad: menu item \"Find Similar in PartSupply\" removed for " + doc + " " + sel, o);
            }
        Assert.Equal(8, Count(o, "\" added for"));
        Assert.Contains("partsupply: ConnectToAddin returned True", o);
        // Everything checked after this point has to happen after the disconnect command, not
        // during connect.
        string off = o.Substring(o.IndexOf("> disconnect"));
        Assert.Contains("mini: script swPartSupplyExited=true", off);
        Assert.Contains("container: panel callbacks of add-in 7 unregistered", off);
        Assert.Contains("container: mini callbacks of add-in 7 unregistered", off);
        Assert.Contains("panel: script object swxPartSupplyEvent removed", off);
        Assert.Contains("mini: script object PartSupplyDownloadEventHandler removed", off);
        Assert.Contains("cad: COM references to the application left: 0", off);
        Assert.Contains("partsupply: DisconnectFromAddin returned True", off);
    }

    [Fact]
    public void PanelNavigationRules()
    {
        string o = Session("navigate https://r1132100968447-eu1.iam.platform.example/login\nset SWMP_USE_NATIVE_LOGIN 1\n"
            + "navigate https://r1132100968447-eu1.iam.platform.example/again\n"
            + "set SWMP_PLATFORM_HOME_URL " + Platform + "#app:ENOWSES_AP\nnavigate " + Platform + "\n"
            + "popup " + Catalog + "/item/42\nnavigate " + Catalog + "/app?lang=en\nnavigate mailto:sales@parts.example\n"
            + "set SWMP_PREVIEW_WIDGET_MODE 1\nnavigate " + Platform + "#app:X3DPSLY_AP\n"
            + "redirect " + Platform + "a https://r1132100968447-us1-space.platform.example/a");
        // Of the two passport navigations, one runs before SWMP_USE_NATIVE_LOGIN is set and one
        // after. Both log out natively, but the panel is blanked only once.
        Assert.Equal(2, Count(o, "native: SWHttpService_ProcessLogout()"));
        Assert.Equal(1, Count(o, "panel: set url about:blank"));
        Assert.Contains("panel: set url " + Platform + "#app:ENOWSES_AP\n", o);
        Assert.Contains("panel: popup " + Catalog + "/item/42 not opened", o);
        // The refused catalog popup sends the panel to the catalog root instead.
        Assert.Contains("panel: set url " + Catalog + "/\n", o);
        Assert.Contains("panel: navigation to " + Catalog + "/app?lang=en cancelled", o);
        // The cancelled navigation reloads with the embed parameters joined by "&", because the
        // URL already has a query.
        Assert.Contains("panel: loaded " + Catalog + "/app?lang=en&embeddedProfileId=SW2016&utm_medium=NATIVE_APP", o);
        Assert.Contains("container: opened externally mailto:sales@parts.example", o);
        Assert.Contains("panel: navigation to mailto:sales@parts.example cancelled", o);
        // Preview-widget mode on the catalog app injects a registration script that walks the
        // page's iframes.
        Assert.Contains("panel: script if (typeof SWAAddin_Register_PartSupplyHandles === 'undefined') {", o);
        Assert.Contains("var swxChildFrames = document.getElementsByTagName('iframe');", o);
        Assert.Contains("native: ProcessPartsupplyTopbarNotify()\nnative: SWPartSupplyEventsHandle_RegisterPartSupplyReady()", o);
        // A region redirect reports only origins with a trailing slash; the path "a" is dropped.
        Assert.Contains("native: SW3DCompassPanelResourceManager_UpdatePlatformUrlRedirect(\"" + Platform + "\", \"https://r1132100968447-us1-space.platform.example/\")", o);
    }

    [Fact]
    public void PageMessagesReachTheNativeSide()
    {
        string o = Session("set SWMP_PLATFORM_HOME_URL " + Platform + "#app:ENOWSES_AP\nnavigate " + Platform + "#app:ENOWSES_AP\n"
            + "call swxPartSupplyEvent partsupplyMessageNotify over '{\"id\": 3}'\nitem 1\n"
            + "call swxPartSupplyEvent partsupplyMessageNotify ready '{}'\nitem 1\n"
            + "call swxPartSupplyEvent GoToPlatformHomeURL\ncall swxPartSupplyEvent SetPartSupplyLoaded true\n"
            + "set SWMP_PREVIEW_WIDGET_MODE 1\ncall swxPartSupplyEvent SetPartSupplyLoaded true\ncall swxPartSupplyEvent SetPartSupplyLoaded false");
        Assert.Contains("> call swxPartSupplyEvent partsupplyMessageNotify over '{\"id\": 3}'\nnative: ProcessPartsupplyMessageNotify(\"over\", \"{\\\"id\\\": 3}\")\n", o);
        Assert.Contains("\nnative: ProcessPartsupplyTopbarNotify()\nnative: ProcessPartsupplyMessageNotify(\"ready\", \"{}\")\n", o);
        // The split gives three pieces: items[1] holds what followed the first "item 1" and
        // items[2] what followed the second.
        string[] items = o.Split(new[] { "> item 1" }, StringSplitOptions.None);
        // Before the page's "ready" message, clicking the menu item moves the panel. After it, the
        // second click leaves the panel alone until the next command, as the next assertion shows.
        Assert.Contains("panel: set url " + Catalog + "/", items[1]); // not ready yet: the menu sends the panel to the catalog
        Assert.DoesNotContain("panel: set url", items[2].Substring(0, items[2].IndexOf("> call")));
        Assert.Contains("> call swxPartSupplyEvent GoToPlatformHomeURL\npanel: set url " + Platform + "#app:ENOWSES_AP\n", o);
        // Outside preview-widget mode, the echo is followed straight by the next "> set" echo, so
        // nothing was output.
        Assert.Contains("> call swxPartSupplyEvent SetPartSupplyLoaded true\n> set", o); // outside preview-widget mode: nothing
        Assert.Contains("> call swxPartSupplyEvent SetPartSupplyLoaded true\nnative: SWHttpService_SetPartSupplyLoaded(true)\n", o);
        // A false value also marks the API as not ready, and it does so before it reports the
        // loaded state.
        Assert.Contains("> call swxPartSupplyEvent SetPartSupplyLoaded false\nnative: SWHttpService_SetPartSupplyApiReady(false)\nnative: SWHttpService_SetPartSupplyLoaded(false)\n", o);
    }

    [Fact]
    public void DownloadManagerMiniPanel()
    {
        // Neither of the first two mini pages is the load manager: one is another file, and the
        // other is an http URL that only names the file in its query. So no handler object is
        // registered and both SWLogin calls fail, as the count below shows.
        string o = Session("navigate mini file:///tmp/partsupply/html/other.html\ncall PartSupplyDownloadEventHandler SWLogin\n"
            + "navigate mini http://pages.test/x?p=/tmp/partsupply/html/loadmanager.html\ncall PartSupplyDownloadEventHandler SWLogin\n"
            + "navigate mini file:///tmp/partsupply/html/loadmanager.html\ncall PartSupplyDownloadEventHandler SetDocumentHeight 240\n"
            + "call PartSupplyDownloadEventHandler openExt /tmp/dl/bolt.sldprt\ncall PartSupplyDownloadEventHandler removedownload 3\n"
            + "call PartSupplyDownloadEventHandler PartSupplyClearDownloads\nset SWMP_WELCOME_JSON_fr {\"title\":\"Bienvenue\"}\n"
            + "call PartSupplyDownloadEventHandler GetWelcomeResoruceByLanguage fr\nset SWMP_SW_LANGUAGE_MAPPING {\"french\":\"fr\"}\n"
            + "call PartSupplyDownloadEventHandler GetSWLanguageMapping true\ncall PartSupplyDownloadEventHandler GetSWLanguageMapping false\n"
            + "call PartSupplyDownloadEventHandler SWLogin");
        Assert.Equal(2, Count(o, "> call PartSupplyDownloadEventHandler SWLogin\nno script object PartSupplyDownloadEventHandler"));
        Assert.Contains("mini: loaded file:///tmp/partsupply/html/loadmanager.html\nmini: script object PartSupplyDownloadEventHandler registered\n"
            + "mini: script if (typeof PartSupplyDownloadEventHandler !== 'undefined') {PartSupplyDownloadEventHandler.SetDocumentHeight(document.body.scrollHeight); }", o);
        Assert.Contains("container: mini panel height 240", o);
        Assert.Contains("native: ProcessPartsupplyDownLoadManagerOpenExt(\"/tmp/dl/bolt.sldprt\")", o);
        Assert.Contains("native: ProcessPartsupplyDownLoadManagerRemovedownload(3)", o);
        Assert.Contains("native: ProcessPartsupplyDownLoadManagerClearDownloads()", o);
        Assert.Contains("mini: PartSupplyDownloadEventHandler.GetWelcomeResoruceByLanguage returned {\"title\":\"Bienvenue\"}", o);
        Assert.Contains("GetSWLanguageMapping returned {\"french\":\"fr\"}", o);
        // The boolean argument decides whether the stored mapping or an empty object is returned.
        Assert.Contains("GetSWLanguageMapping returned {}", o);
        // The last SWLogin, made on the load manager, reaches the native side.
        Assert.Contains("native: SW3DCompassPanelResourceManager_SWLogin()", o);
    }

    /// <summary>
    /// Builds a one-item 3DXContent drag payload. opApi is raw JSON inserted as is, so callers pass
    /// "{}" or a full object.
    /// </summary>
    static string Item(string opApi, string source = "X3DPSLY_AP")
    {
        return "{\"protocol\":\"3DXContent\",\"source\":\"" + source + "\",\"data\":{\"items\":[{\"serviceId\":\"x\",\"displayPreview\":\"p.png\",\"opApi\":" + opApi + "}]}}";
    }

    [Fact]
    public void DragAndDrop()
    {
        // The part number "Std/M8x30" resolves to configuration M8x30, the text after the first
        // slash. Session replaces DIR with the test folder.
        string vault = "{\"connectorType\":\"epdm\",\"label\":\"Bolt\",\"filePath\":\"DIR/vault/bolt.sldprt\",\"attributes\":{\"partNumber\":\"Std/M8x30\"}}";
        string o = Session("dragenter view 10,10 {\"protocol\":\"SWDownloadManager\"}\ndragover view 12,10 " + Item("{}", "X3DPSCR_AP") + "\n"
            + "dragenter panel 1,1 " + Item("{}", "X3DPSCM_AP") + "\ndragenter view 1,1 " + Item("{}", "OTHER_AP") + "\n"
            + "drop view 120,80 {\"protocol\":\"SWDownloadManager\",\"data\":{\"items\":[{\"filepath\":\"/tmp/dl/nut.sldprt\",\"opApi\":{\"label\":\"Nut\",\"attributes\":{\"partNumber\":\"Std/M8\"}}}]}}\n"
            + "drop view 300,250 " + Item(vault) + "\ndrop panel 0,0 " + Item(vault) + "\n"
            + "drop view 5,5 " + Item("{\"id\":\"ps://abc\",\"label\":\"Washer\",\"attributes\":{\"partNumber\":\"n/a\",\"downloadUrls\":{\"SOLIDWORKS\":\"https://dl.example/get?format3D=SOLIDWORKS&id=1\"}}}") + "\n"
            + "drop view 5,5 " + Item("{\"label\":\"Washer\"}") + "\ndragenter view 1,1 {not json");
        // The four effects belong in order to the download-manager enter, the X3DPSCR_AP
        // drag-over, the X3DPSCM_AP enter on the panel and the refused OTHER_AP source. Drops
        // print no effect, and the malformed payload fails before it gets one.
        Assert.Equal(new[] { "1 cookie 1", "1", "1 cookie 1", "0 cookie 0" }, Regex.Matches(o, "drag effect (.*)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
        // The true flag goes with a drop on the view; panel drops pass false, as
        // DropKindsAndConfigurationNames shows. "Std/M8" becomes "M8".
        Assert.Contains("native: ProcessPartsupplyDownLoadManagerDrop(\"SWDownloadManager\", \"/tmp/dl/nut.sldprt\", true, 120, 80, \"M8\")", o);
        // A vault drop on the view inserts the part into the active assembly as the next instance,
        // in the configuration taken from the part number.
        Assert.Contains("cad: inserted bolt.sldprt into frame.sldasm as bolt-2 configuration M8x30 at 0.1,0.1,0\ncad: rebuilt frame.sldasm", o);
        // The echo shows the path after DIR was replaced, so the expected text is replaced the
        // same way. A drop on the panel opens the part itself and shows the configuration instead
        // of inserting it.
        Assert.Contains("> drop panel 0,0 " + Item(vault).Replace("DIR", dir) + "\ncad: active document bolt.sldprt\ncad: bolt.sldprt shows configuration M8x30\ncad: bolt.sldprt shown\n", o);
        Assert.Contains("native: ProcessPartsupplyDownLoadManagerDrop(\"PartSupply\", \"{\\\"id\\\":\\\"ps://abc\\\",\\\"downloadUrl\\\":\\\"https://dl.example/get?format3D=SOLIDWORKS,STEP,SOLIDWORKS_Drawing&id=1\\\",\\\"fileName\\\":\\\"abc.depricated\\\",\\\"configName\\\":\\\"n/a\\\",\\\"displayPreview\\\":\\\"p.png\\\"", o);
        // An item that carries only a label has neither a vault path nor a download URL, so it
        // ends in a dialog.
        Assert.Contains("dialog: Unable to open Washer", o);
        // Malformed JSON comes out of the drag handler as an ArgumentException.
        Assert.Contains("> dragenter view 1,1 {not json\nerror: ArgumentException", o);
    }

    [Fact]
    public void ContextMenuItem()
    {
        // The steps run as: no selection, a selected component, an item id that no handler claims,
        // a click on item 1, the disabled state, and finally a body selected in a part, which is
        // none of the four registered selection kinds.
        string o = Session("menu\nselect component bolt-1\nmenu\nitem 9\nmenu 1\nset SWMP_FIND_SIMILAR_STATE 0\nmenu\nactivate bolt.sldprt\nselect body Boss\nmenu");
        Assert.Contains("> menu\ncad: no selection, no popup menu", o);
        Assert.Contains("cad: popup menu 1: Find Similar in PartSupply (enable state 1)", o);
        Assert.Contains("container: no handler claims item 9", o);
        Assert.Contains("> menu 1\ncontainer: item 1 clicked\npanel: set url " + Catalog + "/\nnative: SWPartSupplyDownloadManager_OnFindSimular()", o);
        Assert.Contains("cad: popup menu 1: Find Similar in PartSupply (enable state 0)", o);
        Assert.Contains("cad: popup menu has no add-in items", o);
    }

    [Fact]
    public void CatalogUrlFollowsTheMatchedTenant()
    {
        // The setting takes the parameters without their leading slash (Substring(1)); the
        // expected URLs put the slash back.
        const string Page = "/app?addinmode=1&embeddedProfileId=SW2016";
        string o = Session("set SWMP_PARTSUPPLY_PAGE_PARAMS " + Page.Substring(1) + "\npopup https://elsewhere.example/p\n"
            + "popup https://tenant-id-eu1-3dpsp.platform.example/p\npopup https://parts.corp.example/p\npopup " + Catalog + "/p\n"
            + "popup https://tenant-id-eu1-3dpsp.platform.example/q\nnavigate https://parts.corp.example/x?addinmode=1\n"
            + "set SW3DEXPERIENCEAddin_PartSupplyTestUrl https://test.example/ps\npopup https://test.example/ps/p\n"
            + "set SWMP_PREVIEW_WIDGET_MODE 1\npopup " + Catalog + "/p\nset SW3DEXPERIENCEAddin_PartSupplyTestUrl\n"
            + "set SW3DC_PREVIEW_WIDGET_URL https://widgets.example\nset SWMP_PARTSUPPLY_PREVIEW_PAGE_PARAMS preview\npopup " + Catalog + "/p");
        Assert.Contains("panel: popup window opened at https://elsewhere.example/p", o);
        // The expected URLs follow the commands in order. The unknown host opens a real popup and
        // adds no entry. The tenant-id host maps to itself while nothing has matched yet, but
        // after Catalog has matched it gives Catalog. The test URL wins even in preview mode. Once
        // the test URL is cleared, preview mode builds the widget URL from the app id and the
        // preview parameters.
        Assert.Equal(new[] { "https://tenant-id-eu1-3dpsp.platform.example" + Page, "https://parts.corp.example" + Page, Catalog + Page, Catalog + Page,
            "https://parts.corp.example" + Page, "https://test.example/ps" + Page, "https://test.example/ps" + Page, "https://widgets.example/X3DPSLY_AP/preview" },
            Regex.Matches(o, "panel: set url (.*)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
        Assert.Contains("panel: navigation to https://parts.corp.example/x?addinmode=1 cancelled", o);
    }

    [Fact]
    public void RegionRedirectUpdatesThePlatformUrl()
    {
        const string Us = "https://r1132100968447-us1-space.platform.example/";
        // Only two redirects give an update: a space-to-space redirect that changes region, and
        // the one after platform_url changes. Same-host, passport-host and localhost-platform
        // redirects give none.
        string o = Session("redirect " + Platform + "a " + Platform + "b\nredirect https://r1132100968447-eu1.iam.platform.example/l " + Us + "b\n"
            + "redirect " + Platform + "a " + Us + "b\nset platform_url https://ds3dprint-eu1-space.platform.example/\n"
            + "redirect " + Platform + "a https://ds3dprint-ap2-space.platform.example/c\nset platform_url http://localhost:8080/\nredirect " + Platform + "a " + Us + "b");
        // The second pair starts with the configured platform URL, not the redirect's source, so
        // the first argument comes from the settings.
        Assert.Equal(new[] { "\"" + Platform + "\", \"" + Us + "\"", "\"https://ds3dprint-eu1-space.platform.example/\", \"https://ds3dprint-ap2-space.platform.example/\"" },
            Regex.Matches(o, "UpdatePlatformUrlRedirect\\((.*)\\)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
    }

    [Fact]
    public void DropKindsAndConfigurationNames()
    {
        // dm builds a download-manager drop on the panel at 1,2. The opApi fragment is appended
        // after filepath and carries its own leading comma, so passing "" leaves opApi out.
        Func<string, string> dm = opApi => "drop panel 1,2 {\"protocol\":\"SWDownloadManager\",\"data\":{\"items\":[{\"filepath\":\"/tmp/n.sldprt\"" + opApi + "}]}}\n";
        string o = Session("dragenter view 1,1 " + Item("{}") + "\ndragenter view 1,1 {\"protocol\":\"3DXContent\",\"source\":\"X3DPSLY_AP\",\"data\":{\"items\":[{\"serviceId\":\"3DSpace\"}]}}\n"
            + "dragenter view 1,1 {\"protocol\":\"Other\",\"data\":{\"items\":[{}]}}\n"
            + dm(",\"opApi\":{\"label\":\"Nut\",\"attributes\":{\"partNumber\":\"n/a\"}}") + dm(",\"opApi\":{\"label\":\"Nut\"}") + dm(""));
        // Only the catalog item is accepted. An item whose serviceId is 3DSpace and a payload with
        // another protocol are both refused.
        Assert.Equal(new[] { "1 cookie 1", "0 cookie 0", "0 cookie 0" }, Regex.Matches(o, "drag effect (.*)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
        // A part number of "n/a" or no part number falls back to the label "Nut". With no opApi at
        // all, an empty string is passed. The false flag marks the panel drop.
        Assert.Equal(new[] { "\"Nut\"", "\"Nut\"", "\"\"" }, Regex.Matches(o, "ProcessPartsupplyDownLoadManagerDrop\\(\"SWDownloadManager\", \"/tmp/n.sldprt\", false, 1, 2, (.*)\\)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
    }

    [Fact]
    public void WidgetPayloadAndVaultDrops()
    {
        Directory.CreateDirectory(Path.Combine(dir, "vault"));
        File.WriteAllText(Path.Combine(dir, "vault", "nut.sldprt"), "configuration M8\n");
        // The active document is a part, so the vault drop opens nut.sldprt instead of inserting
        // it, as the later DoesNotContain shows.
        string o = Session("activate bolt.sldprt\ndrop view 3,4 " + Item("{\"connectorType\":\"epdm\",\"label\":\"Nut\",\"filePath\":\"DIR/vault/nut.sldprt\",\"attributes\":{\"partNumber\":\"M8\"}}") + "\n"
            + "drop view 3,4 " + Item("{\"connectorType\":\"web\",\"id\":\"ps://n1\",\"label\":\"Nut\",\"attributes\":{\"partNumber\":\"Std/M8\",\"downloadUrls\":{\"SOLIDWORKS\":\"https://dl.example/get?format3D=STEP&id=2\"}}}"));
        Assert.Contains("cad: opened part nut.sldprt (configurations M8)\ncad: active document nut.sldprt\ncad: nut.sldprt shows configuration M8\ncad: nut.sldprt shown\n", o);
        Assert.DoesNotContain("inserted", o);
        // Here format3D=STEP goes through unchanged, unlike the widened value in DragAndDrop.
        // "Std/M8" still yields configName M8.
        Assert.Contains("native: ProcessPartsupplyDownLoadManagerDrop(\"PartSupply\", \"{\\\"id\\\":\\\"ps://n1\\\",\\\"downloadUrl\\\":\\\"https://dl.example/get?format3D=STEP&id=2\\\",\\\"fileName\\\":\\\"n1.depricated\\\",\\\"configName\\\":\\\"M8\\\"", o);
    }
}
