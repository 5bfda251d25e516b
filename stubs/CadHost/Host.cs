// Stand-in for the CAD application as the add-ins see it: one program that loads the add-ins, hands
// them its application object and add-in container, and drives them as the application would. It
// reads typed commands on standard input, one a line, echoes each ("> command") and prints what
// followed: "cad:" the document model, "panel:"/"mini:" the browsers, "container:" the add-in
// container, "native:" the calls the add-ins made into the native helper library stand-in (read from
// its SWMP_LOG file; the host points SWMP_LOG at a file of its own when it is unset), "dialog:" the
// text of a modal message box, which the host then closes, or answers with the button named by an
// "answer" command given before (only with a display, DISPLAY set).
//   mono CadHost.exe [SETTINGS-FILE]     (settings: see Container.cs; documents: see Model.cs)
// Each file adds its commands in a Register* method of this partial class (found by reflection), so
// files add commands without touching this one. "help" lists them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CadHost
{
    /// <summary>An add-in the host can connect and disconnect.</summary>
    public class Addin
    {
        public Func<bool> Connect, Disconnect;
        public bool Connected;
        /// <summary>Set by Connect/Disconnect when the add-in's own method failed and the host stood in.</summary>
        public bool Failed;
    }

    public partial class Host
    {
        public readonly Model Model = new Model();
        public readonly Container Container = new Container();
        public readonly Dictionary<string, Addin> Addins = new Dictionary<string, Addin>();
        readonly SortedDictionary<string, KeyValuePair<string, Action<string>>> commands = new SortedDictionary<string, KeyValuePair<string, Action<string>>>();
        TextWriter output = Console.Out;
        string nativeLog;
        long nativeLogRead;
        bool quit;
        /// <summary>Set by a command file: drives the open dialog one step; false lets the host close it.</summary>
        public Func<bool> DriveDialog = () => false;
        readonly Queue<string> answers = new Queue<string>();

        public static int Main(string[] args)
        {
            // Mono keeps a connection for each response the add-ins never close; two per proxy
            // would soon make a request wait until it times out.
            System.Net.ServicePointManager.DefaultConnectionLimit = 64;
            return new Host(args.Length > 0 ? args[0] : null).Run(Console.In, Console.Out);
        }

        public Host(string settingsFile)
        {
            if (settingsFile != null) Container.ReadSettings(settingsFile);
            Model.Print = s => Print("cad: " + s);
            Container.Print = Print;
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                if (m.Name.StartsWith("Register") && m.GetParameters().Length == 0) m.Invoke(this, null);
        }

        /// <summary>Adds a command; the action gets the rest of the line.</summary>
        public void Add(string name, string usage, Action<string> run)
        {
            commands[name] = new KeyValuePair<string, Action<string>>(usage, run);
        }

        /// <summary>Splits arguments at spaces; '...' quotes one that holds spaces.</summary>
        public static string[] Split(string rest)
        {
            var args = new List<string>();
            for (int i = 0; i < rest.Length; i++)
            {
                if (rest[i] == ' ') continue;
                int end = rest[i] == '\'' ? rest.IndexOf('\'', i + 1) : rest.IndexOf(' ', i);
                if (end < 0) end = rest.Length;
                args.Add(rest[i] == '\'' ? rest.Substring(i + 1, end - i - 1) : rest.Substring(i, end - i));
                i = end;
            }
            return args.ToArray();
        }

        public void Print(string line)
        {
            lock (commands)
            {
                PrintNativeLog();
                output.WriteLine(line);
                output.Flush();
            }
        }

        void PrintNativeLog()
        {
            if (nativeLog == null || !File.Exists(nativeLog)) return;
            using (var s = new FileStream(nativeLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (s.Length <= nativeLogRead) return;
                s.Position = nativeLogRead;
                string text = new StreamReader(s).ReadToEnd();
                int end = text.LastIndexOf('\n') + 1;
                nativeLogRead += System.Text.Encoding.UTF8.GetByteCount(text.Substring(0, end));
                foreach (string l in text.Substring(0, end).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    output.WriteLine("native: " + l);
            }
        }

        /// <summary>Prints and closes each modal dialog (run while a dialog's loop runs).</summary>
        void CloseDialogs()
        {
            if (DriveDialog()) return;
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                Print("dialog: " + (f.Text.Length > 0 ? f.Text + ": " : "") + (text != null ? text.GetValue(f) : string.Join(" | ", f.Controls.Cast<Control>().Select(c => c.Text))));
                string answer = answers.Count > 0 ? answers.Dequeue() : null;
                Button button = f.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == answer);
                if (answer != null) Print("dialog: " + (button != null ? "clicked " + answer : "no button " + answer));
                if (button != null) button.PerformClick(); else f.Close();
            }
        }

        public int Run(TextReader input, TextWriter output)
        {
            this.output = output;
            bool ownLog = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SWMP_LOG"));
            if (ownLog) Environment.SetEnvironmentVariable("SWMP_LOG", Path.GetTempFileName());
            nativeLog = Environment.GetEnvironmentVariable("SWMP_LOG");
            nativeLogRead = File.Exists(nativeLog) ? new FileInfo(nativeLog).Length : 0;
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) => CloseDialogs();
                timer.Start();
            }
            string line;
            while (!quit && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Print("> " + line);
                int space = line.IndexOf(' ');
                string name = space < 0 ? line : line.Substring(0, space), rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                KeyValuePair<string, Action<string>> command;
                if (!commands.TryGetValue(name, out command)) { Print("unknown command " + name + " (help lists them)"); continue; }
                try
                {
                    command.Value(rest);
                    Container.Panel.Settle();
                    Container.Mini.Settle();
                    Model.RaiseIdle();
                }
                catch (Exception e)
                {
                    while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                    Print("error: " + e.GetType().Name + ": " + e.Message);
                }
                PrintNativeLog();
            }
            if (ownLog) File.Delete(nativeLog);
            return 0;
        }

        void RegisterHostCommands()
        {
            Add("help", "help                      lists the commands", a =>
            {
                foreach (var c in commands.Values) Print(c.Key);
            });
            Add("quit", "quit                      ends the host", a => quit = true);
            Add("set", "set NAME VALUE            sets a container setting (settings file keys) or an environment variable (e.g. SWMP_*)", a =>
            {
                string[] w = Split(a);
                if (Container.Settings.ContainsKey(w[0])) Container.Settings[w[0]] = w.Length > 1 ? w[1] : "";
                else Environment.SetEnvironmentVariable(w[0], w.Length > 1 ? w[1] : null);
                Print("set " + w[0] + "=" + (w.Length > 1 ? w[1] : ""));
            });
            Add("answer", "answer BUTTON             the next dialog is answered with this button (e.g. Yes, No, OK)", a => answers.Enqueue(a));
            Add("wait", "wait SECONDS              waits (an add-in's timers may run meanwhile)", a => System.Threading.Thread.Sleep((int)(double.Parse(a, System.Globalization.CultureInfo.InvariantCulture) * 1000)));
            Add("connect", "connect ADDIN             loads an add-in by name and connects it", a => Connect(a, true));
            Add("disconnect", "disconnect ADDIN          disconnects an add-in", a => Connect(a, false));
        }

        void Connect(string name, bool connect)
        {
            Addin addin;
            if (!Addins.TryGetValue(name, out addin)) { Print("no add-in " + name + " (" + string.Join(", ", Addins.Keys) + ")"); return; }
            if (addin.Connected == connect) { Print(name + " is " + (connect ? "already connected" : "not connected")); return; }
            addin.Failed = false;
            bool ok = connect ? addin.Connect() : addin.Disconnect();
            addin.Connected = connect;
            Print(name + ": " + (connect ? "ConnectToAddin" : "DisconnectFromAddin") + (addin.Failed ? " failed; the host stood in for it" : " returned " + ok));
        }
    }
}
