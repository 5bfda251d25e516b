// Stands in for the web services the add-ins and the updater talk to (passport login with CAS
// tickets, the drive, the entitlement service, catalog and installer downloads, the update
// information page). One HttpListener; runs reach it through http_proxy=http://127.0.0.1:PORT, so
// requests keep their own host names. This file: settings, the listener loop, request log, stopping.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace WebStandIn
{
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

        static HttpListener listener;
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

            listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + Settings["port"] + "/");
            listener.Start();
            Console.WriteLine("WebStandIn on port " + Settings["port"] + ", user " + Settings["user"] + ", files " + Path.GetFullPath(Settings["files"]) + ", drive " + Path.GetFullPath(Settings["drive"]));

            if (Settings["parent"].Length > 0)
                new Thread(() => WatchParent(int.Parse(Settings["parent"]))) { IsBackground = true }.Start();
            new Thread(ReadConsole) { IsBackground = true }.Start();

            while (stopped == 0)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { break; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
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

        static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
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
                try { Services.Send(response, 500, "text/plain", ex.Message + "\n"); } catch (Exception) { }
            }
            var names = new List<string>();
            foreach (var cookie in cookies)
                names.Add(cookie.Key);
            string location = response.Headers["Location"];
            lock (listener)
                Console.WriteLine(request.HttpMethod + " " + request.Url.Host + request.Url.AbsolutePath + " cookies=" + string.Join(",", names)
                    + " -> " + response.StatusCode + (location != null ? " " + location : ""));
            try { response.Close(); } catch (Exception) { }
            if (stop)
                Stop("/__stop requested");
        }

        // The Cookie header as name/value pairs, in order; "$Version"-style attributes are skipped.
        static List<KeyValuePair<string, string>> ParseCookies(string header)
        {
            var cookies = new List<KeyValuePair<string, string>>();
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
