using System.Xml;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited export of patient clinical vaccination record.
    /// </summary>
    /// <remarks>
    /// This class extends the <see cref="Vaccination"/> class with
    /// fields that are set when a patient clinical record is exported. These
    /// fields are set in <see cref="Inflate"/>.
    /// </remarks>
    public class VaccinationExtract : Vaccination
    {
        #region Methods

        /// <inheritdoc />
        public override void Inflate(Patient patient, XmlNode node)
        {
            InflateBasicDetails(node);

            // Contents is redactable; the vaccination joins the journal and the vaccination list.
            _contents = Xml.GetRedactableValue(node, "Contents");

            patient.Journal.Add(this);
            patient.Vaccinations.Add(this);

        }
        #endregion
    }
}
