/*
 * Base for modal dialogs that dim the main window behind them: showing the form calls
 * MainDlg.FadeBackground and closing it calls MainDlg.RestoreBackground, both skipped when
 * SkipFade is set. Escape alone sets DialogResult to Cancel, which closes a modally shown dialog.
 */
using System.Windows.Forms;

// Form that darkens everything behind it
// Used for modal dialogs

namespace App.Dialogs {
    public class TintedForm : BorderedForm {
        public bool AllowEscapeClose = true;
        public bool Unfade = true;
        public bool SkipFade = false;

        private bool SessionIsRdp {
            get {
                return SystemInformation.TerminalServerSession;
            }
        }

        public TintedForm() : base() { }
        public TintedForm(bool skipFade) : base() { this.SkipFade = skipFade; }

        protected override void OnVisibleChanged(System.EventArgs e) {
            // This runs each time the form becomes visible, and SkipFade is read here, so it must
            // be set before the form is shown.
            if (!this.DesignMode && this.Visible && !SkipFade) {
                MainDlg.FadeBackground("TintedForm.VisibleChanged", false);
            }
            base.OnVisibleChanged(e);
        }

        protected override void OnClosed(System.EventArgs e) {
            if (!SkipFade) {
                MainDlg.RestoreBackground("TintedForm", true, false);
            }
            base.OnClosed(e);
        }

        protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData) {
            // Escape with a modifier, such as Shift+Escape, falls through to the base handling;
            // returning true marks the key as handled.
            if (AllowEscapeClose && ModifierKeys == Keys.None && keyData == Keys.Escape) {
                this.DialogResult = DialogResult.Cancel;
                return true;
            } else {
                return base.ProcessDialogKey(keyData);
            }
        }
    }
}
