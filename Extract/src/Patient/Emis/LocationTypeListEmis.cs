/*
 * Builds a list of Emis location types from an xml string as soon as it is constructed. The string
 * is parsed with the Emis medical record default namespace, and each top-level node of the parsed
 * document becomes one entry.
 */
using System.Xml;

namespace Extract.Patient.Emis
{
    using ExtractCore.Patient;
    using ExtractCore.Utility;

    public class LocationTypeListEmis : ItemList<LocationTypeEmis>
    {
        private static readonly string DEFAULTNAMESPACE = "xmlns=\"http://www.e-mis.com/emisopen/MedicalRecord\"";
        private string _xml;

        public LocationTypeListEmis(string xml) : base()
        {
            _xml = xml;
            ParseLocationTypes(_xml);
        }
 
        private void ParseLocationTypes( string xml)
        {
            XmlDocument nodes = Xml.ParseDocument(xml, DEFAULTNAMESPACE);
            foreach (XmlNode node in nodes)
            {
                LocationTypeEmis locationType = new LocationTypeEmis();
                // Ids here come from the GUID child, whereas LocationTypeEmis.Inflate reads RefID.
                locationType.Id = Xml.GetValue(node, "GUID");
                locationType.FreeText.Value = Xml.GetValue(node, "Description");
                this.Add(locationType);
            }
        }
    }
}
