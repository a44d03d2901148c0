/*
 * Holds one report definition's settings and its tree of sections, subsections, codes and
 * questions, and provides static helpers that match patient record items against that tree.
 * LoadFull downloads the definition XML through DownloadManager and passes the text to
 * LoadFromXml, which fills the public fields and nested settings objects from fixed element paths.
 * The index-level fields (RawType, Description, client support, report kind) are read from the XML
 * only while RawType is still empty. Tags are parsed before dictionaries because each dictionary
 * is linked to a tag by name. CheckCode, CheckDate and CheckDataType each test one record item
 * against a Code, the ranges of the enclosing section and subsection, and a DataType flag set.
 * GenerateReport and GetRedactedCodes summarise the loaded codes as plain text.
 */
using App.Reports;
using App.Utility;
using App.WebService;
using ExtractCore.Patient;
using ExtractCore.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;

namespace App.WebService
{
    /// <summary>
    /// Every field is public and assigned directly. After LoadFromXml runs, a missing element gives
    /// the default passed to the GetSafe helper, not the field initialiser. For example,
    /// IncludeUncodedItems starts as true but becomes false when its element is absent.
    /// EnablePrepayment is the exception: it passes its own current value as the default.
    /// </summary>
    public class ReportDefinition
    {
        /// <summary>
        /// IsSupportedFormatVersion compares the major and minor parts separately against these two
        /// constants.
        /// </summary>
        public const int KSupportedFormatVersionMajor = 1;
        public const int KSupportedFormatVersionMinor = 0;

        /// <summary>
        /// A tag whose size is at or below KMinFontSize is reset to KDefaultFontSize. A size of
        /// exactly 4 becomes 12, while 4.5 is kept.
        /// </summary>
        public const float KMinFontSize = 4;
        public const float KDefaultFontSize = 12;

        /// <summary>
        /// DefinitionXmlUrl is the primary location LoadFull downloads from. DefinitionXmlAltUrl is
        /// passed to DownloadManager.GetFile as its alternative URL argument.
        /// </summary>
        public string DefinitionXmlUrl;
        public string DefinitionXmlAltUrl;

        public string Logo;

        public List<Section> Sections = new List<Section>();

        /// <summary>
        /// LoadFromXml sets SupportedClientVersions and IsSupported only when NotLoadedFromIndex is
        /// true. Otherwise they keep whatever values were assigned before loading.
        /// </summary>
        public string SupportedClientVersions;
        public bool IsSupported;

        public bool IsManualReport;
        public bool IsPolReport;
        public bool IsEgprReport;

        /// <summary>
        /// Set to true when the definition contains an InteractiveData element. LoadFromXml never
        /// sets it back to false.
        /// </summary>
        public bool IsInteractive;

        public bool IsPremium;

        /// <summary>
        /// An empty RawType is the signal NotLoadedFromIndex uses, so assigning it before
        /// LoadFromXml stops the XML from overwriting the index-level fields.
        /// </summary>
        public string RawType;
        public string Description;

        public bool IncludeAttachments = true;

        public string AttachmentInstructions;

        public string SupportLink;
        public string Version;
        public string FormatVersion;
        /// <summary>
        /// HasTriggers becomes true once any section carries a Trigger/Type element.
        /// AppliedTriggers is not filled anywhere in this class.
        /// </summary>
        public bool HasTriggers = false;
        public List<Trigger> AppliedTriggers = new List<Trigger>();

        public bool IncludeUncodedItems = true;
        /// <summary>
        /// Initial manual redaction settings. LoadFromXml replaces both, reading the length with no
        /// explicit default.
        /// </summary>
        public string ManualRedactionCharacter = "*";
        public int ManualRedactionLength = 5;

        public bool ExcludeFromDialog = false;

        public string XsltUrl;
        public string PreviewXsltUrl;
        public string XsltAltUrl;

        public int BuiltinDictionaryOverrideLength = 0;
        
        public int AttachmentImportRange = 0;
        public int ExcludeAttachmentsLandG = 0;
        public bool IncludeRelationships = false;
        public int AttachmentImportCutoff = 0;
        public bool ExcludeFullyRedacted = false;

        public bool UseHtmlRedactions = false;
        public bool UsePatientNameSearch = true;

        public bool UseNameListSearch = true;

        /// <summary>
        /// Set to true by LoadFromXml when the definition holds at least one Dictionary element.
        /// </summary>
        public bool RedactionsOverridden;
        public bool SplitMultipageAttachments = false;
        public int MaxPayloadOverride = 0;

        public int InformationDialogWidth = 0;
        public int InformationDialogHeight = 0;
        
        public bool AttachmentsHighlightRedactionsOverride = false;
        /// <summary>
        /// LoadFromXml replaces this initial 1024 with the result of GetSafeInt called without a
        /// default.
        /// </summary>
        public int AttachmentsMaxResizeWidthOverride = 1024;
        public bool AttachmentsAllowColourDepth = false;
        public bool IncludeTickedAttachments = false;
        public bool HideManuallyGeneratedReportQuestionsOverride = false;
        public bool CollapseSectionsOverride = false;

        /// <summary>
        /// Cleared and rebuilt on every LoadFromXml call. Each entry may point at one of CustomTags
        /// through RealTag.
        /// </summary>
        public List<RedactionDictionary> Dictionaries = new List<RedactionDictionary>();
        public List<Tag> CustomTags = new List<Tag>();

        public List<RejectionReason> RejectionReasons = new List<RejectionReason>();
        public string RejectionIcon;
        public string RejectionBanner;

        public string FilterType = string.Empty;

        public int MaximumPaymentFee = 0;
        public bool DisablePayment = false;

        public bool UseLegacyAcceptSend = false;
        public bool IsFixedFee = false;
        public bool EnablePrepayment = true;

        public string ListType = string.Empty;

        /// <summary>
        /// These three objects are filled in place by LoadFromXml. The exception is
        /// InteractiveData.MainTemplate, which is replaced when a MainTemplate element exists.
        /// </summary>
        public InteractiveReportData InteractiveData = new InteractiveReportData();
        public CreateReportUiData UiData = new CreateReportUiData();
        public FilterSettings FilterSettings = new FilterSettings();

        public string PrepaymentApprovedTitle = "";
        public string PrepaymentApprovedText = "";

        public string InformationDialogTitle = "";
        public string InformationDialogContent = "";
        public string FixedFeeText = "";

        public RenderingSettings RenderSettings = new RenderingSettings();

        public string ConsentWritebackRead2 = "";
        public string ConsentWritebackTerm = "";
        public string ConsentWritebackSnomed = "";

        public string AcceptSendWritebackRead2 = "";
        public string AcceptSendWritebackTerm = "";
        public string AcceptSendWritebackSnomed = "";

        public string CompleteWritebackRead2 = "";
        public string CompleteWritebackTerm = "";
        public string CompleteWritebackSnomed = "";

        public string AttachmentWritebackRead2 = "";
        public string AttachmentWritebackTerm = "";
        public string AttachmentWritebackSnomed = "";

        public string DefaultMailExportAddress = string.Empty;
        public bool AllowMailExport = true;
        public bool AllowComplianceExport = true;
        public bool AllowMedIssuesExportOption = false;

        public string FormDataUrl = "";

        /// <summary>
        /// Has no storage of its own; it mirrors UseHtmlRedactions, which LoadFromXml reads from
        /// Overrides/Redactions/UseHtml.
        /// </summary>
        public bool IsScreeningReport
        {
            get { return UseHtmlRedactions; }
        }

        /// <summary>
        /// Replaces each literal backslash-n pair in RawType with a space, so "A\nB" written with a
        /// real backslash becomes "A B". Returns an empty string when RawType is null or empty.
        /// </summary>
        public string Type
        {
            get
            {
                if (!string.IsNullOrEmpty(RawType))
                {
                    return RawType.Replace("\\n", " ");
                }

                return "";
            }
        }
        
        /// <summary>
        /// TrimEnd drops the joining space when the definition is supported. So Type "X" gives "X"
        /// when supported and "X NOT SUPPORTED" when not.
        /// </summary>
        public override string ToString()
        {
            var notSupported = IsSupported ? string.Empty : "NOT SUPPORTED";
            return (Type + " " + notSupported).TrimEnd();
        }

        /// <summary>
        /// Returns true when sections were parsed, when any subsection holds questions, or when an
        /// interactive HTML URL was read. Each of these is set only by LoadFromXml.
        /// </summary>
        public bool IsFullyLoaded()
        {
            return Sections.Count > 0 || GetAllQuestions().Any() || !string.IsNullOrEmpty(InteractiveData.HtmlUrl);
        }

        /// <summary>
        /// On a failed download, it shows a status dialog wrapping the download status and returns
        /// false without changing any field. On success it parses the text; an exception from
        /// XmlDocument.LoadXml on malformed XML is not caught here.
        /// </summary>
        public bool LoadFull()
        {
            string returnText;
            var s = DownloadManager.GetFile(DefinitionXmlUrl, out returnText, DownloadManager.FileType.Other, DefinitionXmlAltUrl);

            if (!s.IsSuccess())
            {
                StatusDlg.Display(new StatusApp(Status.Results.Error, StatusApp.Codes.Definition_Failure_UnableToDownload).Wrap(s));
                return false;
            }

            LoadFromXml(returnText);
            return true;
        }
        
        /// <summary>
        /// True until RawType holds text. It is checked inside LoadFromXml to decide whether the
        /// index-level fields come from the XML.
        /// </summary>
        public bool NotLoadedFromIndex()
        {
            return string.IsNullOrEmpty(RawType);
        }

        /// <summary>
        /// Reads the optional CustomReport/Rejection element. Each Reason child becomes one
        /// RejectionReason, appended in document order. A missing Code defaults to 6, and a missing
        /// Term defaults to "Other".
        /// </summary>
        private void LoadCustomRejections(XmlDocument aDoc)
        {
            RejectionIcon = aDoc.GetSafeText("/CustomReport/Rejection/Icon");
            RejectionBanner = aDoc.GetSafeText("/CustomReport/Rejection/Banner");

            var nodes = aDoc.SelectNodes("/CustomReport/Rejection/Reason");
            foreach (XmlNode reasonNode in nodes)
            {
                var reason = new RejectionReason();

                reason.Code = reasonNode.GetSafeInt("Code", 6);
                reason.Term = reasonNode.GetSafeText("Term", "Other");
                reason.DisplayTerm = reasonNode.GetSafeText("DisplayTerm", "");
                reason.DisplayDetails = reasonNode.GetSafeText("DisplayDetails", "");
                reason.ExtraDisplayDetails = reasonNode.GetSafeText("ExtraDisplayDetails", "");
                reason.AllowFreeText = reasonNode.GetSafeBool("AllowFreeText", false);
                reason.AllowEmptyText = reasonNode.GetSafeBool("AllowEmptyText", true);
                reason.SendPaymentDetails = reasonNode.GetSafeBool("SendPaymentDetails", false);

                // The type is matched case-insensitively through ToLowerInvariant. Missing or
                // unrecognised values fall back to Text, the same as an explicit "text".
                var type = reasonNode.GetSafeText("Type", "").ToLowerInvariant();
                switch (type)
                {
                    case "text":
                        reason.Type = RejectionReason.ControlType.Text;
                        break;
                    case "information":
                        reason.Type = RejectionReason.ControlType.Information;
                        break;
                    case "informationnoreject":
                        reason.Type = RejectionReason.ControlType.InformationNoReject;
                        break;
                    case "radio":
                        reason.Type = RejectionReason.ControlType.Radio;
                        break;
                    default:
                        reason.Type = RejectionReason.ControlType.Text;
                        break;
                }

                // The inner text of each Option child is added unchanged and in document order,
                // whatever control type was chosen.
                foreach (XmlNode optNode in reasonNode.SelectNodes("Option"))
                {
                    reason.Options.Add(optNode.InnerText);
                }

                RejectionReasons.Add(reason);
            }
        }

        /// <summary>
        /// Builds one render template from a MainTemplate or ExtraTemplate node and returns null
        /// for a null node. RenderType is set only for "pdf" or "xsl", matched case-insensitively.
        /// Any other value leaves the template's default render type in place.
        /// </summary>
        private static InteractiveReportRenderTemplate LoadFromXml(XmlNode node)
        {
            if (node == null)
            {
                return null;
            }

            int index = 0;
            var template = new InteractiveReportRenderTemplate();

            // The index attribute is applied only when it is present and parses as an integer. For
            // example, index="2" gives Index 2, while index="a" leaves the default.
            if (node.Attributes["index"] != null && Int32.TryParse(node.Attributes["index"].Value.ToString(), out index))
            {
                template.Index = index;
            }

            template.Url = node.GetSafeText("Url");
            if (node.GetSafeText("RenderType").Equals("pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                template.RenderType = InteractiveReportRenderType.Pdf;
            }
            else if (node.GetSafeText("RenderType").Equals("xsl", StringComparison.CurrentCultureIgnoreCase))
            {
                template.RenderType = InteractiveReportRenderType.Xsl;
            }

            return template;
        }
            
        /// <summary>
        /// Parses the whole definition and fills this object. Settings come first, then rejection
        /// reasons, then tags. Tags must come before dictionaries, which look up CustomTags by
        /// name. Interactive data, dictionaries and sections follow. XmlDocument.LoadXml throws on
        /// malformed XML, before any field has been changed.
        /// </summary>
        public void LoadFromXml(string aXml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(aXml);

            if (NotLoadedFromIndex())
            {
                RawType = doc.GetSafeText("/CustomReport/Type");
                Description = doc.GetSafeText("/CustomReport/Description");

                SupportedClientVersions = doc.GetSafeText("SupportedClientVersions");
                // The product version is parsed with System.Version and written back as text,
                // which normalises it: "1.02.3" becomes "1.2.3". Version.Parse throws if
                // ProductVersion is not a valid version string.
                IsSupported = DefinitionManager.IsSupported(SupportedClientVersions, System.Version.Parse(Application.ProductVersion).ToString());
                IsManualReport = false;

                IsPolReport = doc.GetSafeBool("/CustomReport/IsPolReport", false);
            }

            AttachmentInstructions = doc.GetSafeText("/CustomReport/AttachmentDownloadCompleteText");
            SupportLink = doc.GetSafeText("/CustomReport/SupportLink");
            Version = doc.GetSafeText("/CustomReport/Version");
            FormatVersion = doc.GetSafeText("/CustomReport/FormatVersion");

            IncludeAttachments = doc.GetSafeBool("/CustomReport/IncludeAttachments", true);

            AttachmentImportRange = doc.GetSafeInt("/CustomReport/AttachmentImportRange", 0);
            // When no XsltUrl element exists, the predefined SarFull stylesheet URL from
            // DownloadManager is used.
            XsltUrl = doc.GetSafeText("/CustomReport/XsltUrl", DownloadManager.GetPredefinedUrl(DownloadManager.XsltType.SarFull));
            XsltAltUrl = doc.GetSafeText("/CustomReport/XsltAltUrl", "");
            PreviewXsltUrl = doc.GetSafeText("/CustomReport/PreviewXsltUrl", "");
            CollapseSectionsOverride = doc.GetSafeBool("/CustomReport/CollapseSections", false);

            // The default here is false, which replaces the field's initial true whenever the
            // element is absent.
            IncludeUncodedItems = doc.GetSafeBool("/CustomReport/IncludeUncodedItems", false);
            SplitMultipageAttachments = doc.GetSafeBool("/CustomReport/SplitMultipageAttachments", false);
            ExcludeAttachmentsLandG = doc.GetSafeInt("/CustomReport/ExcludeAttachmentsLandG", 0);
            IncludeRelationships = doc.GetSafeBool("/CustomReport/IncludeRelationships", false);

            AttachmentImportCutoff = doc.GetSafeInt("/CustomReport/AttachmentImportCutoff", 0);

            MaximumPaymentFee = doc.GetSafeInt("/CustomReport/MaximumPaymentFee", 0);
            DisablePayment = doc.GetSafeBool("/CustomReport/DisablePayment", false);

            UseLegacyAcceptSend = doc.GetSafeBool("/CustomReport/UseLegacyAcceptSend", false);
            IsFixedFee = doc.GetSafeBool("/CustomReport/IsFixedFee", false);
            FixedFeeText = doc.GetSafeText("/CustomReport/FixedFeeText", "");

            ExcludeFromDialog = doc.GetSafeBool("/CustomReport/ExcludeFromDialog", false);

            FormDataUrl = doc.GetSafeText("/CustomReport/FormDataUrl", "");
            AcceptSendWritebackRead2 = doc.GetSafeText("/CustomReport/Writeback/AcceptSendRead2", "");
            AcceptSendWritebackTerm = doc.GetSafeText("/CustomReport/Writeback/AcceptSendTerm", "");
            AcceptSendWritebackSnomed = doc.GetSafeText("/CustomReport/Writeback/AcceptSendSnomed", "");

            ConsentWritebackRead2 = doc.GetSafeText("/CustomReport/Writeback/ConsentRead2", "");
            ConsentWritebackTerm = doc.GetSafeText("/CustomReport/Writeback/ConsentTerm", "");
            ConsentWritebackSnomed = doc.GetSafeText("/CustomReport/Writeback/ConsentSnomed", "");

            CompleteWritebackRead2 = doc.GetSafeText("/CustomReport/Writeback/CompleteRead2", "");
            CompleteWritebackTerm = doc.GetSafeText("/CustomReport/Writeback/CompleteTerm", "");
            CompleteWritebackSnomed = doc.GetSafeText("/CustomReport/Writeback/CompleteSnomed", "");

            AttachmentWritebackRead2 = doc.GetSafeText("/CustomReport/Writeback/AttachmentRead2", "");
            AttachmentWritebackSnomed = doc.GetSafeText("/CustomReport/Writeback/AttachmentSnomed", "");
            AttachmentWritebackTerm = doc.GetSafeText("/CustomReport/Writeback/AttachmentTerm", "");

            FilterSettings.Enabled = doc.GetSafeBool("/CustomReport/FilterSettings/Enable", false);
            FilterSettings.DialogTitle = doc.GetSafeText("/CustomReport/FilterSettings/Title", "");
            FilterSettings.DialogDesc = doc.GetSafeText("/CustomReport/FilterSettings/Description", "");
            FilterSettings.DialogTypes = doc.GetSafeText("/CustomReport/FilterSettings/Types", "");
            FilterSettings.ButtonText = doc.GetSafeText("/CustomReport/FilterSettings/ButtonText", "");

            UiData.ImageResourceName = doc.GetSafeText("/CustomReport/Ui/ImageResourceName", "");
            UiData.EnableRedactionOptions = doc.GetSafeBool("/CustomReport/Ui/EnableRedactionOptions", true);
            UiData.DialogContent = doc.GetSafeText("/CustomReport/Ui/DialogContent", "");
            UiData.DialogTitle = doc.GetSafeText("/CustomReport/Ui/DialogTitle", "");
            UiData.ConsentTitle = doc.GetSafeText("/CustomReport/Ui/ConsentTitle", "");
            UiData.DisplayImportAttachments = doc.GetSafeBool("/CustomReport/Ui/DisplayImportAttachments", true);
            UiData.ImportAttachmentsDefault = doc.GetSafeBool("/CustomReport/Ui/ShouldImportAttachments", true);
            UiData.EnablePatientReview = doc.GetSafeBool("/CustomReport/Ui/EnablePatientReview", true);
            UiData.NotificationText = doc.GetSafeText("/CustomReport/Ui/NotificationText", "");
            UiData.NotificationTextExpiry = doc.GetSafeText("/CustomReport/Ui/NotificationTextExpiry", "");
            UiData.EnableFeeNegotiation = doc.GetSafeBool("/CustomReport/Ui/EnableFeeNegotiation", true);

            UiData.EnableWriteback = doc.GetSafeBool("/CustomReport/Ui/Writeback/Enable", false);
            UiData.WritebackCodeRead2 = doc.GetSafeText("/CustomReport/Ui/Writeback/Read2", "");
            UiData.WritebackCodeSnomed = doc.GetSafeText("/CustomReport/Ui/Writeback/Snomed", "");
            UiData.WritebackTerm = doc.GetSafeText("/CustomReport/Ui/Writeback/Term", "");
            UiData.WritebackPrefix = doc.GetSafeText("/CustomReport/Ui/Writeback/Prefix", "");
            UiData.WritebackFreetextLabel = doc.GetSafeText("/CustomReport/Ui/Writeback/FreetextLabel", "Freetext:");

            // Writeback is switched off when Read2, Snomed and Term are all empty, even if Enable
            // was true. For example, a definition that sets only a Prefix ends with
            // EnableWriteback false and a log line.
            if (String.IsNullOrEmpty(UiData.WritebackCodeRead2) && String.IsNullOrEmpty(UiData.WritebackCodeSnomed) && String.IsNullOrEmpty(UiData.WritebackTerm))
            {
                UiData.EnableWriteback = false;
                RLog.Log("Disabling writeback option for definition due to missing codes/term");
            }

            ExcludeFullyRedacted = doc.GetSafeBool("/CustomReport/ExcludeFullyRedacted", false);

            // Rejection reasons are appended to RejectionReasons rather than replacing it.
            LoadCustomRejections(doc);

            // The "//Tag" path matches Tag elements at any depth in the document. Opacity defaults
            // to 1.0, the font to Arial and the weight to "Normal".
            var tagNodes = doc.SelectNodes("//Tag");
            foreach (XmlNode tagNode in tagNodes)
            {
                var tagObj = new Tag();

                tagObj.Name = tagNode.GetSafeText("Name");
                tagObj.ForeColour = tagNode.GetSafeHexColour("ForeColour");
                tagObj.ForeOpacity = tagNode.GetSafeFloat("ForeOpacity", 1.0f);
                tagObj.BackColour = tagNode.GetSafeHexColour("BackColour");
                // A missing size gives 12. A size of 3 also becomes 12 through the check that
                // follows.
                tagObj.Size = tagNode.GetSafeFloat("Size", KDefaultFontSize);
                if (tagObj.Size <= KMinFontSize)
                    tagObj.Size = KDefaultFontSize;
                tagObj.Weight = tagNode.GetSafeText("Weight", "Normal");
                tagObj.Font = tagNode.GetSafeText("Font", "Arial");

                CustomTags.Add(tagObj);
            }

            AllowMailExport = doc.GetSafeBool("/CustomReport/AllowMailExport", true);
            // Passing EnablePrepayment as its own default means a missing element keeps the
            // field's current value: true initially, or whatever was assigned earlier.
            EnablePrepayment = doc.GetSafeBool("/CustomReport/EnablePrepayment", EnablePrepayment);
            DefaultMailExportAddress = doc.GetSafeText("/CustomReport/DefaultMailExportAddress", "");
            AllowComplianceExport = doc.GetSafeBool("/CustomReport/AllowComplianceExport", true);
            AllowMedIssuesExportOption = doc.GetSafeBool("/CustomReport/AllowMedIssuesExportOption", false);
            // GetSafeInt is called here without an explicit default, so the helper's own default
            // applies when the element is missing.
            MaxPayloadOverride = doc.GetSafeInt("/CustomReport/Overrides/MaxPayload");

            PrepaymentApprovedText = doc.GetSafeText("/CustomReport/Overrides/PrepaymentApprovedText");
            PrepaymentApprovedTitle = doc.GetSafeText("/CustomReport/Overrides/PrepaymentApprovedTitle");

            InformationDialogTitle = doc.GetSafeText("/CustomReport/InformationDialog/Title", "");
            InformationDialogContent = doc.GetSafeText("/CustomReport/InformationDialog/Content", "");
            // A value ending in ".html" is treated as a resource name and replaced by the text
            // ResourceManager returns for it. The EndsWith test is case-sensitive, so ".HTML" is
            // used as literal content.
            if (InformationDialogContent.EndsWith(".html"))
            {
                InformationDialogContent = ResourceManager.GetResourceString(InformationDialogContent);
            }

            InformationDialogWidth = doc.GetSafeInt("/CustomReport/InformationDialog/Width", 0);
            InformationDialogHeight = doc.GetSafeInt("/CustomReport/InformationDialog/Height", 0);

            HideManuallyGeneratedReportQuestionsOverride = doc.GetSafeBool("/CustomReport/Overrides/ManuallyGeneratedQuestions/Disabled");

            AttachmentsHighlightRedactionsOverride = doc.GetSafeBool("/CustomReport/Overrides/Attachments/HighlightRedactions");
            AttachmentsMaxResizeWidthOverride = doc.GetSafeInt("/CustomReport/Overrides/Attachments/MaxResizeWidth");
            AttachmentsAllowColourDepth = doc.GetSafeBool("/CustomReport/Overrides/Attachments/AllowColourDepth");

            UseHtmlRedactions = doc.GetSafeBool("/CustomReport/Overrides/Redactions/UseHtml");
            UsePatientNameSearch = doc.GetSafeBool("/CustomReport/Overrides/Redactions/PatientNameSearch", true);
            UseNameListSearch = doc.GetSafeBool("/CustomReport/Overrides/Redactions/UseNameListSearch", true);
            BuiltinDictionaryOverrideLength = doc.GetSafeInt("/CustomReport/Overrides/Redactions/BuiltinDictionaryOverrideLength");
            ManualRedactionCharacter = doc.GetSafeText("/CustomReport/Overrides/Redactions/ManualRedaction/RedactionCharacter", "*");
            ManualRedactionLength = doc.GetSafeInt("/CustomReport/Overrides/Redactions/ManualRedaction/Length");

            IncludeTickedAttachments = doc.GetSafeBool("/CustomReport/Overrides/Redactions/IncludeTickedAttachments");

            RenderSettings.UseSplitRendering = doc.GetSafeBool("/CustomReport/RenderSettings/SplitRendering", true);
            RenderSettings.UseSplitRendering = false;

            // These URLs and the header text are stored as read, even when empty.
            RenderSettings.PrimaryXsltUrl = doc.GetSafeText("/CustomReport/RenderSettings/PrimaryXsltUrl");
            RenderSettings.AttachmentXsltUrl = doc.GetSafeText("/CustomReport/RenderSettings/AttachmentXsltUrl");
            RenderSettings.PdfHeaderText = doc.GetSafeText("/CustomReport/RenderSettings/PdfHeaderText");

            if (RenderSettings.UseSplitRendering)
            {
                if (string.IsNullOrEmpty(RenderSettings.PrimaryXsltUrl) || string.IsNullOrEmpty(RenderSettings.AttachmentXsltUrl))
                {
                    RLog.Log("Unset split rendering, missing primary or secondary XSLT");
                    RenderSettings.UseSplitRendering = false;
                }
            }

            // UseXsltForNoAttachments is turned back off when it is requested but
            // NoAttachmentXsltUrl is empty, so it is never true without a URL.
            RenderSettings.UseXsltForNoAttachments = doc.GetSafeBool("/CustomReport/RenderSettings/UseXsltForNoAttachments", false);
            RenderSettings.NoAttachmentXsltUrl = doc.GetSafeText("/CustomReport/RenderSettings/NoAttachmentXsltUrl");
            if(RenderSettings.UseXsltForNoAttachments && string.IsNullOrEmpty(RenderSettings.NoAttachmentXsltUrl))
            {
                RenderSettings.UseXsltForNoAttachments = false;
            }
            
            // ".//InteractiveData" searches the whole document, and only the first match is used.
            var interactiveNode = doc.SelectSingleNode(".//InteractiveData");
            if (interactiveNode != null)
            {
                IsInteractive = true;
                InteractiveData.HtmlUrl = interactiveNode.GetSafeText("ReportHtml");
                // ReportPdf is the older way to give the main template. The render type is set to
                // Pdf only when that URL ends in ".pdf", compared case-insensitively through
                // ToLower.
                InteractiveData.MainTemplate.Url = interactiveNode.GetSafeText("ReportPdf");

                if (!string.IsNullOrEmpty(InteractiveData.MainTemplate.Url) && InteractiveData.MainTemplate.Url.ToLower().EndsWith(".pdf"))
                {
                    RLog.Log("Warning: Deprecated ReportPdf tag used, please upgrade report definition to use MainTemplate");
                    InteractiveData.MainTemplate.RenderType = InteractiveReportRenderType.Pdf;
                }

                // A MainTemplate element replaces the whole template object, discarding any URL
                // and render type taken from ReportPdf. Only a warning is logged when both are
                // present.
                var mainTemplateNode = interactiveNode.SelectSingleNode("MainTemplate");
                if (mainTemplateNode != null)
                {
                    if (!string.IsNullOrEmpty(InteractiveData.MainTemplate.Url))
                    {
                        RLog.Log("Warning: URL already populated but encountered MainTemplate element - is ReportPdf still present?");
                    }
                    // LoadFromXml leaves the index at its default when a MainTemplate or
                    // ExtraTemplate element has no index attribute.
                    InteractiveData.MainTemplate = LoadFromXml(mainTemplateNode);
                }

                InteractiveData.AttachmentTemplateUrl = interactiveNode.GetSafeText("AttachmentTemplate");
                InteractiveData.OpenReportAfterSave = interactiveNode.GetSafeBool("OpenReportAfterSave", false);

                // An extra template is kept only when it has a non-empty URL and a render type
                // other than Unknown. Nodes with any other RenderType text are dropped.
                var extraTemplateNodes = interactiveNode.SelectNodes("ExtraTemplate");
                foreach (XmlNode templateNode in extraTemplateNodes)
                {
                    var template = LoadFromXml(templateNode);
                    if (template != null && !string.IsNullOrEmpty(template.Url) && template.RenderType != InteractiveReportRenderType.Unknown)
                    {
                        InteractiveData.ExtraTemplates.Add(template);
                    }
                }

                // The templates are sorted by Index. OrderBy is a stable sort, so templates with
                // equal indices keep their document order.
                InteractiveData.ExtraTemplates = InteractiveData.ExtraTemplates.OrderBy(t => t.Index).ToList();

                var catsNode = interactiveNode.SelectSingleNode("DefaultRedactionCategories");
                if (catsNode != null)
                {
                    // ".//Category" searches only under catsNode, so Category elements elsewhere
                    // in the definition are not read. Unrecognised names are skipped.
                    foreach (XmlNode catNode in catsNode.SelectNodes(".//Category"))
                    {
                        // Category names are matched case-insensitively. For example, "ThirdParty"
                        // and "thirdparty" both add ThirdParty.
                        switch (catNode.InnerText.ToLowerInvariant())
                        {
                            case "names":
                                InteractiveData.DefaultRedactionCategories.Add(RedactionDictionaryCategory.Names);
                                break;
                            case "practicedictionary":
                                InteractiveData.DefaultRedactionCategories.Add(RedactionDictionaryCategory.PracticeDictionary);
                                break;
                            case "sensitive":
                                InteractiveData.DefaultRedactionCategories.Add(RedactionDictionaryCategory.Sensitive);
                                break;
                            case "thirdparty":
                                InteractiveData.DefaultRedactionCategories.Add(RedactionDictionaryCategory.ThirdParty);
                                break;
                        }
                    }
                }
            }
            
            // "//Dictionary" finds Dictionary elements anywhere in the document. The list is
            // cleared first, so the result reflects only this XML.
            var dictNodes = doc.SelectNodes("//Dictionary");
            Dictionaries.Clear();
            foreach(XmlNode dictNode in dictNodes)
            {
                var fileName = dictNode.GetSafeText("FileName");

                // The display name comes from the file name with ".xml" and ".txt" removed and
                // underscores turned into spaces. For example, "my_dict.txt" becomes "my dict".
                // Three fixed names are then given friendlier labels; "3rdPartyCodes.xml" becomes
                // "Sensitive codes".
                var name = fileName.Replace(".xml", "").Replace(".txt", "").Replace("_", " ");
                if (name == "3rdPartyCodes")
                {
                    name = "Sensitive codes";
                }
                else if (name == "exclusions")
                {
                    name = "Excluded codes";
                }
                else if (name == "relationships")
                {
                    name = "Third party references";
                }

                // A FriendlyName element, when present, overrides the name derived from the file
                // name.
                var friendlyName = dictNode.GetSafeText("FriendlyName", name);
                var tagName = dictNode.GetSafeText("TagName");

                var dictType = RedactionDictionary.TypeFromString(dictNode.GetSafeText("DictionaryType"));
                var dictCat = RedactionDictionary.CategoryFromString(dictNode.GetSafeText("Category"));

                var redactionCharacter = dictNode.GetSafeText("RedactionCharacter");
                var redactionLength = dictNode.GetSafeInt("RedactionLength");

                var newDict = new RedactionDictionary(fileName, fileName, friendlyName, dictType, dictCat, tagName, redactionCharacter, redactionLength);
                newDict.TagOn = tagName;
                // Every dictionary uses the same closing marker, while the opening marker is the
                // dictionary's own TagName.
                newDict.TagOff = "iREDACT_OFF";
                newDict.AltUrl = dictNode.GetSafeText("AltUrl");
                newDict.Hidden = dictNode.GetSafeBool("Hidden", false);

                // Links the first custom tag whose name equals TagName exactly, which is
                // case-sensitive. When nothing matches, RealTag is left unset.
                foreach (var tag in CustomTags)
                {
                    if (tag.Name == tagName)
                    {
                        newDict.RealTag = tag;
                        break;
                    }
                }
                
                Dictionaries.Add(newDict);
            }
            RedactionsOverridden = dictNodes.Count > 0;

            // "//Section" matches Section elements at any depth. Sections are appended in document
            // order.
            var sectionNodes = doc.SelectNodes("//Section");
            foreach (XmlNode sectionNode in sectionNodes)
            {
                var sectionObj = new Section();

                sectionObj.Name = sectionNode.GetSafeText("Name");
                // Range and MinAge are month counts, as CheckDate shows. 0 inherits from the
                // enclosing level and -1 removes the limit at subsection or code level.
                sectionObj.Range = sectionNode.GetSafeInt("Range");
                sectionObj.MinAge = sectionNode.GetSafeInt("MinAge");
                sectionObj.CodeOnly = sectionNode.GetSafeBool("CodeOnly");
                sectionObj.OnlyNonExported = sectionNode.GetSafeBool("OnlyNonExported");
                sectionObj.UID = sectionNode.GetSafeAttributeText("UID");
                sectionObj.Type = DataTypeFromString(sectionNode.GetSafeText("Type"));

                // An Unknown section type is stored as NotSet, so later checks treat it as "any
                // type".
                if (sectionObj.Type == DataType.Unknown)
                {
                    sectionObj.Type = DataType.NotSet;
                }

                // The trigger type is upper-cased before it is converted. Only a TwoWay trigger
                // reads forward and backward ranges and its own data type; a missing DataType
                // element gives NotSet.
                string triggerType = sectionNode.GetSafeText("Trigger/Type").ToUpperInvariant();
                if (!string.IsNullOrEmpty(triggerType))
                {
                    TriggerDefinition trigger = new TriggerDefinition();
                    trigger.Type = Extensions.FromString(trigger.Type, triggerType);

                    if (trigger.Type == TriggerType.TwoWay)
                    {
                        trigger.ForwardRange = sectionNode.GetSafeInt("Trigger/ForwardRange");
                        trigger.BackwardRange = sectionNode.GetSafeInt("Trigger/BackwardRange");

                        string typeText = sectionNode.GetSafeText("Trigger/DataType");
                        if (string.IsNullOrEmpty(typeText))
                        {
                            trigger.DataType = DataType.NotSet;
                        }
                        else
                        {
                            trigger.DataType = DataTypeFromString(typeText);
                        }
                    }

                    sectionObj.TriggerDefinition = trigger;
                    HasTriggers = true;
                }

                // Only Subsection elements that are direct children of this section are read.
                var subsectionNodes = sectionNode.SelectNodes("Subsection");
                foreach (XmlNode subsectionNode in subsectionNodes)
                {
                    var subsectionObj = new Subsection();

                    subsectionObj.Description = subsectionNode.GetSafeText("Description");
                    subsectionObj.Range = subsectionNode.GetSafeInt("Range");
                    subsectionObj.MinAge = subsectionNode.GetSafeInt("MinAge");
                    subsectionObj.UID = subsectionNode.GetSafeAttributeText("UID");
                    subsectionObj.Type = DataTypeFromString(ExtractCore.Utility.Xml.GetValue(sectionNode, "Type"));

                    var codeNodes = subsectionNode.SelectNodes("Code");
                    foreach (XmlNode codeNode in codeNodes)
                    {
                        var codeObj = new Code();

                        // A code lacking a READ2 element falls back to its CTV3 element. Either
                        // value is stored in the READ2 field that CheckCodePair compares against.
                        codeObj.READ2 = codeNode.GetSafeText("READ2");
                        if (string.IsNullOrEmpty(codeObj.READ2))
                        {
                            codeObj.READ2 = codeNode.GetSafeText("CTV3");
                        }
                        codeObj.SNOMED = codeNode.GetSafeText("SNOMED");
                        codeObj.Range = codeNode.GetSafeInt("Range");

                        subsectionObj.Codes.Add(codeObj);
                    }

                    var searchNodes = subsectionNode.SelectNodes("SearchCriteria");
                    foreach (XmlNode searchNode in searchNodes)
                    {
                        var criteriaObj = new SearchCriteria();
                        criteriaObj.Value = searchNode.GetSafeText("Value");
                        criteriaObj.IsRegex = searchNode.GetSafeBool("Regex");

                        // Only regex criteria with a non-empty value are compiled. An invalid
                        // pattern makes the Regex constructor throw ArgumentException, which is
                        // logged, and CompiledValue stays unset.
                        if (criteriaObj.IsRegex && !string.IsNullOrEmpty(criteriaObj.Value))
                        {
                            try
                            {
                                criteriaObj.CompiledValue = new Regex(criteriaObj.Value);
                            }
                            catch (ArgumentException)
                            {
                                RLog.Log("Warning: SearchCriteria regex failed to compile");
                            }
                        }

                    }

                    // Each question also adds a Code carrying the question's code in both READ2
                    // and SNOMED. This lets CheckCode match it under either scheme, and
                    // IsOnlyQuestions counts on these added codes.
                    var questionNodes = subsectionNode.SelectNodes("Question");
                    subsectionObj.Questions = QuestionsFromNode(questionNodes);
                    foreach (var q in subsectionObj.Questions)
                    {
                        var fakeCode = new Code();
                        fakeCode.READ2 = q.Code;
                        fakeCode.SNOMED = q.Code;
                        subsectionObj.Codes.Add(fakeCode);
                    }

                    sectionObj.Subsections.Add(subsectionObj);
                }

                Sections.Add(sectionObj);
            }
        }

        /// <summary>
        /// Needs a FormatVersion with at least two dot-separated integer parts, and each part must
        /// be at or below its constant. So "1.0" is accepted, while "1.1", "1" and "x.0" are
        /// rejected. A null definition returns false.
        /// </summary>
        public static bool IsSupportedFormatVersion(ReportDefinition aDefinition)
        {
            if (aDefinition != null)
            {
                int majorVersion, minorVersion;
                var versions = aDefinition.FormatVersion.Split('.');
                if (versions.Length >= 2)
                {
                    if (!Int32.TryParse(versions[0], out majorVersion))
                    {
                        return false;
                    }
                    if (!Int32.TryParse(versions[1], out minorVersion))
                    {
                        return false;
                    }
                    if (majorVersion <= KSupportedFormatVersionMajor)
                    {
                        if (minorVersion <= KSupportedFormatVersionMinor)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Chooses the comparison by scheme. READ2, CTV3 or an empty scheme compare against the
        /// code's READ2 value. SNOMED compares against its SNOMED value. Any other scheme returns
        /// false. All comparisons use ordinal, case-sensitive string equality.
        /// </summary>
        private static bool CheckCodePair(string aCode, string aScheme, Code aReportCode)
        {
            if (aScheme == "READ2" || aScheme == "CTV3" || string.IsNullOrEmpty(aScheme))
            {
                bool isRegex = false;
                string regexSubstring = string.Empty;

                //Check for legacy style READ2 regex
                if (aReportCode.READ2.Contains('%'))
                {
                    // Everything before the first '%' becomes a prefix. A READ2 of "G30%"
                    // therefore matches the item codes "G30", "G301" and "G30..".
                    isRegex = true;
                    regexSubstring = aReportCode.READ2.Substring(0, aReportCode.READ2.IndexOf('%'));
                }

                if (!string.IsNullOrEmpty(aReportCode.READ2) && (aCode == aReportCode.READ2 || (isRegex && aCode.StartsWith(regexSubstring))))
                {
                    return true;
                }
            }
            else if (aScheme == "SNOMED")
            {
                if (!string.IsNullOrEmpty(aReportCode.SNOMED) && aCode == aReportCode.SNOMED)
                {
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Returns false when the item has neither term nor free text. Otherwise the regex or the
		/// plain value is tested against the term and then the free text, and either match is
		/// enough.
		/// </summary>
		public static bool SearchItem(Item item, SearchCriteria searchTerm)
		{
			if (string.IsNullOrEmpty(item.Term.Value) && string.IsNullOrEmpty(item.FreeText.Value))
			{
				return false;
			}

			if (searchTerm.IsRegex)
			{
				//Regex matches - simple as that

				if (searchTerm.CompiledValue.IsMatch(item.Term.Value) || searchTerm.CompiledValue.IsMatch(item.FreeText.Value))
				{
					return true;
				}
			}
			else
			{
				//Check if the config term is contained in the result term or freetext
				if (!string.IsNullOrEmpty(searchTerm.Value) &&
					((!string.IsNullOrEmpty(item.Term.Value) && item.Term.Value.Contains(searchTerm.Value)) ||
					 (!string.IsNullOrEmpty(item.FreeText.Value) && item.FreeText.Value.Contains(searchTerm.Value))))
				{
					return true;
				}
			}
			
			return false;
        }

        /// <summary>
        /// When the item code and both definition codes are empty, every item except a Consultation
        /// matches. Otherwise the item's own code and scheme are tried first, then its mapped code
        /// and scheme.
        /// </summary>
        public static bool CheckCode(Item aItem, Code aCode)
        {
            if (aItem.Code.Value == "" && aCode.READ2 == "" && aCode.SNOMED == "")
            {
                if (!(aItem is Consultation))
                {
                    return true;
                }
				
                return false;
            }
        
            return CheckCodePair(aItem.Code.Value, aItem.Scheme, aCode) || CheckCodePair(aItem.MapCode.Value, aItem.MapScheme.Value, aCode);
        }

        /// <summary>
        /// Works out a lookback in months, where a code's range overrides its subsection's and a
        /// subsection's overrides its section's. A value of 0 inherits and -1 removes the limit. A
        /// minimum age in months is taken from the subsection, or else the section. The item must
        /// be dated strictly after the later of "now minus range" and "DOB plus age". For example,
        /// section range 24 with code range 6 gives a six-month lookback, while code range -1 gives
        /// none.
        /// </summary>
        public static bool CheckDate(Patient aPatient, Item aItem, Section aSection, Subsection aSubsection = null, Code aCode = null)
        {
            var point = aSection.Range;

            if (aSubsection != null)
            {
                if (aSubsection.Range == -1)
                {
                    point = 0;
                }
                else if (aSubsection.Range > 0)
                {
                    point = aSubsection.Range;
                }
            }

            if (aCode != null)
            {
                if (aCode.Range == -1)
                {
                    point = 0;
                }
                else if (aCode.Range > 0)
                {
                    point = aCode.Range;
                }
            }
            
            // Codes carry no age limit here, so only the section and subsection decide ageLimit.
            var ageLimit = aSection.MinAge;

            if (aSubsection != null)
            {
                if (aSubsection.MinAge == -1)
                {
                    ageLimit = 0;
                }
                else if (aSubsection.MinAge > 0)
                {
                    ageLimit = aSubsection.MinAge;
                }
            }

			//No range or age.
			if (point == 0 && ageLimit == 0)
			{
				return true;
			}

            // DateTime.MinValue stands for "no lower bound" in both cutoffs. When one limit is
            // set, the later cutoff is simply the other one.
            var date = DateTime.MinValue;
			
            if (point > 0)
            {
                // DateTime.Now is local time. With range 12, an item dated exactly twelve months
                // ago fails, because the comparison below is strict.
                date = DateTime.Now.AddMonths(-point);
            }
			
            var ageDate = DateTime.MinValue;

            if (ageLimit > 0)
            {
                ageDate = aPatient.DOB.AddMonths(ageLimit);
            }
				
			var bestDate = date > ageDate ? date : ageDate;

			return aItem.Date.Value > bestDate;
        }

        /// <summary>
        /// The item's own type comes from its type string. The requested type can be a finer
        /// sub-type, such as an active problem or a repeat master, which is checked against the
        /// item's flags. When no sub-type matches, any overlap between the item's type flags and
        /// the requested flags decides.
        /// </summary>
        public static bool CheckDataType(Item aItem, DataType aType, Patient aPatient)
        {
            var types = DataTypeFromTypeString(aItem.TypeString());

            // The unlinked test runs before the type checks, so an unlinked item of any type
            // matches a request for Unlinked.
            if (aType == DataType.Unlinked && aItem.Unlinked)
            {
                return true;
            }

            if((types & DataType.Problem) != 0)
            {
                var asProblem = (Problem)aItem;
                if ((aType == DataType.ProblemActive && asProblem.IsCurrent) ||
                    (aType == DataType.ProblemSigPast && !asProblem.IsCurrent && asProblem.IsMajor) ||
                    (aType == DataType.ProblemMinorPast && !asProblem.IsCurrent && !asProblem.IsMajor))
                {
                    return true;
                }
                return (types & aType) != 0;
            }

            if((types & DataType.Medication) != 0)
            {
                var asMed = (Medication)aItem;
                // A repeat master matches only when a patient is given and its Issues dictionary
                // has no entry keyed by this medication's Id. With a null patient, the last
                // condition is always false.
                if ((aType == DataType.MedicationIssue && !asMed.IsRepeat) ||
                    (aType == DataType.MedicationPast && !asMed.IsCurrent) ||
                    (aType == DataType.MedicationActive && asMed.IsCurrent) ||
                    (aType == DataType.MedicationRepeatMaster && asMed.IsRepeat && aPatient != null && !aPatient.Issues.Dictionary().ContainsKey(asMed.Id)))
                {
                    return true;
                }
                return (types & aType) != 0;
            }

            return (types & aType) != 0;
        }

        /// <summary>
        /// Splits on '|' and ORs one flag per recognised name, matched case-insensitively. For
        /// example, "Problem|medication" gives Problem combined with Medication, and an empty
        /// string gives NotSet. The string is split before the empty check, so a null argument
        /// throws.
        /// </summary>
        public static DataType DataTypeFromString(string aType)
        {
            var types = aType.Split('|');
            bool knownType = false;

            DataType finalType = DataType.NotSet;

            if (string.IsNullOrEmpty(aType))
            {
                return finalType;
            }

            foreach (var type in types)
            {
                switch (type.ToUpperInvariant())
                {
                    case "NOTSET":
                        finalType |= DataType.NotSet;
                        knownType = true;
                        break;
                    case "CAREPLAN":
                        finalType |= DataType.CarePlan;
                        knownType = true;
                        break;
                    case "READCODE":
                        finalType |= DataType.Readcode;
                        knownType = true;
                        break;
                    case "ATTACHMENT":
                        finalType |= DataType.Attachment;
                        knownType = true;
                        break;
                    case "MEDICATIONISSUE":
                        finalType |= DataType.MedicationIssue;
                        knownType = true;
                        break;
                    case "ALERT":
                        finalType |= DataType.Alert;
                        knownType = true;
                        break;
                    case "ALLERGY":
                        finalType |= DataType.Allergy;
                        knownType = true;
                        break;
                    case "TESTREQUEST":
                        finalType |= DataType.TestRequest;
                        knownType = true;
                        break;
                    case "PROBLEM":
                        finalType |= DataType.Problem;
                        knownType = true;
                        break;
                    case "MEDICATION":
                        finalType |= DataType.Medication;
                        knownType = true;
                        break;
                    case "PROBLEMSIGPAST":
                        finalType |= DataType.ProblemSigPast;
                        knownType = true;
                        break;
                    case "PROBLEMACTIVE":
                        finalType |= DataType.ProblemActive;
                        knownType = true;
                        break;
                    case "RELATIONSHIP":
                        finalType |= DataType.Relationship;
                        knownType = true;
                        break;
                    case "UNLINKED":
                        finalType |= DataType.Unlinked;
                        knownType = true;
                        break;
                    case "MEDICATIONPAST":
                        finalType |= DataType.MedicationPast;
                        knownType = true;
                        break;        
                    case "CONSULTATION":
                        finalType |= DataType.Consultation;
                        knownType = true;
                        break;
                    case "MEDICATIONREPEATMASTER":
                        finalType |= DataType.MedicationRepeatMaster;
                        knownType = true;
                        break;
                    case "PROBLEMMINORPAST":
                        finalType |= DataType.ProblemMinorPast;
                        knownType = true;
                        break;
                    case "VACCINATION":
                        finalType |= DataType.Vaccination;
                        knownType = true;
                        break;
                    case "MEDICATIONACTIVE":
                        finalType |= DataType.MedicationActive;
                        knownType = true;
                        break;
                    case "RECALL":
                        finalType |= DataType.Recall;
                        knownType = true;
                        break;
                    case "TESTRESULT":
                        finalType |= DataType.TestResult;
                        knownType = true;
                        break;
					case "REFERRAL":
						finalType |= DataType.Referral;
						knownType = true;
						break;
					default:
                        finalType |= DataType.Unknown;
                        knownType = true;
                        break;
                }
            }

            if (knownType)
            {
                finalType &= ~DataType.Unknown;
            }

            return finalType;
        }

        /// <summary>
        /// True when the two flag sets share at least one flag, so a combined type matches if any
        /// of its parts matches.
        /// </summary>
        public static bool IsType(DataType aSrc, DataType aTypeToCheck)
        {
            return (aSrc & aTypeToCheck) != 0;
        }

        /// <summary>
        /// Maps an item's own type string to a single DataType, accepting spaced variants such as
        /// "TEST RESULT". INSTRUCTION maps to CarePlan, and "MED ISSUE" and "MED MASTER" map to
        /// Medication. Anything else maps to Unknown.
        /// </summary>
        public static DataType DataTypeFromTypeString(string aType)
        {
            switch (aType.ToUpperInvariant())
            {
                case "TESTREQUEST":
                case "TEST REQUEST":
                    return DataType.TestRequest;
                case "CAREPLAN":
                    return DataType.CarePlan;
                case "ATTACHMENT":
                    return DataType.Attachment;
                case "ALLERGY":
                    return DataType.Allergy;
                case "INSTRUCTION":
                    return DataType.CarePlan;
                case "READCODE":
                case "READ CODE":
                    return DataType.Readcode;
                case "ALERT":
                    return DataType.Alert;
                case "PROBLEM":
                    return DataType.Problem;
                case "MEDICATION":
                case "MED ISSUE":
                case "MED MASTER":
                    return DataType.Medication;
                case "TEST REQUEST HEADER":
                    return DataType.TestRequest;
                case "RELATIONSHIP":
                    return DataType.Relationship;
                case "VACCINATION":
                    return DataType.Vaccination;
                case "CONSULTATION":
                    return DataType.Consultation;
                case "RECALL":
                    return DataType.Recall;
				case "REFERRAL":
					return DataType.Referral;
                case "TESTRESULT":
                case "TEST RESULT":
                    return DataType.TestResult;
                default:
                    return DataType.Unknown;
            }
        }

        /// <summary>
        /// Builds a plain-text summary: a header naming the url or Type, then code statistics for
        /// each section, the redacted codes and the total code count. It reads only the loaded
        /// sections and the dictionaries passed in.
        /// </summary>
        public string GenerateReport(List<RedactionDictionary> codeDicts, string url = null)
        {
            // A valid code is five letters, digits or dots, optionally followed by '%' or exactly
            // two more such characters. For example, "G30..", "G30..%" and "1234567" pass, while
            // "G30.%" and "123456" fail.
            var validCodeParser = new Regex("^[a-zA-Z0-9.]{5}(%|[a-zA-Z0-9.]{2}|)$");

            StringBuilder summaryText = new StringBuilder();
            summaryText.AppendLine(new string('-', 70));

            summaryText.AppendLine("Smart Report Summary for " + (string.IsNullOrEmpty(url) ? Type : url));

            summaryText.AppendLine(new string('-', 70));
            summaryText.AppendLine();

            int totalCodeCount = 0;

            foreach (var section in Sections)
            {
                summaryText.AppendFormat("\n\nSection: {0} (UID: {1})\n", section.Name, section.UID);

                if (section.Type != DataType.NotSet)
                {
                    summaryText.AppendFormat("Including items of type: {0}\n", section.Type.ToString());
                }
                else
                {
                    summaryText.AppendFormat("Including items of type: Any\n");
                }

                if (section.Subsections.Count == 0)
                {
                    // Sections without subsections print only their own lookback. A range below 1
                    // is shown as "infinite".
                    summaryText.AppendFormat("Lookback range {0} months\n", section.Range < 1 ? "infinite" : section.Range.ToString());
                }


                List<Code> sectionCodes = new List<Code>();
                List<Code> sectionInvalidCodes = new List<Code>();
                foreach (var subsection in section.Subsections)
                {
                    foreach (var code in subsection.Codes)
                    {
                        // Each code is copied with its effective range: its own range if at least
                        // 1, else the subsection's if positive, else the section's if above 1. For
                        // example, code 0, subsection 0 and section 36 give 36. Only the copies
                        // are changed.
                        Code sectionCode = new Code();
                        sectionCode.READ2 = code.READ2;
                        sectionCode.SNOMED = code.SNOMED;
                        sectionCode.Range = code.Range;

                        if (code.Range < 1 && subsection.Range > 0)
                        {
                            sectionCode.Range = subsection.Range;
                        }
                        else if (code.Range < 1 && subsection.Range < 1 && section.Range > 1)
                        {
                            sectionCode.Range = section.Range;
                        }

                        // Invalid codes are listed separately but still counted in sectionCodes.
                        if (!validCodeParser.IsMatch(code.READ2))
                        {
                            sectionInvalidCodes.Add(sectionCode);
                        }

                        sectionCodes.Add(sectionCode);
                    }
                }

                int sectionCodeCount = sectionCodes.Count;
                int sectionDupeCodes = sectionCodes.GroupBy(c => c.READ2).Count();
                int sectionUniqueCodes = sectionCodeCount - sectionDupeCodes;

                // The total adds up every code in every section, duplicates and invalid codes
                // included.
                totalCodeCount += sectionCodeCount;

                summaryText.AppendLine("Code count: " + sectionCodeCount);

                if (sectionCodeCount > 0)
                {
                    summaryText.AppendLine("Code count unique in section: " + sectionDupeCodes);
                    summaryText.AppendLine("Code count duplicates in section: " + sectionUniqueCodes);

                    summaryText.AppendLine("Code count invalid: " + sectionInvalidCodes.Count);

                    if (sectionInvalidCodes.Count > 0)
                    {
                        summaryText.AppendLine("Codes invalid: " + string.Join(", ", sectionInvalidCodes.Select(c => c.READ2).ToArray()));
                    }

                    // Groups codes by READ2 length in ascending order. For example, three
                    // 5-character codes and one 7-character code print two lines.
                    var lengthGroups = sectionCodes.GroupBy(c => c.READ2.Length).Select(group => new { Length = group.Key, Count = group.Count() }).OrderBy(group => group.Length);
                    foreach (var group in lengthGroups)
                    {
                        summaryText.AppendFormat("Codes with length {0} characters: {1}\n", group.Length, group.Count);
                    }

                    // Groups by effective range in ascending order. Ranges below 1 are printed as
                    // "infinite".
                    var rangeGroups = sectionCodes.GroupBy(c => c.Range).Select(group => new { Range = group.Key, Count = group.Count() }).OrderBy(group => group.Range);
                    foreach (var group in rangeGroups)
                    {
                        summaryText.AppendFormat("Codes with lookback range {0} months: {1}\n", group.Range < 1 ? "infinite" : group.Range.ToString(), group.Count);
                    }
                }

                if (section.TriggerDefinition != null && sectionCodes.Count > 0)
                {
                    // The highest effective range among the section's codes is reported. SAR,
                    // Consultation and TwoWay triggers each print a line, and other trigger types
                    // print nothing.
                    int highestRange = sectionCodes.OrderByDescending(c => c.Range).First().Range;
                    if (section.TriggerDefinition.Type == TriggerType.SAR)
                    {
                        summaryText.AppendFormat("Has SAR trigger with max lookback of {0} months\n", highestRange);
                    }
                    else if (section.TriggerDefinition.Type == TriggerType.Consultation)
                    {
                        summaryText.AppendFormat("Has consultation trigger with max lookback of {0} months\n", highestRange);
                    }
                    else if (section.TriggerDefinition.Type == TriggerType.TwoWay)
                    {
                        summaryText.AppendFormat("Has TwoWay trigger with max lookback of {0} months\n", highestRange);
                    }
                }

                // This note prints only for sections whose type is exactly Attachment, not for
                // combined types, and only when ExcludeAttachmentsLandG is positive.
                if (section.Type == DataType.Attachment && ExcludeAttachmentsLandG > 0)
                {
                    summaryText.AppendFormat("Attachments will only be included after the first included item is found OR after the patients DOB plus {0} month(s)\n", ExcludeAttachmentsLandG);
                }
            }

            List<Code> redactedCodes = GetRedactedCodes(codeDicts);
            summaryText.AppendFormat("\n\nDefinition contains {0} redacted codes", redactedCodes.Count);

            if (redactedCodes.Count > 0)
            {
                // READ2 values are joined with a comma and no space, and a code appears once for
                // each dictionary that contains it.
                summaryText.AppendFormat("\nRedacted codes: {0}", string.Join(",", redactedCodes.Select(c => c.READ2).ToArray()));
            }

            summaryText.AppendLine();
            summaryText.AppendLine();
            summaryText.AppendLine("Total code count: " + totalCodeCount);

            // Only trailing '\n' characters are trimmed from the end.
            return summaryText.ToString().TrimEnd('\n');
        }
        
        /// <summary>
        /// Walks every code in every subsection against every dictionary. A code is added once for
        /// each dictionary whose ContainsText returns non-null, so a code found in two dictionaries
        /// appears twice. An empty dictionary list gives an empty result.
        /// </summary>
        public List<Code> GetRedactedCodes(List<RedactionDictionary> codeDicts)
        {
            var result = new List<Code>();

            foreach (var section in Sections)
            {
                foreach (var subsection in section.Subsections)
                {
                    foreach (var code in subsection.Codes)
                    {
                        foreach (var dict in codeDicts)
                        {
                            if (dict.ContainsText(code.READ2) != null)
                            {
                                result.Add(code);
                            }
                        }
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Returns a new list of every question in section, then subsection, order. The Question
        /// objects are the ones held by the subsections, not copies.
        /// </summary>
        public List<Question> GetAllQuestions()
        {
            var result = new List<Question>();
            foreach (var section in Sections)
            {
                foreach (var sub in section.Subsections)
                {
                    result.AddRange(sub.Questions);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds questions from Question elements. A question not marked Optional gets "
        /// [Required]" appended to its term. The type is matched case-sensitively: "Radio",
        /// "TrueFalse" and "YesNo" become Radio, "Checkbox" becomes Checkbox, and anything else,
        /// including a missing type or "radio", becomes Freetext.
        /// </summary>
        public static List<Question> QuestionsFromNode(XmlNodeList aQuestionsNode)
        {
            var questions = new List<Question>();
            foreach (XmlNode questionNode in aQuestionsNode)
            {
                var question = new Question();

                question.Term = questionNode.GetSafeText("Term");
                question.Code = questionNode.GetSafeText("Code");
                question.Optional = questionNode.GetSafeBool("Optional");

                if (!question.Optional)
                {
                    question.Term += " [Required]";
                }

                var type = questionNode.GetSafeText("Type", "Freetext");
                if (type == "Radio" || type == "TrueFalse" || type == "YesNo")
                {
                    question.QuestionType = Question.Type.Radio;
                }
                else if (type == "Checkbox")
                {
                    question.QuestionType = Question.Type.Checkbox;
                }
                else
                {
                    question.QuestionType = Question.Type.Freetext;
                }

                if (type == "Radio" || type == "Checkbox")
                {
                    // Only Radio and Checkbox read Option children. Semicolons are removed from
                    // each option, so "a;b" becomes "ab".
                    foreach (XmlNode optionNode in questionNode.SelectNodes("Option"))
                    {
                        question.Options.Add(optionNode.InnerText.Replace(";", ""));
                    }
                }
                else
                {
                    // YesNo and TrueFalse questions ignore any Option children and get two fixed
                    // options instead.
                    if (type == "YesNo")
                    {
                        question.Options.Add("Yes");
                        question.Options.Add("No");
                    }
                    else if (type == "TrueFalse")
                    {
                        question.Options.Add("True");
                        question.Options.Add("False");
                    }
                }

                questions.Add(question);
            }

            return questions;
        }

        /// <summary>
        /// True when every section and subsection type is Unknown or NotSet, and each subsection
        /// holds as many codes as questions. Because LoadFromXml adds one code per question, this
        /// holds when a subsection has no Code elements of its own. A definition with no sections
        /// returns true.
        /// </summary>
        public bool IsOnlyQuestions()
        {
            foreach (var section in Sections)
            {
                if (section.Type != DataType.Unknown && section.Type != DataType.NotSet)
                {
                    return false;
                }

                foreach (var subsection in section.Subsections)
                {
                    if ((subsection.Type != DataType.Unknown && subsection.Type != DataType.NotSet) || subsection.Questions.Count != subsection.Codes.Count)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
