using System.Xml;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited export of patient test request.
    /// </summary>
    /// <remarks>
    /// This class extends the <see cref="TestRequest"/> class with
    /// fields that are set when a patient test request is exported. These
    /// fields are set in <see cref="Inflate"/>.
    /// </remarks>
    public class TestRequestExtract : TestRequest
    {
        #region Methods

        /// <inheritdoc />
        public override void Inflate(Patient patient, XmlNode node)
        {
            InflateBasicDetails(node);

            _lastStatusDate = Xml.GetRedactableDate(node, "LastStatusDate");

            // Requests go into the journal but not into any patient list; they can be reached only
            // through their header's test requests.
            patient.Journal.Add(this);

        }
        #endregion
    }
}
