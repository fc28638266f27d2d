/*
 * A modal dialog for the TAXISNET login: the user's tax number, username and masked password. The
 * caller presets and reads the three values through the TAXIS properties, and the dialog closes
 * with DialogResult.OK or Cancel, which Enter and Escape also trigger.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AFMFinder
{
    public class DataDlg : Form
    {
        #region Variables

        private IContainer components;
        private Label label1;
        private Label label2;
        private Label label3;
        private TextBox txtAFM;
        private TextBox txtUser;
        private TextBox txtPass;
        private Button BOK;
        private Button BCancel;

        #endregion Variables

        #region Constructors

        public DataDlg()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Reads and writes the text box directly, with no check on the value. MaxLength 9 limits
        /// only what the user types, so a longer value set from code is kept as given.
        /// </summary>
        public string TAXISAFM { get => txtAFM.Text; set => txtAFM.Text = value; }

        public string TAXISUser { get => txtUser.Text; set => txtUser.Text = value; }

        public string TAXISPass { get => txtPass.Text; set => txtPass.Text = value; }

        #endregion Properties

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.txtAFM = new TextBox();
            this.txtUser = new TextBox();
            this.txtPass = new TextBox();
            this.BOK = new Button();
            this.BCancel = new Button();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Α.Φ.Μ. χρήστη:";
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 41);
            this.label2.Name = "label2";
            this.label2.Text = "Όνομα χρήστη:";
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 67);
            this.label3.Name = "label3";
            this.label3.Text = "Κωδικός:";
            //
            // txtAFM
            //
            this.txtAFM.Location = new Point(110, 12);
            this.txtAFM.MaxLength = 9;
            this.txtAFM.Name = "txtAFM";
            this.txtAFM.Size = new Size(160, 20);
            this.txtAFM.TabIndex = 0;
            //
            // txtUser
            //
            this.txtUser.Location = new Point(110, 38);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new Size(160, 20);
            this.txtUser.TabIndex = 1;
            //
            // txtPass
            //
            this.txtPass.Location = new Point(110, 64);
            this.txtPass.Name = "txtPass";
            this.txtPass.Size = new Size(160, 20);
            this.txtPass.TabIndex = 2;
            this.txtPass.UseSystemPasswordChar = true;
            //
            // BOK
            //
            this.BOK.DialogResult = DialogResult.OK;
            this.BOK.Location = new Point(114, 98);
            this.BOK.Name = "BOK";
            this.BOK.Size = new Size(75, 23);
            this.BOK.TabIndex = 3;
            this.BOK.Text = "ΟΚ";
            this.BOK.UseVisualStyleBackColor = true;
            //
            // BCancel
            //
            this.BCancel.DialogResult = DialogResult.Cancel;
            this.BCancel.Location = new Point(195, 98);
            this.BCancel.Name = "BCancel";
            this.BCancel.Size = new Size(75, 23);
            this.BCancel.TabIndex = 4;
            this.BCancel.Text = "Άκυρο";
            this.BCancel.UseVisualStyleBackColor = true;
            //
            // DataDlg
            //
            this.AcceptButton = this.BOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.BCancel;
            this.ClientSize = new Size(284, 133);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtAFM);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.txtPass);
            this.Controls.Add(this.BOK);
            this.Controls.Add(this.BCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Παράμετροι TAXISNET";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Designer
    }
}
