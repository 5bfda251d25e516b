/*
 * Copies a stored sign-on ticket from the current user's registry into an embedded browser's
 * cookie store. SetCookies reads the passport URL, ticket and tenant id under one key and stops if
 * any is empty. It then builds a cluster cookie and a tenant cookie, named from the Cluster and
 * SubCluster values when both exist and from the tenant otherwise. IsCASValid tries both cookies
 * against the passport's user endpoint, and only if that check passes are they written.
 */
using System;
using Microsoft.Win32;

namespace LorviNix {
public class SWXDesktopUpdateCASHelper {
    /// <summary>
    /// Subkey under HKEY_CURRENT_USER that every registry read in this class opens.
    /// </summary>
    private const string PdmServerRegistryKey = "Software\\Tellenix Systemes\\SolidWorksPDM\\Servers\\3DEXPERIENCE";

    public SWXDesktopUpdateCASHelper() {
    }

    public static void SetCookies(SolidWorks.Interop.swcefcomwrapper.SWCEFComCookieManager cefcookiemanager) {
        string passportUrl = ReadPassportUrlFromRegistry();
        if (string.IsNullOrEmpty(passportUrl)) {
            return;
        }
        string cas = ReadCasFromRegistry();
        if (string.IsNullOrEmpty(cas)) {
            return;
        }
        string tenantId = ReadTenantIdFromRegistry();
        if (string.IsNullOrEmpty(tenantId)) {
            return;
        }

        string tenantCookieName = "CASTGC_" + tenantId.ToLower();
        // Splits at the first '=' only, so a value holding '=' survives: "CASTGC=a=b" gives
        // "CASTGC" and "a=b".
        string[] casParts = cas.Split(new char[] { '=' }, 2);

        string host = new Uri(passportUrl).Host;
        bool multiTenant = IsMultiTenantPassport(passportUrl, "");
        string[] hostParts = host.Split(new char[] { '.' }, 2);

        string casCookieKey = "CASTGC";
        string tenant = GetCPLMTenant();
        string domain = GetDomain(passportUrl);

        Cookie clusterCookie = null;
        Cookie tenantCookie = null;
        // With Cluster "c1" and SubCluster "s2" the cluster cookie is named CASTGC_c1_s2, and both
        // cookies carry the ticket without its "CASTGC=" prefix, scoped to the domain after the
        // first host label.
        if (hasCastgcCluster()) {
            clusterCookie = new Cookie(GetCASTGCClusterKey(), RemoveCasCookieKey(casCookieKey), domain);
            tenantCookie = new Cookie(GetCASTGCKey(multiTenant, tenant), RemoveCasCookieKey(casCookieKey), domain);
        } else if (cas != "") {
            clusterCookie = new Cookie("CASTGC", casParts[1], host);
            tenantCookie = new Cookie(tenantCookieName, casParts[1], host);
        }

        // The slash only affects the URL the tenant cookie is set on, because IsCASValid rereads
        // the URL from the registry.
        passportUrl += "/";
        string parentDomainUrl = "https://" + hostParts[1];

        if (IsCASValid(clusterCookie, tenantCookie)) {
            if (clusterCookie != null) {
                cefcookiemanager.SetUrlCookies(parentDomainUrl, new string[] { clusterCookie.ToJson() });
            }
            if (tenantCookie != null) {
                cefcookiemanager.SetUrlCookies(passportUrl, new string[] { tenantCookie.ToJson() });
            }
        }
    }

    /// <summary>
    /// Gives true only when both cookies exist and the request carrying them is answered at the
    /// same URI with a JSON content type; a redirect, other content or any exception, such as the
    /// WebException GetResponse throws for error statuses, gives false.
    /// </summary>
    private static bool IsCASValid(Cookie clusterCookie, Cookie tenantCookie) {
        bool valid = false;
        string passportUrl = ReadPassportUrlFromRegistry();
        if (!string.IsNullOrEmpty(passportUrl) && clusterCookie != null && tenantCookie != null) {
            try {
                Uri userUri = new Uri(passportUrl + "/api/authenticated/user/me");
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(userUri);
                request.CookieContainer = new System.Net.CookieContainer();
                request.CookieContainer.Add(userUri, clusterCookie.ToSystemNetCookie());
                request.CookieContainer.Add(userUri, tenantCookie.ToSystemNetCookie());
                using (System.Net.WebResponse response = request.GetResponse()) {
                    if (response.ResponseUri == userUri && response.ContentType.Contains("json")) {
                        valid = true;
                    }
                }
            } catch (Exception) {
            }
        }
        return valid;
    }

    /// <summary>
    /// A missing key, a missing value or any exception gives null; other value types come back
    /// through ToString().
    /// </summary>
    private static string GetRegistryValue(string registryKey, string valueName) {
        string value = null;
        try {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey)) {
                if (key != null) {
                    object raw = key.GetValue(valueName);
                    if (raw != null) {
                        value = raw.ToString();
                    }
                }
            }
        } catch (Exception) {
        }
        return value;
    }

    private static string ReadPassportUrlFromRegistry() {
        return GetRegistryValue(PdmServerRegistryKey, "PassportURL");
    }

    private static string ReadCasFromRegistry() {
        return GetRegistryValue(PdmServerRegistryKey, "Cas");
    }

    private static string ReadTenantIdFromRegistry() {
        return GetRegistryValue(PdmServerRegistryKey, "TenantId");
    }

    private static string GetCPLMTenant() {
        // Unlike the other readers this maps a missing value to "", so callers can use Length and
        // ToLower without a null check.
        return GetRegistryValue(PdmServerRegistryKey, "Tenant") ?? "";
    }

    private static string GetCluster() {
        return GetRegistryValue(PdmServerRegistryKey, "Cluster");
    }

    private static string GetSubCluster() {
        return GetRegistryValue(PdmServerRegistryKey, "SubCluster");
    }

    /// <summary>
    /// An empty tenant gives true, since IndexOf of an empty string returns 0.
    /// </summary>
    private static bool IsMultiTenantPassport(string iPassportUrl, string iTenant = "") {
        string tenant = GetCPLMTenant();
        if (iTenant.Length > 0) {
            tenant = iTenant;
        }
        return iPassportUrl.IndexOf(tenant.ToLower()) >= 0;
    }

    /// <summary>
    /// Drops the first host label: "a.b.c" gives "b.c"; with no dot, IndexOf returns -1, start is 0
    /// and the domain stays empty.
    /// </summary>
    private static string GetDomain(string iUrl) {
        string domain = "";
        Uri uri = new Uri(iUrl);
        string host = uri.Host;
        int start = host.IndexOf(".") + 1;
        if (start > 0) {
            domain = host.Substring(start);
        }
        return domain;
    }

    private static bool hasCastgcCluster() {
        if (!string.IsNullOrEmpty(GetCluster()) && !string.IsNullOrEmpty(GetSubCluster()) && GetCluster().Length > 0 && GetSubCluster().Length > 0) {
            return true;
        }
        return false;
    }

    private static string GetCASTGCClusterKey() {
        string key = "CASTGC";
        key = key + "_" + GetCluster() + "_" + GetSubCluster();
        return key;
    }

    private static string RemoveCasCookieKey(string iCasCookie) {
        // With stored Cas "CASTGC=xyz" this returns "xyz"; GetCASTGCKey(false, "") is the bare
        // "CASTGC".
        return ReadCasFromRegistry().Replace(GetCASTGCKey(false, "") + "=", "");
    }

    /// <summary>
    /// Tenant "ABC" with iWithTenant true gives CASTGC_abc; an empty tenant or iWithTenant false
    /// gives CASTGC, and a non-empty iTenant overrides the registry value.
    /// </summary>
    private static string GetCASTGCKey(bool iWithTenant, string iTenant = "") {
        string key = "CASTGC";
        string tenant = GetCPLMTenant();
        if (iTenant.Length > 0) {
            tenant = iTenant;
        }
        if (iWithTenant && tenant.Length > 0) {
            key = key + "_" + tenant.ToLower();
        }
        return key;
    }
}
}
