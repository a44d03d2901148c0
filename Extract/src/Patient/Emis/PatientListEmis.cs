/*
 * Turns a patient-search response into a list of patient stubs. The XML held in _xml is parsed
 * under the MedicalRecord namespace, and each matching Patient node becomes a stub built by
 * PatientEmis.ParseSearchStub.
 */
using System.Xml;
using ExtractCore.Utility;
using ExtractCore.Patient;

namespace Extract.Patient.Emis
{
    // Inside the namespace, so that it wins over the namespace Extract.Utility.
    using Utility = ExtractCore.Utility;

    public class PatientListEmis : PatientList
    {
        public PatientListEmis(string xml, ExtractCore.ClinicalSystem system) :
            base(xml, system)
        {
        }

        public override void Inflate()
        {
            XmlDocument doc = Utility.Xml.ParseDocument(_xml, "xmlns=\"http://www.e-mis.com/emisopen/MedicalRecord\"");
            XmlNodeList nodes = doc.SelectNodes("PatientMatches/PatientList/Patient");
            foreach (XmlNode node in nodes)
            {
                ExtractCore.Patient.Patient p = PatientEmis.ParseSearchStub(_system, node);
                // A stub is not added when GetPatientById already finds its Id, so the first match
                // for an Id is kept.
                if (GetPatientById(p.Id) == null)
                {
                    Add(p);
                }
            }
        }
    }
}
