/*
 * Builds an instruction from its XML element, taking its id from the Order value instead of the
 * generated GUID, records completion details and problem links, and adds it to the journal; care
 * plan parsing calls SetCareplanId afterwards to tie it to a plan.
 */
using Extract.Clinical;
using ExtractCore.Patient;
using ExtractCore.Utility;
using System.Xml;

namespace Extract.Patient.SystmOne
{
    public class InstructionSystmOne : Instruction
    {
        public override void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            PatientSystmOne.InflateBasicDetails(this, node);
            _id = Xml.GetValue(node, "Order");
            _freeText.Value = Xml.GetValue(node, "InstructionText");
            _lastCompleted.Value = Xml.GetDate(node, "LastCompletedDate");
            _lastCompletedBy.Value = Clinical.SystmOne.ExtractUser(Xml.GetValue(node, "LastCompletedBy"));

            PatientSystmOne.ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
        }

        public void SetCareplanId(string id)
        {
            _carePlanId = id;
        }
    }
}
