using System.Xml;
using ExtractCore.Utility;

namespace Extract.Practice.Microtest
{
    /// <summary>
    /// The practice as the pmsystems.practice.load reply describes it. Like reg.load, the
    /// reply carries its fields as child elements; a reply without a practice element leaves
    /// them empty.
    /// </summary>
    public class PracticeMicrotest : ExtractCore.Clinical.Practice
    {
        public PracticeMicrotest(string xml) : base(xml) { }

        public override void Inflate()
        {
            XmlDocument doc = Xml.ParseDocument(_xml, "");

            // The id is the practice NACS code, as session.create reports it.
            _id = Xml.GetValue(doc, "//practice/nacs");
            _name = Xml.GetValue(doc, "//practice/name");
            _address.HouseName.Value = Xml.GetValue(doc, "//practice/housename");
            _address.Road.Value = Xml.GetValue(doc, "//practice/roadname");
            _address.Village.Value = Xml.GetValue(doc, "//practice/locality");
            _address.Town.Value = Xml.GetValue(doc, "//practice/post_town");
            _address.County.Value = Xml.GetValue(doc, "//practice/county");
            _address.PostCode.Value = Xml.GetValue(doc, "//practice/postcode");
            _inflated = true;
        }
    }
}
