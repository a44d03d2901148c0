using System.Xml;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited export of patient clinical recall record.
    /// </summary>
    /// <remarks>
    /// This class extends the <see cref="Recall"/> class with
    /// fields that are set when a patient clinical record is exported. These
    /// fields are set in <see cref="Inflate"/>.
    /// </remarks>
    public class RecallExtract : Recall
    {
        #region Methods

        /// <inheritdoc />
        public override void Inflate(Patient patient, XmlNode node)
        {
            InflateBasicDetails(node);

            // Recalls carry only a date on top of the basic details.
            _recallDate = Xml.GetRedactableDate(node, "RecallDate");

            // Journal first, then the recall list, matching the other entry types.
            patient.Journal.Add(this);
            patient.Recalls.Add(this);
        }
        #endregion
    }
}
