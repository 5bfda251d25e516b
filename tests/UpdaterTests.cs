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
#if DEBUG
        internal const string Build = "Debug";
#else
        internal const string Build = "Release";
#endif
        const string Launcher = "stubs/BrowserStandIn/bin/" + Build + "/net48/BrowserStandIn.exe";
        const string Options = "--AppName A1 --IFWeUrl http://127.0.0.1:8085/install --AppDisplay \"App One\"";

        [Fact]
        public void IncompleteCommandLineShowsTheMissingLauncherMessageAndEnds()
        {
            using (var updater = new ChildProgram("004_LorviNix/bin/" + Build + "/net48/LorviNix.exe", "--AppName A1 --AppDisplay \"App One\""))
            {
                string box = ChildProgram.WaitForWindow(LangResourceManager.Missing3DEXPERIENCELauncherTitle);
                Assert.NotNull(box);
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
            foreach (var culture in new[] { new[] { "ja_JP.UTF-8", "ja-JP" }, new[] { "zh_TW.UTF-8", "zh-TW" }, new[] { "sv_SE.UTF-8", "en-US" } })
            {
                using (var updater = new ChildProgram(Launcher, Options, "LANG=" + culture[0], "LC_ALL=" + culture[0]))
                {
                    Assert.True(updater.WaitForOutput("function SYLERIXDesktopUpdateInstallApp"), updater.Output);
                    string output = updater.Output;
                    Assert.Contains("browser: init locale=" + culture[1] + " ", output);
                    Assert.Contains("browser: open http://127.0.0.1:8085/install/?addinmode=solidworks&utm_medium=NATIVE_APP", output);
                    Assert.Equal(4, output.Split(new[] { "browser: script " }, System.StringSplitOptions.None).Length - 1);
                    Assert.Equal(3, output.Split(new[] { "data-id=A1]" }, System.StringSplitOptions.None).Length - 1);
                    Assert.Contains("appId: 'A1'", output);
                }
            }
        }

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
                    Assert.True(updater.Process.WaitForExit(10000));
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
                    string question = ChildProgram.WaitForWindow("^SOLIDWORKS$");
                    Assert.NotNull(question);
                    Assert.DoesNotContain("launchApp", updater.Output);
                    ChildProgram.Xdotool("key --window " + question + " Return");
                    Assert.True(updater.WaitForOutput("launchApp"), updater.Output);
                    Assert.True(cad.WaitForExit(15000));
                    Assert.False(updater.WaitForOutput("browser: exit", 2));
                    using (StandInProcess(folder, "ENOUSWCOpen", 3))
                        Assert.True(updater.WaitForOutput("browser: exit"), updater.Output);
                }
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(InstalledKey, false);
                Directory.Delete(folder, true);
            }
        }
    }
}
