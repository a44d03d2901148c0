/*
 * Fills a medication from a SystmOne Medication or RepeatMedication element, taking the user from
 * the enclosing event's DoneBy and the drug, dose, quantity, issue and end details from child
 * elements. It then adds the medication to the journal and to either the patient's issue list or
 * medication list.
 */
using Extract.Clinical;
using ExtractCore.Patient;
using ExtractCore.Utility;
using System;
using System.Xml;

namespace Extract.Patient.SystmOne
{
    public class MedicationSystmOne : Medication
    {
        public override void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            base.Inflate(patient, node);

            _user.Value         = Clinical.SystmOne.ExtractUser(Xml.GetValue(node, @"../@DoneBy"));
            // Each inflation gets a fresh GUID, so the same element parsed twice gives two
            // different ids.
            _id                 = Guid.NewGuid().ToString();
            _date.Value         = Xml.GetDate(node, "StartDate");
            _dateEntered        = _date;
            _code.Value         = Xml.GetValue(node, "Drug/@ProductID");
            _scheme             = Xml.GetValue(node, "Drug/@Scheme");
            _term.Value         = Xml.GetValue(node, "Drug/@Name");

            _dose.Value         = Xml.GetValue(node, "Dose");
            _quantity.Value     = Xml.GetValue(node, "Quantity");
            _endDate.Value      = Xml.GetDate(node, "EndDate");
            _endReason.Value    = Xml.GetValue(node, "EndReason");
            _endedBy.Value      = Clinical.SystmOne.ExtractUser(Xml.GetValue(node, "EndedBy"));
            _numberOfIssues.Value   = Xml.GetInt(node, "NumberOfIssues");
            _remainingIssues.Value  = Xml.GetInt(node, "RemainingIssues");
            _daysBetweenIssues.Value= Xml.GetValue(node, "DaysBetweenIssues");
            _lastIssueDate.Value    = Xml.GetDate(node, "LastIssueDate");
            _reviewDate.Value       = Xml.GetDate(node, "ReviewDate");

            // Repeat status comes from the element name, so RepeatMedication is a repeat and
            // Medication is not.
            _isRepeat = node.Name.Contains("Repeat");
            // Not current once an end reason or an "ended by" is present and the end date has
            // passed.
            _isCurrent = !((Xml.GetValue(node, "EndReason").Length > 0 || Xml.GetValue(node, "EndedBy").Length > 0)
                            && _endDate.Value <= DateTime.Now);
            _repeatId = Xml.GetValue(node, "RepeatIssue");

            PatientSystmOne.ParseProblemLinkages(this, node);
            patient.Journal.Add(this);
            // Elements with a RepeatIssue child go to Issues; all others go to Medications.
            if (Xml.HasNode(node, "RepeatIssue"))
            {
                patient.Issues.Add(this);
            }
            else
            {
                patient.Medications.Add(this);
            }
        }
    }
}
