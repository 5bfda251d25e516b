using System;
using System.IO;
using System.Text.RegularExpressions;
using Tests.Support;
using Xunit;

// The catalog add-in's jobs as the stand-in CAD host (stubs/CadHost) joins its classes: each test
// feeds the host commands and reads what the add-in did (scripts, URLs, native calls, documents).
public class SWX3DPartSupplyHostTests : IDisposable
{
    const string Platform = "https://r1132100968447-eu1-space.platform.example/";
    const string Catalog = "https://r1132100968447-eu1-3dpsp.platform.example";
    readonly string dir = Path.Combine(Path.GetTempPath(), "cadhost" + Guid.NewGuid().ToString("N"));

    public SWX3DPartSupplyHostTests()
    {
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "settings.txt"), "platform_url = " + Platform + "\npassport_url = https://r1132100968447-eu1.iam.platform.example\n"
            + "tenant = R1132100968447\npublic_services = {\"platforms\":[{\"id\":\"R1132100968447\",\"services\":[{\"id\":\"OnePartWrapper\",\"url\":\"" + Catalog + "/api\"}]}]}\n"
            + "private_services = {\"platforms\":[{\"id\":\"OnPrem1\",\"services\":[{\"id\":\"onepartwrapper\",\"url\":\"https://parts.corp.example/onepart\"}]}]}\n");
        File.WriteAllText(Path.Combine(dir, "bolt.sldprt"), "configuration M8x20\nconfiguration M8x30\n");
        File.WriteAllText(Path.Combine(dir, "frame.sldasm"), "component bolt.sldprt config=M8x20\n");
    }

    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>Runs a host session (DIR stands for the test's folder) and gives its output.</summary>
    string Session(string commands)
    {
        string config = Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')));
        using (var host = new ChildProgram("stubs/CadHost/bin/" + config + "/net48/CadHost.exe", "\"" + Path.Combine(dir, "settings.txt") + "\""))
            return host.Feed("open DIR/bolt.sldprt\nopen DIR/frame.sldasm\nconnect partsupply\n" + commands.Replace("DIR", dir) + "\nquit\n");
    }

    static int Count(string output, string text) { return Regex.Matches(output, Regex.Escape(text)).Count; }

    [Fact]
    public void ConnectRegistersTheAddinAndDisconnectUndoesIt()
    {
        string o = Session("navigate " + Platform + "#app:ENOWSES_AP\nnavigate mini /tmp/partsupply/html/loadmanager.html\ndisconnect partsupply");
        Assert.Contains("cad: token for PartSupplyAddin (325D0B92-545E-42D6-AD3B-1B76407E2543, 9CD2BDE4-3F75-4672-B682-10636A32E298)", o);
        Assert.Contains("cad: token for PartSupplyAddin (6836656F-BA68-46D7-BE54-3EF4F2AC3FE1, 281EE3DF-A42D-4399-AEDC-2487244D1AF7)", o);
        Assert.Contains("container: panel callbacks go to SWX3DECEFBrowserHandler of add-in 7", o);
        Assert.Contains("container: mini callbacks go to SWX3DEMiniCEFBrowserHandler of add-in 7", o);
        Assert.Contains("container: drag-drop handler SWX3DEDragDropHandler added", o);
        Assert.Contains("container: UI-item handler SWX3DEUiItemHandler added", o);
        foreach (string doc in new[] { "assembly", "part" })
            foreach (string sel in new[] { "component", "edge", "face", "vertex" })
            {
                Assert.Contains("cad: menu item \"Find Similar in PartSupply\" added for " + doc + " " + sel + ": OnAddinContainerItemCallback(1), OnAddinContainerEnableItemCallback(1)", o);
                Assert.Contains("cad: menu item \"Find Similar in PartSupply\" removed for " + doc + " " + sel, o);
            }
        Assert.Equal(8, Count(o, "\" added for"));
        Assert.Contains("partsupply: ConnectToAddin returned True", o);
        string off = o.Substring(o.IndexOf("> disconnect"));
        Assert.Contains("mini: script swPartSupplyExited=true", off);
        Assert.Contains("container: panel callbacks of add-in 7 unregistered", off);
        Assert.Contains("container: mini callbacks of add-in 7 unregistered", off);
        Assert.Contains("panel: script object swxPartSupplyEvent removed", off);
        Assert.Contains("mini: script object PartSupplyDownloadEventHandler removed", off);
        Assert.Contains("cad: COM references to the application left: 0", off);
        Assert.Contains("partsupply: DisconnectFromAddin returned True", off);
    }
}
