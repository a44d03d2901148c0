/*
 * Builds a vaccination from its XML node when the node has a RefID. The patient's shared helpers
 * fill in its details and problem links, and the vaccination is then added to the journal and the
 * vaccination list.
 */
using ExtractCore.Patient;
using ExtractCore.Utility;
using System.Xml;

namespace Extract.Patient.Emis
{
    public class VaccinationEmis : ExtractCore.Patient.Vaccination
    {
        public override void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            _id = Xml.GetValue(node, "RefID");

            if (string.IsNullOrEmpty(_id))
            {
                return;
            }

            (patient as PatientEmis).InflateBasicDetails(this, node);

            (patient as PatientEmis).ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
            patient.Vaccinations.Add(this);
        }
    }
}
