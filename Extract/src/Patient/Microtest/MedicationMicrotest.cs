/*
 * Turns one drug XML node into a medication for the patient, or skips it when the drug type is
 * "deleted". It picks a date from up to three attributes, reads the SNOMED code, name, dose,
 * quantity, user and issue details, then links the medication into its consultation when that id
 * is known. AddToPatient only becomes true on the path that reaches the end. InflateDrugs reads
 * it, so a skipped deleted drug is never put in the journal.
 */
using System.Security;
using System.Xml;
using ExtractCore.Patient;
using ExtractCore.Utility;

namespace Extract.Patient.Microtest
{
    /// <summary>
    /// A medication.
    /// </summary>
    public class MedicationMicrotest : Medication
    {
        /// <summary>
        /// Inflate the object with XmlNode.
        /// </summary>
        /// <param name="patient">Patient to add event to.</param>
        /// <param name="node">XmlNode to inflate the object with.</param>
        override public void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            _id = Xml.TryGetAttributeValue(node, "record_number");
            string drugType = Xml.TryGetAttributeValue(node, "drug_type");
            // The current flag is set before the deleted check. A deleted drug therefore returns
            // with that flag, no date, and no entry in any list.
            _isCurrent = drugType.Equals("current", System.StringComparison.InvariantCultureIgnoreCase);
            if (drugType.Equals("deleted", System.StringComparison.InvariantCultureIgnoreCase))
            {
                // Ignore deleted drugs
                return;
            }
            _date.Value = Xml.TryGetAttributeDate(node, "prescribed_date");
            // MinValue is treated as no date, so the fallback order is prescribed_date, then
            // pdose_record_date, then last_review.
            if(_date.Value == System.DateTime.MinValue)
            {
                _date.Value = Xml.TryGetAttributeDate(node, "pdose_record_date");
            }
            if(_date.Value == System.DateTime.MinValue)
            {
                _date.Value = Xml.TryGetAttributeDate(node, "last_review");
            }
            if(_date.Value == System.DateTime.MinValue)
            {
                // When all three dates are missing, only the date format changes to Y.
                _dateFormat = DateFormat.Y;
            }
            _code.Value = Xml.TryGetAttributeValue(node, "SNOMED_ID");
            if (!string.IsNullOrEmpty(_code.Value))
            {
                _scheme = "SNOMED";
            }
            string status = Xml.TryGetAttributeValue(node, "status");
            _isRepeat = status.Equals("repeat", System.StringComparison.InvariantCultureIgnoreCase);
            // Name, dose, quantity and user are XML-escaped. Code, review interval and issue count
            // are stored as read.
            _term.Value = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "drug_name")); ;
            _dose.Value = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "dose_abbrev")); ;
            _quantity.Value = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "quantity"));
            _user.Value = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "user_fullname"));
            _daysBetweenIssues.Value = Xml.TryGetAttributeValue(node, "review_interval");
            _numberOfIssues.Value = Xml.TryGetAttributeInt(node, "total_prescribed");
            string consultationId = Xml.TryGetAttributeValue(node, "consultation_id");
            // An unknown or empty consultation id leaves the medication only in the patient's
            // medication list.
            if(patient.Consultations.Dictionary().ContainsKey(consultationId))
            {
                patient.Consultations.Dictionary()[consultationId].Items.Add(this);
            }
            AddToPatient = true;
            patient.Medications.Add(this);            
        }

        /// <summary>
        /// Should this encounter be added to the patient object?
        /// </summary>
        public bool AddToPatient;
    }
}
