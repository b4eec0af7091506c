using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RABProApp;
using RABProApp.Forms;
using Xunit;

namespace RABProApp.Tests
{
    /// <summary>
    /// Drives the program's forms as a user would: runs a test on an STA thread, answers the modal
    /// dialogs it opens in order, clicks buttons by their text and reads private state.
    /// </summary>
    internal static class Ui
    {
        public static void Sta(Action body)
        {
            Exception? error = null;
            var thread = new Thread(() => { try { body(); } catch (Exception ex) { error = ex; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null) throw new Exception(error.Message, error);
        }

        /// <summary>
        /// The program's own gate: a test goes on only as a licensed user or inside the trial.
        /// Then it starts MainForm on a data file of the test's own.
        /// </summary>
        public static MainForm StartMain(string role = "Admin", string? xml = null)
        {
            Assert.True(LicenseHelper.IsLicenseActivated() || TrialHelper.GetStatus().IsActive, "trial over");
            UserSession.Username = "admin";
            UserSession.Role = role;
            string dataPath = Path.Combine(Application.StartupPath, "RAB_Data.xml");
            if (File.Exists(dataPath)) File.Delete(dataPath);
            if (xml != null) File.WriteAllText(dataPath, xml);
            var main = new MainForm();
            main.Show();
            Application.DoEvents();
            return main;
        }

        /// <summary>MainForm's module tables, as its screens read and write them.</summary>
        public static Dictionary<string, DataTable> Tables(MainForm main) => Get<Dictionary<string, DataTable>>(main, "_moduleTables");

        /// <summary>Selects the region row of that name in a region combo box.</summary>
        public static void PickRegion(ComboBox box, string name) =>
            box.SelectedItem = box.Items.Cast<object>().First(i => i is DataRow r && r["Name"].ToString() == name);

        public static T Get<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(target)!;

        public static object? Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)!.Invoke(target, args);

        public static IEnumerable<Control> All(Control root) =>
            root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        public static void Click(Control root, string text) =>
            All(root).OfType<Button>().First(b => b.Visible && b.Text.Contains(text)).PerformClick();

        public static T Find<T>(Control root, Func<T, bool> match) where T : Control =>
            All(root).OfType<T>().First(match);

        /// <summary>The text of a MessageBox as Mono shows it, or the title of any other form.</summary>
        public static string TextOf(Form form) =>
            form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string ?? form.Text;

        /// <summary>Answers Mono's file dialog: the path as file name, then Save or Open.</summary>
        public static Action<Form> ChooseFile(string path) => f =>
        {
            All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            All(f).OfType<Button>().First(b => b.Visible && (b.Text == "Save" || b.Text == "Open")).PerformClick();
        };

        /// <summary>Presses a MessageBox button ("OK", "Yes", "No").</summary>
        public static Action<Form> Press(string button) => f =>
            All(f).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
    }

    /// <summary>
    /// Answers the modal forms that appear while it lives, one answer each in order; a form with
    /// no answer left is closed. Texts keeps what each showed.
    /// </summary>
    internal sealed class Modals : IDisposable
    {
        private readonly Queue<Action<Form>> _answers;
        private readonly HashSet<Form> _seen = new HashSet<Form>();
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 100 };
        public List<string> Texts { get; } = new List<string>();

        public Modals(params Action<Form>[] answers)
        {
            _answers = new Queue<Action<Form>>(answers);
            _timer.Tick += (s, e) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!form.Modal || !form.Visible || !_seen.Add(form)) continue;
                    Texts.Add(Ui.TextOf(form));
                    // The answer runs after this tick returns, so a dialog it opens is answered too.
                    Action<Form> answer = _answers.Count > 0 ? _answers.Dequeue() : f => f.Close();
                    form.BeginInvoke(new Action(() => answer(form)));
                    return;
                }
            };
            _timer.Start();
        }

        public void Dispose() => _timer.Dispose();
    }
}
