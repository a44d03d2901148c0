using System.Linq;
using System.Text;
using System.Xml;
using ExtractCore;
using ExtractCore.Utility;
using Newtonsoft.Json;

namespace ExtractCore.Patient
{
    /// <summary>Common interface for a User. Create a derived class for a specific extractor target system</summary>
    public abstract class User : IExportable
    {
        /// <summary>
        /// Written in place of an empty password so that exports never carry an empty Password
        /// element.
        /// </summary>
        const string NoPassword = "[No Password]";
        const string Admin = "*Admin*";
        const string MaskedPassword = "********";

        /// <summary>Internal identity property</summary>
        protected string _id = "";

        /// <summary>Username property</summary>
        protected string _username = "";

        /// <summary>Password property</summary>
        protected string _password = "";

        /// <summary>Firstname property</summary>
        protected string _firstname = "";

        /// <summary>Surname property</summary>
        protected string _surname = "";

        /// <summary>Title property</summary>
        protected string _title = "";

        /// <summary>Role property</summary>
        protected string _role = "";

        /// <summary>
        /// Nothing in this class sets it; derived classes do.
        /// </summary>
        protected bool _isAdmin = false;

        /// <summary>Inflate a user from xml</summary>
        /// <param name="node">An xml node</param>
        public abstract void Inflate(XmlNode node);

        /// <summary>Id</summary>
        public string Id
        {
            get { return _id; }
        }

        /// <summary>Username</summary>
        public string Username
        {
            get { return _username; }
        }

        /// <summary>Password</summary>
        public string Password
        {
            get { return _password; }
        }

        /// <summary>Password to export (in some packs the string is empty so for the purpose of export we need to make that non-empty)</summary>
        private string ExportPassword
        {
            // Example: "" is exported as "[No Password]", while any other value is exported
            // unchanged.
            get { return (Password.Length > 0 ? Password : NoPassword); }
        }

        /// <summary>Firstname</summary>
        public string Firstname
        {
            get { return _firstname; }
        }

        /// <summary>Surname</summary>
        public string Surname
        {
            get { return _surname; }
        }

        /// <summary>Title</summary>
        public string Title
        {
            get { return _title; }
        }

        //Role
        public string Role
        {
            get { return _role; }
        }

        /// <summary>The notion of "Admin" IS is specific to IS, rather than say an Emis Core cross-section "Admin" user. So here we support
        /// Admin via an artificial rule. In the Export block, one can choose one user in the list, typically choose the first user in the list, and add a tag for admin. In 
        /// end processing (<see cref="AdminUserTest"/>) we test for the presence of an Admin user (<see cref="IsAdmin"/>) and if none is found we label the first user in the list as 
        /// Admin.</summary>
        public string ExportAdmin
        {
            // Gives "*Admin*" for an admin user and an empty string otherwise, appended to the
            // text line.
            get { return (IsAdmin ? Admin : string.Empty); }
        }

        public bool IsAdmin
        {
            get { return _isAdmin; }
        }

        /// <summary>Write as text, e.g. for logging. Note redactionInterface is not supported and will be ignored.</summary>
        /// <param name="stringBuilder">Writer for output</param>
        public void WriteText(StringBuilder stringBuilder)
        {
            // Text output is used for logs, so a set password is masked; only XML and JSON carry
            // ExportPassword.
            string loggedPassword = Password.Length > 0 ? MaskedPassword : NoPassword;
            // Example output: "7 : jdoe / ******** / Dr / Jane Doe / GP *Admin*".
            stringBuilder.AppendFormat("{0} : {1} / {2} / {3} / {4} {5} / {6} {7}", Id, Username, loggedPassword, Title, Firstname, Surname, Role, ExportAdmin);
        }

        /// <summary>Write to an xml file</summary>
        /// <param name="xmlWriter">File for output</param>
        /// <param name="redactionInterface">Redaction context if being redacted (not supported)</param>
        public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface = null)
        {
            xmlWriter.WriteStartElement("User");
            xmlWriter.WriteElementString("Id", Id);
            xmlWriter.WriteElementString("Username", Username);
            xmlWriter.WriteElementString("Password", ExportPassword);
            xmlWriter.WriteElementString("Firstname", Firstname);
            xmlWriter.WriteElementString("Surname", Surname);
            xmlWriter.WriteElementString("Title", Title);
            xmlWriter.WriteElementString("Role", Role);
            xmlWriter.WriteElementString("IsAdmin", IsAdmin.ToString());
            xmlWriter.WriteEndElement();
        }

        /// <summary>Write to an json file</summary>
        /// <param name="writer">Json writer</param>
        public void WriteJson(JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyNameValue("Id", Id);
            writer.WritePropertyNameValue("Username", Username);
            writer.WritePropertyNameValue("Password", ExportPassword);
            writer.WritePropertyNameValue("Firstname", Firstname);
            writer.WritePropertyNameValue("Surname", Surname);
            writer.WritePropertyNameValue("Title", Title);
            writer.WritePropertyNameValue("Role", Role);
            writer.WritePropertyNameValue("IsAdmin", IsAdmin.ToString());
            writer.WriteEndObject();
        }
    }
}
