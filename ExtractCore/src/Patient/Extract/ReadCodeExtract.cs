using System.Xml;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited export of patient clinical read code record.
    /// </summary>
    /// <remarks>
    /// This class extends the <see cref="ReadCode"/> class with
    /// fields that are set when a patient clinical record is exported. These
    /// fields are set in <see cref="Inflate"/>.
    /// </remarks>
    public class ReadCodeExtract : ReadCode
    {
        #region Methods

        /// <inheritdoc />
        public override void Inflate(Patient patient, XmlNode node)
        {
            InflateBasicDetails(node);

            // Numeric fields stay as strings, so values, units and ranges are not parsed or
            // checked here.
            _numericValue = Xml.GetRedactableValue(node, "NumericValue");
            _numericUnits = Xml.GetRedactableValue(node, "NumericUnits");
            _numericMaximum = Xml.GetRedactableValue(node, "NumericMaximum");
            _numericMinimum = Xml.GetRedactableValue(node, "NumericMinimum");

            // Read codes go into the journal and the read code list; test results resolve their
            // ids only against the read code list.
            patient.Journal.Add(this);
            patient.ReadCodes.Add(this);

        }

        #endregion
    }
}
