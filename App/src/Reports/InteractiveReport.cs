/*
 * Models a smart report for one patient: the form data held as a ReportData XML fragment, the
 * definition it was built from, and the redaction dictionary categories chosen for it. Saved XML
 * is recognised by IsInteractiveReport and read back by LoadFromXml, which keeps the fragment,
 * request id and definition URL. GetFields turns the fragment into field records, and
 * GetRenderTemplates picks the extra templates those fields name. ToXml serialises the patient and
 * appends the Metadata block and the ReportData fragment under the Patient element.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using ExtractCore.Clinical;
using ExtractCore.Patient;
using ExtractCore.Utility;
using App.WebService;
using Atalasoft.Imaging;
using System.Globalization;
using XmlUtil = ExtractCore.Utility.Xml;

namespace App.Reports
{
    public class InteractiveReport : IExportableReport
    {
        /// <summary>
        /// Uses the braces format, {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}. LoadFromXml replaces it
        /// with the stored RequestId.
        /// </summary>
        public string Id = Guid.NewGuid().ToString("B");
        public string DefinitionUrl = String.Empty;
        public DateTime GeneratedAt = DateTime.MinValue;

        public DateTime GpLastSeen = DateTime.MinValue;
        public Patient Patient;
        public User CompletedUser;
        public string PatientName = String.Empty;
        public Practice CurrentPractice;
        public ReportDefinition Definition;
        public string XmlData = String.Empty;

        /// <summary>
        /// Categories whose dictionaries apply to this report. Each one is listed in the metadata
        /// when WasGenerated is set.
        /// </summary>
        public HashSet<RedactionDictionaryCategory> RedactionOptions = new HashSet<RedactionDictionaryCategory>();

        public bool IncludesAttachments = false;
        public Dictionary<string, AtalaImage> ReportImages = new Dictionary<string, AtalaImage>();

        public Request ServiceRequest;

        public bool WasGenerated { get; set; }

        public EventType EventType
        {
            get
            {
                if (WasGenerated)
                    return EventType.CreateReport;
                else
                    return EventType.ThirdPartyReport;
            }
        }

        /// <summary>
        /// With no attachments it returns true. Otherwise it returns true as soon as one attachment
        /// has a known download status and OCR data. Patient must be set.
        /// </summary>
        public bool HasRunOCR
        {
            get
            {
                if (!Patient.Attachments.Dictionary().Any())
                {
                    return true;
                }

                return Patient.Attachments.Dictionary().Any(a =>
                    a.Value.DownloadStatus != AttachmentDownloadStatus.Unknown &&
                    ItemExtensionMethods.HasOcrData(a.Value));
            }
        }

        private string _defaultFilename = "report.pdf";
        /// <summary>
        /// Replaces the {PatientFname}, {PatientSname}, {PatientId} and {PatientNhs} tokens in the
        /// name template with the patient's values. Each Replace leaves the text unchanged when its
        /// token is absent.
        /// </summary>
        public string Filename
        {
            get
            {
                return
                    _defaultFilename
                    .Replace("{PatientFname}", Patient.Firstname.Value)
                    .Replace("{PatientSname}", Patient.Surname.Value)
                    .Replace("{PatientId}", Patient.Id)
                    .Replace("{PatientNhs}", Patient.NHSNumber.Value);
            }
        }

        public InteractiveReport(Patient p)
        {
            GeneratedAt = DateTime.Now;
            Patient = p;
            // Trim removes the leading space left when the title formats as empty, so only the
            // first name and surname remain.
            PatientName = String.Format("{0} {1} {2}", p.Title, p.Firstname, p.Surname).Trim();
        }

        /// <summary>
        /// A Metadata block whose SmartReportUrl resolves to an interactive definition decides at
        /// once. Otherwise the document counts as interactive whenever it contains a ReportData
        /// element anywhere. Malformed XML makes LoadXml throw.
        /// </summary>
        public static bool IsInteractiveReport(string xml)
        {
            var xDoc = new XmlDocument();
            xDoc.LoadXml(xml);

            var nl = xDoc.SelectNodes("//Metadata");
            if (nl.Count > 0)
            {
                var node = nl[0];
                var url = XmlUtil.GetValue(node, "SmartReportUrl");
                var def = DefinitionManager.GetDefinitionByUrl(url);
                if (def != null && def.IsInteractive)
                {
                    return true;
                }
            }

            var nl2 = xDoc.SelectNodes("//ReportData");
            return nl2.Count > 0;
        }

        /// <summary>
        /// Only the first ReportData and the first Metadata element are read. OuterXml keeps the
        /// ReportData tag itself, which GetFields needs in order to find it again. An absent
        /// element leaves the matching field at its current value.
        /// </summary>
        public void LoadFromXml(string xml)
        {
            var xDoc = new XmlDocument();
            xDoc.LoadXml(xml);

            var nl = xDoc.SelectNodes("//ReportData");
            if (nl.Count > 0)
            {
                XmlData = nl[0].OuterXml;
            }

            var nl2 = xDoc.SelectNodes("//Metadata");
            if (nl2.Count > 0)
            {
                var node = nl2[0];
                Id = XmlUtil.GetValue(node, "RequestId");
                DefinitionUrl = XmlUtil.GetValue(node, "SmartReportUrl");
            }
        }

        /// <summary>
        /// Walks the definition's extra templates in their own order and adds each one once, if any
        /// field with a non-empty Template and Value names its Url. For fields naming A, A and C,
        /// with a definition listing A, B and C, the result is A and C.
        /// </summary>
        public static List<InteractiveReportRenderTemplate> GetRenderTemplates(ReportDefinition definition, List<InteractiveReportFieldData> fields)
        {
            var templates = new List<InteractiveReportRenderTemplate>();

            foreach (InteractiveReportRenderTemplate template in definition.InteractiveData.ExtraTemplates)
            {
                foreach (var field in fields)
                {
                    if (String.IsNullOrEmpty(field.Template) ||
                        String.IsNullOrEmpty(field.Value)) continue;

                    if (template.Url == field.Template && !templates.Contains(template))
                    {
                        templates.Add(template);
                    }
                }
            }

            return templates;
        }

        private static string GetPdfField(XmlNode node)
        {
            if (XmlUtil.HasAttribute(node, "pdf-field"))
            {
                return XmlUtil.TryGetAttributeValue(node, "pdf-field");
            }

            return String.Empty;
        }

        private static string GetPdfFieldType(XmlNode node)
        {
            if (XmlUtil.HasAttribute(node, "render-type"))
            {
                return XmlUtil.TryGetAttributeValue(node, "render-type");
            }

            return String.Empty;
        }

        /// <summary>
        /// Multi-line values arrive as Line children, which are joined with newlines and trimmed:
        /// Lines holding "a" and "b" give "a", a newline, then "b". Without Line children, the
        /// node's whole text is returned.
        /// </summary>
        private static string GetPdfFieldValue(XmlNode node)
        {
            var nodelist = node.SelectNodes("Line");
            if (nodelist != null && nodelist.Count > 0)
            {
                var sb = new StringBuilder();

                foreach (XmlNode child in nodelist)
                {
                    sb.AppendLine(child.InnerText);
                }

                var res = sb.ToString().Trim();
                return res;
            }

            return node.InnerText;
        }

        private static string GetTemplate(XmlNode node)
        {
            if (XmlUtil.HasAttribute(node, "render-template"))
            {
                return XmlUtil.TryGetAttributeValue(node, "render-template");
            }

            return String.Empty;
        }

        /// <summary>
        /// A null or empty string gives an empty list. Otherwise the data must contain a ReportData
        /// element, and each of its child nodes becomes one field.
        /// </summary>
        public static List<InteractiveReportFieldData> GetFields(string xmlData)
        {

            if (String.IsNullOrEmpty(xmlData))
            {
                return new List<InteractiveReportFieldData>();
            }

            var xDoc = XmlUtil.ParseDocument(xmlData, "");
            var results = new List<InteractiveReportFieldData>();

            var nl = xDoc.SelectSingleNode("//ReportData").ChildNodes;
            foreach (XmlNode node in nl)
            {
                var pdfField = GetPdfField(node);
                var pdfType = GetPdfFieldType(node);
                // HtmlDecode runs on text the XML parser has already unescaped, so an entity still
                // present there, such as &quot;, becomes its character.
                var pdfValue = HttpUtility.HtmlDecode(GetPdfFieldValue(node));
                var template = GetTemplate(node);

                var field = new InteractiveReportFieldData
                {
                    Name = pdfField,
                    Type = pdfType,
                    Value = pdfValue,
                    Template = template
                };

                // An image field is kept only when its position "x,y" and its page both parse.
                // Position "120,45" with page "2" gives Location (120,45) and Page 2, while a
                // non-numeric part drops the field. Image fields lacking either attribute, and all
                // other types, are added with Page -1 and Location (-1,-1).
                if (field.Type == InteractiveReportFieldData.KImageType &&
                    node.Attributes["position"] != null && node.Attributes["page"] != null)
                {
                    var pos = node.Attributes["position"].Value;
                    var page = node.Attributes["page"].Value;

                    var parts = pos.Split(',');
                    var x = -1;
                    var y = -1;
                    var p = -1;
                    if (Int32.TryParse(parts[0], out x) && Int32.TryParse(parts[1], out y) && Int32.TryParse(page, out p))
                    {
                        field.Location = new Point(x, y);
                        field.Page = p;
                        results.Add(field);
                    }
                }
                else
                {
                    results.Add(field);
                }
            }

            return results;
        }

        public bool DictionaryApplicable(RedactionDictionary dictionary)
        {
            return this.RedactionOptions.Contains(dictionary.Category);
        }

        /// <summary>
        /// Attachments are loaded and their OCR data expanded only around Patient.ToXml, then
        /// unloaded with OcrXml cleared. Passing true skips both steps and serialises whatever the
        /// attachments already hold. The cache calls are skipped when ServiceRequest is null.
        /// </summary>
        public string ToXml(bool skipAttachmentLoad, string interactiveXml)
        {
            if (!skipAttachmentLoad)
            {
                if (ServiceRequest != null) ServiceRequest.Cache.LoadPatientAttachments(Patient);
                foreach (var attachment in Patient.Attachments.Dictionary().Values)
                {
                    attachment.DeflateOcrData(false);
                }
            }

            var xDoc = new XmlDocument();
            xDoc.LoadXml(Patient.ToXml(null, ""));


            if (!skipAttachmentLoad)
            {
                if (ServiceRequest != null) ServiceRequest.Cache.UnloadPatientAttachments(Patient);
                foreach (var attachment in Patient.Attachments.Dictionary().Values)
                {
                    attachment.OcrXml = String.Empty;
                }
            }

            // Nodes built in another XmlDocument must be imported before they can be appended,
            // which is why ImportNode is used for both blocks. Metadata is appended first, then
            // ReportData, both after the patient's own content.
            var patientNode = xDoc.GetElementsByTagName("Patient")[0];

            var igpr = GetIGPRMetadataXmlElement(true, null);
            var igprNode = xDoc.ImportNode(igpr, true);
            patientNode.AppendChild(igprNode);

            var ixDoc = new XmlDocument();
            XmlNode irData = null;
            if (!String.IsNullOrEmpty(interactiveXml))
            {
                ixDoc.LoadXml(interactiveXml);
                irData = xDoc.ImportNode(ixDoc.DocumentElement, true);
            }
            else
            {
                // With no interactive XML, an empty ReportData element is still added, so the
                // output always has one.
                ixDoc.LoadXml("<ReportData></ReportData>");
                irData = xDoc.ImportNode(ixDoc.DocumentElement, true);
            }
            patientNode.AppendChild(irData);

            return xDoc.OuterXml;
        }

        private void AddStringNode(StringBuilder aXml, string aNodeName, string aContents)
        {
            // SecurityElement.Escape escapes <, >, &, quote and apostrophe, so "A&B" is written as
            // A&amp;B.
            aXml.AppendFormat("   <{0}>{1}</{0}>\n", aNodeName, System.Security.SecurityElement.Escape(aContents));
        }

        /// <summary>
        /// Definition must be set, because its Type and Version are read. GeneratedAt is written in
        /// the current culture's format, so the text depends on the server's culture settings.
        /// </summary>
        public string GetIGPRMetadataXml(bool includeReportDates = false, IRedactionInterface redactionInterface = null)
        {
            var sb = new StringBuilder();
            sb.Append("<Metadata>");
            AddStringNode(sb, "Version", "2.0");
            AddStringNode(sb, "RequestId", Id);
            AddStringNode(sb, "RequestType", "SmartReport");
            AddStringNode(sb, "SmartReportType", Definition.Type);
            AddStringNode(sb, "SmartReportVersion", Definition.Version);
            AddStringNode(sb, "SmartReportUrl", DefinitionUrl);
            AddStringNode(sb, "GeneratedAt", GeneratedAt.ToString(CultureInfo.CurrentCulture));

            if (WasGenerated)
            {
                sb.Append("<InteractiveOptions>");
                sb.Append("<DictionaryCategories>");
                // HashSet order decides the order of the Category elements. A category with no
                // case below writes nothing.
                foreach (var category in RedactionOptions)
                {
                    switch (category)
                    {
                        // ReSharper disable once RedundantNameQualifier
                        case RedactionDictionaryCategory.Names:
                            AddStringNode(sb, "Category", "Names");
                            break;
                        // ReSharper disable once RedundantNameQualifier
                        case RedactionDictionaryCategory.PracticeDictionary:
                            AddStringNode(sb, "Category", "PracticeDict");
                            break;
                        // ReSharper disable once RedundantNameQualifier
                        case RedactionDictionaryCategory.PracticeManual:
                            AddStringNode(sb, "Category", "PracticeManual");
                            break;
                        // ReSharper disable once RedundantNameQualifier
                        case RedactionDictionaryCategory.Sensitive:
                            AddStringNode(sb, "Category", "Sensitive");
                            break;
                        // ReSharper disable once RedundantNameQualifier
                        case RedactionDictionaryCategory.ThirdParty:
                            AddStringNode(sb, "Category", "ThirdParty");
                            break;
                    }
                }
                sb.Append("</DictionaryCategories>");
                sb.Append("</InteractiveOptions>");
            }
            sb.Append("</Metadata>");


            return sb.ToString();
        }

        /// <summary>
        /// The returned element belongs to a private XmlDocument, so callers must import it into
        /// their own document, as ToXml does.
        /// </summary>
        public XmlNode GetIGPRMetadataXmlElement(bool includeReportDates, IRedactionInterface redactionInterface)
        {
            var xDoc = new XmlDocument();
            var xml = GetIGPRMetadataXml(includeReportDates);
            var stream = App.Utility.Helpers.StreamFromString(xml);
            xDoc.Load(stream);
            return xDoc.DocumentElement;
        }

        /// <summary>
        /// A smart report is form data only and holds no redactions of its own, so its stats are
        /// empty.
        /// </summary>
        public string GetRedactionStatsXml()
        {
            return "<RedactionStats/>";
        }

        /// <summary>
        /// Like GetIGPRMetadataXmlElement, it returns an element owned by a new document, which
        /// callers must import.
        /// </summary>
        public XmlNode GetRedactionStatsXmlNode()
        {
            var xDoc = new XmlDocument();
            xDoc.LoadXml(GetRedactionStatsXml());
            return xDoc.DocumentElement;
        }

        public Patient GetPatient()
        {
            return this.Patient;
        }
    }

    public class InteractiveReportRenderTemplate
    {
        public int Index;
        public InteractiveReportRenderType RenderType;
        public string Url = String.Empty;
    }

    /// <summary>
    /// One field read by GetFields. Type holds the render-type value, such as KImageType. Page and
    /// Location stay at -1 unless the field is a positioned image.
    /// </summary>
    public class InteractiveReportFieldData
    {
        public static readonly string KFalseValue = "false";
        public static readonly string KCheckboxType = "checkbox";
        public static readonly string KTextboxType = "text";
        public static readonly string KImageType = "image";
        public static readonly string KComboType = "combo";

        public string Name = String.Empty;
        public string Type = String.Empty;
        public string Value = String.Empty;
        public string Template = String.Empty;

        public int Page = -1;
        public Point Location = new Point(-1, -1);
    }
}
