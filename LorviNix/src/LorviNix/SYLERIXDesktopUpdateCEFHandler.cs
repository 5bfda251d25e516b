/*
 * Reacts to the embedded browser's events for the updater window. Address changes are remembered.
 * When a load finishes on the page that OpenURL opened, scripts are injected that install the app
 * named on the command line and mirror the page's progress text into a spinner overlay. Popup
 * requests are treated as installer downloads: only an .msi on the opened page's host is fetched
 * into the user's Downloads folder and run through msiexec with elevation. Every other callback is
 * left empty.
 */
using System;
using System.Linq;
using SolidWorks.Interop.swcefcomwrapper;
using System.Windows.Forms;
using System.Diagnostics;

using System.IO;
using System.Net;

namespace LorviNix
{
    public class SYLERIXDesktopUpdateCEFHandler : SWCEFComBrowserHandler, ISWCEFComBrowserHandler, IDisposable
    {
        /// <summary>
        /// This field is static, so it is shared by all handler instances; it holds the last
        /// address reported by the browser and is read in LoadEndNotify.
        /// </summary>
        private static string _Address;

        public void AddressChangeNotify(string NewAddress)
        {
            _Address = NewAddress;
        }

        public bool BeforePopupNotify(string URL, ref bool Popup)
        {
            try
            {
                // Force TLS 1.2
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                if (string.IsNullOrWhiteSpace(URL))
                    throw new ArgumentException("Download URL is empty or null.");

                // Build a path in the user’s Downloads folder
                string downloadsPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    "Downloads");
                // LocalPath leaves out the query, so ?x=1 never enters the file name; a URL ending
                // in "/" yields an empty name, which then fails the .msi test.
                string fileName = Path.GetFileName(new Uri(URL).LocalPath);
                string destinationPath = Path.Combine(downloadsPath, fileName);

                // Only an .msi file on the server of the page the updater opened
                if (new Uri(URL).Host != SYLERIXDesktopUpdateCEF.GetUri().Host || !fileName.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("Download URL is not an .msi file on the page's server.");

                // Download the file using WebClient
                using (var client = new WebClient())
                {
                    // The download blocks this callback until the file has been fully written.
                    client.DownloadFile(URL, destinationPath);
                }

                // Launch msiexec with elevation to install the package
                var startInfo = new ProcessStartInfo
                {
                    FileName = "msiexec",
                    Arguments = $"/i \"{destinationPath}\"",
                    UseShellExecute = true,
                    Verb = "runas"  // prompt for elevation
                };

                // UseShellExecute must be true for the "runas" verb to take effect; Start returns
                // at once without waiting for the installer.
                Process.Start(startInfo);

                // Prevent the browser from navigating
                Popup = false;
                return false;
            }
            catch (Exception ex)
            {
                // The box is shown on the callback's thread and blocks it until dismissed.
                MessageBox.Show(
                    $"Error during MSI handling:\n{ex.Message}",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                // Stop any further navigation
                Popup = false;
                return false;
            }
        }

        public void LoadEndNotify(int httpStatus)
        {
            try
            {
                if (!string.IsNullOrEmpty(_Address) &&
                    SYLERIXDesktopUpdateCEF.GetUri() != null &&
                    new Uri(_Address).PathAndQuery.Contains(SYLERIXDesktopUpdateCEF.GetUri().PathAndQuery))
                {
                    // While an element whose data-id equals the AppName value exists, clicks the
                    // first btn-primary in the parent of the first compass-install-desc element.
                    // Once that data-id element is gone, it stops rescheduling. The value is
                    // spliced into the selector unquoted.
                    SYLERIXDesktopUpdateCEF.ExecuteJS(
                                        @"(function SYLERIXDesktopUpdateUpgradePromptClick() {
                                          if (document.querySelector(""[data-id=" + SYLERIXDesktopUpdateCmdLine.GetValue(SYLERIXDesktopUpdateCmdLine.Names.AppName) + @"]"")) {
                                            if (document.getElementsByClassName(""compass-install-desc"").length > 0) {
                                              var modalbodychild = document.getElementsByClassName(
                                                ""compass-install-desc""
                                              )[0].parentElement;
                                              if (modalbodychild.getElementsByClassName(""btn-primary"").length > 0) {
                                                modalbodychild.getElementsByClassName(""btn-primary"")[0].click();
                                              }
                                            }
                                            setTimeout(SYLERIXDesktopUpdateUpgradePromptClick, 200);
                                          }
                                        })();"
                                        );

                    // Copies non-empty compass-overlay-text into the spinner text and hides the
                    // spinner bar. Its setTimeout sits outside every if, so it polls for the life
                    // of the page, and it changes nothing until the spinner from the fourth script
                    // exists.
                    SYLERIXDesktopUpdateCEF.ExecuteJS(
                                        @"(function SYLERIXDesktopUpdateCompassOverlay() {
                                        if (document.querySelector(""[data-id=" + SYLERIXDesktopUpdateCmdLine.GetValue(SYLERIXDesktopUpdateCmdLine.Names.AppName) + @"]"")) {
                                                if(document.getElementsByClassName(""compass-overlay-text"").length > 0) {
                                                    var overlaytext = document.getElementsByClassName(""compass-overlay-text"")[0];
                                                    if(overlaytext.innerText != '') {
                                                        var spinnertext = document.getElementById('SYLERIXDesktopUpdateSpinnerText');
                                                        if(spinnertext) {
                                                            spinnertext.innerText = overlaytext.innerText;
                                                        }

                                                        var spinnerbar = document.getElementById('SYLERIXDesktopUpdateSpinnerBar');
                                                        if(spinnerbar) {
                                                            spinnerbar.style.display = 'none';
                                                        }
                                                }
                                            }
                                        }
                                        setTimeout(SYLERIXDesktopUpdateCompassOverlay, 200); 
                                      })();"
                                        );

                    // Polls until a coachmark close button appears, clicks it once and then stops.
                    SYLERIXDesktopUpdateCEF.ExecuteJS(
                                        @"(function SYLERIXDesktopUpdateCoachMark() {
                                        if (document.getElementsByClassName(""ds-coachmark-close"").length > 0) {
                                                var coachmarkclose = document.getElementsByClassName(""ds-coachmark-close"")[0];
                                                coachmarkclose.click();
                                            }
                                        else {
                                            setTimeout(SYLERIXDesktopUpdateCoachMark, 200);
                                        }
                                      })();"
                                        );

                    // Waits until the app element appears, then appends the spinner overlay and
                    // publishes installApp for the AppName id. The spinner's presence acts as a
                    // guard, so the publish runs only once per page even when the scripts were
                    // injected more than once.
                    SYLERIXDesktopUpdateCEF.ExecuteJS(
                                        @"(function SYLERIXDesktopUpdateInstallApp() {
                                        if(document.querySelector('[data-id=" + SYLERIXDesktopUpdateCmdLine.GetValue(SYLERIXDesktopUpdateCmdLine.Names.AppName) + @"]')) {
                                            if(document.getElementById('SYLERIXDesktopUpdateSpinner')) {
                                            }
                                            else {
                                                document.body.insertAdjacentHTML('beforeend', ""<div id='SYLERIXDesktopUpdateSpinner' class='mask' style='display:block;'> \
                                                    <div class='mask-wrapper'> \
                                                        <div class='mask-content'> \
                                                            <div id='SYLERIXDesktopUpdateSpinnerBar' class='spinner spinning fade in' style='transform: translate3d(0px,0px,0px); display: inline-block;'> \
                                                                <span class='spinner-bar'></span> \
                                                                <span class='spinner-bar spinner-bar1'></span> \
                                                                <span class='spinner-bar spinner-bar2'></span> \
                                                                <span class='spinner-bar spinner-bar3'></span> \
                                                            </div> \
                                                            <span id='SYLERIXDesktopUpdateSpinnerText' class='text'></span> \
                                                        </div> \
                                                    </div> \
                                                </div>"");

                                                var i3DXCompassPubSub = require('DS/i3DXCompassServices/i3DXCompassPubSub')
                                                if (i3DXCompassPubSub) {
                                                        i3DXCompassPubSub.publish('installApp', {appId: '" + SYLERIXDesktopUpdateCmdLine.GetValue(SYLERIXDesktopUpdateCmdLine.Names.AppName) + @"',widgetId: 'dummy', silent: true});
                                                }
                                            }
                                        }
                                        else {
                                            setTimeout(SYLERIXDesktopUpdateInstallApp, 200);
                                        }})();"
                                        );
                }
            }
            catch (Exception e)
            {
                // Failures such as a malformed _Address are only written to the console, leaving
                // the page without the injected scripts.
                Console.WriteLine(e);
            }
        }
        /// <summary>
        /// The remaining callbacks are empty: they change no ref argument, so each event keeps
        /// whatever values the browser passed in.
        /// </summary>
        public void LoadStartNotify(int TransitionType) { }
        public void LoadingStateChangeNotify(bool IsLoading, bool CanGoBack, bool CanGoForward) { }
        public void BrowserCreatedNotify() { }
        public void BeforeDownloadNotify(ref string DownloadPathName, ref bool CanBeDownloaded, ref bool ShowSaveAsDialog) { }
        public void DownloadCompletedNotify(string DownloadPathName) { }
        public void BeforeBrowseNotify(string RequestURL, bool UserGesture, bool IsRedirect, ref bool cancelNavigation) { }
        public void ResourceRedirectNotify(string OldURLStr, ref string NewURLStr, int StatusCode) { }
        public void ResourceResponseNotify(ref string URLStr, ref bool ModifyRequest, int ResourceType) { }
        public void BeforeResourceLoadNotify(ref string URLStr, ref string requestTypeName) { }
        public void GetAuthCredentialsNotify(ref string origin_url, ref bool isProxy, ref string host,
                                                    int port, ref string realm, ref string scheme,
                                                    ref bool shouldContinue, ref string username, ref string password)
        { }
        public void ResourceLoadCompleteNotify(string RequestURL, string jsonStr) { }
        public void EscapeKeyNotify() { }
        public void SetOwnerWndHandle(long BHandle) { }

        /// <summary>
        /// Only suppresses finalization; there is nothing else to release.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

}
