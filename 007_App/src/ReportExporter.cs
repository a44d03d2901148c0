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
    public class ReportExporter
    {
        private static readonly List<FormatData> iDefaultFormats = new List<FormatData>();

        private App.WebService.Request iRequest;

        private InteractiveReport iInteractiveReport;

        private Redacter iRedacter;

        private Format iExportFormat = Format.PDF;

        private Status iExportStatus;

        private byte[] iExportData;

        private SaveFileDialog iSaveDlg;

        private string iEncryptPassword;

        private string iInteractiveXmlData = string.Empty;

        private bool iCompleted;

        private XslCompiledTransform iComplianceTransform;

        private DialogResult iDialogResult = DialogResult.None;

        public static string LastExportedPath = string.Empty;

        internal static string LastExportedPass = string.Empty;

        public Action<Object, EventArgs> ExtraCallback;

        public event EventHandler Finished;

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

        public string Message
        {
            get
            {
                bool flag = !this.iExportStatus.IsSuccess();
                if (flag)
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

        public ReportExporter(App.WebService.Request aRequest, Redacter redacter)
        {
            this.iRequest = aRequest;
            this.Init(redacter);
        }

        public ReportExporter(InteractiveReport report, Redacter redacter)
        {
            this.iInteractiveReport = report;
            this.Init(redacter);
        }

        private void Init(Redacter redacter)
        {
            this.iRedacter = redacter;
            ReportExporter.PopulateDefaultFormats();
        }

        private static void PopulateDefaultFormats()
        {
            bool flag = ReportExporter.iDefaultFormats.Count <= 0;
            if (flag)
            {
                FormatData item = new FormatData
                {
                    Type = Format.PDF,
                    Enabled = false,
                    FilterString = "PDF Files (*.pdf)|*.pdf",
                    Name = "PDF",
                    Extension = ".pdf",
                    FilenamePattern = "{forename}_{surname}_report"
                };
                FormatData item2 = new FormatData
                {
                    Type = Format.Encrypted_PDF,
                    Enabled = false,
                    FilterString = "Encrypted PDF Files (*.encrypted.pdf)|*.encrypted.pdf",
                    Name = "Encrypted PDF",
                    Extension = ".encrypted.pdf",
                    FilenamePattern = "{forename}_{surname}_encrypted"
                };
                FormatData item3 = new FormatData
                {
                    Type = Format.HTML,
                    Enabled = false,
                    FilterString = "HTML File (*.html)|*.html",
                    Name = "HTML File",
                    Extension = ".html",
                    FilenamePattern = "{forename}_{surname}_html"
                };
                FormatData item4 = new FormatData
                {
                    Type = Format.Encrypted_HTML,
                    Enabled = false,
                    FilterString = "Encrypted HTML File (*.html.encrypted)|*.html.encrypted",
                    Name = "Encrypted HTML",
                    Extension = ".encrypted.html",
                    FilenamePattern = "{forename}_{surname}_encrypted"
                };
                FormatData item5 = new FormatData
                {
                    Type = Format.iGPR,
                    Enabled = false,
                    FilterString = "iGPR File (*.igpr)|*.igpr",
                    Name = "iGPR File",
                    Extension = ".igpr",
                    FilenamePattern = "{forename}_{surname}_igpr"
                };
                FormatData item6 = new FormatData
                {
                    Type = Format.XML,
                    Enabled = false,
                    FilterString = "XML File (*.xml)|*.xml",
                    Name = "iGPR XML",
                    Extension = ".xml",
                    FilenamePattern = "{forename}_{surname}_extract"
                };
                FormatData item7 = new FormatData
                {
                    Type = Format.Clinical_XML,
                    Enabled = false,
                    FilterString = "Clinical XML File (*.xml)|*.xml",
                    Name = "Clinical XML",
                    Extension = ".xml",
                    FilenamePattern = "{forename}_{surname}_clinical"
                };
                FormatData item8 = new FormatData
                {
                    Type = Format.ComplianceReport,
                    Enabled = false,
                    FilterString = "Compliance Report (*.pdf)|*.pdf",
                    Name = "Compliance Report PDF",
                    Extension = ".pdf",
                    FilenamePattern = "{forename}_{surname}_compliance"
                };
                FormatData item9 = new FormatData
                {
                    Type = Format.EncryptedComplianceReport,
                    Enabled = false,
                    FilterString = "Encrypted Compliance Report (*.pdf)|*.pdf",
                    Name = "Encrypted Compliance Report",
                    Extension = ".pdf",
                    FilenamePattern = "{forename}_{surname}_compliance_enc"
                };
                ReportExporter.iDefaultFormats.Add(item);
                ReportExporter.iDefaultFormats.Add(item2);
                ReportExporter.iDefaultFormats.Add(item3);
                ReportExporter.iDefaultFormats.Add(item4);
                ReportExporter.iDefaultFormats.Add(item5);
                ReportExporter.iDefaultFormats.Add(item6);
                ReportExporter.iDefaultFormats.Add(item7);
                ReportExporter.iDefaultFormats.Add(item8);
                ReportExporter.iDefaultFormats.Add(item9);
            }
        }

        public static FormatData GetFormatData(Format type)
        {
            ReportExporter.PopulateDefaultFormats();
            foreach (FormatData formatData in ReportExporter.iDefaultFormats)
            {
                bool flag = formatData.Type == type;
                if (flag)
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

        public static List<FormatData> GetAvailableFormats(App.WebService.Request request, bool allowSaveHtml = true, bool allowSaveXml = false, bool onlyiGPR = false, bool onlyEncrypted = false)
        {
            List<FormatData> list = new List<FormatData>();
            bool flag = onlyEncrypted;
            if (flag)
            {
                list.Add(ReportExporter.GetFormatData(Format.Encrypted_PDF));
                return list;
            }
            bool flag2 = onlyiGPR;
            if (flag2)
            {
                list.Add(ReportExporter.GetFormatData(Format.iGPR));
                return list;
            }
            bool flag3 = !onlyEncrypted;
            if (flag3)
            {
                list.Add(ReportExporter.GetFormatData(Format.PDF));
            }
            list.Add(ReportExporter.GetFormatData(Format.Encrypted_PDF));
            bool flag4 = allowSaveHtml;
            if (flag4)
            {
                list.Add(ReportExporter.GetFormatData(Format.HTML));
                list.Add(ReportExporter.GetFormatData(Format.Encrypted_HTML));
            }
            bool flag5 = allowSaveXml;
            if (flag5)
            {
                list.Add(ReportExporter.GetFormatData(Format.XML));
                bool flag6 = request.Patient.GetType() != typeof(PatientExtract);
                if (flag6)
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

        public static CommonSaveFileDialog GetDialog(bool addWatermarkField, bool allowSplitFields, bool allowMedOptions)
        {
            CommonSaveFileDialog commonSaveFileDialog = new CommonSaveFileDialog("Choose File");
            if (addWatermarkField)
            {
                CommonFileDialogLabel item = new CommonFileDialogLabel("wmark1", ResourceManager.GetResourceString("save_dlg_options_watermark", ""));
                CommonFileDialogTextBox item2 = new CommonFileDialogTextBox("wmarktxt1", "");
                CommonFileDialogGroupBox commonFileDialogGroupBox = new CommonFileDialogGroupBox("wmarkgrp", "")
                {
                    IsProminent = true
                };
                commonFileDialogGroupBox.Items.Add(item);
                commonFileDialogGroupBox.Items.Add(item2);
                commonSaveFileDialog.Controls.Add(commonFileDialogGroupBox);
            }
            CommonFileDialogGroupBox commonFileDialogGroupBox2 = new CommonFileDialogGroupBox("pdfgrp", ResourceManager.GetResourceString("save_dlg_options_pdf_options", ""));
            bool flag2 = false;
            if (allowMedOptions)
            {
                CommonFileDialogCheckBox item3 = new CommonFileDialogCheckBox("medissueval", ResourceManager.GetResourceString("save_dlg_options_issued_meds", ""), true);
                commonFileDialogGroupBox2.Items.Add(item3);
                flag2 = true;
            }
            allowSplitFields = false;
            if (allowSplitFields)
            {
                int num = 150;
                bool flag3 = IGPRConfig.GetInstance("") != null;
                if (flag3)
                {
                    num = IGPRConfig.GetInstance("").PagesPerPdf;
                }
                int @int = Config.Instance.GetInt(Config.CurrentPractice, ConfigKeys.LocalPdfOutputSplitSize, ConfigDefaults.LocalPdfOutputSplitSize);
                bool flag4 = @int != 150;
                if (flag4)
                {
                    num = @int;
                }
                CommonFileDialogCheckBox item4 = new CommonFileDialogCheckBox("autosplitval", "Automatically split?", Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.LocalPdfOutputAutomaticallySplit, ConfigDefaults.LocalPdfOutputAutomaticallySplit));
                CommonFileDialogLabel item5 = new CommonFileDialogLabel("splitlbl", "Pages per file:");
                CommonFileDialogTextBox item6 = new CommonFileDialogTextBox("splitval", num.ToString());
                commonFileDialogGroupBox2.Items.Add(item4);
                commonFileDialogGroupBox2.Items.Add(item5);
                commonFileDialogGroupBox2.Items.Add(item6);
                flag2 = true;
            }
            bool flag5 = flag2;
            if (flag5)
            {
                commonSaveFileDialog.Controls.Add(commonFileDialogGroupBox2);
            }
            bool engineerAccess = MainDlg.Instance().EngineerAccess;
            if (engineerAccess)
            {
                CommonFileDialogGroupBox commonFileDialogGroupBox3 = new CommonFileDialogGroupBox("enggrp", "Engineer Overrides");
                CommonFileDialogCheckBox item7 = new CommonFileDialogCheckBox("deferval", "Defer Render?", false);
                commonFileDialogGroupBox3.Items.Add(item7);
                commonSaveFileDialog.Controls.Add(commonFileDialogGroupBox3);
            }
            return commonSaveFileDialog;
        }

        private static string GetNewFilename(string filename)
        {
            int num = 1;
            string text = filename;
            while (File.Exists(text))
            {
                text = Path.Combine(Path.GetDirectoryName(text), Path.GetFileNameWithoutExtension(filename) + string.Format(" ({0}).pdf", num++));
            }
            return text;
        }

        [LogData("Export")]
        public void Export(bool aAllowSaveXml = false, bool aAllowSaveHtml = true, bool aOnlyiGPR = false, string interactiveXmlData = null, bool aOnlyEncrypted = false, string destiGPRfilename = "", AttachmentCache cache = null, bool autoFilename = false, string watermarkText = "", string targetFilename = "", string headerText = "", string footerText = "", string pdfPassword = "", bool compliance = false, bool copyToPatient = false, string copyToPatientUrl = "", Dictionary<string, string> transformArgs = null)
        {
            this.iExportStatus = Status.SuccessStatus();
            this.iCompleted = false;
            bool flag = this.Finished == null;
            if (!flag)
            {
                string @string = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.GeneralDefaultSaveLocation, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                List<FormatData> availableFormats = GetAvailableFormats(this.iRequest, false, MainDlg.Instance().EngineerAccess, aOnlyiGPR, aOnlyEncrypted);
                bool noWatermark = !aOnlyiGPR;
                bool allowSplitFields = false;
                bool flag2 = this.iRequest != null && this.iRequest.Definition.RenderSettings.UseSplitRendering;
                if (flag2)
                {
                    allowSplitFields = true;
                }
                bool flag3 = aOnlyiGPR;
                if (flag3)
                {
                    allowSplitFields = false;
                }
                bool allowMedOptions = false;
                bool flag4 = this.iRequest != null && this.iRequest.Definition.AllowMedIssuesExportOption;
                if (flag4)
                {
                    allowMedOptions = true;
                }
                bool flag5 = aOnlyiGPR;
                if (flag5)
                {
                    allowMedOptions = false;
                }
                FormatData formatData = null;
                string text = "";
                bool flag6 = false;
                CommonFileDialogResult result = CommonFileDialogResult.None;
                CommonSaveFileDialog dlg = null;
                bool flag7 = !autoFilename;
                if (flag7)
                {
                    dlg = ReportExporter.GetDialog(noWatermark, allowSplitFields, allowMedOptions);
                    bool flag8 = !string.IsNullOrEmpty(destiGPRfilename);
                    if (flag8)
                    {
                        flag6 = true;
                        formatData = ReportExporter.GetFormatData(Format.iGPR);
                        text = destiGPRfilename;
                        result = CommonFileDialogResult.Ok;
                    }
                    else
                    {
                        flag6 = false;
                        text = "";
                        while (!flag6)
                        {
                            dlg = ReportExporter.GetDialog(noWatermark, allowSplitFields, allowMedOptions);
                            dlg.InitialDirectory = @string;
                            dlg.OverwritePrompt = true;
                            bool flag9 = noWatermark;
                            if (flag9)
                            {
                                dlg.FileTypeChanged += delegate(object sender, EventArgs args)
                                {
                                    formatData = availableFormats[dlg.SelectedFileTypeIndex - 1];
                                    bool flag10 = ((formatData.Type == Format.ComplianceReport || formatData.Type == Format.EncryptedComplianceReport) || formatData.Type == Format.Clinical_XML) || formatData.Type == Format.XML || formatData.Type == Format.iGPR;
                                    if (flag10)
                                    {
                                        dlg.Controls["wmarkgrp"].Visible = false;
                                    }
                                    else
                                    {
                                        dlg.Controls["wmarkgrp"].Visible = true;
                                    }
                                };
                            }
                            for (int i = 0; i < availableFormats.Count; i++)
                            {
                                dlg.Filters.Add(new CommonFileDialogFilter(availableFormats[i].Name, availableFormats[i].Extension));
                            }
                            result = dlg.ShowDialog(MainDlg.Instance().Handle);
                            bool flag11 = result != CommonFileDialogResult.Ok;
                            if (flag11)
                            {
                                flag6 = true;
                                continue;
                            }
                            try
                            {
                                text = dlg.FileName;
                                bool flag12 = (Path.GetDirectoryName(text) + "/" + Path.GetFileNameWithoutExtension(text)).Length >= 240 - ".encrypted.part999.pdf".Length;
                                if (flag12)
                                {
                                    MessageBoxDlg.Show(MainDlg.Instance(), ResourceManager.GetResourceString("exporter_file_path_too_long", ""), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true, 0);
                                    continue;
                                }
                                formatData = availableFormats[dlg.SelectedFileTypeIndex - 1];
                                bool flag13 = Path.HasExtension(text) && Path.GetExtension(text) != formatData.Extension;
                                if (flag13)
                                {
                                    text += formatData.Extension;
                                }
                                else
                                {
                                    bool flag14 = !Path.HasExtension(text);
                                    if (flag14)
                                    {
                                        text += formatData.Extension;
                                    }
                                }
                                Path.GetExtension(text);
                                int num = 0;
                                if (dlg.Controls["splitval"] is CommonFileDialogTextBox commonFileDialogTextBox && !int.TryParse(commonFileDialogTextBox.Text, out num))
                                {
                                    MessageBoxDlg.Show(MainDlg.Instance(), "The value \"" + commonFileDialogTextBox.Text + "\" is not valid for the field \"Pages per file\".", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true, 0);
                                }
                                else
                                {
                                    flag6 = true;
                                }
                            }
                            catch (PathTooLongException)
                            {
                                MessageBoxDlg.Show(MainDlg.Instance(), ResourceManager.GetResourceString("exporter_file_path_too_long", ""), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true, 0);
                            }
                        }
                    }
                }
                else
                {
                    flag6 = true;
                    text = targetFilename;
                    result = CommonFileDialogResult.Ok;
                }
                bool flag16 = result != CommonFileDialogResult.Ok;
                if (!flag16)
                {
                    string directoryName = Path.GetDirectoryName(text);
                    bool flag17 = !Directory.Exists(directoryName);
                    if (flag17)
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
                    bool flag19 = false;
                    string deleteFilename = string.Empty;
                    bool flag20 = File.Exists(text);
                    if (flag20)
                    {
                        try
                        {
                            bool flag21 = File.Exists(text + ".bak");
                            if (flag21)
                            {
                                File.Delete(text + ".bak");
                            }
                            File.Move(text, text + ".bak");
                            deleteFilename = text + ".bak";
                        }
                        catch (Exception)
                        {
                            Logger.LogError("Failed to move " + text);
                            flag19 = true;
                        }
                    }
                    bool flag23 = flag19;
                    if (flag23)
                    {
                        text = ReportExporter.GetNewFilename(text);
                    }
                    bool allowSaveEnc = false;
                    bool flag24 = formatData == null;
                    if (flag24)
                    {
                        formatData = ReportExporter.GetFormatData(Format.PDF);
                        bool flag25 = !string.IsNullOrEmpty(pdfPassword);
                        if (flag25)
                        {
                            formatData = ReportExporter.GetFormatData(Format.Encrypted_PDF);
                            formatData.EncryptionKey = pdfPassword;
                        }
                        bool flag26 = compliance;
                        if (flag26)
                        {
                            formatData = ReportExporter.GetFormatData(Format.ComplianceReport);
                            text = Path.Combine(Path.GetDirectoryName(text), Path.GetFileNameWithoutExtension(text) + Path.GetExtension(text));
                            bool flag27 = !string.IsNullOrEmpty(pdfPassword);
                            if (flag27)
                            {
                                formatData = ReportExporter.GetFormatData(Format.EncryptedComplianceReport);
                                formatData.EncryptionKey = pdfPassword;
                            }
                        }
                    }
                    formatData.Filename = Path.GetFileName(text);
                    bool flag28 = formatData.Type == Format.Encrypted_HTML || formatData.Type == Format.Encrypted_PDF || formatData.Type == Format.EncryptedComplianceReport;
                    if (flag28)
                    {
                        allowSaveEnc = true;
                        bool flag29 = !string.IsNullOrEmpty(pdfPassword);
                        if (flag29)
                        {
                            allowSaveEnc = false;
                        }
                    }
                    bool flag30 = formatData.Type == Format.iGPR;
                    if (flag30)
                    {
                        this.iEncryptPassword = PracticeConfig.TALVEVOKey;
                        formatData.EncryptionKey = PracticeConfig.TALVEVOKey;
                    }
                    List<FormatData> dataFormats = new List<FormatData>
                    {
                        formatData
                    };
                    bool deferRender = false;
                    int pagesPerPdf = 0;
                    bool useSplitRendering = true;
                    bool includeMedicationIssues = true;
                    bool flag31 = dlg != null;
                    if (flag31)
                    {
                        CommonFileDialogTextBox commonFileDialogTextBox2 = dlg.Controls["wmarktxt1"] as CommonFileDialogTextBox;
                        CommonFileDialogTextBox commonFileDialogTextBox3 = dlg.Controls["wmarktxt2"] as CommonFileDialogTextBox;
                        bool flag32 = commonFileDialogTextBox2 != null;
                        if (flag32)
                        {
                            watermarkText = commonFileDialogTextBox2.Text;
                        }
                        bool flag33 = commonFileDialogTextBox3 != null;
                        if (flag33)
                        {
                            bool flag34 = string.IsNullOrEmpty(watermarkText);
                            if (flag34)
                            {
                                watermarkText = commonFileDialogTextBox3.Text;
                            }
                            else
                            {
                                watermarkText = watermarkText + "\n" + commonFileDialogTextBox3.Text;
                            }
                        }
                        CommonFileDialogTextBox commonFileDialogTextBox4 = dlg.Controls["splitval"] as CommonFileDialogTextBox;
                        CommonFileDialogCheckBox commonFileDialogCheckBox = dlg.Controls["deferval"] as CommonFileDialogCheckBox;
                        CommonFileDialogCheckBox commonFileDialogCheckBox2 = dlg.Controls["autosplitval"] as CommonFileDialogCheckBox;
                        bool flag35 = commonFileDialogTextBox4 != null;
                        if (flag35)
                        {
                            int.TryParse(commonFileDialogTextBox4.Text, out pagesPerPdf);
                        }
                        bool flag36 = commonFileDialogCheckBox != null;
                        if (flag36)
                        {
                            deferRender = commonFileDialogCheckBox.IsChecked;
                        }
                        bool flag37 = commonFileDialogCheckBox2 != null;
                        if (flag37)
                        {
                            useSplitRendering = commonFileDialogCheckBox2.IsChecked;
                        }
                        CommonFileDialogCheckBox commonFileDialogCheckBox3 = dlg.Controls["medissueval"] as CommonFileDialogCheckBox;
                        bool flag38 = commonFileDialogCheckBox3 != null;
                        if (flag38)
                        {
                            includeMedicationIssues = commonFileDialogCheckBox3.IsChecked;
                        }
                    }
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    bool flag39 = transformArgs != null && transformArgs.Any<KeyValuePair<string, string>>();
                    if (flag39)
                    {
                        foreach (KeyValuePair<string, string> keyValuePair in transformArgs)
                        {
                            bool flag40 = !dictionary.ContainsKey(keyValuePair.Key);
                            if (flag40)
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
                    BackgroundWorker backgroundWorker = new BackgroundWorker
                    {
                        WorkerReportsProgress = true
                    };
                    backgroundWorker.DoWork += this.ReportExportWorker_DoWork;
                    backgroundWorker.ProgressChanged += this.ReportExportWorker_ProgressChanged;
                    backgroundWorker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs args)
                    {
                        bool flag41 = args.Error == null && !string.IsNullOrEmpty(deleteFilename);
                        if (flag41)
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
                            bool flag42 = args.Error != null && string.IsNullOrEmpty(deleteFilename);
                            if (flag42)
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
                    EventHandler cancelled = this.Cancelled;
                    bool flag43 = cancelled != null;
                    if (flag43)
                    {
                        cancelled(this, EventArgs.Empty);
                    }
                }
            }
        }

        public void ExportFormats(List<FormatData> formats, string interactiveXml, string outputDirectory)
        {
            bool flag = formats.Count <= 0;
            if (!flag)
            {
                bool encrypt = false;
                foreach (FormatData formatData in formats)
                {
                    bool flag2 = formatData.Type == Format.Encrypted_HTML || formatData.Type == Format.Encrypted_PDF || formatData.Type == Format.iGPR || formatData.Type == Format.EncryptedComplianceReport;
                    if (flag2)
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

        private void RealiseAllAttachments()
        {
            foreach (Attachment attachment in MainDlg.CurrentPatient().Attachments.SortedList())
            {
                Ocr.RealiseRedactions(attachment, this.iRequest).IsSuccess();
            }
        }

        private void ReportExportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker backgroundWorker = sender as BackgroundWorker;
            ExportData exportData = e.Argument as ExportData;
            foreach (FormatData formatData in exportData.DataFormats)
            {
                ReportRenderer reportRenderer = new ReportRenderer(this.iRedacter);
                RLog.Log("ReportExporter: Exporting " + formatData.ToString());
                backgroundWorker.ReportProgress(0, "Exporting " + formatData.Name);
                bool flag = this.iExportStatus != null && !this.iExportStatus.IsSuccess();
                if (flag)
                {
                    break;
                }
                try
                {
                    bool flag2 = formatData.Type == Format.PDF;
                    if (flag2)
                    {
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
                        string path = exportData.OutputDirectory + "/" + formatData.Filename;
                        bool isInteractive = this.iRequest.Definition.IsInteractive;
                        if (isInteractive)
                        {
                            List<InteractiveReportFieldData> fields = InteractiveReport.GetFields(exportData.InteractiveXmlData);
                            List<InteractiveReportRenderTemplate> renderTemplates = InteractiveReport.GetRenderTemplates(this.iRequest.Definition, fields);
                            this.iExportStatus = reportRenderer.RenderInteractiveReport(this.iRequest, fields, renderTemplates, null, null, path, exportData);
                        }
                        else
                        {
                            this.iExportStatus = reportRenderer.RenderRequestNew(this.iRequest, backgroundWorker, path, exportData);
                        }
                        bool isRedactionMetaEnabled = IGPRConfig.GetInstance("").EnableRedactionMeta;
                        if (isRedactionMetaEnabled)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                bool flag7 = this.iRequest != null;
                                if (flag7)
                                {
                                    this.iRequest.LogRequestRedactionMetadata(this.iRedacter);
                                }
                            });
                        }
                    }
                    else
                    {
                        bool flag3 = formatData.Type == Format.HTML;
                        if (flag3)
                        {
                            PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_Html", this.iRequest, new Tuple<string, string>[]
                            {
                                new Tuple<string, string>("Format", "Html")
                            });
                            this.iExportStatus = reportRenderer.RenderRequest(this.iRequest, ReportRenderer.RenderFormat.HTML, false, out this.iExportData, backgroundWorker, "", "");
                        }
                        else
                        {
                            bool flag4 = formatData.Type == Format.Encrypted_HTML;
                            if (flag4)
                            {
                                PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_EncryptedHtml", this.iRequest, new Tuple<string, string>[]
                                {
                                    new Tuple<string, string>("Format", "EncryptedHtml")
                                });
                                this.iExportStatus = reportRenderer.RenderRequest(this.iRequest, ReportRenderer.RenderFormat.HTML, false, out this.iExportData, backgroundWorker, "", "");
                                bool flag5 = !this.iExportStatus.IsSuccess();
                                if (flag5)
                                {
                                    return;
                                }
                                byte[] array = SHA256.Create().ComputeHash(new UnicodeEncoding().GetBytes(exportData.EncryptionKey));
                                byte[] rgbIV = array.Take(16).ToArray<byte>();
                                bool flag6 = array.Length != 32;
                                if (flag6)
                                {
                                    Array.Resize<byte>(ref array, 32);
                                }
                                RijndaelManaged rijndaelManaged = new RijndaelManaged();
                                using (MemoryStream memoryStream = new MemoryStream())
                                {
                                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateEncryptor(array, rgbIV), CryptoStreamMode.Write))
                                    {
                                        cryptoStream.Write(this.iExportData, 0, this.iExportData.Length);
                                    }
                                    this.iExportData = memoryStream.ToArray();
                                }
                            }
                            bool flag8 = formatData.Type == Format.Encrypted_PDF;
                            if (flag8)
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
                                string path2 = exportData.OutputDirectory + "/" + formatData.Filename;
                                bool isInteractive2 = this.iRequest.Definition.IsInteractive;
                                if (isInteractive2)
                                {
                                    List<InteractiveReportFieldData> fields2 = InteractiveReport.GetFields(exportData.InteractiveXmlData);
                                    List<InteractiveReportRenderTemplate> renderTemplates2 = InteractiveReport.GetRenderTemplates(this.iRequest.Definition, fields2);
                                    this.iExportStatus = reportRenderer.RenderInteractiveReport(this.iRequest, fields2, renderTemplates2, null, null, path2, exportData);
                                }
                                else
                                {
                                    this.iExportStatus = reportRenderer.RenderRequestNew(this.iRequest, backgroundWorker, path2, exportData);
                                }
                                bool isRedactionMetaEnabled = IGPRConfig.GetInstance("").EnableRedactionMeta;
                                if (isRedactionMetaEnabled)
                                {
                                    Task.Factory.StartNew(delegate
                                    {
                                        bool flag10 = this.iRequest != null;
                                        if (flag10)
                                        {
                                            this.iRequest.LogRequestRedactionMetadata(this.iRedacter);
                                        }
                                    });
                                }
                            }
                            else
                            {
                                bool flag9 = formatData.Type == Format.XML;
                                if (flag9)
                                {
                                    PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_ExtractXml", this.iRequest, new Tuple<string, string>[]
                                    {
                                        new Tuple<string, string>("Format", "ExtractXml")
                                    });
                                    ExtractCore.Patient.Patient patient = this.iRequest.Patient;
                                    this.iRedacter.SetExcludedItems(patient, true, this.iRequest.Definition.ExcludeFullyRedacted);
                                    this.iExportData = Encoding.UTF8.GetBytes(patient.ToXml(null, null));
                                    this.iExportStatus = Status.SuccessStatus();
                                }
                                else
                                {
                                    bool flag10 = formatData.Type == Format.iGPR;
                                    if (flag10)
                                    {
                                        bool flag11 = this.iRequest != null;
                                        if (flag11)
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
                                            bool flag12 = this.iInteractiveReport != null;
                                            if (flag12)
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
                                        IExportableReport exportableReport = null;
                                        Dictionary<string, string> dictionary = new Dictionary<string, string>();
                                        bool flag13 = this.iRequest != null;
                                        if (flag13)
                                        {
                                            exportableReport = this.iRequest;
                                            foreach (Attachment attachment in exportableReport.GetPatient().Attachments.Dictionary().Values)
                                            {
                                                bool flag14 = !string.IsNullOrEmpty(attachment.RedactionXml);
                                                if (flag14)
                                                {
                                                    dictionary[attachment.Id] = attachment.RedactionXml;
                                                    attachment.RedactionXml = string.Empty;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            bool flag15 = this.iInteractiveReport != null;
                                            if (flag15)
                                            {
                                                exportableReport = this.iInteractiveReport;
                                                foreach (Attachment attachment2 in exportableReport.GetPatient().Attachments.Dictionary().Values)
                                                {
                                                    bool flag16 = !string.IsNullOrEmpty(attachment2.RedactionXml);
                                                    if (flag16)
                                                    {
                                                        dictionary[attachment2.Id] = attachment2.RedactionXml;
                                                        attachment2.RedactionXml = string.Empty;
                                                    }
                                                }
                                            }
                                        }
                                        GC.Collect();
                                        bool flag17 = exportableReport != null;
                                        if (flag17)
                                        {
                                            talveVoFormat.Save(exportableReport, formatData.EncryptionKey, this.iRequest.Cache, dictionary, exportData.OutputDirectory + "/" + formatData.Filename, exportData);
                                            foreach (Attachment attachment3 in exportableReport.GetPatient().Attachments.Dictionary().Values)
                                            {
                                                attachment3.OcrXml = string.Empty;
                                                bool flag18 = dictionary.ContainsKey(attachment3.Id);
                                                if (flag18)
                                                {
                                                    attachment3.RedactionXml = dictionary[attachment3.Id];
                                                    dictionary[attachment3.Id] = string.Empty;
                                                }
                                            }
                                        }
                                        bool flag19 = !talveVoFormat.VerifyFile(exportData.OutputDirectory + "/" + formatData.Filename, formatData.EncryptionKey);
                                        if (flag19)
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
                                        bool flag20 = formatData.Type == Format.Clinical_XML;
                                        if (flag20)
                                        {
                                            PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_ClinicalXml", this.iRequest, new Tuple<string, string>[]
                                            {
                                                new Tuple<string, string>("Format", "ClinicalXml")
                                            });
                                            string text = this.iRequest.Patient.Xml;
                                            bool flag21 = string.IsNullOrEmpty(text);
                                            if (flag21)
                                            {
                                                text = "<Error>No clinical XML available</Error>";
                                            }
                                            XmlDocument xmlDocument = new XmlDocument();
                                            xmlDocument.XmlResolver = null;
                                            xmlDocument.LoadXml(text);
                                            this.iExportData = Encoding.UTF8.GetBytes(xmlDocument.PrettyPrint());
                                            this.iExportStatus = Status.SuccessStatus();
                                        }
                                        else
                                        {
                                            bool flag22 = formatData.Type == Format.ComplianceReport;
                                            if (flag22)
                                            {
                                                PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_ComplianceReport", this.iRequest, new Tuple<string, string>[]
                                                {
                                                    new Tuple<string, string>("Format", "ComplianceReport")
                                                });
                                                try
                                                {
                                                    string xmlData = this.iRequest.ToComplianceXml(this.iRequest.Cache);
                                                    bool flag23 = this.iComplianceTransform == null;
                                                    if (flag23)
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
                                            bool flag24 = formatData.Type == Format.EncryptedComplianceReport;
                                            if (flag24)
                                            {
                                                PracticeConfig.LogEventMeta(this.iRequest.EventTypeReal, "Save", "Format_EncryptedComplianceReport", this.iRequest, new Tuple<string, string>[]
                                                {
                                                    new Tuple<string, string>("Format", "EncryptedComplianceReport")
                                                });
                                                string xmlData2 = this.iRequest.ToComplianceXml(this.iRequest.Cache);
                                                bool flag25 = this.iComplianceTransform == null;
                                                if (flag25)
                                                {
                                                    string resourceString2 = ResourceManager.GetResourceString("redactions_report.xsl", "");
                                                    MemoryStream input2 = new MemoryStream(Encoding.UTF8.GetBytes(resourceString2));
                                                    XmlReader xmlReader2 = XmlReader.Create(input2);
                                                    this.iComplianceTransform = new XslCompiledTransform(false);
                                                    this.iComplianceTransform.Load(xmlReader2);
                                                    input2.Dispose();
                                                    resourceString2 = string.Empty;
                                                }
                                                this.iExportData = Ocr.RenderXmlToPdf(xmlData2, this.iComplianceTransform, exportData.TransformArguments);
                                                byte[] outBytes;
                                                bool flag26 = PdfEncryptor.EncryptPdfBytes(this.iExportData, out outBytes, exportData.EncryptionKey);
                                                if (flag26)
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
                        bool flag27 = formatData.Type == Format.Clinical_XML || formatData.Type == Format.XML || formatData.Type == Format.ComplianceReport || formatData.Type == Format.EncryptedComplianceReport;
                        if (flag27)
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
                    }
                    this.iExportData = null;
                    bool flag28 = this.iExportStatus == null;
                    if (flag28)
                    {
                        this.iExportStatus = Status.SuccessStatus();
                    }
                    GC.Collect();
                }
                catch (Exception ex5)
                {
                    this.iExportStatus = new StatusApp(Status.Results.Failure, StatusApp.Codes.Pdf_Partial_UnableToSave).Wrap(new Status[]
                    {
                        new StatusApp(ex5)
                    });
                }
            }
            e.Result = exportData;
        }

        private void ReportExportWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void ReportExportWorkerEmail_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            ExportData exportData = (ExportData)e.Result;
            string path = exportData.OutputDirectory + "/" + exportData.DataFormats.First<FormatData>().Filename;
            bool flag = File.Exists(path);
            if (flag)
            {
                FileInfo fileInfo = new FileInfo(path);
                bool flag2 = fileInfo.Length > 36700160L;
                if (flag2)
                {
                    DialogResult dialogResult = MessageBox.Show("The exported PDF is too large to send via Email (35MB). Would you like to save this locally?", "Warning", MessageBoxButtons.YesNo);
                    DialogResult dialogResult2 = dialogResult;
                    DialogResult dialogResult3 = dialogResult2;
                    if (dialogResult3 == DialogResult.Yes)
                    {
                        SaveFileDialog saveFileDialog = new SaveFileDialog
                        {
                            Filter = exportData.DataFormats.First<FormatData>().FilterString,
                            InitialDirectory = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.GeneralDefaultSaveLocation, Environment.GetFolderPath(Environment.SpecialFolder.Personal)),
                            FileName = "report.pdf"
                        };
                        bool flag3 = saveFileDialog.ShowDialog(MainDlg.Instance()) == DialogResult.OK;
                        if (flag3)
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
                    bool flag4 = fileInfo.Length == 0L;
                    if (flag4)
                    {
                        MessageBoxDlg.Show(MainDlg.Instance(), "Failed to export PDF, please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.None, true, 0);
                    }
                    else
                    {
                        string @string = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalMailUsername, "");
                        string string2 = Config.Instance.GetString(Config.CurrentPractice, ConfigKeys.ClinicalMailPassword, "");
                        bool flag5 = string.IsNullOrEmpty(@string) || string.IsNullOrEmpty(string2);
                        if (flag5)
                        {
                            MessageBoxDlg.Show(MainDlg.Instance(), "Please ensure mail has been configured in settings!", "", MessageBoxButtons.OK, MessageBoxIcon.None, true, 0);
                            return;
                        }
                    }
                }
            }
            bool flag6 = this.ResultStatus.IsSuccess();
            if (flag6)
            {
                this.iCompleted = true;
            }
            this.iExportData = null;
        }

        public string ExportPdf(ExportData data, BackgroundWorker worker)
        {
            string tempFileName = Path.GetTempFileName();
            ReportRenderer reportRenderer = new ReportRenderer(this.iRedacter);
            Status status;
            bool isInteractive = this.iRequest.Definition.IsInteractive;
            if (isInteractive)
            {
                List<InteractiveReportFieldData> fields = InteractiveReport.GetFields(data.InteractiveXmlData);
                List<InteractiveReportRenderTemplate> renderTemplates = InteractiveReport.GetRenderTemplates(this.iRequest.Definition, fields);
                status = reportRenderer.RenderInteractiveReport(this.iRequest, fields, renderTemplates, null, null, tempFileName, data);
            }
            else
            {
                status = reportRenderer.RenderRequestNew(this.iRequest, worker, tempFileName, data);
            }
            bool flag = status.IsSuccess();
            if (flag)
            {
                return tempFileName;
            }
            return string.Empty;
        }

        private void ReportExportWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            bool flag = this.ResultStatus.IsSuccess();
            if (flag)
            {
                this.iCompleted = true;
            }
            bool flag2 = e.Result != null;
            if (flag2)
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
            bool flag3 = handler != null;
            if (flag3)
            {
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

        public class ReportFinishedEventArgs : EventArgs
        {
            public ExportData ExportData
            {
                get;
                set;
            }
        }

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

        public class FormatData
        {
            public Format Type;

            public string FilterString;

            public bool Enabled;

            public string Name;

            public string Extension;

            public string Filename = "";

            public string FilenamePattern = "";

            public string EncryptionKey = "";

            public override string ToString()
            {
                return this.FilterString;
            }
        }

        public class ExportData
        {
            public List<FormatData> DataFormats;

            public string OutputDirectory = string.Empty;

            public string EncryptionKey = string.Empty;

            public string ExportFilename = string.Empty;

            public bool SendEmail;

            public string InteractiveXmlData = string.Empty;

            public AttachmentCache Cache;

            public bool SplitOutput;

            public int SplitLimit = 10485760;

            public string WatermarkText = string.Empty;

            public bool UseSplitRendering = Config.Instance.GetBool(Config.CurrentPractice, ConfigKeys.LocalPdfOutputAutomaticallySplit, ConfigDefaults.LocalPdfOutputAutomaticallySplit);

            public int PagesPerPdf = Config.Instance.GetInt(Config.CurrentPractice, ConfigKeys.LocalPdfOutputSplitSize, ConfigDefaults.LocalPdfOutputSplitSize);

            public bool DeferRender;

            public bool IncludeMedicationIssues = true;

            public bool RenderCopyToPatientSection;

            public string CopyToPatientUrl = string.Empty;

            public string HeaderOverride = string.Empty;

            public string FooterOverride = string.Empty;

            public Dictionary<string, string> TransformArguments = new Dictionary<string, string>();
        }
    }
}
