using System.Xml;
using ExtractCore;
using ExtractCore.Patient;
using ExtractCore.Utility;

namespace Extract.Patient.Microtest
{
    /// <summary>
    /// A list of patient stubs.
    /// </summary>
    public class PatientListMicrotest : PatientList
    {
        /// <summary>
        /// Constructor for patient list
        /// </summary>
        /// <param name="xml">XML used to build the list</param>
        /// <param name="system">The clinical system</param>
        public PatientListMicrotest(string xml, ClinicalSystem system) : base(xml, system)
        {
            // The values are stored again here for use by Inflate.
            _xml = xml;
            _system = system;
        }
        
        /// <summary>
        /// Inflate the list
        /// </summary>
        override public void Inflate()
        {
            XmlDocument xmlDoc = Xml.ParseDocument(_xml, "");
            foreach (XmlNode node in xmlDoc.SelectNodes("//patient"))
            {
                // Each patient element becomes a search stub with demographics only; its full
                // record is not loaded.
                this.Add(PatientMicrotest.ParseSearchStub(_system, node));
            }
        }
    }
}
