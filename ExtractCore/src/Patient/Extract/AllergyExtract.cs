using System.Linq;
using System.Xml;

using ExtractCore;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>Extractor's allergy extractor capable of populating a patient's allergy collection</summary>
    /// <remarks>Used by <see cref="ConsultationExtract"/></remarks>
    public class AllergyExtract : Allergy
    {
        /// <summary>See Allergy class, this extension inflates specific parts from the NRDF extractor.</summary>
        /// <remarks>After Inflate, the patient journal entry fields are filled and linked into the journal (the object reference added to the journal collection).
        /// The specific part matches <see cref="ExtractCore.Patient.Allergy"/> from related sub entries are not linked. See <see cref="Item.Inflate"/> for more details.</remarks>
        /// <param name="patient">Patient object to be populated</param>
        /// <param name="node">XML node for this object</param>
        public override void Inflate(Patient patient, XmlNode node)
        {
            // The base details are read before the allergy-specific fields.
            InflateBasicDetails(node);

            _allergyType = Xml.GetRedactableValue(node, "AllergyType");
            _episodicity = Xml.GetRedactableValue(node, "Episodicity");

            // The allergy is added to both the journal and the patient's allergy list.
            patient.Journal.Add(this);
            patient.Allergies.Add(this);
        }
    }
}
