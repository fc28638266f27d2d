using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AFMFinder.Tests
{
    /// <summary>
    /// Drives Form1 as the program does: shown, then its controls by name.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        private Form1 form;

        public void Dispose()
        {
            form?.Dispose();
        }

        [Fact]
        public void StartCreatesParameterFileAndLeavesTaxisDisabled()
        {
            File.Delete("AFMFinder.xml");
            Start();

            Assert.True(File.Exists("AFMFinder.xml"));
            Assert.False(Get<RadioButton>("R2").Enabled);
            Assert.True(Get<RadioButton>("R1").Checked);
        }

        [Fact]
        public void AfmFieldTakesDigitsOnlyAndSearchChecksTheFormat()
        {
            Start();
            Type("12a345678");
            Assert.Equal("12345678", Get<TextBox>("txtAFM").Text);

            var boxes = Click("BSearch");

            Assert.Equal("Α.Φ.Μ.", Assert.Single(boxes).Text);
            Assert.Equal("Το Α.Φ.Μ. που δώσατε δεν έχει σωστή μορφή.", MessageOf(boxes[0]));
            Assert.Empty(Get<DataGridView>("GridMain").Rows);
        }

        [Fact]
        public void SavedParametersAreEncryptedAndLoadedOnTheNextStart()
        {
            File.Delete("AFMFinder.xml");
            Start();

            SaveParameters("099999990", "demo", "demo-pass");

            Assert.True(Get<RadioButton>("R2").Enabled);
            var saved = XElement.Load("AFMFinder.xml").Elements().Select(e => e.Value).ToList();
            Assert.Equal(3, saved.Count);
            Assert.All(saved, value => Assert.Matches("^([0-9A-F]{16})+$", value));

            form.Dispose();
            Start();
            Assert.True(Get<RadioButton>("R2").Enabled);
            string[] shown = null;
            Click("BParams", dialog => shown = new[] { "txtAFM", "txtUser", "txtPass" }.Select(name => dialog.Controls.Find(name, true).Single().Text).ToArray());
            Assert.Equal(new[] { "099999990", "demo", "demo-pass" }, shown);
        }

        [Fact]
        public void AboutShowsTheProgramAndItsMaker()
        {
            Start();
            string text = null;

            var dialogs = Click("BAbout", about => text = string.Join(" ", about.Controls.Cast<Control>().Select(c => c.Text)));

            Assert.IsType<AboutDlg>(Assert.Single(dialogs));
            Assert.Contains("Elmelix.gr", text);
        }

        [Fact]
        public void ExitClosesTheWindow()
        {
            Start();

            Get<Button>("BExit").PerformClick();

            Assert.True(form.IsDisposed);
        }

        private void Start()
        {
            form = new Form1();
            form.Show();
            Pump(500);
        }

        private T Get<T>(string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Fills the TAXISNET parameters dialog and presses its OK button; no error may follow.
        /// </summary>
        private void SaveParameters(string afm, string user, string pass)
        {
            var windows = Click("BParams", dialog =>
            {
                dialog.Controls.Find("txtAFM", true).Single().Text = afm;
                dialog.Controls.Find("txtUser", true).Single().Text = user;
                dialog.Controls.Find("txtPass", true).Single().Text = pass;
                ((Button)dialog.Controls.Find("BOK", true).Single()).PerformClick();
            });
            Assert.IsType<DataDlg>(Assert.Single(windows));
        }

        private static void Pump(int milliseconds)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Types text into the Α.Φ.Μ. field, a character message each, as the keyboard does.
        /// </summary>
        private void Type(string text)
        {
            var field = Get<TextBox>("txtAFM");
            var wndProc = typeof(TextBox).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char c in text)
                wndProc.Invoke(field, new object[] { Message.Create(field.Handle, 0x0102, (IntPtr)c, IntPtr.Zero) });
        }

        /// <summary>
        /// Clicks a button and closes each modal window it opens; fill gets the first one before it closes.
        /// </summary>
        private List<Form> Click(string button, Action<Form> fill = null)
        {
            var seen = new List<Form>();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (var modal in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !seen.Contains(f)).ToList())
                {
                    seen.Add(modal);
                    if (seen.Count == 1) fill?.Invoke(modal);
                    if (modal.DialogResult == DialogResult.None) modal.Close();
                }
            };
            timer.Start();
            Get<Button>(button).PerformClick();
            timer.Stop();
            return seen;
        }

        private static string MessageOf(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }
    }
}
