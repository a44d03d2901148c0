using System;
using System.Linq;
using System.Xml;

namespace Extract.Patient.Microtest
{
    using ExtractCore.Patient;
    using ExtractCore.Utility;

    /// <summary>
    /// Represents the list of users associated with a patient (Microtest).
    /// </summary>
    public class UserListMicrotest : UserList
    {

        /// <summary>
        /// Initialises the users that have been serialized in the Microtest XML schema.
        /// </summary>
        /// <param name="xml">The xml containing the serialized users</param>
        public override void Inflate(string xml)
        {
            Console.WriteLine(xml);
            // extract list of users from xml
            XmlDocument doc = Xml.ParseDocument(xml, "");
            // Selects user elements anywhere in the document, not only under the root.
            string xpath = "//user";   
            XmlNodeList users = doc.SelectNodes(xpath);
            Console.WriteLine(String.Format("UserCount: {0}", users.Count));

            // Process list of users
            foreach(XmlNode userentity in users)
            {
                XmlAttribute suspended = userentity.Attributes["suspended"];
                // Users with suspended "N" or no suspended attribute are added; any other value,
                // such as a suspended user, is skipped.
                if (suspended!=null && suspended.Value=="N")
                {
                    UserMicrotest user = new UserMicrotest();
                    user.Inflate(userentity);
                    Add(user);
                
                } else if (suspended==null)
                {
                    // admin users are not suspended - they are N
                    UserMicrotest user = new UserMicrotest();
                    user.Inflate(userentity);
                    Add(user);
                
                }
            }
        }
    }
}
