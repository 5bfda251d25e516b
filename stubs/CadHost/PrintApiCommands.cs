// Stand-in CAD host: what the CAD application's native side calls on the print add-in's
// SWX3DPrintApi (SelraLor.dll, extern alias SL): the classic upload, the update check and install,
// the ignored update version, the language strings; new (never saved) parts and the application's
// preferences. And "dialog" steps that drive the modal dialogs the add-ins open: the host's dialog
// timer runs one queued step a tick inside the dialog's loop, on the topmost dialog; with no step
// queued the host prints and closes (or answers) the dialog as before.
extern alias SL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CadHost
{
    public partial class Host
    {
        readonly Queue<string[]> dialogSteps = new Queue<string[]>();
        readonly SL::SelraLor.SWX3DPrintApi printApi = new SL::SelraLor.SWX3DPrintApi();

        void RegisterPrintApiCommands()
        {
            DriveDialog = DialogStep;
            Add("printapi", "printapi upload | update VERSION | updatemp | ignored | ignore VERSION | setignore | lang NAME   calls SWX3DPrintApi as the native side does (upload, updatemp: after connect make)", a =>
            {
                string[] w = Split(a);
                string arg = w.Length > 1 ? w[1] : null;
                var c = Container.Settings;
                if ((w[0] == "upload" || w[0] == "updatemp") && slManager == null) { Print("printapi: connect make first"); return; }
                switch (w[0])
                {
                    case "upload":
                        Print("printapi: uploadProduct returned " + printApi.uploadProduct(slManager.GetSWApp(), c["public_services"], c["passport_url"], c["cas_cookie"], c["language"], c["tenant"]));
                        break;
                    case "updatemp": printApi.updateMP(slManager.GetSWApp()); Print("printapi: updateMP returned"); break;
                    case "update": Print("printapi: updateMarketPlaceAddin returned " + printApi.updateMarketPlaceAddin(arg)); break;
                    case "ignored": Print("printapi: getIgnoreUpdateVersion returned " + SL::SelraLor.SWX3DPrintApi.getIgnoreUpdateVersion()); break;
                    case "ignore": Print("printapi: ignoreUpdateVersion returned " + printApi.ignoreUpdateVersion(arg)); break;
                    case "setignore": printApi.setIgnoreUpdateVersion(); Print("printapi: setIgnoreUpdateVersion done"); break;
                    case "lang": Print("printapi: getLangString returned " + (printApi.getLangString(arg) ?? "null")); break;
                    default: Print("printapi: no call " + w[0]); break;
                }
            });
            Add("new", "new TITLE                 a new part document that was never saved (no path)", a =>
            {
                var d = new Document { Path = "", Title = a, Type = DocType.Part, Configurations = { "Default" }, ActiveConfiguration = "Default" };
                d.View = new View { Document = d };
                Model.Documents.Add(d);
                Print("cad: new part " + a);
                Model.Activate(d);
            });
            Add("pref", "pref NAME VALUE           sets a user preference of the application (by its enum name, e.g. swSTLDeviation 0.0001)", a =>
            {
                string[] w = Split(a);
                Model.Preferences[w[0]] = w[1];
                Print("cad: preference " + w[0] + " = " + w[1]);
            });
            Add("dialog", "dialog show | click NAME|TEXT | set NAME VALUE | shot FILE.png   queues a step for the next dialogs", a => dialogSteps.Enqueue(Split(a)));
        }

        bool DialogStep()
        {
            Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible);
            if (f == null || dialogSteps.Count == 0) return false;
            string[] w = dialogSteps.Dequeue();
            string head = "dialog: " + f.Text + ": ";
            Control c = w.Length > 1 ? Controls(f).FirstOrDefault(x => x.Name == w[1] || x.Text == w[1]) : null;
            if (w[0] == "show") Print(head + State(f));
            else if (w[0] == "shot")
            {
                Process.Start("import", "-window root " + w[1]).WaitForExit();
                Print(head + "screenshot " + w[1]);
            }
            else if (c == null) Print(head + "no control " + (w.Length > 1 ? w[1] : ""));
            else if (w[0] == "click")
            {
                Print(head + "click " + w[1]);
                // Posted, so that a dialog the click opens runs its loop outside this timer tick.
                f.BeginInvoke((Action)(() =>
                {
                    if (c is RadioButton) ((RadioButton)c).Checked = true;
                    else if (c is CheckBox) ((CheckBox)c).Checked = !((CheckBox)c).Checked;
                    else ((Button)c).PerformClick();
                }));
            }
            else if (w[0] == "set")
            {
                if (c is TrackBar) ((TrackBar)c).Value = int.Parse(w[2]); else c.Text = w[2];
                f.ValidateChildren();
                Print(head + w[1] + " set to " + w[2] + ": " + State(f));
            }
            return true;
        }

        static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in Controls(c)) yield return d;
            }
        }

        /// <summary>The dialog's values (disabled ones marked "-"), then the errors its error providers show.</summary>
        static string State(Form f)
        {
            var parts = new List<string>();
            foreach (Control c in Controls(f))
            {
                string name = c.Name.Length > 0 ? c.Name : c.Text, off = c.Enabled ? "" : "-";
                if (c is TextBox || c is ComboBox) parts.Add(off + name + "=" + c.Text);
                else if (c is TrackBar) parts.Add(off + name + "=" + ((TrackBar)c).Value);
                else if (c is RadioButton && ((RadioButton)c).Checked || c is CheckBox && ((CheckBox)c).Checked) parts.Add(off + name + " on");
                else if (c is Button) parts.Add(off + "[" + c.Text + "]");
            }
            foreach (FieldInfo field in f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(x => x.FieldType == typeof(ErrorProvider)))
                foreach (Control c in Controls(f).OfType<TextBox>().ToList()) // Mono's GetError adds an icon control
                {
                    string error = ((ErrorProvider)field.GetValue(f)).GetError(c);
                    if (error.Length > 0) parts.Add("error " + c.Name + ": " + error);
                }
            return string.Join(", ", parts);
        }
    }
}
