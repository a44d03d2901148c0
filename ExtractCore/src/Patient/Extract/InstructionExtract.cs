using System.Linq;
using System.Xml;

using ExtractCore;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>Extractor's instruction extractor capable of populating a patient's instruction collection</summary>
    /// <remarks>Used by <see cref="ConsultationExtract"/></remarks>
    public class InstructionExtract : Instruction
    {
        /// <summary>See Instruction class, this extension inflates specific parts from the NRDF extractor.</summary>
        /// <remarks>After Inflate, the patient journal entry fields are filled and linked into the journal (the object reference added to the journal collection).
        /// The specific part matches <see cref="ExtractCore.Patient.Instruction"/> from related sub entries are not linked. See <see cref="Item.Inflate"/> for more details.</remarks>
        /// <param name="patient">Patient object to be populated</param>
        /// <param name="node">XML node for this object</param>
        public override void Inflate(Patient patient, XmlNode node)
        {
            InflateBasicDetails(node);
            _lastCompleted = Xml.GetRedactableDate(node, "LastCompleted", false);
            _lastCompletedBy = Xml.GetRedactableValue(node, "LastCompletedBy");
            // Instructions go only into the journal; no other patient list is filled here.
            patient.Journal.Add(this);
        }
    }
}
