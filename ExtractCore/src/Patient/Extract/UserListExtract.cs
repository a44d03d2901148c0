/*
 * Parses an XML user list, turning each User element anywhere in the document into an inflated
 * UserExtract that is added to this list.
 */
using System;
using System.Xml;
using ExtractCore.Clinical;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited list of users.
    /// </summary>
    public class UserListExtract : UserList
    {
        #region Methods

        /// <inheritdoc />
        public override void Inflate(String xml)
        {
            try
            {
                XmlDocument d = Xml.ParseDocument(xml);
                XmlNodeList l = d.SelectNodes("//User");

                foreach (XmlNode i in l)
                {
                    User u = new UserExtract();
                    u.Inflate(i);

                    Add(u);
                }
            }
            catch (ExtractException exc)
            {
                // Only ExtractException is wrapped, and users added before the failure stay in the
                // list.
                throw new UserListInflationException(exc);
            }
        }

        #endregion

    }
}
