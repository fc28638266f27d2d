/*
 * Looks up a nine-digit AFM through one of two SOAP services, VIES or TAXISNET, and shows the
 * returned fields as header/value rows in GridMain, with secondary activities on a separate tab.
 * BSearch_Click checks the input and calls VIES or TAXISNET. Both go through GetAFMXml, which
 * posts a request built from an embedded template and returns the response document or null.
 * TAXISNET credentials are kept in AFMFinder.xml, DES-encrypted with a key hashed from machine
 * identifiers, so the constructor derives the key before Form_Shown loads or creates that file.
 * Meanwhile a background task cycles banner images from a downloaded list, sharing index, image
 * and skipWait with the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace AFMFinder
{
    public class Form1 : Form
    {
        #region Variables

        /// <summary>
        /// Position in Images of the next banner to download. The background task advances it after
        /// each fetch, so the image on screen is at index - 1 (wrapping), which is what Pic_Click
        /// relies on.
        /// </summary>
        private int index;
        private List<string> History = new List<string>();
        /// <summary>
        /// Images and Links are parallel lists filled together by GetLists, so entry i of one
        /// matches entry i of the other.
        /// </summary>
        private List<string> Images = new List<string>();
        private List<string> Links = new List<string>();
        /// <summary>
        /// Bitmap currently shown in Pic. The background task creates it and disposes the previous
        /// one only after Pic has been switched to the new one.
        /// </summary>
        private Image image;
        /// <summary>
        /// When true, the next banner is shown without the 5-second wait. It starts true so the
        /// first image appears at once, and it is set again after a failed download so the reloaded
        /// list starts at once too.
        /// </summary>
        private bool skipWait = true;
        /// <summary>
        /// Set in the constructor from the OS major version (6 or higher); when false, TAXISNET
        /// search and the parameters button stay disabled.
        /// </summary>
        private bool TAXISAllowed;
        /// <summary>
        /// Keeps a reference to the second tab so it can be removed and re-added; Form_Shown
        /// removes it, and only TAXISNET results bring it back.
        /// </summary>
        private TabPage TabDetails;

        private IContainer components;
        private TextBox txtAFM;
        private Label label1;
        private Button BSearch;
        private Button BExit;
        private PictureBox Pic;
        private Button BCopy;
        private GroupBox groupBox1;
        private RadioButton R2;
        private RadioButton R1;
        private Button BParams;
        private Button BAbout;
        private TabControl TC;
        private TabPage tabPage1;
        private DataGridView GridMain;
        private TabPage tabPage2;
        private DataGridView GridDetails;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;

        #endregion Variables

        #region Constructors

        public Form1()
        {
            InitializeComponent();
            // The key must exist before Form_Shown calls SaveINI or LoadINI; it is null if it
            // could not be derived.
            CryptoKey = GetCryptoKey();
            this.TAXISAllowed = Environment.OSVersion.Version.Major >= 6;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// 16-byte MD5 digest: GetKey takes bytes 0–7 and GetIV takes bytes 8–15.
        /// </summary>
        private List<byte> CryptoKey { get; set; }

        /// <summary>
        /// The three TAXIS values are held in plain text in memory and encrypted only when written
        /// to AFMFinder.xml.
        /// </summary>
        public string TAXISAFM { get; set; } = String.Empty;

        public string TAXISUser { get; set; } = String.Empty;

        public string TAXISPass { get; set; } = String.Empty;

        #endregion Properties

        #region EventHandlers

        private void Form_Shown(object sender, EventArgs e)
        {
            // The details tab is detached here, not in the designer, so it stays hidden until a
            // TAXISNET lookup adds it back.
            TabDetails = tabPage2;
            TC.TabPages.Remove(TabDetails);

            BCopy.Enabled = false;

            // Banner loop on a worker thread: load the list (retrying every second), then show one
            // image at a time. A failed or impossible download, including an empty list, clears
            // the picture and goes back to reloading the list.
            Task.Factory.StartNew(() =>
            {
                var setImage = new SetImageDelegate(SetImage);

                while (true)
                {
                    //get the image list from the server
                    while (!GetLists()) Thread.Sleep(1000);
                    while (true)
                    {
                        //start a timer for 5 seconds so as to allow the user a chance to click the ad
                        Stopwatch sw = new Stopwatch();
                        sw.Start();
                        // Waits up to 5 s in 100 ms steps; skipWait cuts this short for the first
                        // image after each list load.
                        while (sw.Elapsed < TimeSpan.FromSeconds(5) && !skipWait)
                            Thread.Sleep(100);

                        sw.Stop();
                        skipWait = false;

                        //get the next image
                        var buffer = GetImage(index);
                        index++;
                        // Wraps after the last entry, e.g. with 3 images the order is 0, 1, 2, 0.
                        if (index == Images.Count) index = 0;

                        //dispose of the previous image once the next one is shown
                        var previous = image;
                        image = null;

                        if (buffer != null)
                        {
                            using (MemoryStream ms = new MemoryStream(buffer))
                                image = new Bitmap(ms);
                        }
                        else
                        {
                            // Controls may only be touched on the UI thread, so SetImage runs
                            // through Invoke; here image is null, which blanks the picture.
                            this.Invoke(setImage);
                            previous?.Dispose();
                            // The break leaves the inner loop so GetLists reloads the list, and
                            // the reloaded list's first image skips the wait.
                            this.skipWait = true;
                            break;
                        }

                        this.Invoke(setImage);
                        previous?.Dispose();

                        //stay on this image for at least 5 seconds
                    }
                }
            });

            //load parameter file
            if (!File.Exists("AFMFinder.xml") && !SaveINI())
                {
                    // A missing parameter file is first created by SaveINI with the current, empty
                    // credentials; if that fails, the form closes.
                    MessageBox.Show("Αδυναμία δημιουργίας αρχείου παραμέτρων.", "ΣΦΑΛΜΑ", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.Close();
                    return;
                }

            if (!LoadINI())
            {
                MessageBox.Show("Αδυναμία ανάγνωσης αρχείου παραμέτρων","",MessageBoxButtons.OK,MessageBoxIcon.Warning);
                R2.Enabled = false;
            }
            else
                R2.Enabled = this.TAXISAllowed && ValidAFM(TAXISAFM) && TAXISUser.Length > 0 && TAXISPass.Length >0;

            if (!R2.Enabled)
                 TAXISPass = TAXISAFM = TAXISUser = "";
            if (!this.TAXISAllowed)
                BParams.Enabled = false;
        }

        private void AFM_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits and Backspace get through typing; ValidAFM still checks the full value
            // at search time.
            if (!char.IsDigit(e.KeyChar) && e.KeyChar != (char)Keys.Back) e.Handled = true;
        }

        private void BParams_Click(object sender, EventArgs e)
        {
            // The dialog works on copies of the three values, and the form's values change only
            // when the dialog returns OK.
            using (var Params = new DataDlg())
            {
            Params.TAXISAFM = this.TAXISAFM;
            Params.TAXISUser = this.TAXISUser;
            Params.TAXISPass= this.TAXISPass;
            if (Params.ShowDialog() == DialogResult.OK)
            {
                    this.TAXISAFM = Params.TAXISAFM;
                    this.TAXISUser = Params.TAXISUser;
                    this.TAXISPass = Params.TAXISPass;

                // R2 is enabled only after the new values have been written to AFMFinder.xml.
                if (!SaveINI())
                    MessageBox.Show("Σφάλμα στην δημιουργία αρχείου παραμέτρων.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    R2.Enabled = true;
                }
            }
        }

        private void BCopy_Click(object sender, EventArgs e)
        {
            // The clipboard is cleared even when the grid has no rows to copy.
            System.Windows.Forms.Clipboard.Clear();
            StringBuilder sb = new StringBuilder();
            // Each GridMain row becomes one "header value" line, with line breaks inside cells
            // flattened to spaces. GridDetails is not copied.
            foreach (DataGridViewRow dgvr in GridMain.Rows)
                sb.Append(dgvr.Cells[0].Value.ToString().Replace(Environment.NewLine, " ") + " " + dgvr.Cells[1].Value.ToString().Replace(Environment.NewLine, " ") + Environment.NewLine);
            if (sb.ToString().Length > 0)
                System.Windows.Forms.Clipboard.SetText(sb.ToString());
        }

        private void BExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void BSearch_Click(object sender, EventArgs e)
        {
            if (!ValidAFM(this.txtAFM.Text))
            {
                MessageBox.Show("Το Α.Φ.Μ. που δώσατε δεν έχει σωστή μορφή.", "Α.Φ.Μ.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.txtAFM.Focus();
                return;
            }

            // The lookup runs synchronously on the UI thread, so the form is unresponsive until
            // the service answers or the 5-second request timeout set in GetAFMXml expires.
            this.BSearch.Enabled = false;
            if (R1.Checked)
                VIES();
            else
                TAXISNET();
            this.BSearch.Enabled = true;
        }
        private void BAbout_Click(object sender, EventArgs e)
        {
            AboutDlg About = new AboutDlg();
            About.ShowDialog();
            About.Dispose();
        }

        private void Pic_Click(object sender, EventArgs e)
        {
            try
            {
                // index already points past the shown image, so the link is one step back. With 3
                // links and index 1 this opens Links[0]; with index 0 (just wrapped) it opens
                // Links[2]. Any failure, including an empty list, is ignored.
                Process.Start(new ProcessStartInfo(Links[(index + Links.Count - 1) % Links.Count]));
            }
            catch
            { }
        }

        #endregion EventHandlers

        #region Functions

        /// <summary>
        /// Posts one SOAP request and returns the response as an XmlDocument, or null after showing
        /// an error. The same document object first holds the request, then is reloaded with the
        /// response. The searched AFM is always taken from txtAFM.
        /// </summary>
        private XmlDocument GetAFMXml(bool IsVIES, string AFM)
        {
            XmlDocument x = new XmlDocument();
            HttpWebRequest request;

            if (IsVIES)
            {
                request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["VIESService"]);
                x.LoadXml(Properties.Resources.VIES_Request.Replace("VATNUMBER", this.txtAFM.Text));
            }
            else
            {
                request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["TAXISService"]);
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls12;
                // User and password are XML-escaped before going into the template; the two AFM
                // values are inserted as they are.
                x.LoadXml(Properties.Resources.TAXIS_Request.Replace("XXXXXXXXXX", SecurityElement.Escape(this.TAXISUser)).Replace("YYYYYYYYYY", SecurityElement.Escape(this.TAXISPass)).Replace("BBBBBBBBBB", this.TAXISAFM).Replace("AAAAAAAAAA", this.txtAFM.Text));
                // Setting ServicePointManager.SecurityProtocol affects the whole process, so it
                // also applies to later VIES and banner requests.
                request.Headers.Add("SOAPAction", "http://gr/gsis/rgwspublic/RgWsPublic.wsdl/rgWsPublicAfmMethod");
            }

            // 5000 ms limit for getting the request stream and the response.
            request.Timeout = 5000;
            request.ContentType = "text/xml; charset =\"utf-8\"";
            request.Accept = "text/xml";
            request.Method = "POST";

            try
            {
                using (var stream = request.GetRequestStream())
                    x.Save(stream);

                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader sreader = new StreamReader(response.GetResponseStream()))
                        x.LoadXml(sreader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                // Network errors, timeouts and responses that are not valid XML all end here;
                // callers treat null as "stop".
                MessageBox.Show("Σφάλμα επικοινωνίας με την υπηρεσία " + (IsVIES ? "VIES." : "TAXISNET."), "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            return x;
        }

        /// <summary>
        /// Splits a VIES address into three lines when it ends in a five-character group, a space,
        /// a dash and a trailing part. For example, "ODOS 12 54621 - CITY" becomes "ODOS 12",
        /// "54621", "CITY". Any other shape is returned trimmed, and a string too short for the
        /// slicing shows a warning and yields "".
        /// </summary>
        private string FormAddress(string add)
        {
            int x;

            string ARITHMOS, PERIOXI, PLIR;
            try
            {
                x = add.LastIndexOf("-");
                if (x != -1)
                {
                    PLIR = add.Substring(x + 1).Trim();
                    x--;
                    // x now points at the character before the last dash; only a space there
                    // selects the three-part form.
                    if (add.Substring(x, 1) == " ")
                    {
                        //this is a T.K.
                        PERIOXI = add.Substring(x - 5, 5).Trim();
                        // x - 6 skips the five-character group and the character before it, e.g.
                        // "ODOS 12" from the example above.
                        ARITHMOS = add.Substring(0, x - 6).Trim();
                    }
                    else
                        return add.Trim();
                }
                else
                    return add.Trim();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ο εξυπηρετητής επέστρeψε εσφαλμένα δεδομένα.", "Σφάλμα στοιχείων διεύθυνσης", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return "";
            }

            return ARITHMOS + Environment.NewLine + PERIOXI + Environment.NewLine + PLIR;
        }

        private void VIES()
        {
            this.Cursor = Cursors.WaitCursor;
            XmlDocument x = GetAFMXml(true, this.txtAFM.Text);
            if (x == null)
            {
                this.Cursor = Cursors.Default;
                return;
            }

            // Every element is renamed to its local name, so the lookups below work without
            // namespaces.
            XElement doc = XElement.Parse(x.OuterXml);
            foreach (XElement el in doc.DescendantsAndSelf())
            {
                if (el.Name != el.Name.LocalName) el.Name = el.Name.LocalName;
            }
            this.Cursor = Cursors.Default;
            if (doc.Element("Body").Element("Fault") != null)
            {
                MessageBox.Show("Ο εξυπηρετητής απάντησε με σφάλμα.", "Σφάλμα", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            XElement cresp = doc.Element("Body").Element("checkVatResponse");
            // Only the text "true" counts as valid; anything else reports that the number is
            // unknown.
            if (cresp != null && cresp.Element("valid").Value != "true")
            {
                MessageBox.Show("Το Α.Φ.Μ. αυτό δεν αντιστοιχεί σε καμμία επιχείρηση.", "Ανύπαρκτο Α.Φ.Μ.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // VIES results have no secondary activities, so the details tab is removed if a
            // previous TAXISNET search added it.
            if (this.TC.TabPages.Count != 1)
                this.TC.TabPages.Remove(this.TabDetails);
            GridMain.Rows.Clear();
            List<DataGridViewRow> Rows = new List<DataGridViewRow>();

            string Name = cresp.Element("name").Value;
            string Title = string.Empty;
            //Title is embedded Name and it is separated by two '|' characters
            if (Name.Contains("||"))
            {
                // Split on each '|' character with empty entries removed, so "ALPHA||BETA" gives
                // ["ALPHA", "BETA"]; a name without "||" is kept whole.
                string[] names = Name.Split("||".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (names.Length > 1)
                {
                    Name = names[0];
                    Title = names[1];
                }
            }

            //Create the text and format the address
            Rows.Add(CreateRow("Α.Φ.Μ.:", this.txtAFM.Text));
            Rows.Add(CreateRow("ΕΠΩΝΥΜΙΑ:", Name));
            if (!string.IsNullOrEmpty(Title))
                Rows.Add(CreateRow("ΤΙΤΛΟΣ ΕΠΙΧΕΙΡΗΣΗΣ:", Title));
            Rows.Add(CreateRow("ΔΙΕΥΘΥΝΣΗ:", FormAddress(cresp.Element("address").Value)));

            GridMain.Rows.AddRange(Rows.ToArray());
            GridMain.ClearSelection();
            // Only numbers that returned a result are added to the text box's suggestions.
            this.txtAFM.AutoCompleteCustomSource.Add(this.txtAFM.Text);
            BCopy.Enabled = true;
        }

        private void TAXISNET()
        {
            this.Cursor = Cursors.WaitCursor;
            string str;

            //TAXIS needs to get the namespace as it is used in XmlNamespaceManager
            XmlDocument x = GetAFMXml(false, this.txtAFM.Text);
            if (x == null)
            {
                this.Cursor = Cursors.Default;
                return;
            }

            // XPath needs prefixes bound to the response's namespaces; env and m map the SOAP
            // envelope and service namespaces.
            XmlNamespaceManager manager = new XmlNamespaceManager(x.NameTable);
            manager.AddNamespace("env", "http://schemas.xmlsoap.org/soap/envelope/");
            manager.AddNamespace("m", "http://gr/gsis/rgwspublic/RgWsPublic.wsdl");

            XmlNode SoapBody = x.SelectSingleNode("//env:Envelope/env:Body/m:rgWsPublicAfmMethodResponse", manager);

            // A non-empty error description from the service is shown as is, and the lookup stops.
            str = SoapBody.SelectSingleNode("//pErrorRec_out/m:errorDescr", manager).InnerText;
            if (!string.IsNullOrEmpty(str))
            {
                MessageBox.Show(str, "Σφάλμα", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.Cursor = Cursors.Default;
                return;
            }
            List<DataGridViewRow> Rows1 = new List<DataGridViewRow>();
            List<DataGridViewRow> Rows2 = new List<DataGridViewRow>();

            try
            {
                // XPath paths starting with // search from the document root, so each lookup below
                // returns the first matching element anywhere in the response, not only under
                // SoapBody. Any missing element throws and lands in the catch.
                SoapBody = SoapBody.SelectSingleNode("//RgWsPublicBasicRt_out", manager);

                // Only the exact flag text after trimming selects the first label; any other value
                // gives the second.
                Rows1.Add(CreateRow("ΙΔΙΟΤΗΤΑ:", SoapBody.SelectSingleNode("//m:INiFlagDescr", manager).InnerText.Trim() == "ΦΠ" ? "ΦΥΣΙΚΟ ΠΡΟΣΩΠΟ" : "ΜΗ ΦΥΣΙΚΟ ΠΡΟΣΩΠΟ"));
                Rows1.Add(CreateRow("Α.Φ.Μ.:", txtAFM.Text));
                Rows1.Add(CreateRow("Δ.Ο.Υ.:", SoapBody.SelectSingleNode("//m:doyDescr", manager).InnerText + " (" + SoapBody.SelectSingleNode("//m:doy", manager).InnerText + ")"));
                Rows1.Add(CreateRow("ΚΑΤΑΣΤΑΣΗ Α.Φ.Μ.:", SoapBody.SelectSingleNode("//m:deactivationFlagDescr", manager).InnerText));
                Rows1.Add(CreateRow("ΤΥΠΟΣ:", SoapBody.SelectSingleNode("//m:firmFlagDescr", manager).InnerText));
                Rows1.Add(CreateRow("ΕΠΩΝΥΜΙΑ:", SoapBody.SelectSingleNode("//m:onomasia", manager).InnerText));
                str = SoapBody.SelectSingleNode("//m:commerTitle", manager).InnerText;
                if (!string.IsNullOrEmpty(str))
                    Rows1.Add(CreateRow("ΤΙΤΛΟΣ ΕΠΙΧΕΙΡΗΣΗΣ:", str));

                str = SoapBody.SelectSingleNode("//m:legalStatusDescr", manager).InnerText;
                if (!string.IsNullOrEmpty(str))
                    Rows1.Add(CreateRow("ΠΕΡΙΓΡΑΦΗ ΜΟΡΦΗΣ ΜΗ Φ.Π.:",str));

                Rows1.Add(CreateRow("ΔΙΕΥΘΥΝΣΗ:", SoapBody.SelectSingleNode("//m:postalAddress", manager).InnerText + " " + SoapBody.SelectSingleNode("//m:postalAddressNo", manager).InnerText
                    + Environment.NewLine + SoapBody.SelectSingleNode("//m:postalZipCode", manager).InnerText + Environment.NewLine + SoapBody.SelectSingleNode("//m:postalAreaDescription", manager).InnerText));
                DateTime dt;
                str = SoapBody.SelectSingleNode("//m:registDate", manager).InnerText;
                // Dates are parsed with the current culture; a date that does not parse is left
                // out.
                if (DateTime.TryParse(str, out dt))
                    Rows1.Add(CreateRow("ΗΜΕΡΟΜΗΝΙΑ ΕΝΑΡΞΗΣ:", dt.ToString("d MMM yyyy")));
                str = SoapBody.SelectSingleNode("//m:stopDate", manager).InnerText;
                if (!string.IsNullOrEmpty(str) && DateTime.TryParse(str, out dt))
                    Rows1.Add(CreateRow("ΗΜΕΡΟΜΗΝΙΑ ΔΙΑΚΟΠΗΣ:", dt.ToString("d MMM yyyy")));

                foreach (XmlNode node in x.DocumentElement.SelectNodes("descendant::m:RgWsPublicFirmActRtUser", manager))
                {
                    string key = node.SelectSingleNode("descendant::m:firmActCode", manager).InnerText;
                    string value = node.SelectSingleNode("descendant::m:firmActDescr", manager).InnerText;

                    // Activities with kind "1" go to the main grid with their code in the header;
                    // every other kind goes to the details tab.
                    if (node.SelectSingleNode("descendant::m:firmActKind", manager).InnerText == "1")
                        Rows1.Add(CreateRow("ΚΥΡΙΑ ΔΡΑΣΤΗΡΙΟΤΗΤΑ" + Environment.NewLine + "ΚΩΔ. " + key, value));
                    else
                    {
                        DataGridViewRow gvr = new DataGridViewRow();
                        // Created from GridDetails so the cells match that grid's columns, unlike
                        // CreateRow, which uses GridMain.
                        gvr.CreateCells(GridDetails, "ΚΩΔΙΚΟΣ " + key, value);
                        Rows2.Add(gvr);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Η υπηρεσία TAXISNET επέστρεψε εσφαλμένα δεδομένα.", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Cursor = Cursors.Default;
                return;
            }

            // The grids are touched only after every field parsed, so a malformed response leaves
            // the previous result on screen.
            GridMain.Rows.Clear();
            GridDetails.Rows.Clear();
            if (TC.TabPages.Count == 1) TC.TabPages.Add(TabDetails);
            TC.SelectedIndex = 0;
            GridMain.Rows.AddRange(Rows1.ToArray());
            GridDetails.Rows.AddRange(Rows2.ToArray());
            GridMain.ClearSelection();
            GridDetails.ClearSelection();
            this.txtAFM.AutoCompleteCustomSource.Add(this.txtAFM.Text);
            BCopy.Enabled = true;
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Create the data file.
        /// </summary>
        /// <returns></returns>
        private bool SaveINI()
        {
            try
            {
                XmlWriter xw = XmlWriter.Create("AFMFinder.xml");
                xw.WriteStartDocument();
                xw.WriteStartElement("AFMFinder");
                xw.WriteStartElement("TAXISAFM");
                {
                    xw.WriteString(Encrypt(this.TAXISAFM));
                }
                xw.WriteEndElement();
                xw.WriteStartElement("TAXISUser");
                {
                    xw.WriteString(Encrypt(TAXISUser));
                }
                xw.WriteEndElement();
                xw.WriteStartElement("TAXISPass");
                {
                    xw.WriteString(Encrypt(TAXISPass));
                }
                // WriteEndDocument also closes the still-open TAXISPass and root elements.
                xw.WriteEndDocument();
                xw.Close();
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads parameters from the data file.
        /// </summary>
        /// <returns></returns>
        private bool LoadINI()
        {
            try
            {
                StreamReader sr = new StreamReader("AFMFinder.xml");
                string s = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                XElement xl = XElement.Parse(s);
                this.TAXISAFM = Decrypt(xl.Element("TAXISAFM").Value);
                this.TAXISUser = Decrypt(xl.Element("TAXISUser").Value);
                this.TAXISPass = Decrypt(xl.Element("TAXISPass").Value);

            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validate the AFM
        /// </summary>
        private bool ValidAFM(string AFM)
        {
            if (string.IsNullOrEmpty(AFM)) return false;
            if (AFM.Length != 9) return false;

            foreach (char c in AFM)
                if (!char.IsNumber(c)) return false;

            return true;
        }

        /// <summary>
        /// Creates a new row
        /// </summary>
        /// <param name="Header">Left side (bold part)</param>
        /// <param name="Data">Right side (normal text)</param>
        private DataGridViewRow CreateRow(string Header, string Data)
        {
            DataGridViewRow gr = new DataGridViewRow();
            gr.CreateCells(GridMain, Header, Data);
            return gr;
        }

        /// <summary>
        /// Signature used with Invoke so the worker thread can run SetImage on the UI thread.
        /// </summary>
        public delegate void SetImageDelegate();

        private void SetImage()
        {
            Pic.BackgroundImage = image;
        }

        /// <summary>
        /// Downloads the list named by the AdsList setting, with lines of the form
        /// "imageUrl,linkUrl". Blank lines and lines that do not split into exactly two parts on
        /// commas are skipped. Both lists are cleared and index is reset first, so a failed load
        /// returns false and may leave a partial list.
        /// </summary>
        private bool GetLists()
        {
            Images.Clear();
            Links.Clear();
            string[] temp;

            using (WebClient c = new WebClient())
            {
                index = 0;
                try
                {
                    using (var imagestream = c.OpenRead(ConfigurationManager.AppSettings["AdsList"]))
                    using (StreamReader sr = new StreamReader(imagestream))
                    {
                        while (!sr.EndOfStream)
                        {
                            var s = sr.ReadLine();
                            if (string.IsNullOrEmpty(s)) continue;
                            temp = s.Split(",".ToCharArray());
                            if (temp.Length == 2)
                            {
                                Images.Add(temp[0]);
                                Links.Add(temp[1]);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Any failure, including an index outside Images, returns null; the banner loop takes null
        /// to mean "reload the list".
        /// </summary>
        private byte[] GetImage(int i)
        {
            using (WebClient c = new WebClient())
            {
                try
                {
                    return c.DownloadData(Images[i]);
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Concatenates the MachineGuid registry value with the UUID of each
        /// Win32_ComputerSystemProduct instance, removes hyphens and hashes the UTF-8 bytes with
        /// MD5. The key therefore depends on the machine, and a parameter file copied from another
        /// machine will not decrypt. Any failure returns null.
        /// </summary>
        private List<byte> GetCryptoKey()
        {
            string CryptoKey;

            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                CryptoKey = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Cryptography", "MachineGuid", "").ToString();

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "select * from Win32_ComputerSystemProduct"))
                {
                    foreach (var s in searcher.Get())
                        CryptoKey += s["UUID"];
                }
                return new List<byte>(md5.ComputeHash(Encoding.UTF8.GetBytes(CryptoKey.Replace("-", ""))));
            }
            catch (Exception exc)
            {
                return null;
            }
        }

        private byte[] GetKey()
        {
            var x = new byte[8];
            // Needs the full 16-byte key; a null CryptoKey throws here, which SaveINI and LoadINI
            // turn into false.
            this.CryptoKey.CopyTo(0, x, 0, 8);
            return x;
        }

        private byte[] GetIV()
        {
            var x = new byte[8];
            this.CryptoKey.CopyTo(8, x, 0, 8);
            return x;
        }

        /// <summary>
        /// DES-encrypts the text with the machine key and returns the ciphertext as uppercase hex,
        /// two characters per byte. With the default block padding, "abc" fills one 8-byte block
        /// and gives 16 hex characters. Empty input returns "" without using the key.
        /// </summary>
        private string Encrypt(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;

            using (var memory = new MemoryStream())
            using (var des = new DESCryptoServiceProvider())
            using (var crypto = new CryptoStream(memory, des.CreateEncryptor(GetKey(), GetIV()), CryptoStreamMode.Write))
            using (var sw = new StreamWriter(crypto))
            {
                string s1 = string.Empty;
                sw.Write(s);
                // The writer and crypto stream must be closed before the buffer is read, or the
                // final padded block is not in memory yet.
                sw.Close();
                sw.Dispose();
                crypto.Close();
                crypto.Dispose();
                memory.Close();

                foreach (byte b in memory.ToArray())
                    s1 += b.ToString("X2");
                return s1;
            }
        }

        /// <summary>
        /// Reverses Encrypt: each pair of hex characters becomes one byte, then the bytes are
        /// decrypted. Only the first line of the plaintext is returned, so text that contained a
        /// line break comes back cut at that break. Empty input returns "" without using the key.
        /// </summary>
        private string Decrypt(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;

            List<byte> b = new List<byte>();
            //String s to byte array conversion
            for (int i = 0; i < s.Length; i += 2)
                b.Add(Convert.ToByte(s.Substring(i, 2), 16));

            var des = new DESCryptoServiceProvider();
            using (var memory = new MemoryStream(b.ToArray()))
            using (var crypto = new CryptoStream(memory, des.CreateDecryptor(GetKey(), GetIV()), CryptoStreamMode.Read))
            using (var sr = new StreamReader(crypto))
            {
                string s1 = sr.ReadLine();
                sr.Close();
                sr.Dispose();
                crypto.Close();
                crypto.Dispose();
                memory.Close();
                return s1;
            }
        }

        #endregion Functions

        #region Designer

        /// <summary>
        /// Releases the designer components when the form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. txtAFM is limited to 9 characters and suggests past successful
        /// lookups. BSearch is the Accept button (Enter searches) and BExit the Cancel button (Esc
        /// closes). VIES is checked by default. Both tabs are added here, and Form_Shown is wired
        /// to Shown.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.txtAFM = new TextBox();
            this.label1 = new Label();
            this.BSearch = new Button();
            this.BExit = new Button();
            this.Pic = new PictureBox();
            this.BCopy = new Button();
            this.groupBox1 = new GroupBox();
            this.R2 = new RadioButton();
            this.R1 = new RadioButton();
            this.BParams = new Button();
            this.BAbout = new Button();
            this.TC = new TabControl();
            this.tabPage1 = new TabPage();
            this.GridMain = new DataGridView();
            this.Column1 = new DataGridViewTextBoxColumn();
            this.Column2 = new DataGridViewTextBoxColumn();
            this.tabPage2 = new TabPage();
            this.GridDetails = new DataGridView();
            this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)this.Pic).BeginInit();
            this.groupBox1.SuspendLayout();
            this.TC.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((ISupportInitialize)this.GridMain).BeginInit();
            this.tabPage2.SuspendLayout();
            ((ISupportInitialize)this.GridDetails).BeginInit();
            this.SuspendLayout();
            //
            // txtAFM
            //
            this.txtAFM.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.txtAFM.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this.txtAFM.Location = new Point(12, 25);
            this.txtAFM.MaxLength = 9;
            this.txtAFM.Name = "txtAFM";
            this.txtAFM.Size = new Size(100, 20);
            this.txtAFM.TabIndex = 0;
            this.txtAFM.KeyPress += new KeyPressEventHandler(this.AFM_KeyPress);
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(41, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Α.Φ.Μ.";
            //
            // BSearch
            //
            this.BSearch.BackgroundImage = Properties.Resources.afm;
            this.BSearch.BackgroundImageLayout = ImageLayout.Stretch;
            this.BSearch.DialogResult = DialogResult.OK;
            this.BSearch.Location = new Point(116, 21);
            this.BSearch.Name = "BSearch";
            this.BSearch.Size = new Size(27, 27);
            this.BSearch.TabIndex = 2;
            this.BSearch.UseVisualStyleBackColor = true;
            this.BSearch.Click += new EventHandler(this.BSearch_Click);
            //
            // BExit
            //
            this.BExit.DialogResult = DialogResult.Cancel;
            this.BExit.Location = new Point(413, 389);
            this.BExit.Name = "BExit";
            this.BExit.Size = new Size(75, 23);
            this.BExit.TabIndex = 11;
            this.BExit.Text = "Εξοδος";
            this.BExit.UseVisualStyleBackColor = true;
            this.BExit.Click += new EventHandler(this.BExit_Click);
            //
            // Pic
            //
            this.Pic.BackgroundImageLayout = ImageLayout.Stretch;
            this.Pic.BorderStyle = BorderStyle.Fixed3D;
            this.Pic.Cursor = Cursors.Hand;
            this.Pic.Dock = DockStyle.Bottom;
            this.Pic.Location = new Point(0, 422);
            this.Pic.Name = "Pic";
            this.Pic.Size = new Size(500, 91);
            this.Pic.TabIndex = 8;
            this.Pic.TabStop = false;
            this.Pic.Click += new EventHandler(this.Pic_Click);
            //
            // BCopy
            //
            this.BCopy.Location = new Point(12, 389);
            this.BCopy.Name = "BCopy";
            this.BCopy.Size = new Size(75, 23);
            this.BCopy.TabIndex = 5;
            this.BCopy.Text = "Αντιγραφή";
            this.BCopy.UseVisualStyleBackColor = true;
            this.BCopy.Click += new EventHandler(this.BCopy_Click);
            //
            // groupBox1
            //
            this.groupBox1.Controls.Add(this.R2);
            this.groupBox1.Controls.Add(this.R1);
            this.groupBox1.Location = new Point(340, 9);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(148, 47);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Μέθοδος αναζήτησης";
            //
            // R2
            //
            this.R2.AutoSize = true;
            this.R2.Location = new Point(62, 19);
            this.R2.Name = "R2";
            this.R2.Size = new Size(81, 17);
            this.R2.TabIndex = 1;
            this.R2.Text = "TAXIS NET";
            this.R2.UseVisualStyleBackColor = true;
            //
            // R1
            //
            this.R1.AutoSize = true;
            this.R1.Checked = true;
            this.R1.Location = new Point(7, 19);
            this.R1.Name = "R1";
            this.R1.Size = new Size(49, 17);
            this.R1.TabIndex = 0;
            this.R1.TabStop = true;
            this.R1.Text = "VIES";
            this.R1.UseVisualStyleBackColor = true;
            //
            // BParams
            //
            this.BParams.Location = new Point(93, 389);
            this.BParams.Name = "BParams";
            this.BParams.Size = new Size(148, 23);
            this.BParams.TabIndex = 9;
            this.BParams.Text = "Παράμετροι TAXISNET...";
            this.BParams.UseVisualStyleBackColor = true;
            this.BParams.Click += new EventHandler(this.BParams_Click);
            //
            // BAbout
            //
            this.BAbout.Location = new Point(247, 389);
            this.BAbout.Name = "BAbout";
            this.BAbout.Size = new Size(99, 23);
            this.BAbout.TabIndex = 10;
            this.BAbout.Text = "Πληροφορίες...";
            this.BAbout.UseVisualStyleBackColor = true;
            this.BAbout.Click += new EventHandler(this.BAbout_Click);
            //
            // TC
            //
            this.TC.Controls.Add(this.tabPage1);
            this.TC.Controls.Add(this.tabPage2);
            this.TC.Location = new Point(15, 58);
            this.TC.Name = "TC";
            this.TC.SelectedIndex = 0;
            this.TC.Size = new Size(476, 317);
            this.TC.TabIndex = 12;
            //
            // tabPage1
            //
            this.tabPage1.Controls.Add(this.GridMain);
            this.tabPage1.Location = new Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(468, 291);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Αποτελέσματα αναζήτησης";
            this.tabPage1.UseVisualStyleBackColor = true;
            //
            // GridMain
            //
            this.GridMain.AllowUserToAddRows = false;
            this.GridMain.AllowUserToDeleteRows = false;
            this.GridMain.AllowUserToResizeColumns = false;
            this.GridMain.AllowUserToResizeRows = false;
            this.GridMain.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.GridMain.BackgroundColor = Color.White;
            this.GridMain.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.GridMain.ColumnHeadersVisible = false;
            this.GridMain.Columns.AddRange(new DataGridViewColumn[] { this.Column1, this.Column2 });
            this.GridMain.Dock = DockStyle.Fill;
            this.GridMain.Location = new Point(3, 3);
            this.GridMain.MultiSelect = false;
            this.GridMain.Name = "GridMain";
            this.GridMain.ReadOnly = true;
            this.GridMain.RowHeadersVisible = false;
            this.GridMain.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.GridMain.ShowCellErrors = false;
            this.GridMain.ShowCellToolTips = false;
            this.GridMain.ShowEditingIcon = false;
            this.GridMain.ShowRowErrors = false;
            this.GridMain.Size = new Size(462, 285);
            this.GridMain.TabIndex = 0;
            //
            // Column1
            //
            this.Column1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            this.Column1.DefaultCellStyle = dataGridViewCellStyle1;
            this.Column1.HeaderText = "Column1";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            this.Column1.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.Column1.Width = 5;
            //
            // Column2
            //
            this.Column2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            this.Column2.DefaultCellStyle = dataGridViewCellStyle2;
            this.Column2.HeaderText = "Column2";
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            this.Column2.SortMode = DataGridViewColumnSortMode.NotSortable;
            //
            // tabPage2
            //
            this.tabPage2.Controls.Add(this.GridDetails);
            this.tabPage2.Location = new Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new Size(468, 291);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Δευτερεύουσες Δραστηριότητες";
            this.tabPage2.UseVisualStyleBackColor = true;
            //
            // GridDetails
            //
            this.GridDetails.AllowUserToAddRows = false;
            this.GridDetails.AllowUserToDeleteRows = false;
            this.GridDetails.AllowUserToResizeColumns = false;
            this.GridDetails.AllowUserToResizeRows = false;
            this.GridDetails.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.GridDetails.BackgroundColor = Color.White;
            this.GridDetails.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.GridDetails.ColumnHeadersVisible = false;
            this.GridDetails.Columns.AddRange(new DataGridViewColumn[] { this.dataGridViewTextBoxColumn1, this.dataGridViewTextBoxColumn2 });
            this.GridDetails.Dock = DockStyle.Fill;
            this.GridDetails.Location = new Point(3, 3);
            this.GridDetails.MultiSelect = false;
            this.GridDetails.Name = "GridDetails";
            this.GridDetails.ReadOnly = true;
            this.GridDetails.RowHeadersVisible = false;
            this.GridDetails.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.GridDetails.ShowCellErrors = false;
            this.GridDetails.ShowCellToolTips = false;
            this.GridDetails.ShowEditingIcon = false;
            this.GridDetails.ShowRowErrors = false;
            this.GridDetails.Size = new Size(462, 285);
            this.GridDetails.TabIndex = 1;
            //
            // dataGridViewTextBoxColumn1
            //
            this.dataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleRight;
            this.dataGridViewTextBoxColumn1.DefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridViewTextBoxColumn1.HeaderText = "Column1";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.dataGridViewTextBoxColumn1.Width = 5;
            //
            // dataGridViewTextBoxColumn2
            //
            this.dataGridViewTextBoxColumn2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle4.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.WrapMode = DataGridViewTriState.True;
            this.dataGridViewTextBoxColumn2.DefaultCellStyle = dataGridViewCellStyle4;
            this.dataGridViewTextBoxColumn2.HeaderText = "Column2";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.SortMode = DataGridViewColumnSortMode.NotSortable;
            //
            // Form1
            //
            this.AcceptButton = this.BSearch;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.BExit;
            this.ClientSize = new Size(500, 513);
            this.Controls.Add(this.TC);
            this.Controls.Add(this.BAbout);
            this.Controls.Add(this.BParams);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.BCopy);
            this.Controls.Add(this.Pic);
            this.Controls.Add(this.BExit);
            this.Controls.Add(this.BSearch);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtAFM);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Αναζήτηση Α.Φ.Μ. - Elmelix.gr";
            this.Shown += new EventHandler(this.Form_Shown);
            ((ISupportInitialize)this.Pic).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.TC.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            ((ISupportInitialize)this.GridMain).EndInit();
            this.tabPage2.ResumeLayout(false);
            ((ISupportInitialize)this.GridDetails).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Designer
    }
}
