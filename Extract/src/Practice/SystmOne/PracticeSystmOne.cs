using System.Xml;
using ExtractCore.Utility;

namespace Extract.Practice.SystmOne
{
    /// <summary>
    /// The practice as the GetOrganisationMetaData reply describes it; the same reply holds the
    /// users read by UserListSystmOne.
    /// </summary>
    public class PracticeSystmOne : ExtractCore.Clinical.Practice
    {
        public PracticeSystmOne(string xml) : base(xml) { }

        public override void Inflate()
        {
            try
            {
                XmlDocument doc = Xml.ParseDocument(_xml, "");
                XmlNode node = doc.SelectSingleNode("//Response/Organisation");
                if (node == null)
                {
                    throw new ExtractCore.Clinical.SystmOneParseException("Missing organisation node");
                }

                // The id is the practice's national (ODS) code, which the federated check
                // compares with the configured practice.
                _id = Xml.GetValue(node, "ODSCode");
                _name = Xml.GetValue(node, "Name");

                // Same address elements as the patient demographics.
                _address.HouseName.Value = Xml.GetValue(node, "Address/HouseName");
                _address.HouseNo.Value = Xml.GetValue(node, "Address/HouseNumber");
                _address.Road.Value = Xml.GetValue(node, "Address/Road");
                _address.Village.Value = Xml.GetValue(node, "Address/Locality");
                _address.Town.Value = Xml.GetValue(node, "Address/Town");
                _address.County.Value = Xml.GetValue(node, "Address/County");
                _address.PostCode.Value = Xml.GetValue(node, "Address/Postcode");

                _inflated = true;
            }
            catch (ExtractCore.ExtractException ee)
            {
                throw new ExtractCore.Clinical.PracticeInflationException(ee);
            }
        }
    }
}
