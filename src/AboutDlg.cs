/*
 * A fixed-size modal box showing the program's title and running version; its one OK button is
 * both the accept and the cancel button, so Enter and Escape both close it with DialogResult.OK.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AFMFinder
{
    public class AboutDlg : Form
    {
        #region Variables

        private IContainer components;
        private Label label1;
        private Label label2;
        private Label label3;
        private Button BOK;

        #endregion Variables

        #region Constructors

        public AboutDlg()
        {
            InitializeComponent();
            this.label2.Text = "Έκδοση " + typeof(AboutDlg).Assembly.GetName().Version;
        }

        #endregion Constructors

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
            this.BOK = new Button();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Font = new Font(this.Font, FontStyle.Bold);
            this.label1.Location = new Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Text = "Αναζήτηση Α.Φ.Μ. (AFMFinder)";
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 36);
            this.label2.Name = "label2";
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 58);
            this.label3.Name = "label3";
            this.label3.Text = "Elmelix.gr";
            //
            // BOK
            //
            this.BOK.DialogResult = DialogResult.OK;
            this.BOK.Location = new Point(182, 86);
            this.BOK.Name = "BOK";
            this.BOK.Size = new Size(75, 23);
            this.BOK.TabIndex = 0;
            this.BOK.Text = "ΟΚ";
            this.BOK.UseVisualStyleBackColor = true;
            //
            // AboutDlg
            //
            this.AcceptButton = this.BOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.BOK;
            this.ClientSize = new Size(269, 121);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.BOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Πληροφορίες";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Designer
    }
}
