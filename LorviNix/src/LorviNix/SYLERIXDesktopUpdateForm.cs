/*
 * The updater window hosts the browser and navigates it on load to the IFWeUrl page with add-in
 * query parameters, passing size changes on to the browser. A background worker polls for
 * installer processes. Once the installer GUI exits and the registry entry is found, it asks
 * whether to restart, may close the SLDWORKS process, and waits for ENOUSWCOpen. It then closes
 * the form and exits the application. Closing the form unregisters the browser and shuts down the
 * browser engine.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;

namespace LorviNix
{
    public partial class SYLERIXDesktopUpdateForm : Form
    {
        BackgroundWorker _BackgroundWorker = new BackgroundWorker();

        public SYLERIXDesktopUpdateForm()
        {
            InitializeComponent();

            // The worker starts in the constructor, so polling begins before Load has navigated
            // anywhere.
            _BackgroundWorker.DoWork += WatchForInstallStart;
            _BackgroundWorker.RunWorkerAsync();
        }

        private void SYLERIXDesktopUpdateForm_Load(object sender, EventArgs e)
        {
            {
                string uri = SYLERIXDesktopUpdateCmdLine.GetValue(SYLERIXDesktopUpdateCmdLine.Names.IFWeUrl);
                if (!uri.EndsWith("/"))
                {
                    uri += "/";
                }

                SYLERIXDesktopUpdateCEF.OpenURL(
                            String.Format("{0}?addinmode=solidworks&utm_medium=NATIVE_APP",
                            uri), this
                );

                this.BringToFront();
            }
        }

        private void SYLERIXDesktopUpdateForm_SizeChanged(object sender, EventArgs e)
        {
            Control control = (Control)sender;
            // Passes the outer bounds, border included, which Resize then trims.
            if (control != null) SYLERIXDesktopUpdateCEF.Resize(control.Bounds.Width, control.Bounds.Height);
        }

        // Searching in the registry if UES installed
        private bool IsUESInstalled()
        {
            // Returns true only when the default value of this InprocServer32 key is a string
            // naming a file that exists.
            string keyPath = @"CLSID\{DD2533E5-1513-40D8-82B4-927790D0A896}\InprocServer32";
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyPath))
            {
                if (key != null)
                {
                    object value = key.GetValue("");
                    if (value is string dllPath)
                    {
                        return File.Exists(dllPath);
                    }
                }
            }
            return false;
        }    

        // End SOLIDWORKS process
        private void CloseSolidWorks(DialogResult result)
        {
            // Acts only on Yes and only on the first SLDWORKS process found. It asks the process
            // to close its main window and kills it if it has not exited after 5 seconds, with
            // errors ignored.
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                Process[] processByName = Process.GetProcessesByName("SLDWORKS");
                if (processByName.Length > 0)
                {
                    var sw = processByName[0];
                    try
                    {
                        sw.CloseMainWindow();
                        if (!sw.WaitForExit(5000))
                        {
                            sw.Kill();
                        }
                    }
                    catch (Exception ex){ }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. It polls every 100 ms, showing the uninstalling text each
        /// time the TUI process is seen, and keeps polling until a DSYInsAppliGUI process appears.
        /// </summary>
        private async void WatchForInstallStart(object sender, DoWorkEventArgs e)
        {
            bool launched = false;
            Process instGUI = null;
            bool launchedAppEXP = false;

            while (!launched)
            {
                // @note: do not permanently wait to avoid showing the windows for a long time
                System.Threading.Thread.Sleep(100);
                Process[] processByNameTui = Process.GetProcessesByName("DSYInsAppliTUI");
                if (processByNameTui.Length > 0)
                {
                    SYLERIXDesktopUpdateCEF.ExecuteJS(
                                @"var spinnertext = document.getElementById('SYLERIXDesktopUpdateSpinnerText');
                                              if(spinnertext) {
                                                  spinnertext.innerText = '" + lang.LangResourceManager.Uninstalling + @"'
                                              }

                                              var spinnerbar = document.getElementById('SYLERIXDesktopUpdateSpinnerBar');
                                              if(spinnerbar) {
                                                  spinnerbar.style.display = 'none';
                                              }"
                        );
                }

                var processByName = Process.GetProcessesByName("DSYInsAppliGUI");
                if (processByName.Length > 0)
                {
                    launched = true;
                    instGUI = processByName[0];
                }
            }

            try
            {
                // Blocks until that installer GUI exits; any error is ignored and the flow
                // continues.
                instGUI.WaitForExit();
            }
            catch (Exception ex) { }

            // @note: sleep 500 ms to ensure that UES is installed in the registry
            System.Threading.Thread.Sleep(500);
            // Without the registry entry, it skips the prompt and the form close and goes straight
            // to Application.Exit.
            if (IsUESInstalled())
            {
                // The prompt blocks the worker thread until it is answered.
                DialogResult result = MessageBox.Show("The ‘Design with SOLIDWORKS’ 3DEXPERIENCE Add-in has been successfully installed.\nTo complete the installation, SOLIDWORKS needs to restart.\n\nWould you like to restart SOLIDWORKS now?",
                                "SOLIDWORKS",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Information);

                // 2d SOLIDWORKS icon not showing if SOLIDWORKS launch together with app. 
                // Use JS for this case
                SYLERIXDesktopUpdateCEF.ExecuteJS(
                            @"
                var i3DXCompassPubSub = require('DS/i3DXCompassServices/i3DXCompassPubSub');
                if (i3DXCompassPubSub) {
                i3DXCompassPubSub.publish('launchApp', {
                    appId: 'ENOUSWC_AP',
                    widgetId: 'dummy',
                    silent: true
                });
                }"
                            );
                System.Threading.Thread.Sleep(500);
                CloseSolidWorks(result);

                // @note: Wait up to 60 s for the launched app process to start
                int waited = 0;
                // At most 120 polls of 500 ms each, so the wait ends after about 60 seconds even
                // if ENOUSWCOpen never starts.
                while (!launchedAppEXP && waited++ < 120)
                {
                    Process[] processByNameApp = Process.GetProcessesByName("ENOUSWCOpen");
                    if (processByNameApp.Length > 0)
                    {
                        launchedAppEXP = true;
                    }
                    System.Threading.Thread.Sleep(500);
                }

                // Close must run on the UI thread, hence Invoke, and it raises FormClosing, which
                // shuts the browser down.
                Invoke(new Action(Close));
            }

            Application.Exit();
        }

        /// <summary>
        /// The callback is unregistered with the form's handle before the form is disposed and the
        /// engine exits. The two collect-and-finalize rounds let objects freed by the first round's
        /// finalizers be collected too.
        /// </summary>
        private void SYLERIXDesktopUpdateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            SYLERIXDesktopUpdateCEF.UnRegisterSwCEFBrowser(this);
            this.Dispose();
            SYLERIXDesktopUpdateCEF.ExitSwCEF();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
