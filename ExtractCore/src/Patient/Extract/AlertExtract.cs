using System.Linq;
using System.Xml;

using ExtractCore;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>Extractor's alert extractor capable of populating a patient's alert collection</summary>
    /// <remarks>Used by <see cref="ConsultationExtract"/></remarks>
    public class AlertExtract : Alert
    {
        /// <summary>See Alert class, this extension inflates specific parts from the NRDF extractor.</summary>
        /// <remarks>After Inflate, the patient journal entry fields are filled and linked into the journal (the object reference added to the journal collection).
        /// The specific part matches <see cref="ExtractCore.Patient.Alert"/> from related sub entries are not linked. See <see cref="Item.Inflate"/> for more details.</remarks>
        /// <param name="patient">Patient object to be populated</param>
        /// <param name="node">XML node for this object</param>
        public override void Inflate(Patient patient, XmlNode node)
        {
            // The base details are read before the Severity field.
            InflateBasicDetails(node);

            _severity = Xml.GetRedactableValue(node, "Severity");
            
            // The alert is added to both the journal and the patient's alert list, so it is
            // reachable from each.
            patient.Journal.Add(this);
            patient.Alerts.Add(this);
        }
    }
}
