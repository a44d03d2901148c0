/*
 * Turns one Emis Medication or Issue element into a medication record. The base class fills its
 * fields first. A node without a GUID is then treated as deleted and left out of every list.
 * Otherwise the author and dates are resolved through the patient, drug coding and prescription
 * counts are read, and problem links are parsed. The item is then added to the journal and to
 * either the issues or the medications list.
 */
using System.Xml;

namespace Extract.Patient.Emis
{
    using ExtractCore.Patient;
    using ExtractCore.Utility;

    /// <summary>
    /// Represents a patient medication or issue item.
    /// </summary>
    public class MedicationEmis : Medication
    {
        /// <summary>
        /// Initialises a medication that has been serialized in the Emis patient data xml schema.
        /// </summary>
        /// <param name="patient">The patient for whom the medication applies.</param>
        /// <param name="node">An <se cref="XmlNode"/> representing the serialized medication</param>
        public override void Inflate(Patient patient, XmlNode node)
        {
            base.Inflate(patient, node);

            _id = Xml.GetValue(node, "GUID");
            if (string.IsNullOrEmpty(_id))
            {
                // medication has been deleted
                return;
            }

            PatientEmis emisPatient = (PatientEmis)patient;
            _user.Value = emisPatient.LookupPerson(Xml.GetValue(node, "OriginalAuthor/User/RefID"));

            emisPatient.InflateBasicDate(this, node);

            _code.Value = Xml.GetValue(node, "Drug/PreparationID/Value");
            _scheme = Xml.GetValue(node, "Drug/PreparationID/Scheme");
            _mapCode.Value = Xml.GetValue(node, "Drug/PreparationID/MapCode");
            _mapScheme.Value = Xml.GetValue(node, "Drug/PreparationID/MapScheme");
            _term.Value = Xml.GetValue(node, "Drug/PreparationID/Term");
            // The header comes from the parent element's Header, not from this node.
            _header.Value = Xml.GetValue(node, "../Header/Term");
            _dose.Value = Xml.GetValue(node, "Dosage");
            _quantity.Value = Xml.GetValue(node, "QuantityRepresentation");
            _endDate.Value = Xml.GetDate(node, "DateRxExpire", false);
            _freeText.Value = Xml.GetValue(node, "RxText");
            _numberOfIssues.Value = Xml.GetInt(node, "IssueCount");
            // Remaining issues are authorised minus already issued, floored at zero:
            // AuthorisedIssue 6 with IssueCount 2 gives 4, while 2 with 5 gives -3 and becomes 0.
            _remainingIssues.Value = Xml.GetInt(node, "AuthorisedIssue") - _numberOfIssues.Value;
            
            if (_remainingIssues.Value<0)
            {
                _remainingIssues.Value = 0;
            }

            _daysBetweenIssues.Value = Xml.GetValue(node, "Duration");
            _lastIssueDate.Value = Xml.GetDate(node, "DateLastIssue", false);
            _reviewDate.Value = Xml.GetDate(node, "RxReviewDate", false);
            // Anything other than ACUTE, an empty value included, counts as a repeat; any status
            // but P counts as current.
            _isRepeat = Xml.GetValue(node, "PrescriptionType") != "ACUTE";
            _isCurrent = Xml.GetValue(node, "Status")!="P";

            _repeatId = Xml.GetValue(node, "OldGUID");
            
            // parse any problem linkages
            emisPatient.ParseProblemLinkages(this, node);
            
            patient.Journal.Add(this);
            // Issue elements go to Issues; every other element name goes to Medications.
            if (node.Name == "Issue")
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
