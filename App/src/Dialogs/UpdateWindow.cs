using System.Windows.Forms;
using App.WebService;
using CefSharp;

namespace App.Dialogs
{
    /// <summary>
    /// The update offer of the WPF start (MainWindow): shows UpdateDlg, which offers the update,
    /// downloads it and starts the installer. ShowDialog gives true when the program must end
    /// (the dialog was closed, as the WinForms start ends on Cancel) and false when the user
    /// continues with this version. The page's download callbacks are kept here and told of the
    /// download's progress and failure.
    /// </summary>
    public class UpdateWindow
    {
        public static IJavascriptCallback ProgressCallback { get; set; }
        public static IJavascriptCallback ErrorCallback { get; set; }

        private readonly Updater iUpdater;
        private readonly Updater.VersionResponse iResponse;

        public UpdateWindow(Updater aUpdater, Updater.VersionResponse aResponse)
        {
            iUpdater = aUpdater;
            iResponse = aResponse;
        }

        public bool? ShowDialog()
        {
            using (var dlg = new UpdateDlg(iUpdater, iResponse))
            {
                return dlg.ShowDialog() == DialogResult.Cancel;
            }
        }

        internal static void ReportProgress(string aJson)
        {
            if (ProgressCallback != null && ProgressCallback.CanExecute)
            {
                ProgressCallback.ExecuteAsync(aJson);
            }
        }

        internal static void ReportError(string aMessage)
        {
            if (ErrorCallback != null && ErrorCallback.CanExecute)
            {
                ErrorCallback.ExecuteAsync(aMessage);
            }
        }
    }
}
