/*
 * Wraps an embedded browser application created through COM as a lazily built singleton, so the
 * first call to any static method runs the private constructor. That constructor gets a token,
 * applies the settings, starts the browser engine, seeds cookies, and then gets browser 7778 and
 * hooks the handler to it, in that order. The static methods all act on that one instance. OpenURL
 * records the page Uri that the handler later compares page addresses and download hosts against.
 * Most members do nothing when no browser was obtained.
 */
using System;
using SolidWorks.Interop.swcefcomwrapper;
using System.Windows.Forms;
using System.IO;
namespace LorviNix
{
    public sealed class SYLERIXDesktopUpdateCEF
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the handler already exists when
        /// it is registered as the browser callback.
        /// </summary>
        public SYLERIXDesktopUpdateCEFHandler _CEFHandler = new SYLERIXDesktopUpdateCEFHandler();

        SWCEFComApplication _CEFApp;
        SWCEFComToken _CEFToken;
        SWCEFComSettings _CEFSettings;
        SWCEFComBrowser _CEFBrowser;
        private Uri _Uri;

        /// <summary>
        /// Lazy&lt;T&gt; built from a factory alone runs the constructor once even if the UI thread
        /// and the background worker reach Instance at the same time.
        /// </summary>
        private static readonly Lazy<SYLERIXDesktopUpdateCEF> _Instance =
        new Lazy<SYLERIXDesktopUpdateCEF>(() => new SYLERIXDesktopUpdateCEF());
        private static SYLERIXDesktopUpdateCEF Instance { get { return _Instance.Value; } }

        private SYLERIXDesktopUpdateCEF()
        {
            // With throwOnError true, an unregistered class makes this throw, and the exception
            // surfaces from the first static call that reads Instance.
            Type SYLERIXDesktopUpdateCEFAppType = Type.GetTypeFromCLSID(new Guid("3DB0ECFC-7271-457C-9C7B-5B6D48A73A2B"), true);

            _CEFApp = (SWCEFComApplication)Activator.CreateInstance(SYLERIXDesktopUpdateCEFAppType);
            if (_CEFApp != null)
            {
                _CEFToken = _CEFApp.GetToken("LorviNix", "");

                _CEFSettings = _CEFApp.GetSwCEFComSettings(_CEFToken);
                if (_CEFSettings != null)
                {
                    _CEFSettings.MultiThreadedMessageLoop = true;
                    _CEFSettings.RemoteDebuggingPort = 0;
                    _CEFSettings.Locale = lang.LangResourceManager.GetLocale();
                    _CEFSettings.PersistSessionCookies = true;
                    _CEFSettings.CachePath = Path.Combine(Path.GetTempPath(), "swcefcache\\LorviNix");
                    // The settings must be filled in before InitCef, because this call consumes
                    // them.
                    _CEFApp.InitCef(_CEFToken, _CEFSettings);
                    // Cookies are seeded after the engine starts and before the browser is
                    // created, so the first page load already carries them.
                    SWXDesktopUpdateCASHelper.SetCookies(_CEFApp.GetSwCEFComCookieManager(_CEFToken));

                    // The id 7778 must match the one used when registering and unregistering the
                    // callback.
                    _CEFBrowser = _CEFApp.GetSwCEFBrowser(_CEFToken, 7778);
                    if (_CEFBrowser != null)
                    {
                        _CEFApp.RegisterSwCEFBrowserCallback(_CEFToken, 7778, _CEFBrowser, _CEFHandler);
                    }
                }
            }
        }

        // This Method is used to open the URL.
        public static void OpenURL(String Url, Form Form)
        {
            if (Instance._CEFBrowser != null)
            {
                // Stores the Uri before navigating so that handler callbacks arriving during the
                // load can read it, and a non-absolute Url throws here before the browser is
                // touched.
                Instance._Uri = new Uri(Url);
                Instance._CEFBrowser.URL = Url;
                Instance._CEFBrowser.StartBrowser((long)Form.Handle);
                Instance._CEFBrowser.ResizeBrowser(Form.Width, Form.Height);
            }
        }

        public static Uri GetUri()
        {
            return Instance._Uri;
        }

        public static void Resize(int Width, int Height)
        {
            if (Instance._CEFBrowser != null)
            {
                // Subtracts 15 from the width and 50 from the height, so outer bounds of 879x662
                // give a browser of 864x612.
                Instance._CEFBrowser.ResizeBrowser(Width - 15, Height - 50);
            }
        }

        public static void ExecuteJS(string js)
        {
            // Any failure is swallowed, so callers on the background thread never see script
            // errors.
            try
            {
                if (Instance._CEFBrowser != null)
                {
                    Instance._CEFBrowser.ExecuteJS(js);
                }
            }
            catch (Exception) { }
        }

        public static void UnRegisterSwCEFBrowser(Form frm)
        {
            // Passes a null token and the form's window handle, with the same browser id 7778 used
            // at registration.
            Instance._CEFApp.UnRegisterSwCEFBrowserCallback2(null,
                7778, Instance._CEFBrowser, frm.Handle);
        }

        public static void ExitSwCEF()
        {
            Instance._CEFApp.ExitCef(null);
        }
    }
}
