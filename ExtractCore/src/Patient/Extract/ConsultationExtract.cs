using System.Linq;
using System.Xml;

using ExtractCore;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>Extractor's consultation extractor capable of populating a patient's consultation collection</summary>
    /// <remarks>Holder of populated sub-objects of a consultation</remarks>
    public class ConsultationExtract : Consultation
    {
        /// <summary>See Consultation class, this extension inflates specific parts from the NRDF extractor.</summary>
        /// <remarks>After Inflate, the patient journal entry fields are filled and linked into the journal (the object reference added to the journal collection).
        /// The specific part matches <see cref="ExtractCore.Patient.Consultation"/> from related sub entries are not linked. See <see cref="Item.Inflate"/> for more details.</remarks>
        /// <param name="patient">Patient object to be populated</param>
        /// <param name="node">XML node for this object</param>
        public override void Inflate(Patient patient, XmlNode node)
        {
            // The base Inflate runs first, and the basic details are then read again from the same
            // node.
            base.Inflate(patient, node);

            InflateBasicDetails(node);
            _location = Xml.GetRedactableValue(node, "Location");
            _locationType = Xml.GetRedactableValue(node, "LocationType");
            // Each child type is read in this fixed order; each extractor adds itself to the
            // patient's journal.
            _items.Inflate(patient, typeof(ProblemExtract), node, "Problem");
            _items.Inflate(patient, typeof(AlertExtract), node, "Alert");
            _items.Inflate(patient, typeof(AllergyExtract), node, "Allergy");
            _items.Inflate(patient, typeof(AttachmentExtract), node, "Attachment");
            _items.Inflate(patient, typeof(CarePlanExtract), node, "CarePlan");
            _items.Inflate(patient, typeof(InstructionExtract), node, "Instruction");
            _items.Inflate(patient, typeof(MedicationExtract), node, "Medication");
            _items.Inflate(patient, typeof(ReadCodeExtract), node, "ReadCode");
            _items.Inflate(patient, typeof(RecallExtract), node, "Recall");
            _items.Inflate(patient, typeof(ReferralExtract), node, "Referral");
            _items.Inflate(patient, typeof(RelationshipExtract), node, "Relationship");
            _items.Inflate(patient, typeof(TestRequestHeaderExtract), node, "TestRequestHeader");
            _items.Inflate(patient, typeof(TestResultExtract), node, "TestResult");
            _items.Inflate(patient, typeof(VaccinationExtract), node, "Vaccination");
    
            // The consultation joins the journal after all of its child entries.
            patient.Journal.Add(this);
        }
    }
}
