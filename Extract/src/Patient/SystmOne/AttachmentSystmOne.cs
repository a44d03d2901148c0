using ExtractCore.Patient;
using System.IO;
using System.Xml;

namespace Extract.Patient.SystmOne
{
    /// <summary>
    /// An attachment or letter read from a SystmOne event. The document itself is fetched
    /// later with GetDocument, which is sent this attachment's DocumentUID.
    /// </summary>
    public class AttachmentSystmOne : Attachment
    {
        public override void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            PatientSystmOne.InflateBasicDetails(this, node);
            _documentId = ExtractCore.Utility.Xml.GetValue(node, "DocumentUID");
            _term.Value = node.Name;
            _freeText.Value = ExtractCore.Utility.Xml.GetValue(node, "Comments");
            _filename.Value = ExtractCore.Utility.Xml.GetValue(node, "FileName");
            _extension.Value = Path.GetExtension(_filename.Value);

            PatientSystmOne.ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
            patient.Attachments.Add(this);
        }
    }
}
