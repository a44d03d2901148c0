using System.Xml;
using System.Collections.Generic;
using System.Xml.XPath;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited export of patient medication record.
    /// </summary>
    /// <remarks>
    /// This class extends the <see cref="Medication"/> class with
    /// fields that are set when a patient medication record is exported. These
    /// fields are set in <see cref="Inflate"/>.
    /// </remarks>
    public class MedicationExtract : Medication
    {
        #region Methods

        /// <inheritdoc />
        public override void Inflate(Patient patient, XmlNode node)
        {
            InflateBasicDetails(node);

            // Dose and quantity, like every redactable field read below, go through the redactable
            // readers so that values withheld in the export are handled the same way as elsewhere.
            _dose = Xml.GetRedactableValue(node, "Dose");
            _quantity = Xml.GetRedactableValue(node, "Quantity");
            // Only the exact string "True" counts as true; "true", "1" or a missing element all
            // leave the flag false.
            _isRepeat = Xml.GetValue(node, "IsRepeat") == "True";
            _isCurrent = Xml.GetValue(node, "IsCurrent") == "True";
            _endDate = Xml.GetRedactableDate(node, "EndDate");
            _endReason = Xml.GetRedactableValue(node, "EndReason");
            _endFreeText = Xml.GetRedactableValue(node, "EndFreeText");
            _endedBy = Xml.GetRedactableValue(node, "EndedBy");
            _numberOfIssues = Xml.GetRedactableInt(node, "NumberOfIssues");
            _remainingIssues = Xml.GetRedactableInt(node, "RemainingIssues");
            _daysBetweenIssues = Xml.GetRedactableValue(node, "DaysBetweenIssues");
            _lastIssueDate = Xml.GetRedactableDate(node, "LastIssueDate");
            _reviewDate = Xml.GetRedactableDate(node, "ReviewDate");

            /* Keep track of issue ids */
            foreach (XmlNode issueIdNode in node.SelectNodes("IssueId"))
            {
                _issueIds.Add(issueIdNode.InnerText);
            }

            // The medication is added to both the journal and the medication list, so journal-wide
            // id lookups can find it as well as medication lookups.
            patient.Journal.Add(this);
            patient.Medications.Add(this);

        }

        #endregion

        // --------------------------------------------------------------------
        
        #region Fields

        /// <summary>
        /// List of ids of issues associated with repeat prescription. These are
        /// interrogated to form <see cref="Medication.Issues"/>.
        /// </summary>
        protected List<string> _issueIds = new List<string>();

        #endregion

        // --------------------------------------------------------------------

        #region Properties

        internal List<string> IssueIds
        {
            get { return _issueIds; }
        }

        #endregion

    }
}
