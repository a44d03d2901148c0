using System.Xml;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited export of patient test request header.
    /// </summary>
    /// <remarks>
    /// This class extends the <see cref="TestRequestHeader"/> class with
    /// fields that are set when a patient test request header is exported. These
    /// fields are set in <see cref="Inflate"/>.
    /// </remarks>
    public class TestRequestHeaderExtract : TestRequestHeader
    {
        #region Methods

        /// <inheritdoc />
        public override void Inflate(Patient patient, XmlNode node)
        {
            InflateBasicDetails(node);

            _dateForTest = Xml.GetRedactableDate(node, "DateForTest");
            _lastStatusDate = Xml.GetRedactableDate(node, "LastStatusDate");
            _requestStatus = Xml.GetRedactableValue(node, "RequestStatus");
            _priority = Xml.GetRedactableValue(node, "Priority");
            _NHS = Xml.GetRedactableValue(node, "NHS");
            // These flags use GetBool, unlike medication and referral flags, which compare against
            // "True".
            _innoculationRisk = Xml.GetBool(node, "InnoculationRisk");
            _fasted = Xml.GetBool(node, "Fasted");
            _pregnant = Xml.GetBool(node, "Pregnant");

            // Child TestRequest elements are inflated here, so each also becomes a journal entry
            // before the header is added.
            foreach (XmlNode x in node.SelectNodes("TestRequest"))
            {
                TestRequestExtract t = new TestRequestExtract();
                t.Inflate(patient, x);
                
                _testRequests.Add(t);
            }

            patient.Journal.Add(this);
            patient.TestRequestHeaders.Add(this);

        }

        #endregion
    }
}
