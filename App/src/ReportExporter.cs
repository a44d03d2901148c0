/*
 * Exports a patient request or an interactive report to files: plain or encrypted PDF, HTML, iGPR,
 * extract XML, clinical XML and plain or encrypted compliance PDFs. Export either runs a Windows
 * save dialog or takes a supplied filename, settles the extension and backs up any existing
 * target, then packs the choices into an ExportData bundle and hands it to a BackgroundWorker.
 * ReportExportWorker_DoWork renders the formats in turn, using the iExportStatus and iExportData
 * fields to pass results from rendering to the final file write, and stops at the first failed
 * format. ReportExportWorker_Completed records the last path and key in static fields and raises
 * Finished; Export does nothing unless a Finished handler is attached.
 */
using App.Dialogs;
using App.Reports;
using App.Utility;
using App.WebService;
using CefSharp;
using CefSharp.WinForms;
using ExtractCore.Patient;
using ExtractCore.Patient.Extract;
using ExtractCore.Utility;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Dialogs.Controls;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Xml;
using System.Xml.Xsl;

namespace App
{
    /// <summary>
    /// One instance keeps the state of one export at a time. Status, buffer and cached transform
    /// are fields written by both the UI-thread setup and the worker thread, so overlapping exports
    /// on one instance would overwrite each other's values.
    /// </summary>
    public class ReportExporter
    {
        /// <summary>
        /// Template list shared by all instances and filled once by PopulateDefaultFormats. Callers
        /// get copies from GetFormatData, so per-export edits to Filename or EncryptionKey never
        /// touch these entries.
        /// </summary>
        private static readonly List<FormatData> iDefaultFormats = new List<FormatData>();

        private App.WebService.Request iRequest;

        private InteractiveReport iInteractiveReport;

        private Redacter iRedacter;

        /// <summary>
        /// Read only by Message; Export and the worker take the format from FormatData instead.
        /// </summary>
        private Format iExportFormat = Format.PDF;

        /// <summary>
        /// Result of the latest render or write step. Export resets it to success, and the worker
        /// overwrites it for each format and stops at the first value that is not a success.
        /// </summary>
        private Status iExportStatus;

        /// <summary>
        /// Holds bytes for formats rendered in memory between the render step and the file write in
        /// DoWork; it is cleared after each format and on completion.
        /// </summary>
        private byte[] iExportData;

        private SaveFileDialog iSaveDlg;

        /// <summary>
        /// Set by Export when iGPR is chosen; ExportFormats later passes it on as
        /// ExportData.EncryptionKey.
        /// </summary>
        private string iEncryptPassword;

        private string iInteractiveXmlData = string.Empty;

        /// <summary>
        /// True only after a worker finished with a successful ResultStatus; Export resets it to
        /// false.
        /// </summary>
        private bool iCompleted;

        /// <summary>
        /// Compiled compliance XSL, built on first use and reused by later compliance formats and
        /// exports on this instance.
        /// </summary>
        private XslCompiledTransform iComplianceTransform;

        private DialogResult iDialogResult = DialogResult.None;

        /// <summary>
        /// Full path of the first format of the most recently finished export. It is static, so it
        /// is shared across all instances.
        /// </summary>
        public static string LastExportedPath = string.Empty;

        /// <summary>
        /// Encryption key of the most recently finished export, taken from its ExportData; it is
        /// empty for exports that had none.
        /// </summary>
        internal static string LastExportedPass = string.Empty;

        public Action<Object, EventArgs> ExtraCallback;

        /// <summary>
        /// Raised from the worker's completion with ReportFinishedEventArgs; Export proceeds only
        /// when this has at least one subscriber.
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// Raised when the save dialog is dismissed without OK; Finished is not raised in that
        /// case.
        /// </summary>
        public event EventHandler Cancelled;

        public DialogResult DialogResult
        {
            get
            {
                return this.iDialogResult;
            }
        }

        public Status ResultStatus
        {
            get
            {
                return this.iExportStatus;
            }
        }

        /// <summary>
        /// Empty unless the last export succeeded; otherwise a fixed confirmation sentence.
        /// </summary>
        public string Message
        {
            get
            {
                if (!this.iExportStatus.IsSuccess())
                {
                    return "";
                }
                return string.Format("The files have been saved successfully", this.iExportFormat.ToString().Replace("_", " "));
            }
        }

        public bool Completed
        {
            get
            {
                return this.iCompleted;
            }
        }

        /// <summary>
        /// Exporter for a service request. iInteractiveReport stays null, so every DoWork branch
        /// reads this request.
        /// </summary>
        public ReportExporter(App.WebService.Request aRequest, Redacter redacter)
        {
            this.iRequest = aRequest;
            this.Init(redacter);
        }

        /// <summary>
        /// Exporter for an interactive report, with iRequest left null. DoWork branches other than
        /// iGPR dereference iRequest, and the resulting exception is caught there and becomes a
        /// failure status.
        /// </summary>
        public ReportExporter(InteractiveReport report, Redacter redacter)
        {
            this.iInteractiveReport = report;
            this.Init(redacter);
        }

        private void Init(Redacter redacter)
        {
            this.iRedacter = redacter;
            // Makes sure the shared templates exist before any GetFormatData call on this
            // instance.
            ReportExporter.PopulateDefaultFormats();
        }

        private static void PopulateDefaultFormats()
        {
            // Fills the list only when it is empty, so repeated calls from constructors and
            // GetFormatData add nothing; every template starts disabled.
            if (ReportExporter.iDefaultFormats.Count <= 0)
            {
                FormatData pdfFormat = new FormatData
                {
                    Type = Format.PDF,
                    Enabled = false,
                    FilterString = "PDF Files (*.pdf)|*.pdf",
                    Name = "PDF",
                    Extension = ".pdf",
                    FilenamePattern = "{forename}_{surname}_report"
                };
                FormatData encryptedPdfFormat = new FormatData
                {
                    Type = Format.Encrypted_PDF,
                    Enabled = false,
                    FilterString = "Encrypted PDF Files (*.encrypted.pdf)|*.encrypted.pdf",
                    Name = "Encrypted PDF",
                    Extension = ".encrypted.pdf",
                    FilenamePattern = "{forename}_{surname}_encrypted"
                };
                FormatData htmlFormat = new FormatData
                {
                    Type = Format.HTML,
                    Enabled = false,
                    FilterString = "HTML File (*.html)|*.html",
                    Name = "HTML File",
                    Extension = ".html",
                    FilenamePattern = "{forename}_{surname}_html"
                };
                FormatData encryptedHtmlFormat = new FormatData
                {
                    Type = Format.Encrypted_HTML,
                    Enabled = false,
                    FilterString = "Encrypted HTML File (*.html.encrypted)|*.html.encrypted",
                    Name = "Encrypted HTML",
                    Extension = ".encrypted.html",
                    FilenamePattern = "{forename}_{surname}_encrypted"
                };
                FormatData igprFormat = new FormatData
                {
                    Type = Format.iGPR,
                    Enabled = false,
                    FilterString = "iGPR File (*.igpr)|*.igpr",
                    Name = "iGPR File",
                    Extension = ".igpr",
                    FilenamePattern = "{forename}_{surname}_igpr"
                };
                FormatData xmlFormat = new FormatData
                {
                    Type = Format.XML,
                    Enabled = false,
                    FilterString = "XML File (*.xml)|*.xml",
                    Name = "iGPR XML",
                    Extension = ".xml",
                    FilenamePattern = "{forename}_{surname}_extract"
                };
                FormatData clinicalXmlFormat = new FormatData
                {
                    Type = Format.Clinical_XML,
                    Enabled = false,
                    FilterString = "Clinical XML File (*.xml)|*.xml",
                    Name = "Clinical XML",
                    Extension = ".xml",
                    FilenamePattern = "{forename}_{surname}_clinical"
                };
                FormatData complianceFormat = new FormatData
                {
                    Type = Format.ComplianceReport,
                    Enabled = false,
                    FilterString = "Compliance Report (*.pdf)|*.pdf",
                    Name = "Compliance Report PDF",
                    Extension = ".pdf",
                    FilenamePattern = "{forename}_{surname}_compliance"
                };
                FormatData encryptedComplianceFormat = new FormatData
                {
                    Type = Format.EncryptedComplianceReport,
                    Enabled = false,
                    FilterString = "Encrypted Compliance Report (*.pdf)|*.pdf",
                    Name = "Encrypted Compliance Report",
                    Extension = ".pdf",
                    FilenamePattern = "{forename}_{surname}_compliance_enc"
                };
                // Insertion order matters only to GetFormatData, which returns the first entry
                // whose Type matches; the dialog's filter order comes from GetAvailableFormats.
                ReportExporter.iDefaultFormats.Add(pdfFormat);
                ReportExporter.iDefaultFormats.Add(encryptedPdfFormat);
                ReportExporter.iDefaultFormats.Add(htmlFormat);
                ReportExporter.iDefaultFormats.Add(encryptedHtmlFormat);
                ReportExporter.iDefaultFormats.Add(igprFormat);
                ReportExporter.iDefaultFormats.Add(xmlFormat);
                ReportExporter.iDefaultFormats.Add(clinicalXmlFormat);
                ReportExporter.iDefaultFormats.Add(complianceFormat);
                ReportExporter.iDefaultFormats.Add(encryptedComplianceFormat);
            }
        }

        /// <summary>
        /// Returns a fresh, enabled copy of the template for the given type, with Filename and
        /// EncryptionKey left at their empty defaults for the caller to fill. Raw_XML has no
        /// template, so it yields a blank FormatData whose Type is PDF, the enum's first member,
        /// and whose Name and Extension are null.
        /// </summary>
        public static FormatData GetFormatData(Format type)
        {
            ReportExporter.PopulateDefaultFormats();
            foreach (FormatData formatData in ReportExporter.iDefaultFormats)
            {
                if (formatData.Type == type)
                {
                    return new FormatData
                    {
                        Type = formatData.Type,
                        Enabled = true,
                        FilterString = formatData.FilterString,
                        Name = formatData.Name,
                        Extension = formatData.Extension,
                        FilenamePattern = formatData.FilenamePattern
                    };
                }
            }
            return new FormatData();
        }

        /// <summary>
        /// Builds the list that Export shows as dialog filters. Its order must match the filters,
        /// because the chosen entry is found by SelectedFileTypeIndex minus one. onlyEncrypted
        /// takes precedence over onlyiGPR, and each gives a one-item list. Otherwise the order is
        /// PDF and Encrypted PDF, then the HTML pair if allowed, then XML and Clinical XML.
        /// Example: allowSaveHtml false and allowSaveXml true for an ordinary patient gives PDF,
        /// Encrypted PDF, XML, Clinical XML. request is dereferenced only when allowSaveXml is
        /// true.
        /// </summary>
        public static List<FormatData> GetAvailableFormats(App.WebService.Request request, bool allowSaveHtml = true, bool allowSaveXml = false, bool onlyiGPR = false, bool onlyEncrypted = false)
        {
            List<FormatData> list = new List<FormatData>();
            if (onlyEncrypted)
            {
                list.Add(ReportExporter.GetFormatData(Format.Encrypted_PDF));
                return list;
            }
            if (onlyiGPR)
            {
                list.Add(ReportExporter.GetFormatData(Format.iGPR));
                return list;
            }
            if (!onlyEncrypted)
            {
                list.Add(ReportExporter.GetFormatData(Format.PDF));
            }
            list.Add(ReportExporter.GetFormatData(Format.Encrypted_PDF));
            if (allowSaveHtml)
            {
                list.Add(ReportExporter.GetFormatData(Format.HTML));
                list.Add(ReportExporter.GetFormatData(Format.Encrypted_HTML));
            }
            if (allowSaveXml)
            {
                list.Add(ReportExporter.GetFormatData(Format.XML));
                // The comparison is on the exact runtime type, so a subclass of PatientExtract
                // still gets Clinical XML.
                if (request.Patient.GetType() != typeof(PatientExtract))
                {
                    list.Add(ReportExporter.GetFormatData(Format.Clinical_XML));
                }
            }
            return list;
        }

        public void Mail(string filename)
        {
            File.Exists(filename);
        }

        [LogData("ExportAndMail")]
        public void ExportAndMail()
        {
        }

        /// <summary>
        /// Builds the Windows save dialog with optional custom controls. Export reads values back
        /// by the string ids given here (wmarkgrp, wmarktxt1, medissueval, deferval and the split
        /// ids), so renaming one breaks those lookups.
        /// </summary>
        public static CommonSaveFileDialog GetDialog(bool addWatermarkField, bool allowSplitFields, bool allowMedOptions)
        {
            CommonSaveFileDialog commonSaveFileDialog = new CommonSaveFileDialog("Choose File");
            if (addWatermarkField)
            {
                CommonFileDialogLabel watermarkLabel = new CommonFileDialogLabel("wmark1", ResourceManager.GetResourceString("save_dlg_options_watermark", ""));
                CommonFileDialogTextBox watermarkTextBox = new CommonFileDialogTextBox("wmarktxt1", "");
                // Export shows or hides this group by its id wmarkgrp when the selected file type
                // changes.
                CommonFileDialogGroupBox watermarkGroup = new CommonFileDialogGroupBox("wmarkgrp", "")
                {
                    IsProminent = true
                };
                watermarkGroup.Items.Add(watermarkLabel);
                watermarkGroup.Items.Add(watermarkTextBox);
                commonSaveFileDialog.Controls.Add(watermarkGroup);
            }
            CommonFileDialogGroupBox pdfOptionsGroup = new CommonFileDialogGroupBox("pdfgrp", ResourceManager.GetResourceString("save_dlg_options_pdf_options", ""));
            // The PDF options group is created up front but attached only when at least one option
            // was added, so the dialog never shows an empty group.
            bool hasPdfOptions = false;
            if (allowMedOptions)
            {
                // Checked by default; when this control is absent, Export keeps
                // includeMedicationIssues true.
                CommonFileDialogCheckBox medIssuesCheckBox = new CommonFileDialogCheckBox("medissueval", ResourceManager.GetResourceString("save_dlg_options_issued_meds", ""), true);
                pdfOptionsGroup.Items.Add(medIssuesCheckBox);
                hasPdfOptions = true;
            }
            allowSplitFields = false;
            if (allowSplitFields)
            {
                int pagesPerFile = 150;
                if (IGPRConfig.GetInstance("") != null)
                {
                    pagesPerFile = IGPRConfig.GetInstance("").PagesPerPdf;
                }
                int splitSize = Config.Instance.GetInt(Config.CurrentPractice, ConfigKeys.LocalPdfOutputSplitSize, ConfigDefaults.LocalPdfOutputSplitSize);
                if (splitSize != ConfigDefaults.LocalPdfOutputSplitSize)
                {
                    pagesPerFile = splitSize;
                }
                CommonFileDialogCheckBox autoSplitCheckBox = new CommonFileDialogCheckBox("autosplitval", "Automatically split?", Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.LocalPdfOutputAutomaticallySplit, ConfigDefaults.LocalPdfOutputAutomaticallySplit));
                CommonFileDialogLabel splitLabel = new CommonFileDialogLabel("splitlbl", "Pages per file:");
                CommonFileDialogTextBox splitTextBox = new CommonFileDialogTextBox("splitval", pagesPerFile.ToString());
                pdfOptionsGroup.Items.Add(autoSplitCheckBox);
                pdfOptionsGroup.Items.Add(splitLabel);
                pdfOptionsGroup.Items.Add(splitTextBox);
                hasPdfOptions = true;
            }
            if (hasPdfOptions)
            {
                commonSaveFileDialog.Controls.Add(pdfOptionsGroup);
            }
            // Engineer overrides appear only with engineer access; without them Export leaves
            // deferRender false.
            if (MainDlg.Instance().EngineerAccess)
            {
                CommonFileDialogGroupBox engineerGroup = new CommonFileDialogGroupBox("enggrp", "Engineer Overrides");
                CommonFileDialogCheckBox deferRenderCheckBox = new CommonFileDialogCheckBox("deferval", "Defer Render?", false);
                engineerGroup.Items.Add(deferRenderCheckBox);
                commonSaveFileDialog.Controls.Add(engineerGroup);
            }
            return commonSaveFileDialog;
        }

        /// <summary>
        /// Returns the given path if it is unused. Otherwise it tries numbered copies built from
        /// the original base name, so the names never compound. Example: with "out\report.pdf" and
        /// "out\report (1).pdf" both present, it returns "out\report (2).pdf".
        /// </summary>
        private static string GetNewFilename(string filename)
        {
            int copyNumber = 1;
            string newFilename = filename;
            while (File.Exists(newFilename))
            {
                newFilename = Path.Combine(Path.GetDirectoryName(newFilename), Path.GetFileNameWithoutExtension(filename) + string.Format(" ({0}).pdf", copyNumber++));
            }
            return newFilename;
        }

        /// <summary>
        /// Runs one export by choosing a target file and format, building the ExportData bundle and
        /// starting a BackgroundWorker; results arrive through Finished or Cancelled rather than a
        /// return value. The target comes from destiGPRfilename, which forces iGPR, from
        /// targetFilename when autoFilename is true, or from the save dialog otherwise. In
        /// automatic mode no format is chosen up front, so it follows pdfPassword and compliance
        /// further down.
        /// </summary>
        [LogData("Export")]
        public void Export(bool aAllowSaveXml = false, bool aAllowSaveHtml = true, bool aOnlyiGPR = false, string interactiveXmlData = null, bool aOnlyEncrypted = false, string destiGPRfilename = "", AttachmentCache cache = null, bool autoFilename = false, string watermarkText = "", string targetFilename = "", string headerText = "", string footerText = "", string pdfPassword = "", bool compliance = false, bool copyToPatient = false, string copyToPatientUrl = "", Dictionary<string, string> transformArgs = null)
        {
            // Resets status and completion so values from an earlier export on this instance don't
            // leak into ResultStatus or Completed.
            this.iExportStatus = Status.SuccessStatus();
            this.iCompleted = false;
            // Without a Finished subscriber the whole export is skipped: no dialog, no worker and
            // no Cancelled event.
            bool noFinishedHandler = this.Finished == null;
            if (!noFinishedHandler)
            {
                string defaultSaveLocation = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.GeneralDefaultSaveLocation, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                // HTML formats are not offered from here because allowSaveHtml is passed as false,
                // and the XML formats appear only with engineer access. The FileTypeChanged
                // handler captures this list and indexes it by the dialog's selection.
                List<FormatData> availableFormats = GetAvailableFormats(this.iRequest, false, MainDlg.Instance().EngineerAccess, aOnlyiGPR, aOnlyEncrypted);
                // noWatermark is true whenever aOnlyiGPR is false; it adds the watermark field to
                // the dialog and attaches the FileTypeChanged handler.
                bool noWatermark = !aOnlyiGPR;
                bool allowSplitFields = false;
                // Split and medication options come from the request definition and are switched
                // off for iGPR-only exports.
                if (this.iRequest != null && this.iRequest.Definition.RenderSettings.UseSplitRendering)
                {
                    allowSplitFields = true;
                }
                if (aOnlyiGPR)
                {
                    allowSplitFields = false;
                }
                bool allowMedOptions = false;
                if (this.iRequest != null && this.iRequest.Definition.AllowMedIssuesExportOption)
                {
                    allowMedOptions = true;
                }
                if (aOnlyiGPR)
                {
                    allowMedOptions = false;
                }
                FormatData formatData = null;
                string outputFilename = "";
                bool filenameChosen = false;
                CommonFileDialogResult result = CommonFileDialogResult.None;
                CommonSaveFileDialog dlg = null;
                // There are three ways to get a target: a preset iGPR file, the dialog loop, or
                // targetFilename in automatic mode. Each sets result to Ok except a cancelled
                // dialog.
                if (!autoFilename)
                {
                    // This dialog is built even when destiGPRfilename is set, so the control
                    // values read later are the controls' initial values, never shown to the user.
                    dlg = ReportExporter.GetDialog(noWatermark, allowSplitFields, allowMedOptions);
                    if (!string.IsNullOrEmpty(destiGPRfilename))
                    {
                        filenameChosen = true;
                        formatData = ReportExporter.GetFormatData(Format.iGPR);
                        outputFilename = destiGPRfilename;
                        result = CommonFileDialogResult.Ok;
                    }
                    else
                    {
                        filenameChosen = false;
                        outputFilename = "";
                        // Repeats until a usable name is chosen or the dialog is cancelled; both
                        // exits set filenameChosen. Each pass builds a fresh dialog because
                        // filters and the handler are added per pass and would pile up on a reused
                        // one.
                        while (!filenameChosen)
                        {
                            dlg = ReportExporter.GetDialog(noWatermark, allowSplitFields, allowMedOptions);
                            dlg.InitialDirectory = defaultSaveLocation;
                            dlg.OverwritePrompt = true;
                            if (noWatermark)
                            {
                                // Keeps formatData in step with the selected filter as the user
                                // switches types, hiding the watermark group for compliance, XML,
                                // clinical XML and iGPR outputs. SelectedFileTypeIndex is 1-based,
                                // hence the minus one.
                                dlg.FileTypeChanged += delegate(object sender, EventArgs args)
                                {
                                    formatData = availableFormats[dlg.SelectedFileTypeIndex - 1];
                                    if (((formatData.Type == Format.ComplianceReport || formatData.Type == Format.EncryptedComplianceReport) || formatData.Type == Format.Clinical_XML) || formatData.Type == Format.XML || formatData.Type == Format.iGPR)
                                    {
                                        dlg.Controls["wmarkgrp"].Visible = false;
                                    }
                                    else
                                    {
                                        dlg.Controls["wmarkgrp"].Visible = true;
                                    }
                                };
                            }
                            // Filters are added in availableFormats order, which is what makes
                            // SelectedFileTypeIndex minus one a valid index into that list.
                            for (int i = 0; i < availableFormats.Count; i++)
                            {
                                dlg.Filters.Add(new CommonFileDialogFilter(availableFormats[i].Name, availableFormats[i].Extension));
                            }
                            result = dlg.ShowDialog(MainDlg.Instance().Handle);
                            // On cancel, filenameChosen is set only to leave the loop; result
                            // stays non-Ok, which later leads to the Cancelled event.
                            if (result != CommonFileDialogResult.Ok)
                            {
                                filenameChosen = true;
                                continue;
                            }
                            try
                            {
                                outputFilename = dlg.FileName;
                                // The folder plus base name must leave room for the longest suffix
                                // an export may add. 240 minus the 22 characters of
                                // ".encrypted.part999.pdf" gives 218, so a directory-and-name of
                                // 218 or more characters shows a warning and reopens the dialog.
                                if ((Path.GetDirectoryName(outputFilename) + "/" + Path.GetFileNameWithoutExtension(outputFilename)).Length >= 240 - ".encrypted.part999.pdf".Length)
                                {
                                    MessageBoxDlg.Show(MainDlg.Instance(), ResourceManager.GetResourceString("exporter_file_path_too_long", ""), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true, 0);
                                    continue;
                                }
                                formatData = availableFormats[dlg.SelectedFileTypeIndex - 1];
                                // Appends the chosen format's extension when the typed one differs
                                // or is missing. For example, "notes.txt" saved as PDF becomes
                                // "notes.txt.pdf", and "notes" becomes "notes.pdf".
                                if (Path.HasExtension(outputFilename) && Path.GetExtension(outputFilename) != formatData.Extension)
                                {
                                    outputFilename += formatData.Extension;
                                }
                                else
                                {
                                    if (!Path.HasExtension(outputFilename))
                                    {
                                        outputFilename += formatData.Extension;
                                    }
                                }
                                Path.GetExtension(outputFilename);
                                int pagesPerFileEntered = 0;
                                // This check runs only when the split box exists. Text that isn't
                                // an integer shows a warning and reopens the dialog; if there is
                                // no box, the name is accepted.
                                if (dlg.Controls["splitval"] is CommonFileDialogTextBox splitTextBox && !int.TryParse(splitTextBox.Text, out pagesPerFileEntered))
                                {
                                    MessageBoxDlg.Show(MainDlg.Instance(), "The value \"" + splitTextBox.Text + "\" is not valid for the field \"Pages per file\".", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true, 0);
                                }
                                else
                                {
                                    filenameChosen = true;
                                }
                            }
                            catch (PathTooLongException)
                            {
                                // Path calls can throw this for overlong names; the warning is
                                // shown and the loop runs again.
                                MessageBoxDlg.Show(MainDlg.Instance(), ResourceManager.GetResourceString("exporter_file_path_too_long", ""), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true, 0);
                            }
                        }
                    }
                }
                else
                {
                    // Automatic mode uses targetFilename as given. formatData stays null, so the
                    // format is chosen below from pdfPassword and compliance.
                    filenameChosen = true;
                    outputFilename = targetFilename;
                    result = CommonFileDialogResult.Ok;
                }
                bool dialogCancelled = result != CommonFileDialogResult.Ok;
                if (!dialogCancelled)
                {
                    // Creates the target folder when it is missing; a failure here propagates out
                    // of Export before any worker starts.
                    string directoryName = Path.GetDirectoryName(outputFilename);
                    if (!Directory.Exists(directoryName))
                    {
                        try
                        {
                            Directory.CreateDirectory(directoryName);
                        }
                        catch (Exception ex2)
                        {
                            throw ex2;
                        }
                    }
                    bool backupFailed = false;
                    string deleteFilename = string.Empty;
                    // An existing target is renamed to .bak, replacing any older .bak, because the
                    // in-memory formats are written with FileMode.CreateNew, which fails on an
                    // existing file. The completion callback deletes the .bak after a worker run
                    // that ended without an exception.
                    if (File.Exists(outputFilename))
                    {
                        try
                        {
                            if (File.Exists(outputFilename + ".bak"))
                            {
                                File.Delete(outputFilename + ".bak");
                            }
                            File.Move(outputFilename, outputFilename + ".bak");
                            deleteFilename = outputFilename + ".bak";
                        }
                        catch (Exception)
                        {
                            Logger.LogError("Failed to move " + outputFilename);
                            backupFailed = true;
                        }
                    }
                    // If the rename failed, a fresh numbered name is used and the existing file is
                    // left alone.
                    if (backupFailed)
                    {
                        outputFilename = ReportExporter.GetNewFilename(outputFilename);
                    }
                    bool allowSaveEnc = false;
                    // formatData is null only in automatic mode. Plain PDF is the base, and a
                    // pdfPassword switches it to encrypted PDF with that key. compliance overrides
                    // either one, choosing the encrypted compliance report when a password is
                    // present.
                    if (formatData == null)
                    {
                        formatData = ReportExporter.GetFormatData(Format.PDF);
                        if (!string.IsNullOrEmpty(pdfPassword))
                        {
                            formatData = ReportExporter.GetFormatData(Format.Encrypted_PDF);
                            formatData.EncryptionKey = pdfPassword;
                        }
                        if (compliance)
                        {
                            formatData = ReportExporter.GetFormatData(Format.ComplianceReport);
                            outputFilename = Path.Combine(Path.GetDirectoryName(outputFilename), Path.GetFileNameWithoutExtension(outputFilename) + Path.GetExtension(outputFilename));
                            if (!string.IsNullOrEmpty(pdfPassword))
                            {
                                formatData = ReportExporter.GetFormatData(Format.EncryptedComplianceReport);
                                formatData.EncryptionKey = pdfPassword;
                            }
                        }
                    }
                    // Only the file name is kept on the format. The folder travels separately as
                    // ExportData.OutputDirectory, and DoWork joins the two with a forward slash.
                    formatData.Filename = Path.GetFileName(outputFilename);
                    if (formatData.Type == Format.Encrypted_HTML || formatData.Type == Format.Encrypted_PDF || formatData.Type == Format.EncryptedComplianceReport)
                    {
                        allowSaveEnc = true;
                        if (!string.IsNullOrEmpty(pdfPassword))
                        {
                            allowSaveEnc = false;
                        }
                    }
                    // iGPR output is keyed with the practice key from PracticeConfig, and the key
                    // is also kept in iEncryptPassword for later ExportFormats calls.
                    if (formatData.Type == Format.iGPR)
                    {
                        this.iEncryptPassword = PracticeConfig.TALVEVOKey;
                        formatData.EncryptionKey = PracticeConfig.TALVEVOKey;
                    }
                    List<FormatData> dataFormats = new List<FormatData>
                    {
                        formatData
                    };
                    // These defaults apply when there is no dialog or a control is absent: no
                    // deferred render, zero pages per PDF, split rendering on, medication issues
                    // included. They go into ExportData's initializer and replace its
                    // config-derived defaults.
                    bool deferRender = false;
                    int pagesPerPdf = 0;
                    bool useSplitRendering = true;
                    bool includeMedicationIssues = true;
                    if (dlg != null)
                    {
                        // Controls are looked up by the ids given in GetDialog, and only controls
                        // that are found change the values. When both watermark boxes have text,
                        // they are joined with a newline.
                        CommonFileDialogTextBox watermarkTextBox = dlg.Controls["wmarktxt1"] as CommonFileDialogTextBox;
                        CommonFileDialogTextBox watermarkTextBox2 = dlg.Controls["wmarktxt2"] as CommonFileDialogTextBox;
                        if (watermarkTextBox != null)
                        {
                            watermarkText = watermarkTextBox.Text;
                        }
                        if (watermarkTextBox2 != null)
                        {
                            if (string.IsNullOrEmpty(watermarkText))
                            {
                                watermarkText = watermarkTextBox2.Text;
                            }
                            else
                            {
                                watermarkText = watermarkText + "\n" + watermarkTextBox2.Text;
                            }
                        }
                        CommonFileDialogTextBox splitTextBox = dlg.Controls["splitval"] as CommonFileDialogTextBox;
                        CommonFileDialogCheckBox deferRenderCheckBox = dlg.Controls["deferval"] as CommonFileDialogCheckBox;
                        CommonFileDialogCheckBox autoSplitCheckBox = dlg.Controls["autosplitval"] as CommonFileDialogCheckBox;
                        if (splitTextBox != null)
                        {
                            // TryParse leaves pagesPerPdf at 0 when the text is not a number.
                            int.TryParse(splitTextBox.Text, out pagesPerPdf);
                        }
                        if (deferRenderCheckBox != null)
                        {
                            deferRender = deferRenderCheckBox.IsChecked;
                        }
                        if (autoSplitCheckBox != null)
                        {
                            useSplitRendering = autoSplitCheckBox.IsChecked;
                        }
                        CommonFileDialogCheckBox medIssuesCheckBox = dlg.Controls["medissueval"] as CommonFileDialogCheckBox;
                        if (medIssuesCheckBox != null)
                        {
                            includeMedicationIssues = medIssuesCheckBox.IsChecked;
                        }
                    }
                    // Copies the caller's transform arguments into a new dictionary, so later
                    // changes to transformArgs don't reach the worker. A null or empty input gives
                    // an empty dictionary, not null.
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    if (transformArgs != null && transformArgs.Any<KeyValuePair<string, string>>())
                    {
                        foreach (KeyValuePair<string, string> keyValuePair in transformArgs)
                        {
                            if (!dictionary.ContainsKey(keyValuePair.Key))
                            {
                                dictionary.Add(keyValuePair.Key, keyValuePair.Value);
                            }
                        }
                    }
                    ExportData data = new ExportData
                    {
                        DataFormats = dataFormats,
                        OutputDirectory = directoryName,
                        EncryptionKey = pdfPassword,
                        InteractiveXmlData = interactiveXmlData,
                        WatermarkText = watermarkText,
                        DeferRender = deferRender,
                        PagesPerPdf = pagesPerPdf,
                        UseSplitRendering = useSplitRendering,
                        IncludeMedicationIssues = includeMedicationIssues,
                        RenderCopyToPatientSection = copyToPatient,
                        CopyToPatientUrl = copyToPatientUrl,
                        Cache = cache,
                        HeaderOverride = headerText,
                        FooterOverride = footerText,
                        TransformArguments = dictionary
                    };
                    // The worker runs ReportExportWorker_DoWork off the UI thread.
                    // BackgroundWorker raises RunWorkerCompleted on the synchronization context
                    // captured by RunWorkerAsync, which is the UI thread when Export is called
                    // from it.
                    BackgroundWorker backgroundWorker = new BackgroundWorker
                    {
                        WorkerReportsProgress = true
                    };
                    backgroundWorker.DoWork += this.ReportExportWorker_DoWork;
                    backgroundWorker.ProgressChanged += this.ReportExportWorker_ProgressChanged;
                    // args.Error is set only when an exception escapes DoWork; format failures
                    // caught inside DoWork arrive through ResultStatus instead. The backup is
                    // deleted only after a run without Error, and the error is logged here only
                    // when there was no backup. Control then passes to
                    // ReportExportWorker_Completed either way.
                    backgroundWorker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs args)
                    {
                        if (args.Error == null && !string.IsNullOrEmpty(deleteFilename))
                        {
                            try
                            {
                                File.Delete(deleteFilename);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            if (args.Error != null && string.IsNullOrEmpty(deleteFilename))
                            {
                                Logger.LogError("ExportCompletedCallback", "Error saving pdf");
                                Logger.LogError("ExportCompletedCallback", args.Error.ToString());
                            }
                        }
                        this.ReportExportWorker_Completed(sender, args);
                    };
                    backgroundWorker.RunWorkerAsync(data);
                }
                else
                {
                    // The handler is copied to a local before the null check, so an unsubscribe
                    // between the check and the call can't leave a null delegate.
                    EventHandler cancelled = this.Cancelled;
                    if (cancelled != null)
                    {
                        cancelled(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a worker for a caller-built format list whose Filename fields are already set,
        /// writing into outputDirectory. iEncryptPassword becomes ExportData's key, so the key from
        /// an earlier iGPR Export on this instance carries over. An empty list does nothing. No
        /// dialog or backup step runs, so an existing target makes the CreateNew write of in-memory
        /// formats end in a partial-save failure.
        /// </summary>
        public void ExportFormats(List<FormatData> formats, string interactiveXml, string outputDirectory)
        {
            if (formats.Count > 0)
            {
                bool encrypt = false;
                foreach (FormatData formatData in formats)
                {
                    if (formatData.Type == Format.Encrypted_HTML || formatData.Type == Format.Encrypted_PDF || formatData.Type == Format.iGPR || formatData.Type == Format.EncryptedComplianceReport)
                    {
                        encrypt = true;
                    }
                }
                ExportData data = new ExportData
                {
                    DataFormats = formats,
                    InteractiveXmlData = interactiveXml,
                    OutputDirectory = outputDirectory,
                    EncryptionKey = this.iEncryptPassword
                };
                BackgroundWorker backgroundWorker = new BackgroundWorker
                {
                    WorkerReportsProgress = true
                };
                backgroundWorker.DoWork += this.ReportExportWorker_DoWork;
                backgroundWorker.ProgressChanged += this.ReportExportWorker_ProgressChanged;
                backgroundWorker.RunWorkerCompleted += this.ReportExportWorker_Completed;
                backgroundWorker.RunWorkerAsync(data);
            }
        }

        /// <summary>
        /// Applies stored redactions to every attachment of the patient currently open in MainDlg,
        /// in SortedList order, using this exporter's request; each attachment's status is
        /// discarded.
        /// </summary>
        private void RealiseAllAttachments()
        {
            foreach (Attachment attachment in MainDlg.CurrentPatient().Attachments.SortedList())
            {
                Ocr.RealiseRedactions(attachment, this.iRequest).IsSuccess();
            }
        }

        /// <summary>
        /// Worker body. For each FormatData in the ExportData argument it logs an audit event,
        /// renders the format and, for in-memory formats, writes the bytes to OutputDirectory plus
        /// Filename. PDF, encrypted PDF and iGPR are written to that path by their renderers.
        /// Exceptions within a format become a failure status instead of escaping, and the
        /// ExportData goes back as e.Result for the completion handler.
        /// </summary>
        private void ReportExportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker backgroundWorker = sender as BackgroundWorker;
            ExportData exportData = e.Argument as ExportData;
            foreach (FormatData formatData in exportData.DataFormats)
            {
                ReportRenderer reportRenderer = new ReportRenderer(this.iRedacter);
                // FormatData.ToString returns its FilterString, which is what appears in this log
                // line.
                RLog.Log("ReportExporter: Exporting " + formatData.ToString());
                backgroundWorker.ReportProgress(0, "Exporting " + formatData.Name);
                // Checked before each format, so one failure skips the rest. The null test covers
                // an exporter whose status was never set, such as one used only through
                // ExportFormats.
                if (this.iExportStatus != null && !this.iExportStatus.IsSuccess())
                {
                    break;
                }
                try
                {
                    if (formatData.Type == Format.PDF)
                    {
                        // Audit record for this save, with attachment, page, location and journal
                        // counts.
                        PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_Pdf", this.iRequest, new Tuple<string, string>[]
                        {
                            new Tuple<string, string>("Format", "Pdf"),
                            new Tuple<string, string>("ATtCt", this.iRequest.Patient.Attachments.Count().ToString()),
                            new Tuple<string, string>("ATkCt", this.iRequest.Patient.IncludedAttachmentCt().ToString()),
                            new Tuple<string, string>("APgCt", this.iRequest.Patient.Attachments.Dictionary().Values.Sum((Attachment a) => a.PageCount).ToString()),
                            new Tuple<string, string>("ATkPgCt", this.iRequest.Patient.IncludedPageCt().ToString()),
                            new Tuple<string, string>("LcCt", this.iRequest.LocationDictionary.Entries.Count<RequestDictionaryEntry>().ToString()),
                            new Tuple<string, string>("LcTkCt", this.iRequest.LocationDictionary.Entries.Where((RequestDictionaryEntry l) => l.Checked).Count<RequestDictionaryEntry>().ToString()),
                            new Tuple<string, string>("ClinicalCt", this.iRequest.Patient.Journal.Count().ToString())
                        });
                        // The renderer writes the PDF straight to this path, so PDF output skips
                        // the write block at the end of the loop.
                        string path = exportData.OutputDirectory + "/" + formatData.Filename;
                        // Interactive definitions are rendered from field values parsed out of
                        // InteractiveXmlData and matched to the definition's templates. Other
                        // definitions render the request directly, with the worker passed along
                        // for progress.
                        if (this.iRequest.Definition.IsInteractive)
                        {
                            List<InteractiveReportFieldData> fields = InteractiveReport.GetFields(exportData.InteractiveXmlData);
                            List<InteractiveReportRenderTemplate> renderTemplates = InteractiveReport.GetRenderTemplates(this.iRequest.Definition, fields);
                            this.iExportStatus = reportRenderer.RenderInteractiveReport(this.iRequest, fields, renderTemplates, null, null, path, exportData);
                        }
                        else
                        {
                            this.iExportStatus = reportRenderer.RenderRequestNew(this.iRequest, backgroundWorker, path, exportData);
                        }
                        // Redaction metadata is logged on a separate task that is not awaited, so
                        // it may still be running after this format and the worker have finished.
                        if (IGPRConfig.GetInstance("").EnableRedactionMeta)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                if (this.iRequest != null)
                                {
                                    this.iRequest.LogRequestRedactionMetadata(this.iRedacter);
                                }
                            });
                        }
                    }
                    else
                    {
                        if (formatData.Type == Format.HTML)
                        {
                            PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_Html", this.iRequest, new Tuple<string, string>[]
                            {
                                new Tuple<string, string>("Format", "Html")
                            });
                            // The HTML render fills iExportData rather than writing a file.
                            this.iExportStatus = reportRenderer.RenderRequest(this.iRequest, ReportRenderer.RenderFormat.HTML, false, out this.iExportData, backgroundWorker, "", "");
                        }
                        else
                        {
                            if (formatData.Type == Format.Encrypted_HTML)
                            {
                                PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_EncryptedHtml", this.iRequest, new Tuple<string, string>[]
                                {
                                    new Tuple<string, string>("Format", "EncryptedHtml")
                                });
                                this.iExportStatus = reportRenderer.RenderRequest(this.iRequest, ReportRenderer.RenderFormat.HTML, false, out this.iExportData, backgroundWorker, "", "");
                                // A failed HTML render returns from DoWork at once, so e.Result is
                                // never set and the completion handler receives null ExportData.
                                if (!this.iExportStatus.IsSuccess())
                                {
                                    return;
                                }
                                // SHA-256 over the UTF-16LE bytes of ExportData.EncryptionKey
                                // gives a 32-byte AES-256 key, and the first 16 bytes of the same
                                // hash serve as the IV, so a decrypter must derive both the same
                                // way. RijndaelManaged defaults to a 128-bit block, CBC mode and
                                // PKCS7 padding. A null key makes GetBytes throw, and the outer
                                // catch turns that into a failure status.
                                byte[] keyBytes = SHA256.Create().ComputeHash(new UnicodeEncoding().GetBytes(exportData.EncryptionKey));
                                byte[] rgbIV = keyBytes.Take(16).ToArray<byte>();
                                if (keyBytes.Length != 32)
                                {
                                    Array.Resize<byte>(ref keyBytes, 32);
                                }
                                RijndaelManaged rijndaelManaged = new RijndaelManaged();
                                using (MemoryStream memoryStream = new MemoryStream())
                                {
                                    // Disposing the CryptoStream flushes the final padded block
                                    // into memoryStream, which is why ToArray is called only after
                                    // the inner using has closed.
                                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateEncryptor(keyBytes, rgbIV), CryptoStreamMode.Write))
                                    {
                                        cryptoStream.Write(this.iExportData, 0, this.iExportData.Length);
                                    }
                                    this.iExportData = memoryStream.ToArray();
                                }
                            }
                            // This test is not chained with else to the Encrypted_HTML one, so an
                            // Encrypted_HTML entry also falls into the else chain below, where no
                            // branch matches it.
                            if (formatData.Type == Format.Encrypted_PDF)
                            {
                                PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_EncryptedPdf", this.iRequest, new Tuple<string, string>[]
                                {
                                    new Tuple<string, string>("Format", "EncryptedPdf"),
                                    new Tuple<string, string>("ATtCt", this.iRequest.Patient.Attachments.Count().ToString()),
                                    new Tuple<string, string>("ATkCt", this.iRequest.Patient.IncludedAttachmentCt().ToString()),
                                    new Tuple<string, string>("APgCt", this.iRequest.Patient.Attachments.Dictionary().Values.Sum((Attachment a) => a.PageCount).ToString()),
                                    new Tuple<string, string>("ATkPgCt", this.iRequest.Patient.IncludedPageCt().ToString()),
                                    new Tuple<string, string>("LcCt", this.iRequest.LocationDictionary.Entries.Count<RequestDictionaryEntry>().ToString()),
                                    new Tuple<string, string>("LcTkCt", this.iRequest.LocationDictionary.Entries.Where((RequestDictionaryEntry l) => l.Checked).Count<RequestDictionaryEntry>().ToString()),
                                    new Tuple<string, string>("ClinicalCt", this.iRequest.Patient.Journal.Count().ToString())
                                });
                                // Same rendering as the plain PDF branch; the renderer writes
                                // directly to this path, with any protection applied through
                                // ExportData.
                                string path = exportData.OutputDirectory + "/" + formatData.Filename;
                                if (this.iRequest.Definition.IsInteractive)
                                {
                                    List<InteractiveReportFieldData> fields = InteractiveReport.GetFields(exportData.InteractiveXmlData);
                                    List<InteractiveReportRenderTemplate> renderTemplates = InteractiveReport.GetRenderTemplates(this.iRequest.Definition, fields);
                                    this.iExportStatus = reportRenderer.RenderInteractiveReport(this.iRequest, fields, renderTemplates, null, null, path, exportData);
                                }
                                else
                                {
                                    this.iExportStatus = reportRenderer.RenderRequestNew(this.iRequest, backgroundWorker, path, exportData);
                                }
                                if (IGPRConfig.GetInstance("").EnableRedactionMeta)
                                {
                                    Task.Factory.StartNew(delegate
                                    {
                                        if (this.iRequest != null)
                                        {
                                            this.iRequest.LogRequestRedactionMetadata(this.iRedacter);
                                        }
                                    });
                                }
                            }
                            else
                            {
                                if (formatData.Type == Format.XML)
                                {
                                    PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_ExtractXml", this.iRequest, new Tuple<string, string>[]
                                    {
                                        new Tuple<string, string>("Format", "ExtractXml")
                                    });
                                    // Applies the redacter's exclusions to the patient, using the
                                    // definition's ExcludeFullyRedacted setting, then serialises
                                    // the whole patient to UTF-8 XML in iExportData.
                                    ExtractCore.Patient.Patient patient = this.iRequest.Patient;
                                    this.iRedacter.SetExcludedItems(patient, true, this.iRequest.Definition.ExcludeFullyRedacted);
                                    this.iExportData = Encoding.UTF8.GetBytes(patient.ToXml(null, null));
                                    this.iExportStatus = Status.SuccessStatus();
                                }
                                else
                                {
                                    if (formatData.Type == Format.iGPR)
                                    {
                                        // iGPR works with either source: the request when present,
                                        // otherwise the interactive report, each with its own
                                        // audit event.
                                        if (this.iRequest != null)
                                        {
                                            PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_iGPR", this.iRequest, new Tuple<string, string>[]
                                            {
                                                new Tuple<string, string>("Format", "iGPR"),
                                                new Tuple<string, string>("ATtCt", this.iRequest.Patient.Attachments.Count().ToString()),
                                                new Tuple<string, string>("ATkCt", this.iRequest.Patient.IncludedAttachmentCt().ToString()),
                                                new Tuple<string, string>("APgCt", this.iRequest.Patient.Attachments.Dictionary().Values.Sum((Attachment a) => a.PageCount).ToString()),
                                                new Tuple<string, string>("ATkPgCt", this.iRequest.Patient.IncludedPageCt().ToString()),
                                                new Tuple<string, string>("LcCt", this.iRequest.LocationDictionary.Entries.Count<RequestDictionaryEntry>().ToString()),
                                                new Tuple<string, string>("LcTkCt", this.iRequest.LocationDictionary.Entries.Where((RequestDictionaryEntry l) => l.Checked).Count<RequestDictionaryEntry>().ToString()),
                                                new Tuple<string, string>("ClinicalCt", this.iRequest.Patient.Journal.Count().ToString())
                                            });
                                        }
                                        else
                                        {
                                            if (this.iInteractiveReport != null)
                                            {
                                                PracticeConfig.LogEventMeta(this.iInteractiveReport.EventType, "Save", "Format_iGPR", this.iInteractiveReport, new Tuple<string, string>[]
                                                {
                                                    new Tuple<string, string>("Format", "iGPR"),
                                                    new Tuple<string, string>("ATtCt", this.iInteractiveReport.Patient.Attachments.Count().ToString()),
                                                    new Tuple<string, string>("ATkCt", this.iInteractiveReport.Patient.IncludedAttachmentCt().ToString()),
                                                    new Tuple<string, string>("APgCt", this.iInteractiveReport.Patient.Attachments.Dictionary().Values.Sum((Attachment a) => a.PageCount).ToString()),
                                                    new Tuple<string, string>("ATkPgCt", this.iInteractiveReport.Patient.IncludedPageCt().ToString()),
                                                    new Tuple<string, string>("ClinicalCt", this.iInteractiveReport.Patient.Journal.Count().ToString())
                                                });
                                            }
                                        }
                                        // Each attachment's RedactionXml is moved off the
                                        // attachment into a map keyed by attachment Id before
                                        // saving, and the map is passed to Save separately. After
                                        // Save, the original values are put back and OcrXml is
                                        // cleared on every attachment.
                                        IExportableReport exportableReport = null;
                                        Dictionary<string, string> dictionary = new Dictionary<string, string>();
                                        if (this.iRequest != null)
                                        {
                                            exportableReport = this.iRequest;
                                            foreach (Attachment attachment in exportableReport.GetPatient().Attachments.Dictionary().Values)
                                            {
                                                if (!string.IsNullOrEmpty(attachment.RedactionXml))
                                                {
                                                    dictionary[attachment.Id] = attachment.RedactionXml;
                                                    attachment.RedactionXml = string.Empty;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (this.iInteractiveReport != null)
                                            {
                                                exportableReport = this.iInteractiveReport;
                                                foreach (Attachment attachment in exportableReport.GetPatient().Attachments.Dictionary().Values)
                                                {
                                                    if (!string.IsNullOrEmpty(attachment.RedactionXml))
                                                    {
                                                        dictionary[attachment.Id] = attachment.RedactionXml;
                                                        attachment.RedactionXml = string.Empty;
                                                    }
                                                }
                                            }
                                        }
                                        GC.Collect();
                                        if (exportableReport != null)
                                        {
                                            // The cache comes from the request, or from the
                                            // interactive report's ServiceRequest when there is no
                                            // request. The file is written to OutputDirectory plus
                                            // Filename and keyed with FormatData.EncryptionKey.
                                            talveVoFormat.Save(exportableReport, formatData.EncryptionKey, (this.iRequest ?? this.iInteractiveReport.ServiceRequest)?.Cache, dictionary, exportData.OutputDirectory + "/" + formatData.Filename, exportData);
                                            foreach (Attachment attachment in exportableReport.GetPatient().Attachments.Dictionary().Values)
                                            {
                                                attachment.OcrXml = string.Empty;
                                                if (dictionary.ContainsKey(attachment.Id))
                                                {
                                                    attachment.RedactionXml = dictionary[attachment.Id];
                                                    dictionary[attachment.Id] = string.Empty;
                                                }
                                            }
                                        }
                                        // The written file is checked with the same key, and that
                                        // check alone sets this format's status; it runs even when
                                        // neither source was set.
                                        if (!talveVoFormat.VerifyFile(exportData.OutputDirectory + "/" + formatData.Filename, formatData.EncryptionKey))
                                        {
                                            this.iExportStatus = new Status(Status.Results.Error, Status.Codes.Talvevo_Error_Verify);
                                        }
                                        else
                                        {
                                            this.iExportStatus = Status.SuccessStatus();
                                        }
                                    }
                                    else
                                    {
                                        if (formatData.Type == Format.Clinical_XML)
                                        {
                                            PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_ClinicalXml", this.iRequest, new Tuple<string, string>[]
                                            {
                                                new Tuple<string, string>("Format", "ClinicalXml")
                                            });
                                            // Empty clinical XML is replaced by a small error
                                            // document so that a file is still written. With
                                            // XmlResolver null, external DTDs and entities are not
                                            // fetched during loading. The document is reformatted
                                            // with PrettyPrint and stored as UTF-8.
                                            string clinicalXml = this.iRequest.Patient.Xml;
                                            if (string.IsNullOrEmpty(clinicalXml))
                                            {
                                                clinicalXml = "<Error>No clinical XML available</Error>";
                                            }
                                            XmlDocument xmlDocument = new XmlDocument();
                                            xmlDocument.XmlResolver = null;
                                            xmlDocument.LoadXml(clinicalXml);
                                            this.iExportData = Encoding.UTF8.GetBytes(xmlDocument.PrettyPrint());
                                            this.iExportStatus = Status.SuccessStatus();
                                        }
                                        else
                                        {
                                            if (formatData.Type == Format.ComplianceReport)
                                            {
                                                PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_ComplianceReport", this.iRequest, new Tuple<string, string>[]
                                                {
                                                    new Tuple<string, string>("Format", "ComplianceReport")
                                                });
                                                try
                                                {
                                                    // The XSL resource is compiled on first use and
                                                    // cached in iComplianceTransform. ExportData's
                                                    // TransformArguments are passed to the render, and
                                                    // any failure in this block becomes the format's
                                                    // status.
                                                    string xmlData = this.iRequest.ToComplianceXml(this.iRequest.Cache);
                                                    if (this.iComplianceTransform == null)
                                                    {
                                                        string resourceString = ResourceManager.GetResourceString("redactions_report.xsl", "");
                                                        MemoryStream input = new MemoryStream(Encoding.UTF8.GetBytes(resourceString));
                                                        XmlReader xmlReader = XmlReader.Create(input);
                                                        this.iComplianceTransform = new XslCompiledTransform(false);
                                                        this.iComplianceTransform.Load(xmlReader);
                                                        input.Dispose();
                                                        resourceString = string.Empty;
                                                    }
                                                    this.iExportData = Ocr.RenderXmlToPdf(xmlData, this.iComplianceTransform, exportData.TransformArguments);
                                                    this.iExportStatus = Status.SuccessStatus();
                                                }
                                                catch (Exception ex)
                                                {
                                                    this.iExportStatus = new Status(ex);
                                                }
                                            }
                                            if (formatData.Type == Format.EncryptedComplianceReport)
                                            {
                                                PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_EncryptedComplianceReport", this.iRequest, new Tuple<string, string>[]
                                                {
                                                    new Tuple<string, string>("Format", "EncryptedComplianceReport")
                                                });
                                                // Renders the same way as the plain compliance
                                                // report but without its own try block, so an
                                                // exception here is caught by the outer handler as a
                                                // partial-save failure. The PDF bytes are then
                                                // encrypted with ExportData.EncryptionKey, and a
                                                // false return from the encryptor gives an error
                                                // status.
                                                string xmlData = this.iRequest.ToComplianceXml(this.iRequest.Cache);
                                                if (this.iComplianceTransform == null)
                                                {
                                                    string resourceString = ResourceManager.GetResourceString("redactions_report.xsl", "");
                                                    MemoryStream input = new MemoryStream(Encoding.UTF8.GetBytes(resourceString));
                                                    XmlReader xmlReader = XmlReader.Create(input);
                                                    this.iComplianceTransform = new XslCompiledTransform(false);
                                                    this.iComplianceTransform.Load(xmlReader);
                                                    input.Dispose();
                                                    resourceString = string.Empty;
                                                }
                                                this.iExportData = Ocr.RenderXmlToPdf(xmlData, this.iComplianceTransform, exportData.TransformArguments);
                                                byte[] outBytes;
                                                if (PdfEncryptor.EncryptPdfBytes(this.iExportData, out outBytes, exportData.EncryptionKey))
                                                {
                                                    this.iExportData = outBytes;
                                                    this.iExportStatus = Status.SuccessStatus();
                                                }
                                                else
                                                {
                                                    this.iExportStatus = new Status(Status.Results.Error, Status.Codes.Error);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    try
                    {
                        // Only these formats are written from iExportData here; the PDF and iGPR
                        // paths wrote their own files. FileMode.CreateNew throws IOException if
                        // the file already exists, which Export avoids by moving an existing
                        // target to .bak first.
                        if (formatData.Type == Format.Clinical_XML || formatData.Type == Format.XML || formatData.Type == Format.ComplianceReport || formatData.Type == Format.EncryptedComplianceReport)
                        {
                            FileStream fileStream = new FileStream(exportData.OutputDirectory + "/" + formatData.Filename, FileMode.CreateNew);
                            fileStream.Write(this.iExportData, 0, this.iExportData.Length);
                            fileStream.Close();
                        }
                    }
                    catch (IOException ex3)
                    {
                        RLog.Log("Exception while writing out data");
                        RLog.Log(ex3.ToString());
                        // An IOException while writing becomes a failure with the partial-save
                        // code, wrapping a status built from the exception.
                        this.iExportStatus = new StatusApp(Status.Results.Failure, StatusApp.Codes.Pdf_Partial_UnableToSave).Wrap(new Status[]
                        {
                            new StatusApp(ex3)
                        });
                    }
                    // Frees the buffer after each format. A null status, possible when no branch
                    // matched and none was set before, counts as success.
                    this.iExportData = null;
                    if (this.iExportStatus == null)
                    {
                        this.iExportStatus = Status.SuccessStatus();
                    }
                    GC.Collect();
                }
                catch (Exception ex5)
                {
                    // Any other exception in this format, including one caused by a null iRequest,
                    // becomes the partial-save failure; the status check at the top of the loop
                    // then stops the remaining formats.
                    this.iExportStatus = new StatusApp(Status.Results.Failure, StatusApp.Codes.Pdf_Partial_UnableToSave).Wrap(new Status[]
                    {
                        new StatusApp(ex5)
                    });
                }
            }
            // Returned so that completion handlers can read the output directory, file names and
            // key.
            e.Result = exportData;
        }

        private void ReportExportWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Completion step for an email export; it checks the first format's output file and skips
        /// every check if that file is missing. Files over 36,700,160 bytes (35 × 1,048,576, the
        /// 35MB in the message) prompt to save locally, moving the file to the chosen name or
        /// deleting it. A zero-length file reports a failed export. Otherwise both clinical mail
        /// settings must be non-empty, or the method warns and returns without marking the export
        /// completed.
        /// </summary>
        private void ReportExportWorkerEmail_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            ExportData exportData = (ExportData)e.Result;
            string path = exportData.OutputDirectory + "/" + exportData.DataFormats.First<FormatData>().Filename;
            if (File.Exists(path))
            {
                FileInfo fileInfo = new FileInfo(path);
                if (fileInfo.Length > 36700160L)
                {
                    DialogResult dialogResult = MessageBox.Show("The exported PDF is too large to send via Email (35MB). Would you like to save this locally?", "Warning", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        SaveFileDialog saveFileDialog = new SaveFileDialog
                        {
                            Filter = exportData.DataFormats.First<FormatData>().FilterString,
                            InitialDirectory = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.GeneralDefaultSaveLocation, Environment.GetFolderPath(Environment.SpecialFolder.Personal)),
                            FileName = "report.pdf"
                        };
                        if (saveFileDialog.ShowDialog(MainDlg.Instance()) == DialogResult.OK)
                        {
                            File.Move(path, saveFileDialog.FileName);
                        }
                        else
                        {
                            File.Delete(path);
                        }
                    }
                    else
                    {
                        File.Delete(path);
                    }
                }
                else
                {
                    if (fileInfo.Length == 0L)
                    {
                        MessageBoxDlg.Show(MainDlg.Instance(), "Failed to export PDF, please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.None, true, 0);
                    }
                    else
                    {
                        string mailUsername = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalMailUsername, "");
                        string mailPassword = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalMailPassword, "");
                        if (string.IsNullOrEmpty(mailUsername) || string.IsNullOrEmpty(mailPassword))
                        {
                            MessageBoxDlg.Show(MainDlg.Instance(), "Please ensure mail has been configured in settings!", "", MessageBoxButtons.OK, MessageBoxIcon.None, true, 0);
                            return;
                        }
                    }
                }
            }
            // Completion follows ResultStatus regardless of what happened to the file above,
            // except after the missing-credentials return.
            if (this.ResultStatus.IsSuccess())
            {
                this.iCompleted = true;
            }
            this.iExportData = null;
        }

        /// <summary>
        /// Renders the request as a PDF into a new temporary file, synchronously on the calling
        /// thread, choosing interactive or plain rendering the same way DoWork does.
        /// Path.GetTempFileName creates the empty file first, and the caller owns it. Returns the
        /// temp path on success or an empty string on failure; iRequest must be set.
        /// </summary>
        public string ExportPdf(ExportData data, BackgroundWorker worker)
        {
            string tempFileName = Path.GetTempFileName();
            ReportRenderer reportRenderer = new ReportRenderer(this.iRedacter);
            Status status;
            if (this.iRequest.Definition.IsInteractive)
            {
                List<InteractiveReportFieldData> fields = InteractiveReport.GetFields(data.InteractiveXmlData);
                List<InteractiveReportRenderTemplate> renderTemplates = InteractiveReport.GetRenderTemplates(this.iRequest.Definition, fields);
                status = reportRenderer.RenderInteractiveReport(this.iRequest, fields, renderTemplates, null, null, tempFileName, data);
            }
            else
            {
                status = reportRenderer.RenderRequestNew(this.iRequest, worker, tempFileName, data);
            }
            if (status.IsSuccess())
            {
                return tempFileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Completion handler for both Export and ExportFormats workers. It marks Completed from
        /// ResultStatus, records the first format's full path and the export key in the static
        /// LastExported fields, clears the buffer and raises Finished with the ExportData. Errors
        /// while reading the result, such as an empty format list, are swallowed so that Finished
        /// still fires.
        /// </summary>
        private void ReportExportWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.ResultStatus.IsSuccess())
            {
                this.iCompleted = true;
            }
            if (e.Result != null)
            {
                try
                {
                    ExportData exportData = e.Result as ExportData;
                    ReportExporter.LastExportedPath = exportData.OutputDirectory + "\\" + exportData.DataFormats.First<FormatData>().Filename;
                    ReportExporter.LastExportedPass = exportData.EncryptionKey;
                }
                catch
                {
                }
            }
            this.iExportData = null;
            EventHandler handler = this.Finished;
            if (handler != null)
            {
                // ExportData here is null when DoWork returned before setting its result, so
                // Finished handlers must allow for that.
                handler(this, new ReportFinishedEventArgs
                {
                    ExportData = (e.Result as ExportData)
                });
            }
        }

        private Status InstallDecrypter(string aEncryptedFile)
        {
            Status result = Status.SuccessStatus();
            return result;
        }

        /// <summary>
        /// Carries the worker's ExportData to Finished handlers; it is null when DoWork returned
        /// before setting its result.
        /// </summary>
        public class ReportFinishedEventArgs : EventArgs
        {
            public ExportData ExportData
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Export targets. Raw_XML has no default template, so GetFormatData returns a blank entry
        /// for it.
        /// </summary>
        public enum Format
        {
            PDF,
            Encrypted_PDF,
            HTML,
            Encrypted_HTML,
            iGPR,
            XML,
            Clinical_XML,
            Raw_XML,
            ComplianceReport,
            EncryptedComplianceReport
        }

        /// <summary>
        /// One output format. Templates come from PopulateDefaultFormats, and callers work on
        /// copies from GetFormatData, filling Filename and EncryptionKey per export. FilterString
        /// uses the WinForms "label|pattern" filter form.
        /// </summary>
        public class FormatData
        {
            public Format Type;

            public string FilterString;

            public bool Enabled;

            public string Name;

            public string Extension;

            /// <summary>
            /// File name only, with no folder; DoWork joins it to ExportData.OutputDirectory with a
            /// forward slash.
            /// </summary>
            public string Filename = "";

            public string FilenamePattern = "";

            /// <summary>
            /// Key used for this format alone: iGPR Save and VerifyFile use it, and Export fills it
            /// from pdfPassword for encrypted PDF and compliance outputs in automatic mode.
            /// </summary>
            public string EncryptionKey = "";

            public override string ToString()
            {
                return this.FilterString;
            }
        }

        /// <summary>
        /// Bundle passed to the worker and returned in e.Result. Export and ExportFormats set the
        /// fields they need, and the rest keep the defaults below.
        /// </summary>
        public class ExportData
        {
            public List<FormatData> DataFormats;

            public string OutputDirectory = string.Empty;

            /// <summary>
            /// Key read by the encrypted HTML and encrypted compliance branches, and copied to
            /// LastExportedPass on completion.
            /// </summary>
            public string EncryptionKey = string.Empty;

            public string ExportFilename = string.Empty;

            public bool SendEmail;

            public string InteractiveXmlData = string.Empty;

            public AttachmentCache Cache;

            public bool SplitOutput;

            public int SplitLimit = 10485760;

            public string WatermarkText = string.Empty;

            /// <summary>
            /// These two defaults read the current practice's config each time an ExportData is
            /// created; Export's initializer replaces both with values from its dialog.
            /// </summary>
            public bool UseSplitRendering = Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.LocalPdfOutputAutomaticallySplit, ConfigDefaults.LocalPdfOutputAutomaticallySplit);

            public int PagesPerPdf = Config.Instance.GetInt(Config.CurrentPractice, ConfigKeys.LocalPdfOutputSplitSize, ConfigDefaults.LocalPdfOutputSplitSize);

            public bool DeferRender;

            public bool IncludeMedicationIssues = true;

            public bool RenderCopyToPatientSection;

            public string CopyToPatientUrl = string.Empty;

            public string HeaderOverride = string.Empty;

            public string FooterOverride = string.Empty;

            /// <summary>
            /// Starts as an empty dictionary rather than null; it is passed to the compliance XSL
            /// render.
            /// </summary>
            public Dictionary<string, string> TransformArguments = new Dictionary<string, string>();
        }
    }
}
