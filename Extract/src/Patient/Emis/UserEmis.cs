using ExtractCore.Patient;
using ExtractCore.Utility;
using System;
using System.Linq;
using System.Xml;

namespace Extract.Patient.Emis
{
    /// <summary>
    /// Maps a user node from the export onto the common user record.
    /// </summary>
    public class UserEmis : ExtractCore.Patient.User
    {
        /// <summary>
        /// The possible user roles that are actually admins in practice terms.
        /// </summary>
        string[] ADMIN_ROLES =
            new string[] { "Manager", "System Administrator", "Senior Manager", "Practice Manager" };

        /// <summary>
        /// Overrides the base inflation method to perform any needed users-specific inflation of
        /// a candidate user's XML data.
        /// </summary>
        public override void Inflate(XmlNode node)
        {
            // The password is always blank because the export supplies none.
            _id = Xml.GetValue(node, "GUID");
            _username = Xml.GetValue(node, "Mnemonic");
            _password = string.Empty;
            _firstname = Xml.GetValue(node, "FirstNames");
            _title = Xml.GetValue(node, "Title");
            _surname = Xml.GetValue(node, "LastName");
            _role = Xml.GetValue(node, "Category/Description");
            // Matching is exact and case-sensitive, so a role outside this list, or one spelt
            // differently, is not treated as admin.
            _isAdmin = ADMIN_ROLES.Contains(_role);
        }
    }
}
