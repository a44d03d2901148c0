using System;
using System.Xml;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited user with extra functionality for on-site clinical systems.
    /// </summary>
    /// <remarks>
    /// This class extends the <see cref="User"/> class with
    /// fields that are set when a user is exported. These
    /// fields are set in <see cref="Inflate"/>.
    /// </remarks>
    public class UserExtract : User
    {
        #region Methods

        /// <summary>
        /// Fields stay unset until Inflate is called.
        /// </summary>
        public UserExtract()
            : base()
        {
        }

        /// <param name="username"></param>
        public UserExtract(String username)
            : base()
        {
            _username = username;
        }

        /// <inheritdoc />
        public override void Inflate(XmlNode node)
        {
            _id = Xml.GetValue(node, "Id");
            // All user fields are read with plain GetValue, with no redaction, and overwrite
            // anything set in the constructor.
            _username = Xml.GetValue(node, "Username");
            _password = Xml.GetValue(node, "Password");
            _firstname = Xml.GetValue(node, "Firstname");
            _surname = Xml.GetValue(node, "Surname");
            _title = Xml.GetValue(node, "Title");
            _role = Xml.GetValue(node, "Role");
            _isAdmin = Xml.GetBool(node, "IsAdmin");
        }

        /// <inheritdoc />
        public static User Inflate(String xml)
        {
            UserExtract u = new UserExtract();
            XmlDocument x = Xml.ParseDocument(xml);

            // Only the first User element anywhere in the document is read; when there is none, a
            // null node is passed on.
            u.Inflate(x.SelectSingleNode("//User"));
            return u;
        }

        #endregion
    }
}
