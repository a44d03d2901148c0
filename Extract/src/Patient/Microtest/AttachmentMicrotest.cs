using System.IO;
using System.Security;
using System.Xml;
using ExtractCore.Patient;
using ExtractCore.Utility;

namespace Extract.Patient.Microtest
{
    /// <summary>
    /// An attachment.
    /// </summary>
    public class AttachmentMicrotest : Attachment
    {
        /// <summary>
        /// Inflate the object with XmlNode.
        /// </summary>
        /// <param name="patient">Patient to add event to.</param>
        /// <param name="node">XmlNode to inflate the object with.</param>
        override public void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            // When the record number is missing, a braced GUID keeps the document identifier
            // non-empty.
            _documentId = ExtractCore.Utility.Xml.TryGetAttributeValue(node, "record_number");
            if (string.IsNullOrEmpty(_documentId))
            {
                _documentId = System.Guid.NewGuid().ToString("B");
            }
            string location = ExtractCore.Utility.Xml.TryGetAttributeValue(node, "location");
            if (!string.IsNullOrEmpty(location))
            {
                // The location is split into a file name and a folder, so "C:\docs\a.pdf" gives
                // "a.pdf" and "C:\docs".
                _filename.Value = Path.GetFileName(location);
                _filepath.Value = Path.GetDirectoryName(location);
            }
            _date.Value = ExtractCore.Utility.Xml.TryGetAttributeDate(node, "date_added");
            // User, term and comment are XML-escaped here, so "A & B" is stored as "A &amp; B".
            _user.Value = SecurityElement.Escape(ExtractCore.Utility.Xml.TryGetAttributeValue(node, "user_fullname"));
            _code.Value = ExtractCore.Utility.Xml.TryGetAttributeValue(node, "readcode");
            if (!string.IsNullOrEmpty(_code.Value))
            {
                // The scheme is set only when a code is present, so an uncoded attachment has no
                // scheme.
                _scheme = "READ2";
            }
            _term.Value = SecurityElement.Escape(ExtractCore.Utility.Xml.TryGetAttributeValue(node, "rubric"));
            _freeText.Value = SecurityElement.Escape(ExtractCore.Utility.Xml.TryGetAttributeValue(node, "comment"));
            // With no rubric, the term falls back to a generic label, and it is "Scanned
            // Attachment" when either the document type or doc_type 11 marks a scan.
            if (string.IsNullOrEmpty(_term.Value))
            {
                string documentType = ExtractCore.Utility.Xml.TryGetAttributeValue(node, "documentType");
                int docType = ExtractCore.Utility.Xml.TryGetAttributeInt(node, "doc_type");
                if ((!string.IsNullOrEmpty(documentType) && documentType == "Scanned") ||
                    (docType == 11))
                {
                    _term.Value = "Scanned Attachment";
                }
                else
                {
                    _term.Value = "Attachment";
                }
            }
            // Attachments are added only to the attachment list here; the caller adds them to the
            // journal.
            patient.Attachments.Add(this);
        }

        /// <summary>
        /// Inflate the contents of the attachment.
        /// </summary>
        /// <returns>True if successful.</returns>
        override public bool Inflate()
        {
            // Can't lazy inflate files from Microtest
            if (!string.IsNullOrEmpty(FileData))
            {
                // We should really throw an exception since this should not have been called; however, our code outside of this assembly
                // always calls Inflate regardless of whether the attachment is already inflated or not, so we cannot throw an exception.
                // The data is already inflated, however, so just return true.
                return true;
            }
            // Both paths return true, so callers can invoke this safely on an attachment whose
            // data is already present.
            return true;
        }
    }
}
