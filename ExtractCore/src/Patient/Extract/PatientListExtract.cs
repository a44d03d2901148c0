using System.Xml;
using ExtractCore.Clinical;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited export of a list of patient clinical records.
    /// </summary>
    public class PatientListExtract : PatientList
    {
        #region Methods

        /// <param name="xml"></param>
        /// <param name="system"></param>
        public PatientListExtract(string xml, ClinicalSystem system = null)
            : base(xml, system)
        {
        }

        /// <inheritdoc />
        public override void Inflate()
        {
            // Only direct PatientList/Patient children are read, and each one is parsed for
            // demographics only.
            XmlDocument lpPatients = Xml.ParseDocument(_xml);
            XmlNodeList lpNodes = lpPatients.SelectNodes("PatientList/Patient");

            foreach (XmlNode i in lpNodes)
            {
                // The patient id is taken from the list entry's own Id element before its XML is
                // inflated.
                PatientExtract lPatient = new PatientExtract(Xml.GetValue(i, "Id"), _system);
                lPatient.Inflate(i.OuterXml, true);

                Add(lPatient);
            }
        }

        /// <summary>
        /// Remove a patient from the list.
        /// </summary>
        /// <param name="p"></param>
        public void RemovePatient(Patient p)
        {
            Remove(p);
        }

        #endregion
    }
}
