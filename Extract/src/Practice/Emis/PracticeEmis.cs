using System.Xml;
using ExtractCore.Utility;

namespace Extract.Practice.Emis
{
    /// <summary>
    /// The practice as the GetOrganisation call describes it: the same document that holds the
    /// UserList read by UserListEmis.
    /// </summary>
    public class PracticeEmis : ExtractCore.Clinical.Practice
    {
        public PracticeEmis(string xml) : base(xml) { }

        public override void Inflate()
        {
            try
            {
                // The namespace is stripped as for the user list, so the paths below are
                // unprefixed.
                XmlDocument doc = Xml.ParseDocument(_xml, "xmlns=\"http://www.e-mis.com/emisopen/MedicalRecord\"");
                XmlNode node = doc.DocumentElement;

                _id = Xml.GetValue(node, "NationalPracticeCode");
                _name = Xml.GetValue(node, "Name");

                // Address parts use the same element names as a patient's registration address.
                _address.HouseName.Value = Xml.GetValue(node, "Address/houseNameFlat");
                _address.Road.Value = Xml.GetValue(node, "Address/Street");
                _address.Village.Value = Xml.GetValue(node, "Address/Village");
                _address.Town.Value = Xml.GetValue(node, "Address/Town");
                _address.County.Value = Xml.GetValue(node, "Address/County");
                _address.PostCode.Value = Xml.GetValue(node, "Address/PostCode");

                _inflated = true;
            }
            catch (ExtractCore.ExtractException ee)
            {
                throw new ExtractCore.Clinical.PracticeInflationException(ee);
            }
        }
    }
}
