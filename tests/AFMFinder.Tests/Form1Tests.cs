using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using AFMFinder.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AFMFinder.Tests
{
    /// <summary>
    /// Drives Form1 as the program does: shown, then its controls by name, against the stub server
    /// that the settings point at.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Set by Start; xUnit builds a new instance per test, so each test gets its own form,
        /// disposed in Dispose.
        /// </summary>
        private Form1 form;

        static Form1Tests()
        {
            // Runs once for the class: the stub listens at the scheme, host and port of the
            // VIESService setting, with any path dropped.
            StubServer.Start(new Uri(ConfigurationManager.AppSettings["VIESService"]).GetLeftPart(UriPartial.Authority) + "/");
        }

        public void Dispose()
        {
            form?.Dispose();
        }

        [Fact]
        public void StartCreatesParameterFileAndLeavesTaxisDisabled()
        {
            // Deleting a missing file does not throw, so this only ensures the start finds no
            // parameter file.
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
            // Each saved value must be one or more blocks of 16 uppercase hex digits.
            Assert.All(saved, value => Assert.Matches("^([0-9A-F]{16})+$", value));

            // The form is disposed first so the second start has to read the parameters back from
            // the file.
            form.Dispose();
            Start();
            Assert.True(Get<RadioButton>("R2").Enabled);
            string[] shown = null;
            Click("BParams", dialog => shown = new[] { "txtAFM", "txtUser", "txtPass" }.Select(name => dialog.Controls.Find(name, true).Single().Text).ToArray());
            Assert.Equal(new[] { "099999990", "demo", "demo-pass" }, shown);
        }

        [Fact]
        public void ViesShowsAListedBusinessAndRefusesAnUnlistedOne()
        {
            Start();
            Get<TextBox>("txtAFM").Text = "099999990";

            Assert.Empty(Click("BSearch"));
            Assert.Equal(new[]
            {
                "Α.Φ.Μ.: 099999990",
                "ΕΠΩΝΥΜΙΑ: ΠΑΠΑΔΟΠΟΥΛΟΣ ΚΑΙ ΣΙΑ Ο.Ε.",
                "ΤΙΤΛΟΣ ΕΠΙΧΕΙΡΗΣΗΣ: ΠΑΠΑΔΟΠΟΥΛΟΣ ΠΛΗΡΟΦΟΡΙΚΗ",
                "ΔΙΕΥΘΥΝΣΗ: ΠΑΝΕΠΙΣΤΗΜΙΟΥ 10\n10671\nΑΘΗΝΑ",
            }, Rows("GridMain"));

            Get<TextBox>("txtAFM").Text = "011111110";
            Assert.Equal("Ανύπαρκτο Α.Φ.Μ.", Assert.Single(Click("BSearch")).Text);
        }

        [Fact]
        public void CopyPutsTheRowsOnTheClipboard()
        {
            Start();
            Assert.False(Get<Button>("BCopy").Enabled);
            Get<TextBox>("txtAFM").Text = "088888880";
            Assert.Empty(Click("BSearch"));

            Get<Button>("BCopy").PerformClick();

            Assert.Equal("Α.Φ.Μ.: 088888880\nΕΠΩΝΥΜΙΑ: ΓΕΩΡΓΙΟΥ ΜΑΡΙΑ ΤΟΥ ΝΙΚΟΛΑΟΥ\nΔΙΕΥΘΥΝΣΗ: ΚΟΡΙΝΘΟΥ 215 26223 ΠΑΤΡΑ\n", Clipboard.GetText());
        }

        [Fact]
        public void TaxisnetShowsAListedBusinessWithItsActivitiesAndTheServiceErrors()
        {
            File.Delete("AFMFinder.xml");
            Start();
            SaveParameters("077777770", "demo", "demo-pass");
            Get<RadioButton>("R2").PerformClick();

            Get<TextBox>("txtAFM").Text = "099999990";
            Assert.Empty(Click("BSearch"));
            var rows = Rows("GridMain");
            // Eleven rows is the whole record the stub returns for this number.
            Assert.Equal(11, rows.Length);
            Assert.Equal("ΙΔΙΟΤΗΤΑ: ΜΗ ΦΥΣΙΚΟ ΠΡΟΣΩΠΟ", rows[0]);
            Assert.Contains("Δ.Ο.Υ.: Δ' ΑΘΗΝΩΝ (1104)", rows);
            Assert.Contains("ΠΕΡΙΓΡΑΦΗ ΜΟΡΦΗΣ ΜΗ Φ.Π.: Ο.Ε.", rows);
            Assert.Contains("ΔΙΕΥΘΥΝΣΗ: ΠΑΝΕΠΙΣΤΗΜΙΟΥ 10\n10671\nΑΘΗΝΑ", rows);
            // The expected date uses the machine's current culture, as the grid does.
            Assert.Contains("ΗΜΕΡΟΜΗΝΙΑ ΕΝΑΡΞΗΣ: " + new DateTime(2001, 5, 14).ToString("d MMM yyyy"), rows);
            Assert.Contains("ΚΥΡΙΑ ΔΡΑΣΤΗΡΙΟΤΗΤΑ\nΚΩΔ. 62010000 ΥΠΗΡΕΣΙΕΣ ΠΡΟΓΡΑΜΜΑΤΙΣΜΟΥ ΗΛΕΚΤΡΟΝΙΚΩΝ ΥΠΟΛΟΓΙΣΤΩΝ", rows);
            Assert.Equal("Δευτερεύουσες Δραστηριότητες", Get<TabControl>("TC").TabPages[1].Text);
            Assert.Equal(new[] { "ΚΩΔΙΚΟΣ 62020000 ΥΠΗΡΕΣΙΕΣ ΠΑΡΟΧΗΣ ΣΥΜΒΟΥΛΩΝ ΠΛΗΡΟΦΟΡΙΚΗΣ", "ΚΩΔΙΚΟΣ 47411000 ΛΙΑΝΙΚΟ ΕΜΠΟΡΙΟ ΗΛΕΚΤΡΟΝΙΚΩΝ ΥΠΟΛΟΓΙΣΤΩΝ" }, Rows("GridDetails"));

            Get<TextBox>("txtAFM").Text = "088888880";
            Assert.Empty(Click("BSearch"));
            rows = Rows("GridMain");
            Assert.Equal("ΙΔΙΟΤΗΤΑ: ΦΥΣΙΚΟ ΠΡΟΣΩΠΟ", rows[0]);
            Assert.DoesNotContain(rows, row => row.StartsWith("ΤΙΤΛΟΣ") || row.StartsWith("ΠΕΡΙΓΡΑΦΗ"));
            Assert.Contains("ΗΜΕΡΟΜΗΝΙΑ ΔΙΑΚΟΠΗΣ: " + new DateTime(2019, 12, 31).ToString("d MMM yyyy"), rows);
            Assert.Empty(Rows("GridDetails"));

            // The password is changed to one the stub refuses, so the search must end in exactly
            // one error box.
            SaveParameters("077777770", "demo", "wrong");
            var boxes = Click("BSearch");
            Assert.Equal("Ο χρήστης ή ο κωδικός πρόσβασης δεν είναι σωστός.", MessageOf(Assert.Single(boxes)));
        }

        [Fact]
        public void AdBannerShowsAnAd()
        {
            Start();
            var banner = Get<PictureBox>("Pic");

            PumpUntil(() => banner.BackgroundImage != null);

            Assert.NotNull(banner.BackgroundImage);

            //the next ad comes after 5 s; until the window takes it, it can still paint the one it shows
            var first = banner.BackgroundImage;
            Thread.Sleep(6000);
            // Reading Width on a disposed image throws, so this fails if the shown ad was released
            // before its successor arrived.
            Assert.True(first.Width > 0);
            PumpUntil(() => banner.BackgroundImage != first);
            Assert.NotSame(first, banner.BackgroundImage);
            Assert.NotNull(banner.BackgroundImage);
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
            // Show returns before start-up work finishes; a single tab page is the sign it did.
            PumpUntil(() => Get<TabControl>("TC").TabPages.Count == 1);
        }

        private T Get<T>(string name) where T : Control
        {
            // Find searches nested containers too; Single throws if the name is missing or
            // repeated.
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
            // Exactly one modal window must appear, the dialog itself, so any error box after OK
            // fails here.
            Assert.IsType<DataDlg>(Assert.Single(windows));
        }

        private string[] Rows(string grid)
        {
            // Concatenating a null cell gives an empty string, so an empty cell still yields a row
            // text.
            return Get<DataGridView>(grid).Rows.Cast<DataGridViewRow>().Select(row => row.Cells[0].Value + " " + row.Cells[1].Value).ToArray();
        }

        /// <summary>
        /// Runs the window's messages until done, for five seconds at the most.
        /// </summary>
        private static void PumpUntil(Func<bool> done)
        {
            var sw = Stopwatch.StartNew();
            // On timeout this returns without failing; the caller's assertion reports it.
            while (!done() && sw.ElapsedMilliseconds < 5000)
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
            // WndProc is non-public, so it is reached by reflection; going through it lets the
            // field's key filtering see each character, which setting Text would skip.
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
            // A Windows Forms timer ticks on the UI thread, also inside a modal's message loop, so
            // it sees dialogs while PerformClick is still blocked.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // A snapshot, because closing a form changes OpenForms during the loop.
                foreach (var modal in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !seen.Contains(f)).ToList())
                {
                    seen.Add(modal);
                    if (seen.Count == 1) fill?.Invoke(modal);
                    // A dialog that already set its result, such as one whose OK was pressed in
                    // fill, closes itself.
                    if (modal.DialogResult == DialogResult.None) modal.Close();
                }
            };
            timer.Start();
            Get<Button>(button).PerformClick();
            // Modal windows opened after the click returns are not seen.
            timer.Stop();
            return seen;
        }

        private static string MessageOf(Form box)
        {
            // If the non-public field is absent, GetField returns null and this call throws.
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }
    }
}
