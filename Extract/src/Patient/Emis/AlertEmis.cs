using System.Xml;

namespace Extract.Patient.Emis
{
    using ExtractCore.Patient;
    using ExtractCore.Utility;

    /// <summary>
    /// Represents an EMIS patient alert
    /// </summary>
    public class AlertEmis : Alert
    {

        /// <summary>
        /// Initialises an alert that has been serialized in the Emis patient data xml schema.
        /// </summary>
        /// <param name="patient">The patient for which the alert applies.</param>
        /// <param name="node">An <se cref="XmlNode"/> representing the serialized alert</param>
        public override void Inflate(Patient patient, XmlNode node)
        {
            // Prefers RefID as the identifier and falls back to GUID when RefID is absent or
            // empty.
            _id = Xml.GetValue(node, "RefID");
            if (string.IsNullOrEmpty(_id))
            {
                _id = Xml.GetValue(node, "GUID");
            }
           
            InflateBasicDetails(node);
            
            foreach (XmlNode qualifierNode in node.SelectNodes("QualifierList/Qualifier"))
            {
                int group = Xml.GetInt(qualifierNode, "Group");
                int id = Xml.GetInt(qualifierNode, "QualifierItemID");
                // Only qualifiers in group 4 set severity; when several match, the last one wins,
                // and unknown ids leave severity unset.
                if (group == 4)
                {
                    switch (id)
                    {
                        case 17:
                            _severity.Value = "Mild";
                            break;
                        case 18:
                            _severity.Value = "Moderate";
                            break;
                        case 19:
                            _severity.Value = "Severe";
                            break;
                        case 23:
                            _severity.Value = "Uncertain";
                            break;
                    }
                }
            }
        }
    }
}
