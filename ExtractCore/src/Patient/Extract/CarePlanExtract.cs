using System.Collections.Generic;
using System.Linq;
using System.Xml;

using ExtractCore;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>Extractor's care plan extractor capable of populating a patient's care plan collection</summary>
    /// <remarks>Used by <see cref="ConsultationExtract"/></remarks>
    public class CarePlanExtract : CarePlan
    {
        /// <summary>Instructions ids (<see cref="ExtractCore.Patient.Instruction"/>) for this care plan</summary>
        private List<string> _instructionIds = new List<string>();

        /// <summary>Instructions ids (<see cref="ExtractCore.Patient.Instruction"/>) for this care plan</summary>
        public List<string> InstructionIds
        {
            get { return _instructionIds; }
        }

        /// <summary>See CarePlan class, this extension inflates specific parts from the NRDF extractor.</summary>
        /// <remarks>After Inflate, the patient journal entry fields are filled and linked into the journal (the object reference added to the journal collection).
        /// The specific part matches <see cref="ExtractCore.Patient.CarePlan"/> from related sub entries are not linked. See <see cref="Item.Inflate"/> for more details.</remarks>
        /// <param name="patient">Patient object to be populated</param>
        /// <param name="node">XML node for this object</param>
        public override void Inflate(Patient patient, XmlNode node)
        {
            InflateBasicDetails(node);

            _visitFrequency = Xml.GetRedactableValue(node, "VisitFrequency");
            _goal = Xml.GetRedactableValue(node, "Goal");
            // The three dates are read with the same false flag passed to GetRedactableDate.
            _reviewDate = Xml.GetRedactableDate(node, "ReviewDate", false);
            _nextDueDate = Xml.GetRedactableDate(node, "NextDueDate", false);
            _lastCompletedDate = Xml.GetRedactableDate(node, "LastCompletedDate", false);

            // Only ids are kept here; the instructions themselves are read as separate Instruction
            // entries.
            foreach (XmlNode n in node.SelectNodes("InstructionId"))
            {
                _instructionIds.Add(n.InnerText);
            }

            // The care plan is added to both the journal and the patient's care plan list.
            patient.Journal.Add(this);
            patient.CarePlans.Add(this);
        }
    }
}
