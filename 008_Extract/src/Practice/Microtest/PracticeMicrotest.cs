using System.Xml;
using ExtractCore.Utility;

namespace Extract.Practice.Microtest
{
    /// <summary>
    /// The practice as the pmsystems.practice.load reply describes it. Like reg.load, the
    /// reply carries its fields as child elements.
    /// </summary>
    public class PracticeMicrotest : ExtractCore.Clinical.Practice
    {
        public PracticeMicrotest(string xml) : base(xml) { }

        public override void Inflate()
        {
            try
            {
                XmlDocument doc = Xml.ParseDocument(_xml, "");
                XmlNode node = doc.SelectSingleNode("//practice");
                if (node == null)
                {
                    throw new ExtractCore.Clinical.MicrotestException("Missing practice node");
                }

                // The id is the practice NACS code, as session.create reports it.
                _id = Xml.GetValue(node, "nacs");
                _name = Xml.GetValue(node, "name");

                _address.HouseName.Value = Xml.GetValue(node, "housename");
                _address.Road.Value = Xml.GetValue(node, "roadname");
                _address.Village.Value = Xml.GetValue(node, "locality");
                _address.Town.Value = Xml.GetValue(node, "post_town");
                _address.County.Value = Xml.GetValue(node, "county");
                _address.PostCode.Value = Xml.GetValue(node, "postcode");

                _inflated = true;
            }
            catch (ExtractCore.ExtractException ee)
            {
                throw new ExtractCore.Clinical.PracticeInflationException(ee);
            }
        }
    }
}
