/*
 * Modal progress dialog whose bar scrolls as a marquee until it is switched to blocks. Progressify
 * runs an action on a BackgroundWorker while the dialog is shown modally over the main dialog. The
 * worker's completion closes the dialog, reports any exception, and runs the finish action only on
 * success. Cancelling asks the assigned worker to stop and freezes both the message and the bar
 * style.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace App.Dialogs
{
    public partial class GenericProgressDlg : BorderedForm
    {
        /// <summary>
        /// Passed to the worker as its argument and handed back as its result, so the static
        /// handlers can reach the dialog and both actions.
        /// </summary>
        private class ProgressifyState
        {
            public Action runAction;
            public Action completedAction;
            public GenericProgressDlg dlg;
        }
        public GenericProgressDlg()
        {
            InitializeComponent();
            iProgressCtrl.Style = ProgressBarStyle.Marquee;
            iProgressCtrl.MarqueeAnimationSpeed = 50;
            iProgressCtrl.Step = 1;
        }

        public GenericProgressDlg(string title)
        {
            InitializeComponent();
            iProgressCtrl.Style = ProgressBarStyle.Marquee;
            iProgressCtrl.MarqueeAnimationSpeed = 50;
            iProgressCtrl.Step = 1;
            Title = title;
        }

        public static void Progressify(string title, Action todo, Action finished)
        {
            BackgroundWorker w = new BackgroundWorker();
            w.DoWork += Worker_DoWork;
            w.RunWorkerCompleted += Worker_RunWorkerCompleted;
            GenericProgressDlg d = new GenericProgressDlg(title);
            d.AllowCancel = false;
            d.StartPosition = FormStartPosition.CenterParent;
            w.RunWorkerAsync(new ProgressifyState()
            {
                dlg = d,
                runAction = todo,
                completedAction = finished
            });
            // The worker is started before this call because ShowDialog blocks until the
            // completion handler closes the dialog.
            d.ShowDialog(MainDlg.Instance());
        }

        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                StatusDlg.Display(e.Error);
            }

            ProgressifyState state = e.Result as ProgressifyState;
            state.dlg.Close();
            if (e.Error == null)
            {
                state.completedAction();
            }
        }

        private static void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            ProgressifyState state = e.Argument as ProgressifyState;
            state.runAction();
            e.Result = state;
        }

        private void SyncProgressDlg_Load(object sender, System.EventArgs e)
        {

        }

        private void GenericProgressDlg_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        public void SetDeterminedStyle(bool value)
        {
            // After a cancel, isLocked keeps the bar in marquee style whatever value is passed.
            iProgressCtrl.Style = (value && !isLocked) ? ProgressBarStyle.Blocks : ProgressBarStyle.Marquee;
        }

        public void SetFinished()
        {
            DialogResult = DialogResult.OK;
        }

        private void iCancelButton_Click(object sender, EventArgs e)
        {
            iWorker.CancelAsync();
            // The message is set before isLocked, because the Message setter ignores changes once
            // the dialog is locked.
            Message = "Cancelling...";
            isLocked = true;
            SetDeterminedStyle(false);
        }
    }
}
