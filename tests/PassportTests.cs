/*
 * Exercises SWXHTTPService's passport helpers through a shared WebFixture, and the "web"
 * collection keeps these tests from running in parallel with other tests that use it. Several
 * members of SWXHTTPService keep static state: proxy credentials, the tenant, and what they read
 * from SWMP_LOG and SWMP_CAS_CLUSTER_KEY. Every test that changes such state restores it in a
 * finally block, so a failed assertion cannot leak it into later tests. Cookie layouts are checked
 * through the local Layout helper, which reads back what SetCasCookieToContainer put into a
 * CookieContainer.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using SWXHTTPUtils;
using Xunit;

// SWXHTTPService's passport helpers against the web stand-in (in-process, through the default proxy)
// and the native stand-in (LD_LIBRARY_PATH=out/lib): user, language, CAS pages, cookie layouts.
[Collection("web")]
public class PassportTests
{
    /// <summary>
    /// Cas is a whole cookie pair with its key, which is the form the service methods take. The
    /// "EU1" tenant matches Passport's host in the isMultiTenant checks below, while "US2" does
    /// not.
    /// </summary>
    const string Passport = "http://eu1-passport.plat.test/iam", Cas = "CASTGC=TGT-standin";
    readonly WebFixture fixture;
    /// <summary>
    /// Instance calls go through this service, but hasProxy, SetTenant and the cookie helpers are
    /// static, so state they share outlives a single test.
    /// </summary>
    readonly SWXHTTPService service = new SWXHTTPService();

    public PassportTests(WebFixture fixture) { this.fixture = fixture; }

    [Fact]
    public void PassportCallsAnswerFromTheServices()
    {
        // A fresh temporary file receives whatever is logged while SWMP_LOG names it. The
        // assertion reads it to see that GetUserID turned delegated authentication off.
        string log = Path.GetTempFileName();
        Environment.SetEnvironmentVariable("SWMP_LOG", log);
        try
        {
            Assert.Equal("user1", service.GetUserID(Passport, Cas));
            Assert.Contains("SWHttpService_SetPassportDelegatedAuthentication(false)", File.ReadAllText(log));
        }
        finally
        {
            // The variable is cleared before the file is deleted, so the calls that follow in this
            // test do not log to a removed file.
            Environment.SetEnvironmentVariable("SWMP_LOG", null);
            File.Delete(log);
        }
        // SetPassportLanguage answers with the user id. The following read proves the change took,
        // and switching back to "en" afterwards leaves the passport as other tests expect it.
        Assert.Equal("user1", service.SetPassportLanguage(Passport, Cas, "de"));
        Assert.Equal("de", service.GetUserLanguage(Passport, Cas));
        service.SetPassportLanguage(Passport, Cas, "en");
        // A wrong CAS value gives an empty user id rather than an exception.
        Assert.Equal("", service.GetUserID(Passport, "CASTGC=wrong"));
        Assert.Contains("<body>apps.plat.test</body>", service.HttpRequestGet("http://apps.plat.test/page", Passport, Cas));
        Assert.Contains("\"platforms\":[{\"id\":\"OnPremise\"},{\"id\":\"R1\"}]", service.GetUserPlatformData("http://myapps.plat.test/enovia", Passport, Cas));
        Assert.Equal("2026x.1", service.GetPlatformVersion("http://r1.plat.test/", Passport, Cas));
        // The entitlement field holds the entitlement JSON Base64-encoded from UTF-8, so the
        // expected prefix is built the same way.
        Assert.Contains("\"entitlement\":\"" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("[{\"id\":\"ENT1\",\"user\":\"user1\"}]")), service.GetEntitlement("http://dsx.plat.test", Passport, Cas));
        Assert.Equal("127.0.0.1", service.GetProxyUrl(Passport));
    }

    [Fact]
    public void UserAndLanguageFallBackToTheTextOfABodyThatIsNotJson()
    {
        // Files under the fixture's Files folder, in a subfolder named after a host, are served
        // for that host.
        string folder = Directory.CreateDirectory(Path.Combine(fixture.Web.Files, "user.files.test")).FullName;
        File.WriteAllText(Path.Combine(folder, "me.txt"), "<p>\"username\":\"user2\",\"language\":\"pt\"</p>");
        File.WriteAllText(Path.Combine(folder, "none.txt"), "<p>nobody</p>");
        // the passport URL ends in '?', so the service path becomes the query of a served file
        Assert.Equal("user2", service.GetUserID("http://user.files.test/me.txt?", Cas));
        Assert.Equal("pt", service.GetUserLanguage("http://user.files.test/me.txt?", Cas));
        // With no "username" in the text, the user id comes back empty.
        Assert.Equal("", service.GetUserID("http://user.files.test/none.txt?", Cas));
    }

    [Fact]
    public void ProxyCredentialsGoToTheRequestsProxy()
    {
        try
        {
            // The proxy settings are passed as JSON. The state they set is what SetProxy and
            // hasProxy read afterwards.
            service.InitProxyCredential("{\"proxy\":true,\"url\":\"http://proxy.test\",\"username\":\"u\",\"password\":\"p\"}");
            var request = (HttpWebRequest)WebRequest.Create(Passport);
            // SetProxy takes the request by ref and fills in its Proxy, whose credentials must be
            // the user name and password given above.
            SWXHTTPService.SetProxy(ref request);
            var credential = (NetworkCredential)request.Proxy.Credentials;
            Assert.Equal(("u", "p"), (credential.UserName, credential.Password));
        }
        finally
        {
            // Turning the proxy off in finally keeps credentials from reaching other tests, and
            // the check after it proves that hasProxy then reports false.
            service.InitProxyCredential("{\"proxy\":false}");
        }
        Assert.False(SWXHTTPService.hasProxy());
    }

    [Fact]
    public void CasKeysTenantsAndClusters()
    {
        // Worked keys: multi-tenant with no tenant gives "CASTGC"; with "EU1" the tenant is
        // lowercased and appended after an underscore, giving "CASTGC_eu1"; single-tenant ignores
        // the tenant.
        Assert.Equal("CASTGC", SWXHTTPService.GetCASTGCKey(true));
        Assert.Equal("CASTGC_eu1", SWXHTTPService.GetCASTGCKey(true, "EU1"));
        Assert.Equal("CASTGC", SWXHTTPService.GetCASTGCKey(false, "EU1"));
        Assert.True(SWXHTTPService.isMultiTenant(Passport, "EU1"));
        Assert.False(SWXHTTPService.isMultiTenant(Passport, "US2"));
        Assert.True(SWXHTTPService.isMultiTenant(Passport));
        Assert.Equal("TGT", SWXHTTPService.RemoveCasCookieKey("CASTGC=TGT"));
        // SetTenant changes the default that GetCASTGCKey(true) and RemoveCasCookieKey use when no
        // tenant is passed, so it is reset to empty before the cookie layouts below.
        SWXHTTPService.SetTenant("EU1");
        try
        {
            Assert.Equal("CASTGC_eu1", SWXHTTPService.GetCASTGCKey(true));
            Assert.Equal("TGT", SWXHTTPService.RemoveCasCookieKey("CASTGC_eu1=TGT"));
        }
        finally { SWXHTTPService.SetTenant(""); }

        // Two cookies are set, one for the passport host and one for the parent domain. Only a
        // tenant that matches the passport renames the host cookie; "US2" gives the same layout as
        // no tenant.
        Assert.Equal("CASTGC=TGT-standin (eu1-passport.plat.test); CASTGC=TGT-standin (plat.test)", Layout(""));
        Assert.Equal("CASTGC_eu1=TGT-standin (eu1-passport.plat.test); CASTGC=TGT-standin (plat.test)", Layout("EU1"));
        Assert.Equal("CASTGC=TGT-standin (eu1-passport.plat.test); CASTGC=TGT-standin (plat.test)", Layout("US2"));
        // Each case pairs an SWMP_CAS_CLUSTER_KEY value with whether hasCastgcCluster accepts it:
        // a key with both tenant and cluster parts counts, while a tenant-only key or an unrelated
        // four-part key does not.
        foreach (var (key, cluster) in new[] { ("CASTGC_eu1_c1", true), ("CASTGC_eu1", false), ("A_B_C_D", false) })
        {
            Environment.SetEnvironmentVariable("SWMP_CAS_CLUSTER_KEY", key);
            try
            {
                Assert.Equal(cluster, SWXHTTPService.hasCastgcCluster());
                if (cluster)
                {
                    Assert.Equal("TGT", SWXHTTPService.RemoveCasCookieKey("CASTGC_eu1_c1=TGT"));
                    // With the cluster key set, the parent-domain cookie is named by the cluster
                    // key while the host cookie keeps the tenant key.
                    Assert.Equal("CASTGC_eu1=TGT-standin (eu1-passport.plat.test); CASTGC_eu1_c1=TGT-standin (plat.test)", Layout("EU1"));
                }
            }
            finally { Environment.SetEnvironmentVariable("SWMP_CAS_CLUSTER_KEY", null); }
        }
    }

    /// <summary>
    /// Lists every cookie the container would send to the passport URL, including parent-domain
    /// ones, as name=value (domain), joined with "; " in the container's order.
    /// </summary>
    static string Layout(string tenant)
    {
        var container = new CookieContainer();
        SWXHTTPService.SetCasCookieToContainer(container, Passport, Cas, tenant);
        return string.Join("; ", container.GetCookies(new Uri(Passport)).Cast<Cookie>().Select(c => c.Name + "=" + c.Value + " (" + c.Domain + ")"));
    }
}
