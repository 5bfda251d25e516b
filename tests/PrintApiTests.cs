/*
 * Runs the CadHost program as a child process once per session, feeds it a command script, and
 * asserts on what it prints, on the files it leaves in the test folder, and on the WebServer's
 * request log. The constructor gives each test a unique folder holding a home directory, a
 * settings file with passport, tenant, CAS cookie and public services, and three small model
 * files; Dispose deletes the whole folder. Run wraps every script in "connect make" and "quit",
 * puts the test folder in place of DIR, and strips Gtk locale warnings so assertions can match
 * consecutive lines. Each test starts its own WebServer, some with an update answer, so request
 * logs never mix between tests.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Tests.Support;
using Xunit;

// What the CAD application's native side calls on the print add-in's SWX3DPrintApi, as the
// stand-in CAD host (stubs/CadHost) joins the add-in's classes: the classic upload with its
// file-type and export-options dialogs (driven by "dialog" steps), the update check and install,
// the page's pass-throughs to the native library, the language strings; then the update check's
// version comparison. Each host runs with its own HOME (Downloads, Mono's registry).
public class PrintApiTests : IDisposable
{
    /// <summary>
    /// The update answer names this installer; the update test serves a zip at the matching path
    /// under web.Files so the download succeeds.
    /// </summary>
    const string Installer = "http://downloads.cadvendor.test/MP/MarketplaceAddin.zip";
    /// <summary>
    /// The answer offers version 2.5.3 as optional. Every updateRequired result below compares
    /// against 2.5.3, and mandatory stays False until the host setting overrides it.
    /// </summary>
    const string UpdateAnswer = "--update v=2.5.3,u=optional,f=" + Installer;
    /// <summary>
    /// The Guid suffix gives each test instance its own folder, which Dispose removes recursively.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "printapi" + Guid.NewGuid().ToString("N"));

    public PrintApiTests()
    {
        // Downloads must already exist, because exports made for upload are saved there and the
        // upload test counts the files in it.
        Directory.CreateDirectory(Path.Combine(dir, "home", "Downloads"));
        // settings.txt is the host's only argument. Its public_services list the drive service
        // that uploads go to and the presentation service whose URL starts the quote links.
        File.WriteAllText(Path.Combine(dir, "settings.txt"), "passport_url = http://r1-eu1.iam.platform.test\ntenant = R1\ncas_cookie = TGT-standin\n"
            + "public_services = {\"platforms\":[{\"id\":\"R1\",\"services\":[{\"id\":\"3DDrive\",\"url\":\"http://r1-eu1-drive.platform.test\"},{\"id\":\"mppresentation\",\"url\":\"http://make.platform.test/print\"}]}]}\n");
        // The assembly and drawing only reference the part, which is enough for the upload to be
        // refused by document kind.
        File.WriteAllText(Path.Combine(dir, "bolt.sldprt"), "material Steel\nbody Shank volume=1.005e-6 area=6.03e-4 box=-0.004,-0.004,0,0.004,0.004,0.02\n");
        File.WriteAllText(Path.Combine(dir, "frame.sldasm"), "component bolt.sldprt\n");
        File.WriteAllText(Path.Combine(dir, "sheet.slddrw"), "component bolt.sldprt\n");
    }

    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>
    /// The add-in's current-user values as Mono's registry keeps them under the session HOME; the
    /// update test seeds this file and reads it back.
    /// </summary>
    string AddinValues { get { return Path.Combine(dir, "home/.mono/registry/CurrentUser/software/solidworks/3dexperiencemarketplaceaddin/values.xml"); } }

    /// <summary>Runs a host session after "connect make" (DIR stands for the test's folder) and gives its output.</summary>
    string Run(WebServer web, string commands)
    {
        // HOME and MONO_REGISTRY_PATH keep Downloads and the registry inside the test folder.
        // SWMP_INSTALLER_FOLDER is where the installer gets unpacked, and http_proxy sends the
        // host's requests to this WebServer, which serves and logs them.
        string[] env = { "HOME=" + Path.Combine(dir, "home"), "MONO_REGISTRY_PATH=" + Path.Combine(dir, "machine"), "LANG=en_US.UTF-8",
            "SWMP_INSTALLER_FOLDER=" + Path.Combine(dir, "installer"), "http_proxy=" + web.Proxy };
        using (var host = new ChildProgram("stubs/CadHost/bin/" + ChildProgram.Build + "/net48/CadHost.exe", "\"" + Path.Combine(dir, "settings.txt") + "\"", env))
            // Gtk's two-line warning that the C library lacks the locale, and the empty line that ends
            // standard error, may come between any lines.
            return Regex.Replace(host.Feed(("connect make\n" + commands + "\nquit\n").Replace("DIR", dir), 120), @"^(\(process:\d+\): Gtk-WARNING .*\n\t.*)?\n", "", RegexOptions.Multiline);
    }

    /// <summary>
    /// Returns the output from the first echo of the command to the end. A command that never
    /// appears makes IndexOf return -1, and Substring then throws.
    /// </summary>
    static string After(string output, string command) { return output.Substring(output.IndexOf("> " + command)); }

    [Fact]
    public void UploadProductAsksTheTypeSavesIntoDownloadsUploadsAndOpensTheQuote()
    {
        using (var web = new WebServer())
        {
            // "dialog" steps are queued answers taken by the next dialog that opens. The script
            // uploads with nothing open, then a drawing, an assembly and an unsaved new part, then
            // the saved part as STEP and as STL (the default). After that it calls the page's
            // uploadProduct twice, answered OK and then Cancel.
            string o = Run(web, "printapi upload\nopen DIR/sheet.slddrw\nprintapi upload\nopen DIR/frame.sldasm\nprintapi upload\nnew Part1\nprintapi upload\n"
                + "open DIR/bolt.sldprt\ndialog show\ndialog click STEP\ndialog click OK\nprintapi upload\n"
                + "navigate http://r1-eu1-space.platform.test/welcome\ndialog click OK\ncall sw3DPrintConnector uploadProduct\ndialog click Cancel\ncall sw3DPrintConnector uploadProduct");
            string noDocument = "dialog: No open document. Open a part, or select part components in an assembly, and try again.\nprintapi: uploadProduct returned \n";
            Assert.Contains("> printapi upload\n" + noDocument, o);
            Assert.Contains("cad: active document sheet.slddrw\n> printapi upload\n" + noDocument, o);
            Assert.Contains("dialog: Assemblies cannot be sent from here. Open a part document.\nprintapi: uploadProduct returned \n", o);
            Assert.Contains("dialog: The open document has not been saved.\nprintapi: uploadProduct returned \n", o);
            Assert.Contains("dialog: Choose a file type: STL on, [Export Options], [OK], [Cancel]", o);

            // Sorting by extension puts ".STEP" before ".STL", so saved[0] is the STEP export and
            // saved[1] the STL one. Both are named after the part, then an underscore and ten
            // digits.
            string[] saved = Directory.GetFiles(Path.Combine(dir, "home", "Downloads")).Select(Path.GetFileName).OrderBy(f => Path.GetExtension(f)).ToArray();
            Assert.Equal(2, saved.Length);
            Assert.Matches(@"^bolt_\d{10}\.STEP$", saved[0]);
            Assert.Matches(@"^bolt_\d{10}\.STL$", saved[1]);
            // The printapi upload returns the quote URL naming the STEP file, while the page's
            // call opens its URL for the STL file externally instead of returning it.
            Assert.Matches(@"printapi: uploadProduct returned http://make\.platform\.test/quote/edit\?documentId=\w+&documentName=" + saved[0].Replace(".", @"\.") + "&source=solidworks&utm_medium=NATIVE_APP\n", o);
            Assert.Matches(@"container: opened externally http://make\.platform\.test/quote/edit\?documentId=\w+&documentName=" + saved[1].Replace(".", @"\.") + "&", o);
            // The uploaded STEP file lands under web.Folder's drive folder with the same name and
            // begins with the STEP header. Exactly two drive POSTs show that only the two accepted
            // exports were uploaded.
            Assert.StartsWith("ISO-10303-21;", File.ReadAllText(Directory.GetFiles(Path.Combine(web.Folder, "drive"), saved[0], SearchOption.AllDirectories).Single()));
            Assert.Equal(2, Regex.Matches(web.Log, "POST r1-eu1-drive.platform.test/resources/3ddrive/v1/bos/DSROOT/contents .* -> 200").Count);

            // The part after the queued Cancel covers only the last page call, which must open
            // nothing.
            string cancelled = After(o, "dialog click Cancel");
            Assert.Contains("dialog: Choose a file type: click Cancel", cancelled);
            Assert.DoesNotContain("opened externally", cancelled);

            // Services without platforms name no drive: nothing is uploaded or opened.
            Assert.Contains("printapi: uploadProduct returned \n", Run(web, "set public_services {}\nopen DIR/bolt.sldprt\ndialog click OK\nprintapi upload"));
        }
    }

    [Fact]
    public void ExportOptionsShowThePreferencesKeepSlidersInStepCheckRangesAndStoreOnOk()
    {
        using (var web = new WebServer())
        {
            // The preferences given first are what the dialog shows: quality 3, deviation 0.0001
            // and an angle of pi/18 radians. Then the script moves the slider, types values out of
            // range and in range, clicks Reset, types again, picks Coarse, switches to Inches and
            // clicks OK. Finally it reopens the dialog, changes the deviation and cancels both
            // dialogs, so the last upload takes those queued answers.
            string o = Run(web, "open DIR/bolt.sldprt\npref swSTLQuality 3\npref swSTLDeviation 0.0001\npref swSTLAngleTolerance 0.17453292519943295\npref swSTLBinaryFormat True\n"
                + "dialog click 'Export Options'\ndialog show\ndialog set trackBarDeviation 10\ndialog set textBoxDeviation 0.5mm\ndialog set textBoxDeviation 0.01mm\ndialog set textBoxAngle 31deg\n"
                + "dialog set textBoxAngle 20deg\ndialog click Reset\ndialog set textBoxDeviation 0.01mm\ndialog click Coarse\ndialog show\ndialog set comboBoxUnits Inches\ndialog click OK\n"
                + "dialog click 'Export Options'\ndialog show\ndialog set textBoxDeviation 0.02mm\ndialog click Cancel\ndialog click Cancel\nprintapi upload");
            // The document is in mm: 0.1 mm deviation, 10 degrees; the deviation slider's range is 6 to 166 circle segments.
            Assert.Contains("dialog: Export Options: [Reset], radioButtonBinary on, comboBoxUnits=Millimeters, trackBarDeviation=0, textBoxDeviation=0.1mm, trackBarAngle=20, textBoxAngle=10deg, radioButtonCustom on, [OK], [Cancel]\n", o);
            // Moving the deviation slider rewrites the text box; position 10 shows 0.00697674 mm.
            Assert.Contains("trackBarDeviation set to 10: [Reset], radioButtonBinary on, comboBoxUnits=Millimeters, trackBarDeviation=10, textBoxDeviation=0.00697674mm,", o);
            Assert.Contains("textBoxDeviation=0.5mm, trackBarAngle=20, textBoxAngle=10deg, radioButtonCustom on, [OK], [Cancel], error textBoxDeviation: Please enter a number greater than or equal to 0.0036144578313253 and less than or equal to 0.1\n", o);
            // The slider moves to 6 to follow the accepted 0.01 mm, while 31 degrees is rejected
            // against its 0.5 to 30 degree range and shown with the error.
            Assert.Contains("trackBarDeviation=6, textBoxDeviation=0.01mm, trackBarAngle=20, textBoxAngle=31deg, radioButtonCustom on, [OK], [Cancel], error textBoxAngle: Please enter a number greater than or equal to 0.5deg and less than or equal to 30deg\n", o);
            Assert.Contains("trackBarAngle=10, textBoxAngle=20deg,", o);
            // After Reset a typed deviation stays as typed (the slider follows it).
            Assert.Contains("textBoxDeviation set to 0.01mm: [Reset], radioButtonBinary on, comboBoxUnits=Millimeters, trackBarDeviation=6, textBoxDeviation=0.01mm, trackBarAngle=20,",
                o.Substring(o.IndexOf("dialog: Export Options: click Reset")));
            // Coarse greys out the custom fields, marked with a leading "-", and shows 0.1 mm and
            // 30 degrees.
            Assert.Contains("-trackBarDeviation=0, -textBoxDeviation=0.1mm, -trackBarAngle=0, -textBoxAngle=30deg, radioButtonCoarse on", o);
            // OK writes the preferences in this order. The angle is stored in radians, so 30
            // degrees becomes pi/6 = 0.5235987755982988, and Coarse turns swSTLQuality from the 3
            // set above to 1.
            Assert.Contains("dialog: Export Options: click OK\ncad: preference swSTLDontTranslateToPositive = False\ncad: preference swSTLShowInfoOnSave = False\ncad: preference swSTLBinaryFormat = True\n"
                + "cad: preference swSTLQuality = 1\ncad: preference swExportStlUnits = 3\ncad: bolt.sldprt preference TessellationQuality = 0\ncad: preference swSTLDeviation = 0.0001\n"
                + "cad: preference swSTLAngleTolerance = 0.52359877559829882\n", o);
            // This is the second time Export Options opens after OK, so it must show the stored
            // Inches and Coarse choices.
            string again = o.Substring(o.IndexOf("dialog: Choose a file type: click Export Options", o.IndexOf("dialog: Export Options: click OK")));
            Assert.Contains("dialog: Export Options: [Reset], radioButtonBinary on, comboBoxUnits=Inches, -trackBarDeviation=0, -textBoxDeviation=0.1mm, -trackBarAngle=0, -textBoxAngle=30deg, radioButtonCoarse on", again);
            // Cancelling the options and then the file-type dialog makes the upload return empty,
            // and it writes no preference.
            Assert.Contains("dialog: Export Options: click Cancel\ndialog: Choose a file type: click Cancel\nprintapi: uploadProduct returned \n", again);
            Assert.DoesNotContain("cad: preference", again);
        }
    }

    [Fact]
    public void UpdateCheckAndUpdateMPInstallTheNewVersion()
    {
        // The registry is seeded before the host starts. The last assertion shows that afterwards
        // only IgnoreUpdate remains, so these two entries do not survive the session.
        Directory.CreateDirectory(Path.GetDirectoryName(AddinValues));
        File.WriteAllText(AddinValues, "<values>\n<value name=\"FreshInstallofMarketplace\" type=\"string\">1</value>\n<value name=\"IgnoreMarketplaceWelcomePage\" type=\"string\">1</value>\n</values>\n");
        using (var web = new WebServer(UpdateAnswer))
        {
            string zip = Path.Combine(web.Files, "downloads.cadvendor.test/MP/MarketplaceAddin.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            // Builds the installer zip with a Setup program copied from the built tree. updateMP
            // downloads it through the proxy, unpacks it under SWMP_INSTALLER_FOLDER and starts
            // Setup.exe from there.
            using (ZipArchive archive = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
            using (Stream entry = archive.CreateEntry("Setup.exe").Open())
            using (Stream setup = File.OpenRead(Path.Combine(ChildProgram.Root, "stubs/Setup/bin/" + ChildProgram.Build + "/net48/Setup.exe")))
                setup.CopyTo(entry);

            // The script checks an older version and the same version, forces mandatory and checks
            // again, and stores an ignored version with setignore. It reads that version back and
            // sees the next check suppressed. Editing the material then leaves an unsaved change,
            // so the first updatemp is answered OK and then Cancel, and the second one OK twice.
            string o = Run(web, "open DIR/bolt.sldprt\nprintapi update 2.4.0.9\nprintapi update 2.5.0.3\nset SWMarketplaceAddinUpdateMandatory 1\nprintapi update 2.4.0.9\n"
                + "printapi setignore\nprintapi ignored\nprintapi update 2.4.0.9\nedit material Brass\nanswer OK\nanswer Cancel\nprintapi updatemp\nanswer OK\nanswer OK\nprintapi updatemp");
            Assert.Contains("> printapi update 2.4.0.9\nprintapi: updateMarketPlaceAddin returned updateRequired=True&mandatory=False&newVersion=2.5.3\n", o);
            Assert.Contains("> printapi update 2.5.0.3\nprintapi: updateMarketPlaceAddin returned updateRequired=False\n", o);
            Assert.Contains("printapi: updateMarketPlaceAddin returned updateRequired=True&mandatory=True&newVersion=2.5.3\n", o);
            Assert.Contains("> printapi ignored\nprintapi: getIgnoreUpdateVersion returned 2.5.3\n> printapi update 2.4.0.9\nprintapi: updateMarketPlaceAddin returned updateRequired=False\n", o);

            // An open document with unsaved changes asks again; Cancel there stops the update.
            string prompts = "dialog: SOLIDWORKS: A required update of the add-in is available. Click OK to download and install it; the application then closes.\ndialog: clicked OK\n"
                + "dialog: SOLIDWORKS: Some open documents have unsaved changes. Click OK to update without saving them, or Cancel to stop.\n";
            Assert.Contains(prompts + "dialog: clicked Cancel\nprintapi: updateMP returned\n", o);
            Assert.Contains(prompts + "dialog: clicked OK\ncad: asked to exit\nprintapi: updateMP returned\n", o);
            // Only the updatemp that got past both prompts downloads the zip, and it does so
            // exactly once.
            Assert.Equal(1, Regex.Matches(web.Log, "GET downloads.cadvendor.test/MP/MarketplaceAddin.zip .*-> 200").Count);
            Assert.True(File.Exists(Path.Combine(dir, "installer/MarketplaceAddin/Setup.exe")));
            // The started path joins the installer folder and the rest with backslashes.
            Assert.Contains("setup: started as " + Path.Combine(dir, "installer") + "\\MarketplaceAddin\\Setup.exe with arguments ()", o);
            // setignore's 2.5.3 is the only value left in the add-in's registry file.
            Assert.Equal("<values>\n<value name=\"IgnoreUpdate\"\ntype=\"string\">2.5.3</value>\n</values>", File.ReadAllText(AddinValues).Trim());
        }
    }

    [Fact]
    public void PagePassThroughsReachTheNativeLibraryAndLanguageStringsFallBackToEnglish()
    {
        using (var web = new WebServer())
        {
            // The first call comes before any navigate, so it finds no script object. After
            // navigate, the page calls reach the native library. Welcome text is looked up per
            // language in SWMP_WELCOME_JSON_ followed by the language, and GetSWLanguageMapping
            // false or true returns SWMP_LANGUAGE_MAPPING or SWMP_SW_LANGUAGE_MAPPING.
            string o = Run(web, "call sw3DPrintConnector SWLogin\nnavigate http://r1-eu1-space.platform.test/welcome\ncall sw3DPrintConnector WelcomePageNotify DIR/welcome.sldprt\n"
                + "call sw3DPrintConnector DoVersionUpdate 2.5.3\nset SWMP_WELCOME_JSON_fr {\"title\":\"Bienvenue\"}\ncall sw3DPrintConnector GetWelcomeResoruceByLanguage fr\n"
                + "call sw3DPrintConnector GetWelcomeResoruceByLanguage de\nset SWMP_LANGUAGE_MAPPING {\"fr\":\"french\"}\nset SWMP_SW_LANGUAGE_MAPPING {\"french\":\"fr\"}\n"
                + "call sw3DPrintConnector GetSWLanguageMapping false\ncall sw3DPrintConnector GetSWLanguageMapping true\ncall swAddinContainerHelper SWLogin\n"
                + "printapi lang FileTypeDlg\nprintapi lang NoSuchString\nset SWMP_LANGUAGE ja\nprintapi lang Ok");
            Assert.Contains("> call sw3DPrintConnector SWLogin\nno script object sw3DPrintConnector\n", o);
            Assert.Contains("native: SW3DCompassPanelTaskPaneManager_WelcomePageNotify(\"" + dir + "/welcome.sldprt\")", o);
            Assert.Contains("native: SW3DCompassPanelTaskPaneManager_DoVersionUpdate(\"2.5.3\")", o);
            Assert.Contains("panel: sw3DPrintConnector.GetWelcomeResoruceByLanguage returned {\"title\":\"Bienvenue\"}\n", o);
            // With no welcome JSON set for "de", the result is the empty object.
            Assert.Contains("> call sw3DPrintConnector GetWelcomeResoruceByLanguage de\npanel: sw3DPrintConnector.GetWelcomeResoruceByLanguage returned {}\n", o);
            Assert.Contains("panel: sw3DPrintConnector.GetSWLanguageMapping returned {\"fr\":\"french\"}\n", o);
            Assert.Contains("panel: sw3DPrintConnector.GetSWLanguageMapping returned {\"french\":\"fr\"}\n", o);
            Assert.Contains("> call swAddinContainerHelper SWLogin\nnative: SW3DCompassPanelResourceManager_SWLogin()\n", o);
            Assert.Contains("printapi: getLangString returned Choose a file type\n", o);
            // An unknown string key gives null rather than an empty string.
            Assert.Contains("printapi: getLangString returned null\n", o);
            // Only the English strings ship: Japanese falls back to them.
            Assert.Contains("> printapi lang Ok\nprintapi: getLangString returned OK\n", o);
        }
    }

    [Fact]
    public void UpdateCheckComparesTheVersionsComponentByComponent()
    {
        using (var web = new WebServer(UpdateAnswer))
        {
            string[] versions = { "1.9.0.9", "2.4.0.9", "2.5.0.2", "2.5.0.3", "2.5.0.4", "2.6.0.0", "3.0.0.0", "3.1.0.0", "6.26.0.8" };
            string o = Run(web, string.Join("\n", versions.Select(v => "printapi update " + v)) + "\nset SWMarketplaceAddinUpdateVersion 2.4.0.9\nprintapi update 3.1.0.0");
            string[] results = Regex.Matches(o, "updateMarketPlaceAddin returned updateRequired=(\\w+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            // Older installed versions get the update; the same or a newer one (at the first component that differs) does not.
            Assert.Equal(new[] { "True", "True", "True", "False", "False", "False", "False", "False", "False", "True" }, results);
            // The version the update check leaves alone asks nothing; the test setting replaces the installed version.
            Assert.Equal(versions.Length, Regex.Matches(web.Log, "GET updates.cadvendor.example/plugins/download-information.cfc").Count);
        }
    }
}
