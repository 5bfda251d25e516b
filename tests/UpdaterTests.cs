using System;
using System.Diagnostics;
using System.IO;
using LorviNix.lang;
using Microsoft.Win32;
using Tests.Support;
using Xunit;

namespace Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// ChildProgram.Build picks the build configuration folder, so the tests run the binaries
        /// built alongside them.
        /// </summary>
        const string Launcher = "stubs/BrowserStandIn/bin/" + ChildProgram.Build + "/net48/BrowserStandIn.exe";
        /// <summary>
        /// The install address given here is the one the "browser: open" lines must match, with the
        /// query appended.
        /// </summary>
        const string Options = "--AppName A1 --IFWeUrl http://127.0.0.1:8085/install --AppDisplay \"App One\"";

        [Fact]
        public void IncompleteCommandLineShowsTheMissingLauncherMessageAndEnds()
        {
            // Without --IFWeUrl the command line is incomplete, so the updater shows the
            // missing-launcher box instead of opening a page.
            using (var updater = new ChildProgram("LorviNix/bin/" + ChildProgram.Build + "/net48/LorviNix.exe", "--AppName A1 --AppDisplay \"App One\""))
            {
                string box = ChildProgram.WaitForWindow(LangResourceManager.Missing3DEXPERIENCELauncherTitle);
                Assert.True(box != null, updater.Output);
                // The box blocks: the process keeps running until Return dismisses it, then exits
                // with 0.
                Assert.False(updater.Process.HasExited);
                ChildProgram.Xdotool("key --window " + box + " Return");
                Assert.True(updater.Process.WaitForExit(20000), updater.Output);
                Assert.Equal(0, updater.Process.ExitCode);
                Assert.DoesNotContain("Exception", updater.Output);
            }
        }
    

        [Fact]
        public void CompleteCommandLineOpensThePageAndInjectsTheScriptsInTheCurrentCulturesLocale()
        {
            // Each pair is the LANG/LC_ALL value and the locale the browser is expected to get;
            // Swedish is not among the supported ones and falls back to en-US.
            foreach (var culture in new[] { new[] { "ja_JP.UTF-8", "ja-JP" }, new[] { "zh_TW.UTF-8", "zh-TW" }, new[] { "sv_SE.UTF-8", "en-US" } })
            {
                using (var updater = new ChildProgram(Launcher, Options, "LANG=" + culture[0], "LC_ALL=" + culture[0]))
                {
                    // Waits for the last injected script line, so every script line is already in
                    // the output the asserts read.
                    Assert.True(updater.WaitForOutput("setTimeout(SYLERIXDesktopUpdateInstallApp, 200);"), updater.Output);
                    string output = updater.Output;
                    Assert.Contains("browser: init locale=" + culture[1] + " debugport=0 ", output);
                    Assert.Contains("browser: open http://127.0.0.1:8085/install/?addinmode=solidworks&utm_medium=NATIVE_APP", output);
                    // Splitting on a marker gives one more piece than it has matches: four scripts
                    // are injected, and three of them select the A1 element.
                    Assert.Equal(4, output.Split(new[] { "browser: script " }, System.StringSplitOptions.None).Length - 1);
                    Assert.Equal(3, output.Split(new[] { "data-id=A1]" }, System.StringSplitOptions.None).Length - 1);
                    Assert.Contains("appId: 'A1'", output);
                }
            }
        }

        /// <summary>
        /// ClassesRoot key whose InprocServer32 default value names the installed file; the second
        /// run creates it so the install counts as registered.
        /// </summary>
        const string InstalledKey = @"CLSID\{DD2533E5-1513-40D8-82B4-927790D0A896}";

        /// <summary>A stand-in process with the given name: a copy of sleep, since Mono names a process after its executable.</summary>
        static Process StandInProcess(string folder, string name, double seconds)
        {
            string path = Path.Combine(folder, name);
            if (!File.Exists(path)) File.Copy("/bin/sleep", path);
            return Process.Start(new ProcessStartInfo(path, seconds.ToString(System.Globalization.CultureInfo.InvariantCulture)) { UseShellExecute = false });
        }

        [Fact]
        public void InstallerWatchAsksToRestartOnlyWhenTheInstallIsRegistered()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "u3-" + Guid.NewGuid().ToString("N"))).FullName;
            string installed = Path.Combine(folder, "installed.dll");
            File.WriteAllText(installed, "");
            try
            {
                using (var updater = new ChildProgram(Launcher, Options))
                {
                    Assert.True(updater.WaitForOutput("browser: open"), updater.Output);
                    StandInProcess(folder, "DSYInsAppliGUI", 0.3).WaitForExit();
                    Assert.True(updater.WaitForOutput("browser: exit"), updater.Output);
                    Assert.DoesNotContain("launchApp", updater.Output);
                }

                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(InstalledKey + @"\InprocServer32"))
                    key.SetValue("", installed);
                using (var cad = StandInProcess(folder, "SLDWORKS", 60))
                using (var updater = new ChildProgram(Launcher, Options))
                {
                    Assert.True(updater.WaitForOutput("browser: open"), updater.Output);
                    StandInProcess(folder, "DSYInsAppliTUI", 1).WaitForExit();
                    Assert.Contains("spinnertext.innerText = '" + LangResourceManager.Uninstalling + "'", updater.Output);
                    StandInProcess(folder, "DSYInsAppliGUI", 0.3).WaitForExit();
                    // The title is matched as an anchored pattern, so only a window with exactly
                    // that title counts.
                    string question = ChildProgram.WaitForWindow("^SOLIDWORKS$");
                    Assert.True(question != null, updater.Output);
                    Assert.DoesNotContain("launchApp", updater.Output);
                    ChildProgram.Xdotool("key --window " + question + " Return");
                    Assert.True(updater.WaitForOutput("launchApp"), updater.Output);
                    Assert.True(cad.WaitForExit(15000));
                    Assert.False(updater.WaitForOutput("browser: exit", 2));
                    using (StandInProcess(folder, "ENOUSWCOpen", 3))
                        Assert.True(updater.WaitForOutput("browser: exit"), updater.Output);
                    // Rarely, Mono's shutdown waits for a parked thread-pool worker (5 to 60 s) before the process ends.
                    Assert.True(updater.Process.WaitForExit(70000), updater.Output);
                    Assert.Equal(0, updater.Process.ExitCode);
                }
            }
            finally
            {
                // Passing false means no error if the key was never created, so cleanup also works
                // after an early failure.
                Registry.ClassesRoot.DeleteSubKeyTree(InstalledKey, false);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void PopupDownloadsTheInstallerAndStartsMsiexecAndAnEmptyAddressShowsTheError()
        {
            using (var web = new WebServer())
            {
                // HOME points into the server's folder, so the download lands in a Downloads
                // folder the test can inspect.
                string home = Directory.CreateDirectory(Path.Combine(web.Folder, "home")).FullName;
                Directory.CreateDirectory(Path.Combine(home, "Downloads"));
                string bin = Directory.CreateDirectory(Path.Combine(web.Folder, "bin")).FullName;
                // This script is placed first on PATH and records its arguments in
                // HOME/msiexec.log, so the install command can be checked without a real
                // installer.
                File.WriteAllText(Path.Combine(bin, "msiexec"), "#!/bin/sh\necho \"$@\" > \"$HOME/msiexec.log\"\n");
                Process.Start("chmod", "+x " + Path.Combine(bin, "msiexec")).WaitForExit();
                Directory.CreateDirectory(Path.Combine(web.Files, "setup"));
                File.WriteAllText(Path.Combine(web.Files, "setup", "App.msi"), "msi");
                string downloaded = Path.Combine(home, "Downloads", "App.msi");
                string log = Path.Combine(home, "msiexec.log");
                // The page on a test host name: Mono sends no request for 127.0.0.1 through the proxy.
                string options = "--AppName A1 --IFWeUrl http://downloads.platform.test/install --AppDisplay \"App One\"";

                using (var updater = new ChildProgram(Launcher, options, "HOME=" + home, "http_proxy=" + web.Proxy,
                    "PATH=" + bin + ":" + Environment.GetEnvironmentVariable("PATH"), "BROWSER_POPUP=http://downloads.platform.test/setup/App.msi"))
                {
                    Assert.True(updater.WaitForOutput("browser: popup"), updater.Output);
                    // The popup is neither allowed nor returned to the browser; the updater
                    // downloads the file itself through the proxy and then runs msiexec /i on the
                    // downloaded path.
                    Assert.Contains("allowed=False returned=False", updater.Output);
                    Assert.Equal("msi", File.ReadAllText(downloaded));
                    // msiexec starts asynchronously, so the log is polled for up to 5 s (50 × 100
                    // ms).
                    for (int i = 0; i < 50 && !File.Exists(log); i++) System.Threading.Thread.Sleep(100);
                    Assert.Equal("/i " + downloaded, File.ReadAllText(log).Trim());
                }

                // The files are deleted so the next run's check that nothing was created means
                // something.
                File.Delete(downloaded);
                File.Delete(log);
                using (var updater = new ChildProgram(Launcher, options, "HOME=" + home, "http_proxy=" + web.Proxy,
                    "PATH=" + bin + ":" + Environment.GetEnvironmentVariable("PATH"), "BROWSER_POPUP=http://other.platform.test/setup/App.msi"))
                {
                    string error = ChildProgram.WaitForWindow("^Error$");
                    Assert.True(error != null, updater.Output);
                    ChildProgram.Xdotool("key --window " + error + " Return");
                    Assert.True(updater.WaitForOutput("browser: popup http://other.platform.test/setup/App.msi allowed=False returned=False"), updater.Output);
                    // For another host the updater shows an error and requests nothing, so the
                    // server log never names it and no file is written.
                    Assert.DoesNotContain("other.platform.test", web.Log);
                    Assert.False(File.Exists(downloaded) || File.Exists(log));
                }

                using (var updater = new ChildProgram(Launcher, Options, "HOME=" + home, "BROWSER_POPUP="))
                {
                    string error = ChildProgram.WaitForWindow("^Error$");
                    Assert.True(error != null, updater.Output);
                    ChildProgram.Xdotool("key --window " + error + " Return");
                    Assert.True(updater.WaitForOutput("browser: popup  allowed=False returned=False"), updater.Output);
                }
            }
        }

        [Fact]
        public void SavedSessionCookiesReachTheBrowserOnlyWhenThePassportAcceptsThem()
        {
            // Current-user key from which the updater reads the saved session; the test writes it
            // and removes the whole tree afterwards.
            const string Session = @"Software\Tellenix Systemes\SolidWorksPDM\Servers\3DEXPERIENCE";
            // The server is started with TGT-1, which is why switching the saved ticket to TGT-2
            // yields no cookies.
            using (var web = new WebServer("--tgt TGT-1"))
            {
                // Runs the updater once and returns its output once the page has opened, so cookie
                // lines must already be printed by then.
                Func<string> start = () =>
                {
                    using (var updater = new ChildProgram(Launcher, Options, "http_proxy=" + web.Proxy))
                    {
                        Assert.True(updater.WaitForOutput("browser: open"), updater.Output);
                        return updater.Output;
                    }
                };
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Session))
                    {
                        key.SetValue("PassportURL", "http://r1132-eu1.platform.test:443");
                        key.SetValue("Cas", "CASTGC=TGT-1");
                        key.SetValue("TenantId", "R1132");
                        key.SetValue("Tenant", "R1132");
                        key.SetValue("Cluster", "eu1");
                        key.SetValue("SubCluster", "a");
                    }
                    string output = start();
                    // With Tenant present, two cookies are set: one for the platform domain, named
                    // with cluster and subcluster (eu1, a), and one for the passport URL, named
                    // with the lowercased tenant id (R1132 becomes r1132).
                    Assert.Contains("browser: cookie https://platform.test {\"name\":\"CASTGC_eu1_a\",\"value\":\"TGT-1\",\"domain\":\"platform.test\"}", output);
                    Assert.Contains("browser: cookie http://r1132-eu1.platform.test:443/ {\"name\":\"CASTGC_r1132\",\"value\":\"TGT-1\",\"domain\":\"platform.test\"}", output);

                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Session))
                        key.SetValue("Cas", "CASTGC=TGT-2");
                    Assert.DoesNotContain("browser: cookie", start());

                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Session))
                    {
                        key.SetValue("Cas", "CASTGC=TGT-1");
                        // Without Tenant, only a plain CASTGC cookie for the passport URL is set.
                        key.DeleteValue("Tenant");
                    }
                    Assert.Contains("browser: cookie http://r1132-eu1.platform.test:443/ {\"name\":\"CASTGC\",\"value\":\"TGT-1\",\"domain\":\"platform.test\"}", start());

                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Session))
                    {
                        key.SetValue("Cas", "CASTGC=TGT-1");
                        key.DeleteValue("TenantId");
                    }
                    Assert.DoesNotContain("browser: cookie", start());
                    // Four runs made only three user/me requests: with neither TenantId nor Tenant
                    // saved, the ticket is never checked and no cookies are set.
                    Assert.Equal(3, web.Log.Split(new[] { "user/me" }, StringSplitOptions.None).Length - 1);
                }
                finally
                {
                    Registry.CurrentUser.DeleteSubKeyTree(Session, false);
                }
            }
        }

        [Fact]
        public void ScriptsAreInjectedOnlyOnTheOpenedPageAndCookiesSkipMissingFields()
        {
            using (var updater = new ChildProgram(Launcher, Options, "BROWSER_ADDRESS=http://127.0.0.1:8085/other/?addinmode=solidworks"))
            {
                Assert.True(updater.WaitForOutput("browser: open"), updater.Output);
                Assert.False(updater.WaitForOutput("browser: script", 3));
            }
            // The https scheme and the extra lang parameter still count as the opened page, so
            // scripts are injected.
            using (var updater = new ChildProgram(Launcher, Options, "BROWSER_ADDRESS=https://127.0.0.1:8085/install/?addinmode=solidworks&utm_medium=NATIVE_APP&lang=en"))
                Assert.True(updater.WaitForOutput("SYLERIXDesktopUpdateInstallApp"), updater.Output);

            // ToJson leaves out fields that are null instead of writing them as null.
            Assert.Equal("{\"name\":\"CASTGC\",\"value\":\"v\"}", new LorviNix.Cookie("CASTGC", "v", null).ToJson());
            Assert.Equal("{\"value\":\"v\",\"domain\":\"d.test\"}", new LorviNix.Cookie(null, "v", "d.test").ToJson());
        }
    }
}
