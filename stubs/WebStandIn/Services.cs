// Stands in for the web services the add-ins and the updater talk to: the passport (CAS login with
// ticket-granting cookies and one-time service tickets, user/me, language), the drive (upload
// ticket, file check-in, document creation), the my-apps and entitlement pages behind CAS, the
// update-information page and the download hosts (files from a folder, optional cookie demand and
// cookie-setting redirect chains). Dispatch is on the path, whatever host the request names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;

namespace WebStandIn
{
    static class Services
    {
        class DriveSession
        {
            public string JSessionId, ServerId, Csrf, Tenant;
        }

        class Upload
        {
            public DriveSession Session;
            public string Path, Name;
        }

        static readonly object sync = new object();
        static readonly Dictionary<string, string> serviceTickets = new Dictionary<string, string>();   // ST-… → host+path of its service
        static readonly Dictionary<string, DriveSession> fcsTickets = new Dictionary<string, DriveSession>();
        static readonly Dictionary<string, DriveSession> sessions = new Dictionary<string, DriveSession>(); // JSESSIONID → session
        static readonly Dictionary<string, Upload> receipts = new Dictionary<string, Upload>();
        static readonly HashSet<string> entitlementTokens = new HashSet<string>();
        static readonly Dictionary<string, string> hopCookies = new Dictionary<string, string>();        // host|name → value
        static readonly JavaScriptSerializer json = new JavaScriptSerializer();
        static string language;

        static string S(string key) { return Program.Settings[key]; }
        static string NewId() { return Guid.NewGuid().ToString("N"); }

        public static void Dispatch(Request request, Response response, List<KeyValuePair<string, string>> cookies)
        {
            string path = request.Url.AbsolutePath, host = request.Url.Host.ToLowerInvariant();
            string origin = "http://" + request.Headers["Host"];
            string url = request.RawUrl.StartsWith("/") ? origin + request.RawUrl : request.RawUrl;
            bool post = request.Method == "POST";
            // Being logged in here means only sending a CASTGC cookie, or any cookie named CASTGC_
            // plus a suffix, whose value equals the fixed tgt setting. No credentials are ever
            // checked, whereas a CAS server sets that cookie only after a successful login.
            bool tgt = cookies.Exists(c => (c.Key == "CASTGC" || c.Key.StartsWith("CASTGC_")) && c.Value == S("tgt"));

            if (request.Method == "CONNECT")
                Send(response, 501, "text/plain", "no TLS here: give the runs http:// URLs\n");
            else if (path.EndsWith("/cas/login"))
            {
                string service = request.QueryString["service"];
                if (string.IsNullOrEmpty(service))
                    Send(response, 400, "text/plain", "service missing\n");
                else if (tgt)
                {
                    string ticket = "ST-" + NewId();
                    lock (sync) serviceTickets[ticket] = ServiceKey(new Uri(service));
                    Redirect(response, service + (service.Contains("?") ? "&" : "?") + "ticket=" + ticket);
                }
                else
                    Redirect(response, origin + path.Substring(0, path.Length - "cas/login".Length) + "login?service=" + HttpUtility.UrlEncode(service));
            }
            else if (path.EndsWith("/login"))
            {
                if (request.QueryString["action"] == "get_auth_params")
                {
                    SetCookie(response, "JSESSIONID", NewId());
                    // The login ticket handed out here is never checked later, and the login
                    // page's form has no fields. Posting it logs nobody in, unlike a CAS login,
                    // which takes credentials together with such a ticket.
                    SendJson(response, new Dictionary<string, object> { { "lt", "LT-" + NewId() } });
                }
                else
                    Send(response, 200, "text/html", "<html><body><form method=\"post\">Log in as a user of the platform</form></body></html>\n");
            }
            else if (path.EndsWith("/api/authenticated/user/me"))
            {
                if (tgt)
                    SendJson(response, User());
                else
                    Redirect(response, origin + path.Substring(0, path.Length - "/api/authenticated/user/me".Length) + "/login?service=" + HttpUtility.UrlEncode(url));
            }
            else if (post && path.Contains("/my-profile/update/language/"))
            {
                if (!tgt)
                    Send(response, 401, "text/plain", "not logged in\n");
                else
                {
                    // One language is kept for every caller and for the whole run, taken unchecked
                    // from the last path segment, rather than stored per user profile.
                    language = path.Substring(path.LastIndexOf('/') + 1);
                    SendJson(response, User());
                }
            }
            else if (path.EndsWith("/resources/3ddrive/v1/bos/ticket"))
            {
                if (!TakeServiceTicket(request, response)) return;
                var session = new DriveSession { JSessionId = NewId(), ServerId = "srv" + NewId().Substring(0, 8), Csrf = NewId(), Tenant = request.QueryString["tenant"] };
                string fcsTicket = "FCS-" + NewId();
                lock (sync)
                {
                    sessions[session.JSessionId] = session;
                    fcsTickets[fcsTicket] = session;
                }
                response.AddHeader("X-DS-CSRFTOKEN", session.Csrf);
                SetCookie(response, "JSESSIONID", session.JSessionId);
                SetCookie(response, "SERVERID", session.ServerId);
                SendJson(response, new Dictionary<string, object> { { "ticket", fcsTicket }, { "actionurl", origin + "/fcs/servlet/fcs/checkin" }, { "jobticket", "__fcs__jobTicket" } });
            }
            else if (post && path.EndsWith("/fcs/servlet/fcs/checkin"))
                CheckIn(request, response);
            else if (post && path.EndsWith("/resources/3ddrive/v1/bos/DSROOT/contents"))
                CreateDocument(request, response, cookies);
            else if (path.EndsWith("/api/pull/self"))
            {
                if (!TakeServiceTicket(request, response)) return;
                var platforms = new List<object>();
                foreach (string id in List("platforms"))
                    platforms.Add(new Dictionary<string, object> { { "id", id } });
                var self = User();
                self["platforms"] = platforms;
                SendJson(response, self);
            }
            else if (path.EndsWith("/REST/DSxClient/OrderingProxy/Element"))
            {
                if (!TakeServiceTicket(request, response)) return;
                string token = NewId();
                lock (sync) entitlementTokens.Add(token);
                Send(response, 200, "application/json", "\"" + token + "\"");
            }
            else if (post && path.EndsWith("/REST/DSxClient/OrderingProxy/GetEntitlement"))
            {
                bool known;
                lock (sync) known = entitlementTokens.Contains(request.QueryString["ticket"] ?? "");
                if (!known)
                {
                    Send(response, 400, "text/plain", "unknown ticket\n");
                    return;
                }
                var entitlements = new List<object>();
                foreach (string id in List("entitlements"))
                    entitlements.Add(new Dictionary<string, object> { { "id", id }, { "user", S("user") } });
                SendJson(response, new Dictionary<string, object> { { "entitlement", Convert.ToBase64String(Encoding.UTF8.GetBytes(json.Serialize(entitlements))) } });
            }
            else if (path.EndsWith("/plugins/download-information.cfc"))
            {
                if (request.QueryString["method"] != "marketplaceReport" || S("update").Length == 0)
                    Send(response, 404, "text/plain", "no update information\n");
                else
                    Send(response, 200, "text/plain", S("update"));
            }
            else if (!ServeFile(request, response, cookies, host, path, origin))
            {
                string ticket = request.QueryString["ticket"];
                if (ticket == null || !ticket.StartsWith("ST-"))
                    Send(response, 404, "text/plain", "not found\n");
                else if (TakeServiceTicket(request, response))
                    Send(response, 200, "text/html", "<html><head><script>var dsVersion = '" + S("version") + "';</script></head><body>" + host + "</body></html>\n");
            }
        }

        static Dictionary<string, object> User()
        {
            bool delegated = S("delegated").Equals("true", StringComparison.OrdinalIgnoreCase);
            var fields = new Dictionary<string, object> { { "username", S("user") }, { "language", language ?? S("language") }, { "usingDelegatedAuthentication", delegated } };
            return new Dictionary<string, object> { { "fields", fields } };
        }

        static string ServiceKey(Uri uri) { return uri.Host.ToLowerInvariant() + uri.AbsolutePath; }

        // A service ticket is good once, and only for the service (host and path) it was issued for.
        static bool TakeServiceTicket(Request request, Response response)
        {
            string ticket = request.QueryString["ticket"] ?? "", service;
            lock (sync)
            {
                if (serviceTickets.TryGetValue(ticket, out service) && service == ServiceKey(request.Url))
                {
                    serviceTickets.Remove(ticket);
                    return true;
                }
            }
            Send(response, 401, "text/plain", "no valid CAS service ticket\n");
            return false;
        }

        // The multipart form of saveFileTo3DDrive: the job-ticket field, then file_0 with the file.
        static void CheckIn(Request request, Response response)
        {
            var latin = Encoding.GetEncoding(28591);
            string contentType = request.Headers["Content-Type"] ?? "";
            string boundary = contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"');
            string body = latin.GetString(request.Body);
            var fields = new Dictionary<string, string>();
            string fileName = null;
            foreach (string part in body.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int head = part.IndexOf("\r\n\r\n");
                if (head < 0) continue;
                string headers = part.Substring(0, head), data = part.Substring(head + 4);
                if (data.EndsWith("\r\n")) data = data.Substring(0, data.Length - 2);
                string name = Regex.Match(headers, "; name=\"([^\"]*)\"").Groups[1].Value;
                Match file = Regex.Match(headers, "filename=\"([^\"]*)\"");
                if (file.Success) fileName = Path.GetFileName(Encoding.UTF8.GetString(latin.GetBytes(file.Groups[1].Value)));
                fields[name] = data;
            }
            DriveSession session = null;
            string ticket;
            lock (sync)
                if (fields.TryGetValue("__fcs__jobTicket", out ticket) && fcsTickets.TryGetValue(ticket, out session))
                    fcsTickets.Remove(ticket);
            if (session == null || fileName == null || !fields.ContainsKey("file_0"))
            {
                Send(response, 403, "text/plain", session == null ? "unknown job ticket\n" : "no file_0 part\n");
                return;
            }
            string receipt = "RCPT-" + NewId();
            string folder = Path.Combine(S("drive"), "uploads", receipt);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, fileName), latin.GetBytes(fields["file_0"]));
            lock (sync) receipts[receipt] = new Upload { Session = session, Path = Path.Combine(folder, fileName), Name = fileName };
            Send(response, 200, "text/html", "<html><body><input type=\"hidden\" name=\"__fcs__jobReceipt\" value='" + receipt + "'/></body></html>\n");
        }

        // Turns a checked-in file into a document: the receipt, session cookies and CSRF token must belong together.
        static void CreateDocument(Request request, Response response, List<KeyValuePair<string, string>> cookies)
        {
            string text = Encoding.UTF8.GetString(request.Body);
            var document = json.Deserialize<Dictionary<string, object>>(text);
            string receipt = document.ContainsKey("receipt") ? document["receipt"] as string : null;
            string jsessionId = cookies.Find(c => c.Key == "JSESSIONID").Value ?? "";
            string serverId = cookies.Find(c => c.Key == "SERVERID").Value;
            DriveSession session;
            Upload upload = null;
            lock (sync)
            {
                if (sessions.TryGetValue(jsessionId, out session) && session.ServerId == serverId && session.Csrf == request.Headers["X-DS-CSRFTOKEN"]
                    && receipt != null && receipts.TryGetValue(receipt, out upload) && upload.Session == session)
                    receipts.Remove(receipt);
                else
                    upload = null;
            }
            if (upload == null)
            {
                Send(response, 403, "text/plain", "receipt, session cookies or CSRF token do not match\n");
                return;
            }
            string id = NewId().ToUpperInvariant();
            string folder = Path.Combine(S("drive"), id);
            Directory.CreateDirectory(folder);
            File.Move(upload.Path, Path.Combine(folder, upload.Name));
            Directory.Delete(Path.GetDirectoryName(upload.Path));
            document.Remove("receipt");
            document["id"] = id;
            document["tenant"] = session.Tenant;
            document["owner"] = S("user");
            File.WriteAllText(Path.Combine(folder, "document.json"), json.Serialize(document));
            SendJson(response, document);
        }

        // Download hosts: files/<host>/<path>, else files/<path>; a host may demand a cookie or a redirect chain first.
        static bool ServeFile(Request request, Response response, List<KeyValuePair<string, string>> cookies, string host, string path, string origin)
        {
            string root = Path.GetFullPath(S("files")) + Path.DirectorySeparatorChar, relative = Uri.UnescapeDataString(path).TrimStart('/');
            string file = Path.GetFullPath(Path.Combine(root, host, relative));
            if (!File.Exists(file))
                file = Path.GetFullPath(Path.Combine(root, relative));
            if (!file.StartsWith(root) || !File.Exists(file))
                return false;

            foreach (string entry in List("require-cookie"))
            {
                string[] rule = entry.Split(new[] { ':' }, 2);
                if (rule.Length < 2 || rule[0].ToLowerInvariant() != host) continue;
                string[] wanted = rule[1].Split(new[] { '=' }, 2);
                if (!cookies.Exists(c => c.Key == wanted[0] && (wanted.Length == 1 || c.Value == wanted[1])))
                {
                    Send(response, 403, "text/plain", "cookie " + wanted[0] + " required\n");
                    return true;
                }
            }
            foreach (string entry in List("redirect"))
            {
                string[] rule = entry.Split(':');
                if (rule.Length != 2 || rule[0].ToLowerInvariant() != host) continue;
                int hops = int.Parse(rule[1]), hop = int.Parse(request.QueryString["hop"] ?? "0");
                for (int i = 1; i <= hop; i++)
                {
                    string issued;
                    lock (sync) hopCookies.TryGetValue(host + "|hop" + i, out issued);
                    if (issued == null || !cookies.Exists(c => c.Key == "hop" + i && c.Value == issued))
                    {
                        Send(response, 403, "text/plain", "cookie hop" + i + " missing\n");
                        return true;
                    }
                }
                if (hop < hops)
                {
                    string value = NewId();
                    lock (sync) hopCookies[host + "|hop" + (hop + 1)] = value;
                    // with an expiry date, whose comma is inside the cookie, as real servers send it
                    response.AddHeader("Set-Cookie", "hop" + (hop + 1) + "=" + value + "; Expires=Fri, 01 Jan 2038 00:00:00 GMT; Path=/; HttpOnly");
                    Redirect(response, origin + path + "?hop=" + (hop + 1));
                    return true;
                }
            }
            string extension = Path.GetExtension(file).ToLowerInvariant();
            Send(response, 200, extension == ".json" ? "application/json" : extension == ".html" ? "text/html" : extension == ".txt" ? "text/plain" : "application/octet-stream", File.ReadAllBytes(file));
            return true;
        }

        static string[] List(string key) { return S(key).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries); }

        // Each cookie on its own Set-Cookie line.
        static void SetCookie(Response response, string name, string value)
        {
            response.AddHeader("Set-Cookie", name + "=" + value + "; Path=/");
        }

        static void Redirect(Response response, string location)
        {
            response.StatusCode = 302;
            response.AddHeader("Location", location);
        }

        static void SendJson(Response response, object value)
        {
            Send(response, 200, "application/json; charset=utf-8", json.Serialize(value));
        }

        public static void Send(Response response, int status, string contentType, string body)
        {
            Send(response, status, contentType, Encoding.UTF8.GetBytes(body));
        }

        static void Send(Response response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.Body = body;
        }
    }
}
