/*
 * Wraps HTTP calls to a CAS-based passport server and related platform services, signing each
 * request in by turning a CAS ticket-granting cookie string supplied by the caller into cookies.
 * Static state holds the add-in manager, the current tenant and the proxy credentials. The tenant
 * feeds the cookie names built by GetCASTGCKey, and SetCasCookieToContainer combines those names
 * with a cluster key read from the native add-in library. Each public request method creates a
 * fresh HttpWebRequest, adds proxy credentials through SetProxy, fills its own cookie container
 * and reads the body as a string. Request failures are caught, so callers mostly get an empty
 * string rather than an exception, and diagnostics go to the native logger.
 */
using System;
using System.IO;
using System.Net;

using System.Runtime.InteropServices;

using System.Web.Script.Serialization;
using System.Web;

namespace SWXHTTPUtils
{
    public class SWXHTTPService 
    {
        // must be set by C# AddIn OnConnect
        static SolidWorks.Interop.SW3DEAddinContainer.ISW3DEAddinManager mAddinManager = null;

        /// <summary>
        /// Native logger in the host add-in DLL. The message is marshalled as a BSTR, and every
        /// diagnostic in this class goes through it.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        extern static void SWHttpService_Printf([MarshalAs(UnmanagedType.BStr)] string iMessage);

        /// <summary>
        /// Pushes the delegated-authentication flag, read from the passport user record in
        /// GetUserID, into the native add-in.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        extern static void SWHttpService_SetPassportDelegatedAuthentication([In, MarshalAs(UnmanagedType.VariantBool)] bool iIsDelegatedAuthentication);

        /// <summary>
        /// Returns the cluster cookie name from the native side, converted from a BSTR to a managed
        /// string. hasCastgcCluster, RemoveCasCookieKey and SetCasCookieToContainer all rely on it.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern static string SWHttpService_GetCASTGCClusterKey();
        //---------
        static public void setAddinManager(
            SolidWorks.Interop.SW3DEAddinContainer.ISW3DEAddinManager addinManager)
        {
            // Must be called before initHttpCookieContainer, which uses the manager outside its
            // try block and would throw on null.
            mAddinManager = addinManager;
        }

        /// <summary>
        /// Shared by all instances. While it is empty and no tenant is passed in, GetCASTGCKey
        /// returns the plain key.
        /// </summary>
        static string mTenant = "";
        static public void SetTenant(string iTenant)
        {
            mTenant = iTenant;
        }

        static public string GetTenant()
        {
            return mTenant;
        }

        /// <summary>
        /// Decides multi-tenancy by checking whether the lowercased tenant appears in the passport
        /// URL: tenant R1132 and a URL containing r1132 give true. The URL itself is not
        /// lowercased, so an upper-case tenant inside the URL does not match. A non-empty iTenant
        /// overrides the stored tenant. If both are empty, IndexOf of an empty string returns 0 and
        /// the result is true.
        /// </summary>
        static public bool isMultiTenant(string iPassportUrl, string iTenant = "")
        {
            string szTenant = GetTenant();
            if (iTenant.Length > 0)
                szTenant = iTenant;

            string szRegion = szTenant.ToLower();

            return iPassportUrl.IndexOf(szRegion) >= 0;
        }

        /// <summary>
        /// Builds the ticket-granting cookie name. With iWithTenant set and a non-empty tenant,
        /// tenant EU1 yields CASTGC_eu1; otherwise the result is plain CASTGC. A non-empty iTenant
        /// overrides the stored tenant.
        /// </summary>
        static public string GetCASTGCKey(bool iWithTenant, string iTenant = "")
        {
            string szCASTGCKey = "CASTGC";
            string szTenant = GetTenant();
            if (iTenant.Length > 0)
                szTenant = iTenant;
            if (iWithTenant && szTenant.Length > 0)
            {
                string szRegion = szTenant.ToLower();
                szCASTGCKey = szCASTGCKey + "_" + szRegion;
            }
            return szCASTGCKey;
        }

        static public string GetCASTGCClusterKey()
        {
            return SWHttpService_GetCASTGCClusterKey();
        }

        /// <summary>
        /// Treats the native cluster key as present only when splitting it on underscores yields
        /// exactly three parts. An empty key splits into one part and gives false.
        /// </summary>
        static public bool hasCastgcCluster()
        {
            bool retVal = false;
            string[] szCASTGCClusterKeySplit = SWHttpService_GetCASTGCClusterKey().Split(new char[] { '_' });
            if (szCASTGCClusterKeySplit.Length == 3)
                retVal = true;
            return retVal;
        }

        /// <summary>
        /// Strips any of the three cookie-name prefixes so the bare value can be reused under other
        /// names. For CASTGC_eu1=abc the first Replace finds no CASTGC= because the underscore
        /// breaks the match; the second removes CASTGC_eu1= and leaves abc. Matches are replaced
        /// anywhere in the string, not only at its start.
        /// </summary>
        static public string RemoveCasCookieKey(string iCasCookie) 
        {
            return iCasCookie.Replace(GetCASTGCKey(false, "") + "=", "").Replace(GetCASTGCKey(true, "")    + "=", "").Replace(GetCASTGCClusterKey() + "=", "");
        }

        /// <summary>
        /// Drops the first host label so cookies can be scoped to the parent domain: host a.b.c
        /// gives b.c. A host without a dot gives an empty string, and an invalid URL makes the Uri
        /// constructor throw.
        /// </summary>
        static private string GetDomain(string iUrl)
        {
            string domain = "";
            var uri = new Uri(iUrl);
            var hostname = uri.Host;
            var pos = hostname.IndexOf(".") + 1;
            if(pos > 0)
                domain = hostname.Substring(pos);
            
            return domain;
        }

        /// <summary>
        /// Static proxy settings filled by InitProxyCredential. SetProxy reads only the flag and
        /// the credentials.
        /// </summary>
        static bool mProxy = false;
        static string mProxyUrl = "";
        static string mProxyUsername = "";
        static string mProxyPassword = "";

        /// <summary>
        /// Expects a JSON object with a boolean proxy member and, when it is true, url, username
        /// and password strings. A missing proxy member throws from the dictionary lookup. When
        /// proxy is false the earlier url and credentials are left in place.
        /// </summary>
        public void InitProxyCredential(string credentialJson)
        {
            var serializer = new JavaScriptSerializer();
            dynamic credential = serializer.Deserialize<dynamic>(credentialJson);
            mProxy = credential["proxy"];
            if (mProxy)
            {
                mProxyUrl = credential["url"];
                mProxyUsername = credential["username"];
                mProxyPassword = credential["password"];
            }
        }

        /// <summary>
        /// Adds the stored credentials to whatever proxy the request already has, normally the
        /// system default. It does not set a proxy address, and a request whose Proxy is null is
        /// left unchanged.
        /// </summary>
        static public void SetProxy(ref HttpWebRequest httpReq)
        {
            if (hasProxy())
            {
                var proxy = httpReq.Proxy;
                if (proxy != null)
                {
                    proxy.Credentials = new NetworkCredential(GetProxyUsername(), GetProxyPassword());
                }
            }
        }

        static public bool hasProxy()
        {
            return mProxy;
        }

        static public string GetProxyUsername()
        {
            return mProxyUsername;
        }

        static public string GetProxyPassword()
        {
            return mProxyPassword;
        }


        /// <summary>
        /// Process-wide container filled only by initHttpCookieContainer. The public request
        /// methods each build their own container instead.
        /// </summary>
        static CookieContainer mHttpCookieContainer = new CookieContainer();

        /// <summary>
        /// Does nothing for a null container or an empty URL or cookie. Otherwise it adds two
        /// cookies with the same stripped value. One has path / and the parent domain from
        /// GetDomain, so sibling hosts receive it. The other has no domain, so it takes its host
        /// from passportUri, and it uses the tenant-aware name. With a cluster key, the domain-wide
        /// cookie uses that key. Without one it uses plain CASTGC, so for a single-tenant URL both
        /// cookies are named CASTGC and differ only in scope.
        /// </summary>
        static public void SetCasCookieToContainer(CookieContainer iContainer, string iPassportUrl, string iCasCookie, string iTenant = "")
        {
            if (null == iContainer || iPassportUrl.Length <= 0 || iCasCookie.Length <= 0)
                return;
            
            bool isMultiTenant = SWXHTTPService.isMultiTenant(iPassportUrl, iTenant);
            string szDomain = GetDomain( iPassportUrl );
            var passportUri = new Uri(iPassportUrl);

            Cookie casCookieWithTenant;
            Cookie casClusterCookieNoTenant;
            if (SWXHTTPService.hasCastgcCluster())
            {
                casClusterCookieNoTenant = new Cookie(SWXHTTPService.GetCASTGCClusterKey(), SWXHTTPService.RemoveCasCookieKey(iCasCookie), "/", szDomain);
                casCookieWithTenant = new Cookie(SWXHTTPService.GetCASTGCKey(isMultiTenant, iTenant), SWXHTTPService.RemoveCasCookieKey(iCasCookie));
                iContainer.Add(passportUri, casCookieWithTenant);
                iContainer.Add(passportUri, casClusterCookieNoTenant);                
            }
            else
            {
                var casCookieNoTenant = new Cookie(SWXHTTPService.GetCASTGCKey(false, ""), SWXHTTPService.RemoveCasCookieKey(iCasCookie), "/", szDomain);
                casCookieWithTenant = new Cookie(SWXHTTPService.GetCASTGCKey(isMultiTenant, iTenant), SWXHTTPService.RemoveCasCookieKey(iCasCookie));
                iContainer.Add(passportUri, casCookieNoTenant);
                iContainer.Add(passportUri, casCookieWithTenant);
            }
            
        }

        /// <summary>
        /// Calls the authenticated user endpoint with the CAS cookies and returns the username
        /// field, or an empty string. If parsing fails after the body was read, it scans the raw
        /// text for "username":" and takes everything up to the next quote.
        /// </summary>
        public string GetUserID(string iPassportUrl, string iCasCookie)
        {
            SWHttpService_Printf("C# SWXHTTPService.GetUserID iPassportUrl=" + iPassportUrl);
            string szRetVal = "";

            // These ServicePointManager settings are process-wide, so they also govern requests
            // made later by the other methods of this class.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var httpReq = (HttpWebRequest)WebRequest.Create(iPassportUrl + "/3DPassport/api/authenticated/user/me");
            SetProxy(ref httpReq);
            httpReq.Method = "GET";
            // A fresh container on each call keeps cookies from one call out of the next. The
            // tenant falls back to the stored one.
            httpReq.CookieContainer = new CookieContainer();
            SetCasCookieToContainer(httpReq.CookieContainer, iPassportUrl, iCasCookie );

            string strAuth = "";
            try
            {
                using var WebResponse = httpReq.GetResponse();
                using var sr = new StreamReader(WebResponse.GetResponseStream());
                var serializer = new JavaScriptSerializer();
                strAuth = sr.ReadToEnd();
                SWHttpService_Printf("C# SWXHTTPService.GetUserID  ContentType=" + WebResponse.ContentType + " strAuth=" + strAuth);
                var jsResponse = serializer.Deserialize<dynamic>(strAuth);  

                dynamic responseFields = jsResponse["fields"];
                if( responseFields != null ) {
                    szRetVal = responseFields["username"];
                    
                    //if C# getter fails 
                    // This is not in release yet stay safe here
                    try 
                    { 
                        // Read inside its own try, so a missing or non-boolean field only logs and
                        // keeps the username already read.
                        bool usingDelegatedAuthentication = responseFields["usingDelegatedAuthentication"];

                        SWHttpService_SetPassportDelegatedAuthentication(usingDelegatedAuthentication);
                        SWHttpService_Printf("C# SWXHTTPService.GetUserID  usingDelegatedAuthentication=" + usingDelegatedAuthentication);
                    }
                    catch (Exception ex)
                    {
                        SWHttpService_Printf("C# SWXHTTPService.GetUserID usingDelegatedAuthentication Exception=" + ex.Message);                        
                    }
                }
            }
            catch (Exception ex)
            {
                SWHttpService_Printf("C# SWXHTTPService.GetUserID Exception=" + ex.Message);
                // The fallback only helps when the body was read before the failure. A match at
                // index 0 is ignored because of the pos > 0 test.
                if(strAuth.Length > 0)
                {
                    string szUSERKEY = "\"username\":\"";
                    int pos = strAuth.IndexOf(szUSERKEY);
                    if(pos > 0) 
                    {
                        string szTemp = strAuth.Substring(pos + szUSERKEY.Length);
                        var eopos = szTemp.IndexOf("\"");
                        szRetVal = szTemp.Substring(0, eopos);
                    }
                }
            }

            SWHttpService_Printf("C# SWXHTTPService.GetUserID retVal=" + szRetVal);
            return szRetVal;
        }

        /// <summary>
        /// Same request and fallback as GetUserID, but returns the language field and leaves the
        /// delegated-authentication flag alone.
        /// </summary>
        public string GetUserLanguage(string iPassportUrl, string iCasCookie)
        {
            SWHttpService_Printf("C# SWXHTTPService.GetUserLanguage iPassportUrl=" + iPassportUrl);
            string szRetVal = "";

            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var httpReq = (HttpWebRequest)WebRequest.Create(iPassportUrl + "/3DPassport/api/authenticated/user/me");
            SetProxy(ref httpReq);
            httpReq.Method = "GET";
            httpReq.CookieContainer = new CookieContainer();
            SetCasCookieToContainer(httpReq.CookieContainer, iPassportUrl, iCasCookie);

            string strAuth = "";
            try
            {
                using var WebResponse = httpReq.GetResponse();
                using var sr = new StreamReader(WebResponse.GetResponseStream());
                var serializer = new JavaScriptSerializer();
                strAuth = sr.ReadToEnd();
                SWHttpService_Printf("C# SWXHTTPService.GetUserLanguage  ContentType=" + WebResponse.ContentType + " strAuth=" + strAuth);
                var jsResponse = serializer.Deserialize<dynamic>(strAuth);
                dynamic responseFields = jsResponse["fields"];
                if (responseFields != null)
                {
                    szRetVal = responseFields["language"];
                }
            }
            catch (Exception ex)
            {
                SWHttpService_Printf("C# SWXHTTPService.GetUserLanguage Exception=" + ex.Message);

                if (strAuth.Length > 0)
                {
                    string szLANGUAGEKEY = "\"language\":\"";
                    int pos = strAuth.IndexOf(szLANGUAGEKEY);
                    if (pos > 0)
                    {
                        string szTemp = strAuth.Substring(pos + szLANGUAGEKEY.Length);
                        var eopos = szTemp.IndexOf("\"");
                        szRetVal = szTemp.Substring(0, eopos);
                    }
                }
            }

            SWHttpService_Printf("C# SWXHTTPService.GetUserLanguage retVal=" + szRetVal);
            return szRetVal;
        }


        static private void initHttpCookieContainer()
        {
            // Exchanges the add-in manager's transient token for CAS session cookies, which land
            // in the shared static container. The body is discarded and every request failure is
            // ignored, so the container may stay empty.
            var httpReq = (HttpWebRequest)WebRequest.Create(mAddinManager.GetPassportURL() + "/3DPassport/api/login/cas/transient?tgt=" + mAddinManager.GetTransientToken());
            SetProxy(ref httpReq);
            httpReq.Method = "GET";
            httpReq.CookieContainer = mHttpCookieContainer;
            try
            {
                
                using var WebResponse = httpReq.GetResponse();
                using var sr = new StreamReader(WebResponse.GetResponseStream());
                sr.ReadToEnd();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fetches a protected URL through the CAS login endpoint, passing the URL-encoded target
        /// as the service parameter. HttpWebRequest follows redirects by default, so the body
        /// returned is the final page after the ticket exchange. Any request failure returns an
        /// empty string.
        /// </summary>
        public string HttpRequestGet(string iUrl, string iPassportUrl, string iCasCookie)
        {
            string strAuth = "";
            var httpReq = (HttpWebRequest)WebRequest.Create(iPassportUrl + "/cas/login?service=" + URLEncode(iUrl));
            SetProxy(ref httpReq);
            httpReq.Method = "GET";
            httpReq.CookieContainer = new CookieContainer(); 
            SetCasCookieToContainer(httpReq.CookieContainer, iPassportUrl, iCasCookie);           

            try
            {
                using var WebResponse = httpReq.GetResponse();
                using var sr = new StreamReader(WebResponse.GetResponseStream());
                strAuth = sr.ReadToEnd();
            }
            catch
            {
            }

            return strAuth;
        }

        /// <summary>
        /// Same CAS login pattern as HttpRequestGet, aimed at the apps service pull/self API.
        /// Returns the raw body, or an empty string on failure.
        /// </summary>
        public string GetUserPlatformData(string iMyAppsUrl, string iPassportUrl, string iCasCookie )
        {
            string strAuth = "";
            string szPullSelf = iMyAppsUrl + "/api/pull/self";
            var httpReq = (HttpWebRequest)WebRequest.Create(iPassportUrl + "/cas/login?service=" + URLEncode(szPullSelf));
            SetProxy(ref httpReq);
            httpReq.Method = "GET";
            httpReq.CookieContainer = new CookieContainer();
            SetCasCookieToContainer(httpReq.CookieContainer, iPassportUrl, iCasCookie);

            try
            {
                using var WebResponse = httpReq.GetResponse();
                using var sr = new StreamReader(WebResponse.GetResponseStream());
                strAuth = sr.ReadToEnd();
            }
            catch
            {
            }

            return strAuth;
        }

        public string GetPlatformVersion(string iPlatformUrl, string iPassportUrl, string iCasCookie)
        {
            string szPlatformVersion = "";
            var httpReq = (HttpWebRequest)WebRequest.Create(iPassportUrl + "/cas/login?service=" + URLEncode(iPlatformUrl));
            SetProxy(ref httpReq);
            httpReq.Method = "GET";
            httpReq.CookieContainer = new CookieContainer();
            SetCasCookieToContainer(httpReq.CookieContainer, iPassportUrl, iCasCookie);

            try
            {
                using var WebResponse = httpReq.GetResponse();
                using var sr = new StreamReader(WebResponse.GetResponseStream());
                string htmlString = sr.ReadToEnd();
                // Takes the text between the first two single quotes after the first dsVersion, so
                // dsVersion = '1.2.3' gives 1.2.3. A match at index 0 is ignored, and any
                // exception while slicing leaves the result empty.
                int pos = htmlString.IndexOf("dsVersion");
                if (pos > 0)
                {
                    int pos1 = htmlString.IndexOf("'", pos);
                    int pos2 = htmlString.IndexOf("'", pos1 + 1);
                    szPlatformVersion = htmlString.Substring(pos1 + 1, pos2 - pos1 - 1);
                }
            }
            catch
            {
            }

            return szPlatformVersion;
        }


        /// <summary>
        /// Asks the request's default proxy which URI it would use for the passport URL, without
        /// sending anything. When the URL bypasses the proxy, GetProxy returns the URL itself, the
        /// containment check matches and the result is empty. Otherwise the proxy host is returned.
        /// </summary>
        public string GetProxyUrl(string iPassportUrl)
        {
            string szProxyUrl = "";
            var httpReq = (HttpWebRequest)WebRequest.Create(iPassportUrl);
            httpReq.Method = "GET";
            var proxyUri = httpReq.Proxy.GetProxy(httpReq.RequestUri);
            if(proxyUri.ToString().IndexOf(iPassportUrl) < 0)
                szProxyUrl = proxyUri.Host;
            return szProxyUrl;
        } 

        public string URLEncode(string url)
        {
            // Uses + for spaces and percent-encodes reserved characters, so a whole URL can be
            // nested as a query value.
            return System.Web.HttpUtility.UrlEncode(url);
        }

        public string URLDecode(string url)
        {
            return System.Web.HttpUtility.UrlDecode(url);
        }

        /// <summary>
        /// Posts an empty body to the language endpoint. If the response parses and has fields, the
        /// result is its username value. If parsing fails after the body was read, the raw body is
        /// returned. A failed request returns an empty string.
        /// </summary>
        public string SetPassportLanguage(string iPassportUrl, string iCasCookie, string iLang)
        {
            string szResult = "";
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var httpReq = (HttpWebRequest)WebRequest.Create(iPassportUrl + "/my-profile/update/language/" + iLang);
            SetProxy(ref httpReq);
            httpReq.Method = "POST";
            httpReq.ContentLength = 0;
            httpReq.CookieContainer = new CookieContainer();
            SetCasCookieToContainer(httpReq.CookieContainer, iPassportUrl, iCasCookie);
            try
            {
                using var WebResponse = httpReq.GetResponse();
                using var sr = new StreamReader(WebResponse.GetResponseStream());
                var serializer = new JavaScriptSerializer();
                szResult = sr.ReadToEnd();
                var jsResponse = serializer.Deserialize<dynamic>(szResult);   

                dynamic responseFields = jsResponse["fields"];
                if( responseFields != null ) {
                    szResult = responseFields["username"];
                }
            }
            catch (Exception)
            {
            }

            return szResult;
        }


        // Returns the DSxClient entitlements list for the current user, in JSON format, but with extra double quotes ("entitlement":"W3siaWQiOiI5M...")
        public string GetEntitlement(string iDSxClientUrl, string iPassportUrl, string iCasCookie)
        {
            string szEntitlement = "";

            //  First call HttpRequestGet and pass the dsxclient server address to get the security token as a string
            string szUrl = iDSxClientUrl + "/REST/DSxClient/OrderingProxy/Element";
            // If this first request fails it returns an empty string, and the second call below
            // then goes out with an empty ticket.
            string szToken = HttpRequestGet(szUrl, iPassportUrl, iCasCookie);
			
			//  We have to remove the double quotes, otherwise, we get a bad request 400 error as a response
			szToken = szToken.Replace("\"", "");
						
			//  Then we can submit the dsxclient address and our security token to GetEntitlement
            var httpReq = (HttpWebRequest)WebRequest.Create(iDSxClientUrl + "/REST/DSxClient/OrderingProxy/GetEntitlement?X_ORIGIN=unknown&ticket=" + szToken);
            SetProxy(ref httpReq);
            httpReq.Method = "POST";
            httpReq.CookieContainer = new CookieContainer();
            SetCasCookieToContainer(httpReq.CookieContainer, iPassportUrl, iCasCookie);
            // Returns the raw response body, or an empty string on any request failure.
            try
            {
                using var WebResponse = httpReq.GetResponse();
                using var sr = new StreamReader(WebResponse.GetResponseStream());
                szEntitlement = sr.ReadToEnd();
            }
            catch
            {
            }

            return szEntitlement;
        }   
    }    
}
