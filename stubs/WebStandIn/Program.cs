// Stands in for the web services the add-ins and the updater talk to (passport login with CAS
// tickets, the drive, the entitlement service, catalog and installer downloads, the update
// information page). A small HTTP/1.1 server on 127.0.0.1:PORT; runs reach it through
// http_proxy=http://127.0.0.1:PORT, so requests keep their own host names. This file: settings, the
// connection loop, the request log, stopping. (Mono's HttpListener answers 411 to a POST that has no
// Content-Length, which is what Mono's HttpWebRequest sends for a bodiless POST; hence plain sockets.)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace WebStandIn
{
    class Request
    {
        public string Method, RawUrl;
        public Uri Url;
        public NameValueCollection Headers = new NameValueCollection(), QueryString;
        public byte[] Body;
        public IPEndPoint RemoteEndPoint;
    }

    class Response
    {
        public int StatusCode = 200;
        public string ContentType;
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public byte[] Body = new byte[0];

        public void AddHeader(string name, string value)
        {
            Headers.Add(new KeyValuePair<string, string>(name, value));
        }
    }

    class Program
    {
        // Every setting, with its default; a settings file (key=value lines) and --key value options set them.
        public static readonly Dictionary<string, string> Settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "port", "18080" },            // listening port
            { "user", "user1" },            // the one user the login service knows
            { "language", "en" },           // its language (changed by my-profile/update/language)
            { "delegated", "false" },       // its usingDelegatedAuthentication flag
            { "tgt", "TGT-standin" },       // the ticket-granting value accepted in CASTGC* cookies
            { "files", "files" },           // folder served for downloads: files/<host>/<path>, else files/<path>
            { "drive", "drive" },           // folder where the drive keeps uploads and documents
            { "update", "" },               // answer of the update-information page (v=...,u=...,f=...)
            { "version", "" },              // dsVersion written in platform pages reached through CAS
            { "platforms", "" },            // platform ids listed by my-apps api/pull/self (comma-separated)
            { "entitlements", "" },         // entitlement ids answered by GetEntitlement (comma-separated)
            { "require-cookie", "" },       // host:NAME or host:NAME=VALUE, comma-separated: downloads refused without it
            { "redirect", "" },             // host:N, comma-separated: downloads answer through N cookie-setting redirects
            { "parent", "" },               // pid to watch: stops when it ends
        };

        static TcpListener listener;
        static int stopped;

        static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string key = args[i].StartsWith("--") ? args[i].Substring(2) : null, value = null;
                int eq = key == null ? -1 : key.IndexOf('=');
                if (eq >= 0) { value = key.Substring(eq + 1); key = key.Substring(0, eq); }
                else if (i + 1 < args.Length) value = args[++i];
                if (key == "settings" && value != null)
                {
                    foreach (string line in File.ReadAllLines(value))
                    {
                        int pos = line.IndexOf('=');
                        if (line.TrimStart().StartsWith("#") || pos < 0) continue;
                        if (!Set(line.Substring(0, pos).Trim(), line.Substring(pos + 1).Trim())) return 2;
                    }
                }
                else if (key == null || value == null || !Set(key, value))
                {
                    Console.Error.WriteLine("usage: WebStandIn.exe [--settings FILE] [--KEY VALUE]...  keys: " + string.Join(", ", Settings.Keys));
                    return 2;
                }
            }
            Directory.CreateDirectory(Settings["drive"]);

            listener = new TcpListener(IPAddress.Loopback, int.Parse(Settings["port"]));
            listener.Start();
            Console.WriteLine("WebStandIn on 127.0.0.1:" + Settings["port"] + ", user " + Settings["user"] + ", files " + Path.GetFullPath(Settings["files"]) + ", drive " + Path.GetFullPath(Settings["drive"]));

            if (Settings["parent"].Length > 0)
                new Thread(() => WatchParent(int.Parse(Settings["parent"]))) { IsBackground = true }.Start();
            new Thread(ReadConsole) { IsBackground = true }.Start();

            while (stopped == 0)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { break; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
            return 0;
        }

        static bool Set(string key, string value)
        {
            if (!Settings.ContainsKey(key))
            {
                Console.Error.WriteLine("unknown setting " + key);
                return false;
            }
            Settings[key] = value;
            return true;
        }

        // One connection: HTTP/1.1 requests (origin or proxy form), kept alive until the client closes.
        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                client.ReceiveTimeout = 60000;
                try
                {
                    string line;
                    while (!string.IsNullOrEmpty(line = ReadLine(stream)))
                    {
                        string[] first = line.Split(' ');
                        var request = new Request { Method = first[0], RawUrl = first[1], RemoteEndPoint = (IPEndPoint)client.Client.RemoteEndPoint };
                        while (!string.IsNullOrEmpty(line = ReadLine(stream)))
                        {
                            int colon = line.IndexOf(':');
                            if (colon > 0) request.Headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                        }
                        if ((request.Headers["Expect"] ?? "").ToLowerInvariant() == "100-continue")
                            Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                        request.Body = ReadBody(stream, request.Headers);
                        request.Url = new Uri(request.RawUrl.StartsWith("/") ? "http://" + (request.Headers["Host"] ?? "127.0.0.1") + request.RawUrl : request.Method == "CONNECT" ? "http://" + request.RawUrl : request.RawUrl);
                        request.QueryString = HttpUtility.ParseQueryString(request.Url.Query);

                        var response = new Response();
                        bool stop = Handle(request, response);
                        // An HTTP/1.0 request always closes the connection here, even when it
                        // sends Connection: keep-alive, which HTTP/1.0 servers may honour by
                        // keeping the connection open.
                        bool close = stop || first[2] == "HTTP/1.0" || (request.Headers["Connection"] ?? request.Headers["Proxy-Connection"] ?? "").ToLowerInvariant() == "close";
                        var head = new StringBuilder("HTTP/1.1 " + response.StatusCode + " " + HttpWorkerRequest.GetStatusDescription(response.StatusCode) + "\r\n");
                        if (response.ContentType != null) head.Append("Content-Type: " + response.ContentType + "\r\n");
                        foreach (var header in response.Headers)
                            head.Append(header.Key + ": " + header.Value + "\r\n");
                        head.Append("Content-Length: " + response.Body.Length + "\r\nConnection: " + (close ? "close" : "keep-alive") + "\r\n\r\n");
                        Write(stream, head.ToString());
                        // The body goes out for every method, HEAD included, unlike HTTP servers,
                        // which send the headers of a HEAD answer with no body after them.
                        stream.Write(response.Body, 0, response.Body.Length);
                        if (stop) Stop("/__stop requested");
                        if (close) break;
                    }
                }
                catch (IOException) { }
                catch (Exception ex) { Console.WriteLine("connection dropped: " + ex.Message); }
            }
        }

        static bool Handle(Request request, Response response)
        {
            List<KeyValuePair<string, string>> cookies = ParseCookies(request.Headers["Cookie"]);
            bool stop = request.Url.AbsolutePath == "/__stop" && IPAddress.IsLoopback(request.RemoteEndPoint.Address);
            try
            {
                if (stop)
                    Services.Send(response, 200, "text/plain", "stopping\n");
                else
                    Services.Dispatch(request, response, cookies);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Services.Send(response, 500, "text/plain", ex.Message + "\n");
            }
            var names = new List<string>();
            foreach (var cookie in cookies)
                names.Add(cookie.Key);
            string location = response.Headers.Find(h => h.Key == "Location").Value;
            lock (listener)
                Console.WriteLine(request.Method + " " + request.Url.Host + request.Url.AbsolutePath + " cookies=" + string.Join(",", names)
                    + " -> " + response.StatusCode + (location != null ? " " + location : ""));
            return stop;
        }

        static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r') bytes.Add((byte)b);
            return b < 0 && bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray());
        }

        // The body by Content-Length or chunked; none otherwise (a bodiless POST is accepted as empty).
        static byte[] ReadBody(Stream stream, NameValueCollection headers)
        {
            var body = new MemoryStream();
            if ((headers["Transfer-Encoding"] ?? "").ToLowerInvariant().Contains("chunked"))
            {
                int size;
                while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0)
                {
                    ReadExactly(stream, body, size);
                    ReadLine(stream);
                }
                while (!string.IsNullOrEmpty(ReadLine(stream))) { }
            }
            else if (headers["Content-Length"] != null)
                ReadExactly(stream, body, long.Parse(headers["Content-Length"]));
            return body.ToArray();
        }

        static void ReadExactly(Stream stream, MemoryStream into, long count)
        {
            var buffer = new byte[8192];
            int read;
            while (count > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, count))) > 0)
            {
                into.Write(buffer, 0, read);
                count -= read;
            }
            if (count > 0) throw new IOException("connection closed inside a body");
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        // The Cookie header as name/value pairs, in order; "$Version"-style attributes are skipped.
        static List<KeyValuePair<string, string>> ParseCookies(string header)
        {
            var cookies = new List<KeyValuePair<string, string>>();
            // Commas split pairs here as well as semicolons, unlike the Cookie header of RFC 6265,
            // which separates pairs only with "; ", so a cookie value that holds a comma is cut at
            // it.
            foreach (string part in (header ?? "").Split(';', ','))
            {
                int pos = part.IndexOf('=');
                string name = pos > 0 ? part.Substring(0, pos).Trim() : "";
                if (name.Length > 0 && !name.StartsWith("$"))
                    cookies.Add(new KeyValuePair<string, string>(name, part.Substring(pos + 1).Trim()));
            }
            return cookies;
        }

        static void WatchParent(int pid)
        {
            while (stopped == 0)
            {
                try
                {
                    if (Process.GetProcessById(pid).HasExited) break;
                }
                catch (ArgumentException) { break; }
                Thread.Sleep(500);
            }
            Stop("parent " + pid + " ended");
        }

        static void ReadConsole()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                {
                    Stop("quit typed");
                    return;
                }
            }
        }

        static void Stop(string reason)
        {
            if (Interlocked.Exchange(ref stopped, 1) != 0) return;
            Console.WriteLine("WebStandIn stopping: " + reason);
            listener.Stop();
        }
    }
}
