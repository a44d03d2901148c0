/*
 * Declares what a report provides for export: IGPR metadata and redaction statistics as XML
 * strings or nodes, its patient, and whether a redaction dictionary applies.
 */
using System.Xml;
using ExtractCore.Utility;

namespace App.Reports {
    public interface IExportableReport {
        string GetIGPRMetadataXml(bool includeReportDates, IRedactionInterface redactionInterface);

        XmlNode GetIGPRMetadataXmlElement(bool includeReportDates, IRedactionInterface redactionInterface);

        string GetRedactionStatsXml();

        XmlNode GetRedactionStatsXmlNode();

        ExtractCore.Patient.Patient GetPatient();

        bool DictionaryApplicable(RedactionDictionary dictionary);
    }

    /// <summary>
    /// Values are set explicitly, so stored numbers keep their meaning if members are reordered.
    /// </summary>
    public enum InteractiveReportRenderType {
        Unknown = 0,
        Pdf = 1,
        Xsl = 2,
    }
}
