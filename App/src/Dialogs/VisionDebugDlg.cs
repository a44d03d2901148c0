using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace App.Dialogs
{
    /// <summary>
    /// Engineer view of the Vision link ("visiondebug", or Z then T in the main window): every
    /// second it shows whether the Vision API may be called (LoginManager.IsSafeToCallVisionApi:
    /// the Vision process and its login and lock windows) and this program's memory, which the
    /// Vision timer caps.
    /// </summary>
    public class VisionDebugDlg : Form
    {
        private readonly TextBox iLogCtrl;
        private readonly Timer iTimer;
        private bool? iLastSafe;

        public VisionDebugDlg()
        {
            Text = "iGPR - Vision debug";
            Size = new Size(520, 360);
            StartPosition = FormStartPosition.CenterScreen;

            iLogCtrl = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 9f)
            };
            Controls.Add(iLogCtrl);

            iTimer = new Timer { Interval = 1000 };
            iTimer.Tick += iTimer_Tick;
            Load += (sender, e) => iTimer.Start();
            FormClosed += (sender, e) => iTimer.Stop();
        }

        private void iTimer_Tick(object sender, EventArgs e)
        {
            bool safe;
            try
            {
                safe = LoginManager.IsSafeToCallVisionApi(false);
            }
            catch (Exception ex)
            {
                AddLine("Vision check failed: " + ex.Message);
                return;
            }

            var process = Process.GetCurrentProcess();
            var line = string.Format("Safe to call Vision API: {0}; working set {1} MB (max {2} MB)",
                safe ? "yes" : "no",
                process.WorkingSet64 / (1024 * 1024),
                process.MaxWorkingSet.ToInt64() / (1024 * 1024));

            // A change of state is always written; an unchanged one only replaces the last line.
            if (iLastSafe != safe || iLogCtrl.Lines.Length == 0)
            {
                AddLine(line);
            }
            else
            {
                var lines = iLogCtrl.Lines;
                lines[lines.Length - 1] = DateTime.Now.ToString("HH:mm:ss") + " " + line;
                iLogCtrl.Lines = lines;
            }
            iLastSafe = safe;
        }

        private void AddLine(string aText)
        {
            iLogCtrl.AppendText((iLogCtrl.TextLength > 0 ? Environment.NewLine : "") + DateTime.Now.ToString("HH:mm:ss") + " " + aText);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                iTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
