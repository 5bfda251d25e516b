/*
 * Entry point of a Windows Forms program: it shows a localized warning and quits when
 * SYLERIXDesktopUpdateCmdLine.IsValid() is false, and otherwise runs SYLERIXDesktopUpdateForm
 * until that form closes.
 */
using System;
using System.Windows.Forms;

namespace LorviNix
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Both calls must come before the first window is created, and the message box counts
            // as one, or SetCompatibleTextRenderingDefault throws.
            Application.SetCompatibleTextRenderingDefault(false);
            if (!SYLERIXDesktopUpdateCmdLine.IsValid())
            {
                MessageBox.Show(String.Join(Environment.NewLine, lang.LangResourceManager.Missing3DEXPERIENCELauncher1,
                    lang.LangResourceManager.Missing3DEXPERIENCELauncher2, lang.LangResourceManager.Missing3DEXPERIENCELauncher3,
                    lang.LangResourceManager.Missing3DEXPERIENCELauncher4, lang.LangResourceManager.Missing3DEXPERIENCELauncher5),
                    lang.LangResourceManager.Missing3DEXPERIENCELauncherTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Application.Run(new SYLERIXDesktopUpdateForm());
        }
    }
}
