using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Tests.Support
{
    /// <summary>
    /// Runs one of the project's programs as a child process under Mono on the test's X display
    /// (the suite runs under xvfb-run) and reaches its windows through xdotool.
    /// </summary>
    public sealed class ChildProgram : IDisposable
    {
        public readonly Process Process;
        private readonly StringBuilder output = new StringBuilder();

#if DEBUG
        public const string Build = "Debug";
#else
        public const string Build = "Release";
#endif

        /// <summary>The repository's root folder (the tests run from tests/bin/CONFIG/net48).</summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

        /// <summary>Starts the program at a path under the root; environment entries are NAME=value.</summary>
        public ChildProgram(string exe, string arguments, params string[] environment)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["LD_LIBRARY_PATH"] = Path.Combine(Root, "out/lib");
            foreach (string entry in environment)
                info.EnvironmentVariables[entry.Split('=')[0]] = entry.Substring(entry.IndexOf('=') + 1);
            Process = Process.Start(info);
            Process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            Process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }

        public string Output { get { lock (output) return output.ToString(); } }

        /// <summary>Writes the text to the program's standard input, closes it, and gives the output once it ended.</summary>
        public string Feed(string input, int seconds = 60)
        {
            Process.StandardInput.Write(input);
            Process.StandardInput.Close();
            if (Process.WaitForExit(seconds * 1000)) Process.WaitForExit();
            return Output;
        }

        /// <summary>Waits until the output holds the text; false after the given seconds.</summary>
        public bool WaitForOutput(string text, int seconds = 30)
        {
            for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < seconds; System.Threading.Thread.Sleep(100))
                if (Output.Contains(text)) return true;
            return false;
        }

        /// <summary>The id of the first window whose name matches, waiting for it; null when none comes.</summary>
        public static string WaitForWindow(string name, int seconds = 30)
        {
            // A plain search again and again: one that meets a window closing at that moment fails.
            for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < seconds; System.Threading.Thread.Sleep(200))
            {
                string found = Xdotool("search --name \"" + name + "\"").Trim();
                if (found.Length > 0) return found.Split('\n')[0];
            }
            return null;
        }

        public static string Xdotool(string arguments, int seconds = 10)
        {
            using (var p = Process.Start(new ProcessStartInfo("timeout", seconds + " xdotool " + arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        public void Dispose()
        {
            if (!Process.HasExited) Process.Kill();
            Process.Dispose();
        }
    }
}
