using LorviNix.lang;
using Tests.Support;
using Xunit;

namespace Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void IncompleteCommandLineShowsTheMissingLauncherMessageAndEnds()
        {
            using (var updater = new ChildProgram("LorviNix.exe", "--AppName A1 --AppDisplay \"App One\""))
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
    }
}
