/*
 * Shows the result of an update check and, on request, downloads and starts the new release. The
 * constructor sets up the dialog from the Updater.VersionResponse. In the Outdated state it shows
 * the trimmed version number and any HTML change log, and it hides Continue for critical releases.
 * In any other state it shows the error text and hides Update. Clicking Update starts a
 * BackgroundWorker that tries each release URL in order, saves the file to Updater.DOWNLOAD_FNAME,
 * hands it to Updater.RunInstaller, and stops at the first success. Its progress dictionaries come
 * back through downloadWorker_ProgressChanged, which updates the label and the progress bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using App.CustomControls;
using App.WebService;
using ExtractCore.Utility;

namespace App.Dialogs
{
    public class UpdateDlg : Form
    {
        /// <summary>
        /// Set once in the constructor; its CodeState decides which controls are shown, and its
        /// Release supplies the version, change log, critical flag and download URLs.
        /// </summary>
        private Updater.VersionResponse iResponse;
        private readonly Updater iUpdater;
        private System.ComponentModel.IContainer components = null;
        private Label iTextMessageCtrl;
        private Label iTitleCtrl;
        private BufferedTableLayoutPanel bufferedTableLayoutPanel1;
        private SuperRoundedButton iContinueButtonCtrl;
        private SuperRoundedButton iUpdateBtnCtrl;
        private SuperRoundedButton iSupportButtonCtrl;
        private SuperRoundedButton iCloseBtnCtrl;
        private Label iStatusCtrlLabel;
        private ProgressBar iDownloadBarCtrl;
        private WebBrowser iChangeLogCtrl;
        private BufferedTableLayoutPanel bufferedTableLayoutPanel2;

        public UpdateDlg(Updater aUpdater, Updater.VersionResponse aResponse)
        {
            // Both fields must be assigned before the branches below, which read iResponse, and
            // before any Update click, which uses iUpdater.
            iResponse = aResponse;
            iUpdater = aUpdater;
            InitializeComponent();
            iStatusCtrlLabel.Visible = false;
            iDownloadBarCtrl.Visible = false;
            iChangeLogCtrl.Visible = false;
            iChangeLogCtrl.Navigating += iChangeLogCtrl_Navigating;
            
            if (iResponse.CodeState == Updater.State.Outdated)
            {
                iTextMessageCtrl.Text = $"An update to version {string.Join(".", iResponse.Release.Version.Split('.').Take(3).ToArray())} is available.";
                
                if (!string.IsNullOrEmpty(iResponse.Release.ChangeLog))
                {
                    iChangeLogCtrl.Visible = true;
                    // Removing target="_blank" keeps link clicks inside this control, where
                    // iChangeLogCtrl_Navigating catches them.
                    iChangeLogCtrl.DocumentText = iResponse.Release.ChangeLog.Replace("target=\"_blank\"", "");
                }
                
                // A non-critical release keeps Continue visible, so the user may skip the update;
                // a critical one leaves only Update, Support and Close.
                if (!iResponse.Release.Critical)
                    return;

                iContinueButtonCtrl.Visible = false;
            }
            else
            {
                iChangeLogCtrl.Visible = false;
                // Any state other than Outdated is treated as a failed check: the error text
                // replaces the message and there is nothing to install.
                iTextMessageCtrl.Text = iResponse.Error;
                iUpdateBtnCtrl.Visible = false;
            }
        }

        private void iChangeLogCtrl_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Addresses that do not start with "http" load normally, which lets the page set
            // through DocumentText display; web links are cancelled here and opened in an external
            // process instead.
            if (!e.Url.AbsoluteUri.StartsWith("http")) return;

            e.Cancel = true;
            Process.Start(e.Url.AbsoluteUri);
        }

        private void iUpdateBtnCtrl_Click(object sender, EventArgs e)
        {
            // Repeats the constructor's check, because the Update button is only meant to act on
            // an Outdated response.
            if (iResponse.CodeState != Updater.State.Outdated)
                return;

            // Disabling the button stops a second click from starting a second worker that would
            // write to the same download file.
            iUpdateBtnCtrl.Enabled = false;

            iStatusCtrlLabel.Visible = true;
            iDownloadBarCtrl.Visible = true;
            iStatusCtrlLabel.Text = "Starting download...";

            var worker = new BackgroundWorker()
            {
                WorkerReportsProgress = true
            };

            worker.DoWork += downloadWorker_DoWork;
            worker.ProgressChanged += downloadWorker_ProgressChanged;
            // DoWork runs on a pool thread, while ProgressChanged is raised on the thread that
            // created the worker, so only the handler touches controls.
            worker.RunWorkerAsync();
        }

        private void downloadWorker_ProgressChanged(
            object sender, ProgressChangedEventArgs e)
        {
            // Each report is one of three shapes: a "message" key, a "downloadstart" key, or
            // "totalbytes", "readbytes" and "filename" byte counts. Each is also passed on as
            // JSON.
            var val = (e.UserState as Dictionary<string, object>);
            UpdateWindow.ReportProgress(Newtonsoft.Json.JsonConvert.SerializeObject(val));

            if (val.ContainsKey("message"))
            {
                iStatusCtrlLabel.Text = val["message"] as string;
                iStatusCtrlLabel.Refresh();
            }
            else if(val.ContainsKey("downloadstart"))
            {
                iStatusCtrlLabel.Text = $"Starting download: {val["downloadstart"] as string}";
                iStatusCtrlLabel.Refresh();
                iDownloadBarCtrl.Value = 0;
            }
            else
            {
                // Converts bytes to whole megabytes: 5,242,880 bytes gives 5,242,880 / 1024 = 5120
                // (integer division), then 5120 / 1024.0 = 5.0, so 5. If Content-Length was
                // missing, total is 0.
                int total = (int)((long)val["totalbytes"] / 1024 / 1024d);
                int current = (int)((long)val["readbytes"] / 1024 / 1024d);

                iStatusCtrlLabel.Text = string.Format("Downloading update: {0} - {1} of {2} MB", val["filename"] as string, current, total);
                iStatusCtrlLabel.Refresh();
                iDownloadBarCtrl.Maximum = total;

                // The value is first set one step past the target and then back to it. At the
                // maximum, one step past is out of range, so it steps down one instead. With total
                // 5: current 2 sets 3 then 2, and current 5 sets 5, 4, then 5.
                if (current == total)
                {
                    ProgressSetSafe(current);
                    ProgressSetSafe(current - 1);
                }
                else
                    ProgressSetSafe(current + 1);
                
                ProgressSetSafe(current);


            }
        }

        private void ProgressSetSafe(int aValue)
        {
            try
            {
                // Values outside Minimum..Maximum are dropped rather than assigned, so a download
                // larger than a reported total leaves the bar where it was.
                if(aValue < iDownloadBarCtrl.Minimum || aValue > iDownloadBarCtrl.Maximum)
                    return;

                iDownloadBarCtrl.Value = aValue;
            }
            catch (Exception)
            {
                // Ignore
            }
        }

        private void downloadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            bool success = false;

            // Event log of update
            try
            {
                // Logging failures are swallowed so they never stop the download.
                PracticeConfig.LogEventMeta(EventType.Update, "Downloading", "", (System.Xml.Linq.XElement)null, new[] { new Tuple<string, string>("NewVersion", iResponse.Release.Version) });
            }
            catch (Exception)
            {
                // ignored
            }

            // Iterate through URL
            foreach (string fileUrl in iResponse.Release.URL)
            {
                Status stat;

                // Download and parse URL filename
                Uri uri;
                string filename;
                
                try
                {
                    // A URL that cannot be parsed is logged and skipped, and the loop moves on to
                    // the next URL.
                    uri = new Uri(fileUrl);
                    filename = System.IO.Path.GetFileName(fileUrl);
                    worker.ReportProgress(0, new Dictionary<string, object>() { { "downloadstart", filename } });
                }
                catch (Exception e1)
                {
                    RLog.Log(new Status(e1).AddDetail("Failed to parse URL").ToXml());
                    continue;
                }

                // Create request for URL
                System.Net.WebClient client = null;
                System.IO.Stream stream = null;
                try
                {
                    client = new System.Net.WebClient();
                    stream = client.OpenRead(uri);

                    long total = 0;
                    // If the header is absent or not a number, TryParse leaves total at 0.
                    long.TryParse(client.ResponseHeaders.Get("Content-Length"), out total);
                    // Reads in 100 KB chunks (102,400 bytes) and reports after each chunk.
                    int BufferSize = 1024 * 100;
                    byte[] peekBuffer = new byte[BufferSize];


                    // FileMode.Create truncates any existing file, so every URL attempt overwrites
                    // the previous download at the same path.
                    using (var outfile = new System.IO.FileStream(Updater.DOWNLOAD_FNAME, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                    {
                        long readBytes = 0;
                        int count;
                        while ((count = stream.Read(peekBuffer, 0, BufferSize)) > 0)
                        {
                            outfile.Write(peekBuffer, 0, count);
                            readBytes += count;
                            worker.ReportProgress(0, new Dictionary<string, object>() { { "totalbytes", total }, { "readbytes", readBytes }, { "filename", filename } });
                        }
                    }
                }
                catch (Exception dle)
                {
                    RLog.Log(new Status(dle).AddDetail("Failed to make GET request for ").AddDetail(uri.ToString()).ToXml());
                    // A failed download moves on to the next URL; the finally block below still
                    // closes the stream and the client first.
                    continue;
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                        stream.Dispose();
                    }
                    if(client != null)
                        client.Dispose();
                }

                worker.ReportProgress(0, new Dictionary<string, object>() { { "message", "Launching update..." } });

                // Event log of update
                try
                {
                    // Logged just before the installer runs, and records which URL supplied the
                    // file.
                    PracticeConfig.LogEventMeta(EventType.Update, "Starting", "", (System.Xml.Linq.XElement)null, new [] { new Tuple<string, string>("NewVersion", iResponse.Release.Version), new Tuple<string, string>("ExeLocation", fileUrl) });
                }
                catch (Exception)
                {
                    // ignored
                }

                // Run the installer
                stat = iUpdater.RunInstaller(fileUrl, iResponse.Release);
                // If the installer does not start, the next URL is tried. The first URL that both
                // downloads and starts ends the loop.
                if (!stat.IsSuccess())
                {
                    RLog.Log(new Status(Status.Results.Error, Status.Codes.Error).AddDetail("Failed to run updater").Wrap(stat).ToXml());
                    continue;
                }

                success = true;
                break;
            }

            if(success)
                return;

            // Reached only when no URL both downloaded and started its installer, including when
            // the URL list is empty.
            ShowUpdateError();
        }

        private void iContinueButtonCtrl_Click(object sender, EventArgs e)
        {
            // Ignore tells the caller that the user chose to carry on without updating.
            this.DialogResult = DialogResult.Ignore;
        }

        private void iSupportButtonCtrl_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.updatesupport.example/support/");
        }

        private void iCloseBtnCtrl_Click(object sender, EventArgs e)
        {
            // Cancel is returned both when closing the dialog and when it is closed after an
            // update check error.
            DialogResult = DialogResult.Cancel;
        }

        void ShowUpdateError()
        {
            UpdateWindow.ReportError("The update failed to download - please contact support.");
            MessageBox.Show(null, "The update failed to download - please contact support.", "Update error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the buffered layout panels built in InitializeComponent, so
            // disposing it releases them along with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateDlg));
            this.iTextMessageCtrl = new System.Windows.Forms.Label();
            this.iTitleCtrl = new System.Windows.Forms.Label();
            this.iStatusCtrlLabel = new System.Windows.Forms.Label();
            this.iDownloadBarCtrl = new System.Windows.Forms.ProgressBar();
            this.iChangeLogCtrl = new System.Windows.Forms.WebBrowser();
            this.bufferedTableLayoutPanel1 = new App.CustomControls.BufferedTableLayoutPanel(this.components);
            this.iCloseBtnCtrl = new App.CustomControls.SuperRoundedButton();
            this.iContinueButtonCtrl = new App.CustomControls.SuperRoundedButton();
            this.iUpdateBtnCtrl = new App.CustomControls.SuperRoundedButton();
            this.iSupportButtonCtrl = new App.CustomControls.SuperRoundedButton();
            this.bufferedTableLayoutPanel2 = new App.CustomControls.BufferedTableLayoutPanel(this.components);
            this.bufferedTableLayoutPanel1.SuspendLayout();
            this.bufferedTableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // iTextMessageCtrl
            // 
            this.iTextMessageCtrl.Font = new System.Drawing.Font("Arial", 13F);
            this.iTextMessageCtrl.Location = new System.Drawing.Point(23, 46);
            this.iTextMessageCtrl.Name = "iTextMessageCtrl";
            this.iTextMessageCtrl.Size = new System.Drawing.Size(594, 32);
            this.iTextMessageCtrl.TabIndex = 10;
            this.iTextMessageCtrl.Text = "An update to version X.Y.Z is available.";
            this.iTextMessageCtrl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // iTitleCtrl
            // 
            this.iTitleCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.iTitleCtrl.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold);
            this.iTitleCtrl.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(65)))), ((int)(((byte)(110)))), ((int)(((byte)(184)))));
            this.iTitleCtrl.Location = new System.Drawing.Point(23, 9);
            this.iTitleCtrl.Name = "iTitleCtrl";
            this.iTitleCtrl.Size = new System.Drawing.Size(597, 29);
            this.iTitleCtrl.TabIndex = 9;
            this.iTitleCtrl.Text = "talveVo Update";
            this.iTitleCtrl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // iStatusCtrlLabel
            // 
            this.iStatusCtrlLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.iStatusCtrlLabel.Font = new System.Drawing.Font("Arial", 13F);
            this.iStatusCtrlLabel.Location = new System.Drawing.Point(3, 217);
            this.iStatusCtrlLabel.Name = "iStatusCtrlLabel";
            this.iStatusCtrlLabel.Size = new System.Drawing.Size(591, 26);
            this.iStatusCtrlLabel.TabIndex = 24;
            this.iStatusCtrlLabel.Text = "Downloading update...";
            this.iStatusCtrlLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // iDownloadBarCtrl
            // 
            this.iDownloadBarCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.iDownloadBarCtrl.Location = new System.Drawing.Point(3, 246);
            this.iDownloadBarCtrl.Name = "iDownloadBarCtrl";
            this.iDownloadBarCtrl.Size = new System.Drawing.Size(591, 23);
            this.iDownloadBarCtrl.TabIndex = 25;
            // 
            // iChangeLogCtrl
            // 
            this.iChangeLogCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.iChangeLogCtrl.Location = new System.Drawing.Point(3, 3);
            this.iChangeLogCtrl.MinimumSize = new System.Drawing.Size(20, 20);
            this.iChangeLogCtrl.Name = "iChangeLogCtrl";
            this.iChangeLogCtrl.Size = new System.Drawing.Size(591, 211);
            this.iChangeLogCtrl.TabIndex = 26;
            // 
            // bufferedTableLayoutPanel1
            // 
            this.bufferedTableLayoutPanel1.ColumnCount = 5;
            this.bufferedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.bufferedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.bufferedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.bufferedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.bufferedTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.bufferedTableLayoutPanel1.Controls.Add(this.iCloseBtnCtrl, 0, 0);
            this.bufferedTableLayoutPanel1.Controls.Add(this.iContinueButtonCtrl, 3, 0);
            this.bufferedTableLayoutPanel1.Controls.Add(this.iUpdateBtnCtrl, 3, 0);
            this.bufferedTableLayoutPanel1.Controls.Add(this.iSupportButtonCtrl, 2, 0);
            this.bufferedTableLayoutPanel1.Location = new System.Drawing.Point(23, 369);
            this.bufferedTableLayoutPanel1.Name = "bufferedTableLayoutPanel1";
            this.bufferedTableLayoutPanel1.RowCount = 1;
            this.bufferedTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.bufferedTableLayoutPanel1.Size = new System.Drawing.Size(597, 49);
            this.bufferedTableLayoutPanel1.TabIndex = 23;
            // 
            // iCloseBtnCtrl
            // 
            this.iCloseBtnCtrl.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.iCloseBtnCtrl.BackColor = System.Drawing.Color.Transparent;
            this.iCloseBtnCtrl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.iCloseBtnCtrl.CurrentState = false;
            this.iCloseBtnCtrl.DisableTickboxEffects = false;
            this.iCloseBtnCtrl.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(110)))), ((int)(((byte)(187)))));
            this.iCloseBtnCtrl.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.iCloseBtnCtrl.ForeColor = System.Drawing.Color.White;
            this.iCloseBtnCtrl.GreyOnDisabed = false;
            this.iCloseBtnCtrl.Image = null;
            this.iCloseBtnCtrl.ImageAlign = App.CustomControls.SuperRoundedButton.ButtonImageAlign.Default;
            this.iCloseBtnCtrl.ImageLeftMargin = 0;
            this.iCloseBtnCtrl.IsTickbox = false;
            this.iCloseBtnCtrl.Location = new System.Drawing.Point(3, 3);
            this.iCloseBtnCtrl.Name = "iCloseBtnCtrl";
            this.iCloseBtnCtrl.OffFillColor = System.Drawing.Color.Empty;
            this.iCloseBtnCtrl.OffForeColor = System.Drawing.Color.Empty;
            this.iCloseBtnCtrl.OffImage = null;
            this.iCloseBtnCtrl.Radius = 20;
            this.iCloseBtnCtrl.Size = new System.Drawing.Size(96, 45);
            this.iCloseBtnCtrl.SpecialRendering = false;
            this.iCloseBtnCtrl.StrokeColor = System.Drawing.Color.Black;
            this.iCloseBtnCtrl.StrokeWidth = 1;
            this.iCloseBtnCtrl.TabIndex = 5;
            this.iCloseBtnCtrl.Text = "Close";
            this.iCloseBtnCtrl.TextHorAlign = App.CustomControls.SuperRoundedButton.ButtonTextHorAlign.Default;
            this.iCloseBtnCtrl.TextLeftMargin = 0;
            this.iCloseBtnCtrl.TextVertAlign = App.CustomControls.SuperRoundedButton.ButtonTextVertAlign.Default;
            this.iCloseBtnCtrl.UseOffColour = false;
            this.iCloseBtnCtrl.Click += new System.EventHandler(this.iCloseBtnCtrl_Click);
            // 
            // iContinueButtonCtrl
            // 
            this.iContinueButtonCtrl.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.iContinueButtonCtrl.BackColor = System.Drawing.Color.Transparent;
            this.iContinueButtonCtrl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.iContinueButtonCtrl.CurrentState = false;
            this.iContinueButtonCtrl.DisableTickboxEffects = false;
            this.iContinueButtonCtrl.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(110)))), ((int)(((byte)(187)))));
            this.iContinueButtonCtrl.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.iContinueButtonCtrl.ForeColor = System.Drawing.Color.White;
            this.iContinueButtonCtrl.GreyOnDisabed = false;
            this.iContinueButtonCtrl.Image = null;
            this.iContinueButtonCtrl.ImageAlign = App.CustomControls.SuperRoundedButton.ButtonImageAlign.Default;
            this.iContinueButtonCtrl.ImageLeftMargin = 0;
            this.iContinueButtonCtrl.IsTickbox = false;
            this.iContinueButtonCtrl.Location = new System.Drawing.Point(270, 3);
            this.iContinueButtonCtrl.Name = "iContinueButtonCtrl";
            this.iContinueButtonCtrl.OffFillColor = System.Drawing.Color.Empty;
            this.iContinueButtonCtrl.OffForeColor = System.Drawing.Color.Empty;
            this.iContinueButtonCtrl.OffImage = null;
            this.iContinueButtonCtrl.Radius = 20;
            this.iContinueButtonCtrl.Size = new System.Drawing.Size(159, 45);
            this.iContinueButtonCtrl.SpecialRendering = false;
            this.iContinueButtonCtrl.StrokeColor = System.Drawing.Color.Black;
            this.iContinueButtonCtrl.StrokeWidth = 1;
            this.iContinueButtonCtrl.TabIndex = 2;
            this.iContinueButtonCtrl.Text = "Continue";
            this.iContinueButtonCtrl.TextHorAlign = App.CustomControls.SuperRoundedButton.ButtonTextHorAlign.Default;
            this.iContinueButtonCtrl.TextLeftMargin = 0;
            this.iContinueButtonCtrl.TextVertAlign = App.CustomControls.SuperRoundedButton.ButtonTextVertAlign.Default;
            this.iContinueButtonCtrl.UseOffColour = false;
            this.iContinueButtonCtrl.Click += new System.EventHandler(this.iContinueButtonCtrl_Click);
            // 
            // iUpdateBtnCtrl
            // 
            this.iUpdateBtnCtrl.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.iUpdateBtnCtrl.BackColor = System.Drawing.Color.Transparent;
            this.iUpdateBtnCtrl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.iUpdateBtnCtrl.CurrentState = false;
            this.iUpdateBtnCtrl.DisableTickboxEffects = false;
            this.iUpdateBtnCtrl.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(110)))), ((int)(((byte)(187)))));
            this.iUpdateBtnCtrl.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.iUpdateBtnCtrl.ForeColor = System.Drawing.Color.White;
            this.iUpdateBtnCtrl.GreyOnDisabed = false;
            this.iUpdateBtnCtrl.Image = null;
            this.iUpdateBtnCtrl.ImageAlign = App.CustomControls.SuperRoundedButton.ButtonImageAlign.Default;
            this.iUpdateBtnCtrl.ImageLeftMargin = 0;
            this.iUpdateBtnCtrl.IsTickbox = false;
            this.iUpdateBtnCtrl.Location = new System.Drawing.Point(435, 3);
            this.iUpdateBtnCtrl.Name = "iUpdateBtnCtrl";
            this.iUpdateBtnCtrl.OffFillColor = System.Drawing.Color.Empty;
            this.iUpdateBtnCtrl.OffForeColor = System.Drawing.Color.Empty;
            this.iUpdateBtnCtrl.OffImage = null;
            this.iUpdateBtnCtrl.Radius = 20;
            this.iUpdateBtnCtrl.Size = new System.Drawing.Size(159, 45);
            this.iUpdateBtnCtrl.SpecialRendering = false;
            this.iUpdateBtnCtrl.StrokeColor = System.Drawing.Color.Black;
            this.iUpdateBtnCtrl.StrokeWidth = 1;
            this.iUpdateBtnCtrl.TabIndex = 0;
            this.iUpdateBtnCtrl.Text = "Update";
            this.iUpdateBtnCtrl.TextHorAlign = App.CustomControls.SuperRoundedButton.ButtonTextHorAlign.Default;
            this.iUpdateBtnCtrl.TextLeftMargin = 0;
            this.iUpdateBtnCtrl.TextVertAlign = App.CustomControls.SuperRoundedButton.ButtonTextVertAlign.Default;
            this.iUpdateBtnCtrl.UseOffColour = false;
            this.iUpdateBtnCtrl.Click += new System.EventHandler(this.iUpdateBtnCtrl_Click);
            // 
            // iSupportButtonCtrl
            // 
            this.iSupportButtonCtrl.BackColor = System.Drawing.Color.Transparent;
            this.iSupportButtonCtrl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.iSupportButtonCtrl.CurrentState = false;
            this.iSupportButtonCtrl.DisableTickboxEffects = false;
            this.iSupportButtonCtrl.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(110)))), ((int)(((byte)(187)))));
            this.iSupportButtonCtrl.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.iSupportButtonCtrl.ForeColor = System.Drawing.Color.White;
            this.iSupportButtonCtrl.GreyOnDisabed = false;
            this.iSupportButtonCtrl.Image = null;
            this.iSupportButtonCtrl.ImageAlign = App.CustomControls.SuperRoundedButton.ButtonImageAlign.Default;
            this.iSupportButtonCtrl.ImageLeftMargin = 0;
            this.iSupportButtonCtrl.IsTickbox = false;
            this.iSupportButtonCtrl.Location = new System.Drawing.Point(105, 3);
            this.iSupportButtonCtrl.Name = "iSupportButtonCtrl";
            this.iSupportButtonCtrl.OffFillColor = System.Drawing.Color.Empty;
            this.iSupportButtonCtrl.OffForeColor = System.Drawing.Color.Empty;
            this.iSupportButtonCtrl.OffImage = null;
            this.iSupportButtonCtrl.Radius = 20;
            this.iSupportButtonCtrl.Size = new System.Drawing.Size(159, 45);
            this.iSupportButtonCtrl.SpecialRendering = false;
            this.iSupportButtonCtrl.StrokeColor = System.Drawing.Color.Black;
            this.iSupportButtonCtrl.StrokeWidth = 1;
            this.iSupportButtonCtrl.TabIndex = 4;
            this.iSupportButtonCtrl.Text = "Support";
            this.iSupportButtonCtrl.TextHorAlign = App.CustomControls.SuperRoundedButton.ButtonTextHorAlign.Default;
            this.iSupportButtonCtrl.TextLeftMargin = 0;
            this.iSupportButtonCtrl.TextVertAlign = App.CustomControls.SuperRoundedButton.ButtonTextVertAlign.Default;
            this.iSupportButtonCtrl.UseOffColour = false;
            this.iSupportButtonCtrl.Click += new System.EventHandler(this.iSupportButtonCtrl_Click);
            // 
            // bufferedTableLayoutPanel2
            // 
            this.bufferedTableLayoutPanel2.ColumnCount = 1;
            this.bufferedTableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.bufferedTableLayoutPanel2.Controls.Add(this.iChangeLogCtrl, 0, 0);
            this.bufferedTableLayoutPanel2.Controls.Add(this.iDownloadBarCtrl, 0, 2);
            this.bufferedTableLayoutPanel2.Controls.Add(this.iStatusCtrlLabel, 0, 1);
            this.bufferedTableLayoutPanel2.Location = new System.Drawing.Point(23, 81);
            this.bufferedTableLayoutPanel2.Name = "bufferedTableLayoutPanel2";
            this.bufferedTableLayoutPanel2.RowCount = 3;
            this.bufferedTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.bufferedTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.bufferedTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.bufferedTableLayoutPanel2.Size = new System.Drawing.Size(597, 272);
            this.bufferedTableLayoutPanel2.TabIndex = 27;
            // 
            // UpdateDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(632, 443);
            this.Controls.Add(this.bufferedTableLayoutPanel2);
            this.Controls.Add(this.bufferedTableLayoutPanel1);
            this.Controls.Add(this.iTextMessageCtrl);
            this.Controls.Add(this.iTitleCtrl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "UpdateDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "talveVo Update";
            this.bufferedTableLayoutPanel1.ResumeLayout(false);
            this.bufferedTableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
