using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests.Support
{
    /// <summary>
    /// Starts the web services stand-in on a free port with its own folders (files/ served, drive/
    /// for uploads); runs reach it through Proxy as their http_proxy. Extra settings are "--key value".
    /// </summary>
    public sealed class WebServer : IDisposable
    {
        public readonly int Port;
        public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "web-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly ChildProgram program;

        public WebServer(string settings = "")
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Directory.CreateDirectory(Files);
            program = new ChildProgram("stubs/WebStandIn/bin/" + ChildProgram.Build + "/net48/WebStandIn.exe",
                "--port " + Port + " --files \"" + Files + "\" --drive \"" + Path.Combine(Folder, "drive") + "\" --parent " + Process.GetCurrentProcess().Id + " " + settings);
            if (!program.WaitForOutput("WebStandIn on")) throw new InvalidOperationException(program.Output);
        }

        public string Proxy { get { return "http://127.0.0.1:" + Port; } }
        public string Files { get { return Path.Combine(Folder, "files"); } }
        public string Log { get { return program.Output; } }

        public void Dispose()
        {
            program.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
