// Stand-in CAD host: the print add-in ("connect make" / "disconnect make") and the calls the add-in
// manager makes on its static entry SldWorksEventHandlerGlobal ("global METHOD ARG...").
// The add-in's SWAddinComponent.ConnectToAddin touches WPF (System.Windows.Application), which
// Mono lacks, so the runtime cannot compile that method and the call fails before its first line.
// The host prints that failure as it is and then does itself what the container holds after a
// connect: the add-in's SWX3DECEFBrowserHandler as the panel's callbacks (which registers the page
// objects sw3DPrintConnector and swAddinContainerHelper on each address change), and
// SldWorksEventHandlerGlobal.SetAddinManager / AttachSldWorksEvents(app, public services, passport).
// DisconnectFromAddin then fails on the references the failed connect never set; the host undoes
// its own steps (UnregisterJavaScriptObject, DetachSldWorksEvents).
extern alias SL;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using SL::SelraLor;
using SL::SolidWorks.Interop.sldworks;

namespace CadHost
{
    public partial class Host
    {
        SlApp slApp;
        SlManager slManager;
        SWAddinComponent make;
        SWX3DECEFBrowserHandler makeHandler;

        void RegisterMake()
        {
            Addins["make"] = new Addin { Connect = ConnectMake, Disconnect = DisconnectMake };
            Add("global", "global METHOD ARG...      the add-in manager calls SldWorksEventHandlerGlobal.METHOD of the print add-in", a =>
            {
                string[] w = Split(a);
                MethodInfo m = typeof(SldWorksEventHandlerGlobal).GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(x => x.Name == w[0] && x.GetParameters().Length == w.Length - 1);
                if (m == null) { Print("make: SldWorksEventHandlerGlobal has no method " + w[0] + " taking " + (w.Length - 1) + " arguments"); return; }
                object result = m.Invoke(null, w.Skip(1).ToArray());
                if (m.ReturnType != typeof(void)) Print("make: " + w[0] + " returned " + result);
            });
        }

        bool ConnectMake()
        {
            if (slApp == null) slApp = new SlApp(Model, Container);
            IntPtr unknown = Marshal.GetIUnknownForObject(slApp);
            object app = Marshal.GetTypedObjectForIUnknown(unknown, typeof(object).Assembly.GetType("System.__ComObject"));
            Marshal.Release(unknown);
            slManager = new SlManager(Container, app);
            make = new SWAddinComponent();
            try { return make.ConnectToAddin(slManager); }
            catch (Exception e) { Print("make: ConnectToAddin failed: " + e.GetType().Name + ": " + e.Message); }
            Print("make: the host sets up what the container holds after a connect: the panel's browser handler and SldWorksEventHandlerGlobal.AttachSldWorksEvents");
            makeHandler = new SWX3DECEFBrowserHandler(slManager);
            Container.Panel.Handler = new SlBrowserHandler(makeHandler);
            Print("container: panel callbacks go to " + makeHandler.GetType().Name + " of the print add-in");
            SldWorksEventHandlerGlobal.SetAddinManager(slManager);
            string passport = SWX3DEPrintJavaScriptObjectApi.getTestPassport().Length > 0 ? SWX3DEPrintJavaScriptObjectApi.getTestPassport() : slManager.GetPassportURL();
            SldWorksEventHandlerGlobal.AttachSldWorksEvents((ISldWorks)app, slManager.GetMyAppPublicServices(), passport);
            Addins["make"].Failed = true;
            return true;
        }

        bool DisconnectMake()
        {
            if (makeHandler == null) return make.DisconnectFromAddin();
            try { make.DisconnectFromAddin(); }
            catch (Exception e) { Print("make: DisconnectFromAddin failed: " + e.GetType().Name + ": " + e.Message); }
            Print("make: the host undoes its own connect steps");
            Container.Panel.Handler = null;
            Print("container: panel callbacks of the print add-in dropped");
            makeHandler.UnregisterJavaScriptObject();
            SldWorksEventHandlerGlobal.DetachSldWorksEvents();
            makeHandler = null;
            Print("cad: COM references to the application left: " + Marshal.Release(Marshal.GetIUnknownForObject(slApp)));
            Addins["make"].Failed = true;
            return true;
        }
    }
}
