/*
 * Shows two rows of download progress: callers set the public Primary and Secondary fields and
 * labels, then call UpdateDisplay, which copies them onto the progress bars and count labels and
 * resizes the window. The controls change only when UpdateDisplay is called, so each change to the
 * fields needs another call. UpdateDisplay shows the second row only after
 * SetSecondProgressEnabled(true) and only while SecondaryMax is above 1.
 */
using System.Windows.Forms;
using System.Drawing;

namespace App.Dialogs {
    public partial class SyncProgressDlg : Form {
        public int PrimaryMax;
        public int SecondaryMax;
        public int PrimaryCurrent { get; set; }
        public int SecondaryCurrent;
        public string PrimaryLabel = "Attachment:";
        public string SecondaryLabel = "Page:";
        public string Message = "";
        public string SubMessage = "";

        private int DialogHeight = 73;
        private bool EnableSecondProgress = false;

        public SyncProgressDlg() {
            InitializeComponent();
            this.BackColor = Color.White;
        }

        public void SetSecondProgressEnabled(bool enabled) {
            this.EnableSecondProgress = enabled;
        }

        public void UpdateDisplay() {

            // Set labels
            this.label1.Text = this.PrimaryLabel;
            this.label2.Text = this.SecondaryLabel;

            // Update patient count display
            this.iPatientProgressCtrl.Maximum = PrimaryMax;
            var patientCurrent = PrimaryCurrent;
            // ProgressBar.Value throws outside 0..Maximum, so the value is clamped first; with
            // PrimaryMax 10 and PrimaryCurrent 12 the bar shows 10 and the count text below is
            // cleared.
            if (patientCurrent > iPatientProgressCtrl.Maximum) { patientCurrent = iPatientProgressCtrl.Maximum; }
            else if (patientCurrent < 0) { patientCurrent = 0; }
            iPatientProgressCtrl.Value = patientCurrent;
            if (PrimaryMax == 0) {
                iPrimaryCountCtrl.Text = "";
            } else if (PrimaryCurrent > PrimaryMax) {
                iPrimaryCountCtrl.Text = string.Empty;
            } else {
                iPrimaryCountCtrl.Text = PrimaryCurrent.ToString() + " of " + PrimaryMax.ToString();
            }

            // Update attachment count display
            this.iSecondaryProgressCtrl.Maximum = this.SecondaryMax;
            // SecondaryCurrent counts from zero: with SecondaryCurrent 2 and SecondaryMax 5 the
            // bar shows 3 and the label reads 3 of 5.
            var attachmentCurrent = SecondaryCurrent + 1;
            if (attachmentCurrent > iSecondaryProgressCtrl.Maximum) { attachmentCurrent = iSecondaryProgressCtrl.Maximum; }
            this.iSecondaryProgressCtrl.Value = attachmentCurrent;
            // With one page or none there is no second row to show, so it is hidden and the window
            // shrinks to 76 pixels.
            if (SecondaryMax == 0 || SecondaryMax == 1 || SecondaryCurrent > SecondaryMax) {
                iSecondaryCount.Text = "";
                DialogHeight = 76;
                iSecondaryCount.Visible = false;
                iSecondaryProgressCtrl.Visible = false;
                label2.Visible = false;
            } else {
                iSecondaryCount.Text = attachmentCurrent.ToString() + " of " + SecondaryMax.ToString();
                // When disabled, the row's visibility and DialogHeight keep whatever the last call
                // left.
                if (EnableSecondProgress) {
                    DialogHeight = 90;
                    iSecondaryCount.Visible = true;
                    iSecondaryProgressCtrl.Visible = true;
                    label2.Visible = true;
                }
            }

            // Set window height
            this.Height = DialogHeight;

            // Update message
            if (!string.IsNullOrEmpty(Message)) { this.Text = Message; }
        }
        public void HideAttachments() {

        }
    }
}
