using System;
using System.Linq;
using System.Xml;

namespace Extract.Patient.Microtest
{
    using ExtractCore.Patient;
    using ExtractCore.Utility;

    /// <summary>
    /// Represents a user of the patient's clinical system.
    /// </summary>
    public class UserMicrotest : User
    {
        /// <summary>
        /// Represents the user's unique short name identifier as represented by the origin clinical system.
        /// </summary>
        protected string _identifier = "";

        private readonly string[] TITLES = new string[] { "DR", "MR", "MS", "MISS", "MRS" };

        public UserMicrotest()
        {
        }
        /// <summary>
        /// Parses a semicolon-separated response; fewer than seven fields leaves the user empty.
        /// Field 5 is split on spaces, e.g. "Dr Jane Smith" gives title Dr, first name Jane,
        /// surname Smith.
        /// </summary>
        public UserMicrotest(String response)
        {
            string[] parts = response.Split(';');
            if (parts.Length >= 7)
            {
                _id = parts[3];
                _username = parts[4];

                string[] name = parts[5].Split(' ');
                if (name.Length > 1)
                {
                    // The first word is kept as a title only when it matches the list
                    // case-insensitively; two words without a title are first name and surname.
                    if (TITLES.Contains(name[0].ToUpper()))
                    {
                        _title = name[0];
                    }
                    if (name.Length > 2)
                    {
                        _firstname = name[1];
                        _surname = name[2];
                    }
                    else if (_title != name[0])
                    {
                        _firstname = name[0];
                        _surname = name[1];
                    }
                    else
                    {
                        _firstname = name[1];
                    }
                }
            }


        }

        /// <summary>
        /// Intializes the current user with the data contained in the INode passed.
        /// </summary>
        /// <param name="node">The node containing the user information in the Microtest Patient Data schema</param>
        public override void Inflate(XmlNode node)
        {
            _id = Xml.TryGetAttributeValue(node, "id");
            _username = Xml.TryGetAttributeValue(node, "login_name");
            _surname = Xml.TryGetAttributeValue(node, "surname");
            _firstname = Xml.TryGetAttributeValue(node, "forename");
            _title = Xml.TryGetAttributeValue(node, "title");
            // The admin flag is read from the suspended attribute, not a separate admin field.
            _isAdmin = Xml.TryGetAttributeBool(node, "suspended");
            _role = Xml.TryGetAttributeValue(node, "type");
            _identifier = Xml.TryGetAttributeValue(node, "user_code");
        }
    }
}
