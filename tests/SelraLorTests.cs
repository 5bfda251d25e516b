/*
 * Checks the print add-in's host-free rules against real machine state and restores every value it
 * changes in a finally block, so earlier runs and the order of tests don't matter. The update
 * check sends its request through the default web proxy to a loopback listener, which answers with
 * a canned report. The ignored version is read from and written to the current user's registry
 * key.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using SelraLor;
using Xunit;

// The print add-in's rules that need no host: the update check with the version the user chose
// to ignore (kept in the registry, Mono's own under Mono), the COM registration's key and the
// immersive Make setting.
public class SelraLorTests
{
    /// <summary>
    /// Current-user key that holds the IgnoreUpdate value; the update test clears it first and puts
    /// it back afterwards.
    /// </summary>
    const string AddinKey = @"SOFTWARE\SolidWorks\3DEXPERIENCEMarketplaceAddin";

    // Answers the next request on the listener (the update server, reached as the web proxy)
    // with the given report text.
    static Task Serve(TcpListener listener, string report)
    {
        // Runs on the thread pool so the test thread can make its blocking update request while
        // this task answers. It accepts exactly one connection, so each update check needs its own
        // Serve call.
        return Task.Run(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                StringBuilder request = new StringBuilder();
                byte[] buffer = new byte[4096];
                int read;
                // Reads only until the blank line that ends the headers, or until the stream ends;
                // the request's content is never checked.
                while (!request.ToString().Contains("\r\n\r\n") && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    request.Append(Encoding.ASCII.GetString(buffer, 0, read));
                byte[] body = Encoding.ASCII.GetBytes(report);
                // Content-Length is taken from the encoded body and the connection is closed, so
                // the client reads exactly the report, and the next check opens a new connection
                // for the next Serve call.
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        });
    }

    [Fact]
    public void UpdateCheckSkipsOnlyTheIgnoredVersion()
    {
        object saved;
        // Saves any existing ignored version and deletes it, so the check starts with nothing
        // ignored.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinKey))
        {
            saved = key.GetValue("IgnoreUpdate");
            key.DeleteValue("IgnoreUpdate", false);
        }
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint to build
        // the proxy address.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        IWebProxy oldProxy = WebRequest.DefaultWebProxy;
        // The default proxy is process-wide, so the add-in's request reaches the listener without
        // any change to the add-in.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/", true);
        try
        {
            SWX3DPrintApi api = new SWX3DPrintApi();
            // With no stored value the getter returns an empty string, not null.
            Assert.Equal("", SWX3DPrintApi.getIgnoreUpdateVersion());

            Task served = Serve(listener, "v=2.0.1,u=mandatory,f=http://127.0.0.1/MP.zip");
            Assert.Equal("updateRequired=True&mandatory=True&newVersion=2.0.1", api.updateMarketPlaceAddin("1.0.0.0"));
            // The 10-second limit turns a hung exchange into a failure instead of a blocked test
            // run.
            Assert.True(served.Wait(10000));
            Assert.False(api.ignoreUpdateVersion("2.0.1"));

            // Ignoring stores the version the last check found.
            api.setIgnoreUpdateVersion();
            Assert.Equal("2.0.1", SWX3DPrintApi.getIgnoreUpdateVersion());
            // Only an exact version match is ignored: 2.0.1 is skipped, while 2.0.2 would still be
            // offered.
            Assert.True(api.ignoreUpdateVersion("2.0.1"));
            Assert.False(api.ignoreUpdateVersion("2.0.2"));

            served = Serve(listener, "v=2.0.1,u=mandatory,f=http://127.0.0.1/MP.zip");
            // The same report, once its version is ignored, reduces the answer to
            // updateRequired=False with no other fields.
            Assert.Equal("updateRequired=False", api.updateMarketPlaceAddin("1.0.0.0"));
            Assert.True(served.Wait(10000));
        }
        finally
        {
            // The proxy is restored first because it is global and would redirect other tests'
            // requests.
            WebRequest.DefaultWebProxy = oldProxy;
            listener.Stop();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinKey))
            {
                // If no value existed before, the key is left without one rather than given an
                // empty value.
                if (saved != null)
                    key.SetValue("IgnoreUpdate", saved);
                else
                    key.DeleteValue("IgnoreUpdate", false);
            }
        }
    }

    [Fact]
    public void ComRegistrationWritesTheComponentKeyAndUnregistrationRemovesIt()
    {
        // The helper runs registration, checks the given key and its text, runs unregistration,
        // and checks that the key is gone.
        Tests.Support.ComRegistration.RoundTrip(() => SWAddinComponent.RegisterFunction(typeof(SWAddinComponent)),
            () => SWAddinComponent.UnregisterFunction(typeof(SWAddinComponent)),
            @"SOFTWARE\SolidWorks\SW3DEAddinComponents\{9FE4EE52-15F2-4888-8C80-882B113FBF7C}", "3DEXPERIENCE Make addin component");
    }

    [Fact]
    public void ImmersiveMakeIsOnUnlessTheSettingIsOne()
    {
        const string Setting = "SWAddinDisableImmsersiveMake";
        string saved = Environment.GetEnvironmentVariable(Setting);
        try
        {
            Environment.SetEnvironmentVariable(Setting, null);
            // Only the exact value "1" turns the mode off; unset, "0" and "yes" all leave it on.
            Assert.True(SWX3DPrintApi.IsImmersiveMake());
            Environment.SetEnvironmentVariable(Setting, "1");
            Assert.False(SWX3DPrintApi.IsImmersiveMake());
            Environment.SetEnvironmentVariable(Setting, "0");
            Assert.True(SWX3DPrintApi.IsImmersiveMake());
            Environment.SetEnvironmentVariable(Setting, "yes");
            Assert.True(SWX3DPrintApi.IsImmersiveMake());
        }
        finally
        {
            // Restoring a null saved value removes the variable again.
            Environment.SetEnvironmentVariable(Setting, saved);
        }
    }
}
