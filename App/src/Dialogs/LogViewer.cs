/*
 * Loads a log file, or the default log when no path is given, into a text box.
 */
using ExtractCore.Utility;
using System.IO;
using System.Windows.Forms;

namespace App.Dialogs {
    public partial class LogViewer : Form
    {
        public LogViewer(string file = "")
        {
            InitializeComponent();
            string text = "";
            // Tries up to ten reads, swallowing errors and stopping at the first non-empty text;
            // if none succeed, the box stays empty.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    if (string.IsNullOrEmpty(file))
                    {
                        text = File.ReadAllText(RLog.LogFile);
                    }
                    else
                    {
                        text = File.ReadAllText(file);
                    }

                    if (!string.IsNullOrEmpty(text))
                        break;
                }
                catch { }
            }
            iLogText.Text = text;
            // Places the caret at the start with nothing selected.
            iLogText.Select(0, 0);
            iLogText.ScrollBars = ScrollBars.Vertical;
        }
    }
}
