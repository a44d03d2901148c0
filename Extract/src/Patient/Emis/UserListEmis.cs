/*
 * Parses the user list XML and adds a UserEmis for each user marked as an active account. It
 * accepts either a document of UserList/User entries or a single UserDetails/Person.
 */
using System.Xml;
using ExtractCore.Utility;
using ExtractCore.Patient;

namespace Extract.Patient.Emis
{
    public class UserListEmis : UserList
    {
        public override void Inflate(
            string xml
        )
        {
            XmlDocument xmlDocument =
                Xml.ParseDocument(xml,
                      "xmlns=\"http://www.e-mis.com/emisopen/MedicalRecord\"");

            string pathToMatch = "//UserList/User";
            // A UserDetails root holds one person directly, so a relative path is used in place of
            // the descendant search.
            if (xmlDocument.DocumentElement.Name == "UserDetails")
            {
                pathToMatch = "UserDetails/Person";
            }

            foreach (XmlNode child in xmlDocument.SelectNodes(pathToMatch))
            {
                // Do not import users with inactive Emis accounts.
                if (Xml.GetValue(child, "ActiveEMISUser") == "Y")
                {
                    var user = new UserEmis();
                    user.Inflate(child);

                    Add(user);
                }
            }
        }
    }
}
