using LorviNix.lang;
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
    }
}
