using System.Xml;
using System.IO;
using System.Linq;

namespace Extract.Patient.Emis
{
    using ExtractCore.Patient;
    using ExtractCore.Utility;

    /// <summary>
    /// Represents an EMIS file attachment. This encompasses any file attached to the media library, 
    /// including but not limited to, pdf, word, excel, jpg docs.
    /// </summary>
    public class AttachmentEmis : Attachment
    {
        
        /// <summary>
        /// Initialises an attachment that has been serialized in the Emis patient data xml schema.
        /// </summary>
        /// <param name="patient">The patient for whom the attachment applies.</param>
        /// <param name="node">An <se cref="XmlNode"/> representing the serialized attachment</param>
        /// <remarks>
        /// The dataxml contains two types of attachments: 
        /// Attachment
        /// Note
        /// </remarks>
        public override void Inflate(Patient patient, XmlNode node)
        {
            PatientEmis emisPatient = (PatientEmis)patient;
            
            _id = ExtractCore.Utility.Xml.GetValue(node, "RefID");

            // check the type of attachment - for some reason Emis store an additional
            // note for each transcribed document and this isn't stored anywhere else.
            if (node.Name.Equals("Attachment", System.StringComparison.InvariantCultureIgnoreCase))
            {
                emisPatient.InflateBasicDetails(this, node);

                // populate data common to attachment and note                
                _documentId = ExtractCore.Utility.Xml.GetValue(node, "DDSIdentifier");
                // Address stands in for the document id when DDSIdentifier is absent.
                if (string.IsNullOrEmpty(_documentId))
                {
                    _documentId = ExtractCore.Utility.Xml.GetValue(node, "Address");
                }
                _filename.Value = ExtractCore.Utility.Xml.GetValue(node, "Title");
                // Invalid file name characters include path separators, so a title containing a
                // path is flattened into one name, e.g. "a\b.pdf" becomes "a_b.pdf".
                foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                {
                    _filename.Value = _filename.Value.Replace(c, '_');
                }

                foreach (char c in System.IO.Path.GetInvalidPathChars())
                {
                    _filename.Value = _filename.Value.Replace(c, '_');
                }

                // Note: filename may contain a full path
                try
                {
                    try
                    {
                        // Any failure to get the extension is swallowed; falling back to splitting
                        // on dots keeps the text after the last dot without its leading period.
                        _extension.Value = Path.GetExtension(_filename.Value);
                    }
                    catch
                    {
                        try
                        {
                            // try to parse extension from filename
                            string[] parts = _filename.Value.Split(new char[] { '.' });
                            if (parts.Length > 1)
                            {
                                _extension.Value = parts.Last();
                            }
                        }
                        catch
                        {
                        }
                    }

                    // When the title gives no extension, the Address is sanitised the same way and
                    // tried as a second source.
                    if (string.IsNullOrEmpty(_extension.Value))
                    {
                        try
                        {
                            // if we can't get the extension try the address
                            string address = ExtractCore.Utility.Xml.GetValue(node, "Address");
                            foreach (char c in System.IO.Path.GetInvalidPathChars())
                            {
                                address = address.Replace(c, '_');
                            }

                            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                            {
                                address = address.Replace(c, '_');
                            }

                            try
                            {
                                _extension.Value = Path.GetExtension(address);
                            }
                            catch
                            {
                                // try to parse extension from filename
                                string[] parts = address.Split(new char[] { '.' });
                                if (parts.Length > 1)
                                {
                                    _extension.Value = parts.Last();
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch 
                {
                }
                emisPatient.ParseProblemLinkages(this, node);
            
                
                
           

            }
            else if (node.Name.Equals("Note", System.StringComparison.InvariantCultureIgnoreCase))
            {
                // use author id
                _user.Value = emisPatient.LookupPerson(ExtractCore.Utility.Xml.GetValue(node, "AuthorID/RefID"));

                _date.Value = ExtractCore.Utility.Xml.GetDate(node, "AssignedDate", "Time", false);
             
                emisPatient.ParseProblemLinkages(this, node);
   
            }
                            
            // attach to global journal
            patient.Journal.Add(this);
            
            // attach to attachment collection
            patient.Attachments.Add(this);
            
            
        }
        
        /// <summary>
        /// The parameterless inflate does nothing further and always reports success.
        /// </summary>
        override public bool Inflate()
        {
            return true;

        }
 
    }
}
