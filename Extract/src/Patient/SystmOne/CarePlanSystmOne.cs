/*
 * Builds a care plan from a SystmOne care plan XML element, reading its basic details, name,
 * description, visit frequency, aim, dates, nested instructions and problem links, then adds the
 * plan to the patient's journal and care plan lists. Nested instructions are tied to the plan only
 * through the care plan id set on them here, which the patient-level linking step resolves
 * afterwards.
 */
using Extract.Clinical;
using ExtractCore.Patient;
using ExtractCore.Utility;
using System.Xml;

namespace Extract.Patient.SystmOne
{
    public class CarePlanSystmOne : CarePlan
    {
        public override void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            PatientSystmOne.InflateBasicDetails(this, node);
            _term.Value                 = Xml.GetValue(node, "CarePlanName");
            _freeText.Value             = Xml.GetValue(node, "Description");
            _visitFrequency.Value       = Xml.GetValue(node, "VisitFrequency");
            _goal.Value                 = Xml.GetValue(node, "Aim");
            _reviewDate.Value           = Xml.GetDate(node, "ReviewDate");
            _nextDueDate.Value          = Xml.GetDate(node, "NextDueDate");
            _lastCompletedDate.Value    = Xml.GetDate(node, "LastCompletedDate");

            // Inflate any included instructions
            foreach (XmlNode instructionNode in node.SelectNodes("Instructions/CarePlanInstruction"))
            {
                var instruction         = new InstructionSystmOne();
                instruction.Inflate(patient, instructionNode);
                // Inflate set the instruction's Id to its Order value, so order 2 in a plan with
                // id "abc" becomes "abc.2"; Date is then replaced by the plan's own date.
                instruction.Id          = _id + "." + instruction.Id;
                instruction.Date        = _date;
                instruction.SetCareplanId(_id);
            }

            PatientSystmOne.ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
            patient.CarePlans.Add(this);
        }
    }
}
