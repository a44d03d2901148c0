using System;
using System.Linq;
using System.Text;
using System.Xml;

using ExtractCore;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>Extractor's attachment extractor capable of populating a patient's attachment collection</summary>
    /// <remarks>Used by <see cref="ConsultationExtract"/></remarks>
    public class AttachmentExtract : Attachment
    {
        /// <summary>Retrieve the file data from its source.</summary>
        /// <returns>True on success</returns>
        public override bool Inflate()
        {
            // Data already loaded is kept, so repeated calls parse the source only once; the
            // method always returns true.
            if (String.IsNullOrEmpty(_filedata))
            {
                base.Inflate();
                XmlDocument xmlDoc = Utility.Xml.ParseDocument(_xml);
                _filedata = Utility.Xml.GetValue(xmlDoc, "//FileData");
            }
            return true;
        }

        /// <summary>Populate this object from significant part of a patient xml file.</summary>
        /// <param name="xml">XML containing a lot more than the object requires</param>
        public void Inflate(string xml)
        {
            // This parses the _xml field, not the xml argument, and takes the first Attachment
            // element found anywhere in that document.
            XmlNode node = Utility.Xml.ParseDocument(_xml).SelectSingleNode("//Attachment");

            InflateBasicDetails(node);
            _documentId = Utility.Xml.GetValue(node, "DocumentId");
            _extension = Utility.Xml.GetRedactableValue(node, "Extension");
            _filename = Utility.Xml.GetRedactableValue(node, "FileName");
            _filepath = Utility.Xml.GetRedactableValue(node, "FilePath");             // Not usually included unless specifically enabled in the config.

            _filedata = Utility.Xml.GetValue(node, "FileData");             // Not usually included unless specifically enabled in the config.
            _ocrXml = Utility.Xml.GetValue(node, "OcrXml");
            // A missing or non-numeric PageCount leaves _pageCount at 0.
            int.TryParse(Utility.Xml.GetValue(node, "PageCount"), out _pageCount);
            if (_ocrXml.Length > 0)
            {
                // OcrXml is stored as base64 of UTF-8 text; invalid base64 throws FormatException.
                _ocrXml = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(_ocrXml));
            }
            _redactionXml = Utility.Xml.GetValue(node, "RedactionXml");
            // The legacy prefix must be removed before decoding, because the '|' would make the
            // base64 invalid.
            FixLegacyRedactionXml();
            if (_redactionXml.Length > 0)
            {
                _redactionXml = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(_redactionXml));
            }
            _failureReason = Utility.Xml.GetValue(node, "FailureReason");

            _containsFirstname = Utility.Xml.GetBool(node, "ContainsFirstname");
            _containsSurname = Utility.Xml.GetBool(node, "ContainsSurname");
            _hasUnrealisedRedactions = Utility.Xml.GetBool(node, "HasUnrealisedRedactions");
            _hasRealisedRedactions = Utility.Xml.GetBool(node, "HasRealisedRedactions");

            _ticked = Utility.Xml.GetBool(node, "Ticked");
            _height = Utility.Xml.GetInt(node, "Height");
            _width = Utility.Xml.GetInt(node, "Width");
            _originalHeight = Utility.Xml.GetInt(node, "OriginalHeight");
            _originalWidth = Utility.Xml.GetInt(node, "OriginalWidth");

            LoadDownloadStatus(Utility.Xml.GetValue(node, "DownloadStatus"));

            if (Utility.Xml.HasNode(node, "Tags"))
            {
                foreach (XmlNode tag in node.SelectSingleNode("Tags").ChildNodes)
                {
                    // Duplicate tag names would throw here if _exportTags is a dictionary.
                    _exportTags.Add(tag.Name, tag.InnerText.Trim());
                }
            }
        }

        /// <summary>See Attachment class, this extension inflates specific parts from the NRDF extractor.</summary>
        /// <remarks>After Inflate, the patient journal entry fields are filled and linked into the journal (the object reference added to the journal collection).
        /// The specific part matches <see cref="ExtractCore.Patient.Attachment"/> from related sub entries are not linked. See <see cref="Item.Inflate"/> for more details.</remarks>
        /// <param name="patient">Patient object to be populated</param>
        /// <param name="node">XML node for this object</param>
        public override void Inflate(Patient patient, XmlNode node)
        {
            InflateBasicDetails(node);

            _documentId = Utility.Xml.GetValue(node, "DocumentId");
            _extension = Utility.Xml.GetRedactableValue(node, "Extension");
            _filename = Utility.Xml.GetRedactableValue(node,"FileName");
            _filepath = Utility.Xml.GetRedactableValue(node, "FilePath");     // Not usually included unless specifically enabled in the config.

            _filedata = Utility.Xml.GetValue(node, "FileData");     // Not usually included unless specifically enabled in the config.
            _ocrXml = Utility.Xml.GetValue(node, "OcrXml");
            int.TryParse(Utility.Xml.GetValue(node, "PageCount"), out _pageCount);
            if (_ocrXml.Length > 0)
            {
                _ocrXml = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(_ocrXml));
            }
            _redactionXml = Utility.Xml.GetValue(node, "RedactionXml");
            FixLegacyRedactionXml();
            if (_redactionXml.Length > 0)
            {
                _redactionXml = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(_redactionXml));
            }
            _failureReason = Utility.Xml.GetValue(node, "FailureReason");

            _containsFirstname = Utility.Xml.GetBool(node, "ContainsFirstname");
            _containsSurname = Utility.Xml.GetBool(node, "ContainsSurname");
            _hasUnrealisedRedactions = Utility.Xml.GetBool(node, "HasUnrealisedRedactions");
            _hasRealisedRedactions = Utility.Xml.GetBool(node, "HasRealisedRedactions");

            _ticked = Utility.Xml.GetBool(node, "Ticked");
            string pageList = Utility.Xml.GetValue(node, "TickedPages");
            if (!string.IsNullOrEmpty(pageList))
            {
                foreach (string t in pageList.Split(','))
                {
                    // TickedPages is a comma-separated list such as "1,3,4"; any entry that is not
                    // a number throws.
                    _tickedPages.Add(int.Parse(t));
                }
            }
            _height = Utility.Xml.GetInt(node, "Height");
            _width = Utility.Xml.GetInt(node, "Width");
            _originalHeight = Utility.Xml.GetInt(node, "OriginalHeight");
            _originalWidth = Utility.Xml.GetInt(node, "OriginalWidth");

            LoadDownloadStatus(Utility.Xml.GetValue(node, "DownloadStatus"));

            if (Utility.Xml.HasNode(node, "Tags"))
            {
                foreach (XmlNode tag in node.SelectSingleNode("Tags").ChildNodes)
                {
                    _exportTags.Add(tag.Name, tag.InnerText.Trim());
                }
            }

            // Unlike Inflate(string), this overload links the attachment into the patient's
            // journal and attachment list.
            patient.Journal.Add(this);
            patient.Attachments.Add(this);
        }

        /// <summary>Load from a download status string</summary>
        /// <param name="status">Download status string, in xml format</param>
        private void LoadDownloadStatus(string status)
        {
            // Matching is case-insensitive; an unknown or empty status leaves _downloadStatus
            // unchanged.
            switch (status.ToLower())
            {
                case "excluded":
                {
                    _downloadStatus = AttachmentDownloadStatus.Excluded;
                    break;
                }
                case "notstarted":
                {
                    _downloadStatus = AttachmentDownloadStatus.NotStarted;
                    break;
                }
                case "inprogress":
                {
                    _downloadStatus = AttachmentDownloadStatus.InProgress;
                    break;
                }
                case "downloaded":
                {
                    _downloadStatus = AttachmentDownloadStatus.Downloaded;
                    break;
                }
                case "imported":
                {
                    _downloadStatus = AttachmentDownloadStatus.Imported;
                    break;
                }
            }
        }
        
        /// <summary>Fix problems with legacy redaction xml format</summary>
        private void FixLegacyRedactionXml()
        {
            if (_redactionXml.Length <=0)
                return;

            // New format is 32x32 times as long as the legacy format, so unless data is corrupted, chances are this is the new version.
            var pos = _redactionXml.IndexOf('|');
            // Everything up to and including the first '|' is dropped; for example "abc|ZGF0YQ=="
            // becomes "ZGF0YQ==".
            if (pos >= 0)
            {
                _redactionXml = _redactionXml.Substring(pos + 1);
            }
        }
    }
}
