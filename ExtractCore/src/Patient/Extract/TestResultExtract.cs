using System.Xml;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited export of patient test result.
    /// </summary>
    /// <remarks>
    /// This class extends the <see cref="TestResult"/> class with
    /// fields that are set when a patient test result is exported. These
    /// fields are set in <see cref="Inflate"/>.
    /// </remarks>
    public class TestResultExtract : TestResult
    {
        #region Methods

        /// <inheritdoc />
        public override void Inflate(Patient aPatient, XmlNode node)
        {
            InflateBasicDetails(node);

            _resultIndicator = Xml.GetRedactableValue(node, "ResultIndicator");
            // The element name includes a trailing space, so this looks up "FollowUp " exactly as
            // written.
            _followUp = Xml.GetRedactableValue(node, "FollowUp ");

            // Only ids are stored here; ConnectTestResultReadCodes resolves them after all read
            // codes are loaded.
            foreach (XmlNode i in node.SelectNodes("ReadCodeId"))
            {
                _resultIds.Add(i.InnerText);
            }

            aPatient.Journal.Add(this);
            aPatient.TestResults.Add(this);
            
        }

        #endregion
    }
}
