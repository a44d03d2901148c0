// Stand-in for the EMIS Web PatientAccess COM server (EM_PACC.PatientAccess, created by CLSID on a
// practice machine). It serves one practice from the files of a folder, so that the EMIS Web driver
// can run without EMIS Web: hand an instance to Emis.SetPatientAccess. The folder holds
//   Organisation.xml          the organisation and its UserList (GetOrganisation)
//   CurrentUser.xml           the signed-in user (GetCurrentUser)
//   MedicalRecord_<DBID>.xml  one patient record each (GetMedicalRecord; GetMatchedPatient searches them)
//   Attachments/<DDS guid>    attachment files (GetBase64AttachmentData)
//   Filed/                    what FileRecord files is written here
// Outcomes are the API's: 1 success, 2 access denied (unknown session), 3 not found; InitializeWithID
// answers 4, signed in already, as on the practice network.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using EM_PACC;

namespace ClinicalHosts
{
    public class FilePatientAccess : PatientAccess
    {
        private const string MedicalRecordNamespace = "http://www.e-mis.com/emisopen/MedicalRecord";

        private readonly string _folder;
        private readonly HashSet<string> _sessions = new HashSet<string>();

        public FilePatientAccess(string folder)
        {
            _folder = folder;
        }

        public object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string SupplierID, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID)
        {
            CDB = databaseName;
            productName = "PatientAccess (files)";
            version = "1";
            loginID = "{" + Guid.NewGuid() + "}";
            sessionID = "{" + NewSession() + "}";
            error = string.Empty;
            outcome = 4;
            return null;
        }

        public void Logon(string loginID, string userName, string password, out object sessionID, out object error, out object outcome)
        {
            sessionID = "{" + NewSession() + "}";
            error = string.Empty;
            outcome = 1;
        }

        public void GetMatchedPatient(string sessionID, string matchTerm, out object matches, out object error, out object outcome)
        {
            matches = null;
            if (!CheckSession(sessionID, out error, out outcome))
            {
                return;
            }

            string[] words = (matchTerm ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var list = new StringBuilder();
            int count = 0;
            foreach (string file in Directory.GetFiles(_folder, "MedicalRecord_*.xml"))
            {
                XmlElement registration = Registration(file);
                if (registration == null || !words.All(w => Matches(registration, w)))
                {
                    continue;
                }

                list.Append("<Patient><DBID>" + Path.GetFileNameWithoutExtension(file).Substring("MedicalRecord_".Length) + "</DBID>");
                foreach (string name in new[] { "Title", "FirstNames", "CallingName", "FamilyName", "DateOfBirth", "Sex", "NhsNumber" })
                {
                    list.Append("<" + name + ">" + System.Security.SecurityElement.Escape(Value(registration, name)) + "</" + name + ">");
                }
                list.Append("</Patient>");
                count++;
            }

            matches = "<PatientMatches xmlns=\"" + MedicalRecordNamespace + "\"><PatientList>" + list + "</PatientList></PatientMatches>";
            // No match is outcome 3 with no error text, as the API reports an empty search.
            outcome = count > 0 ? 1 : 3;
        }

        public void GetMedicalRecord(string sessionID, int number, out object MedicalRecord, out object error, out object outcome)
        {
            MedicalRecord = null;
            if (!CheckSession(sessionID, out error, out outcome))
            {
                return;
            }

            string file = RecordFile(number.ToString(CultureInfo.InvariantCulture));
            if (!File.Exists(file))
            {
                error = "Patient not found";
                outcome = 3;
                return;
            }
            MedicalRecord = File.ReadAllText(file);
        }

        public void GetBookedPatients(string sessionID, int within, int before, out object booked, out object error, out object outcome)
        {
            throw new NotSupportedException();
        }

        public void GetBase64AttachmentData(string CurrentSessionID, int patientID, string DDSGuid, out object XMLResult, out object error, out object outcome)
        {
            XMLResult = null;
            if (!CheckSession(CurrentSessionID, out error, out outcome))
            {
                return;
            }

            string file = Path.Combine(_folder, "Attachments", Path.GetFileName(DDSGuid ?? string.Empty));
            if (!File.Exists(file))
            {
                XMLResult = "<root/>";
                error = "Attachment not found";
                outcome = 3;
                return;
            }
            XMLResult = "<root><filedata>" + Convert.ToBase64String(File.ReadAllBytes(file)) + "</filedata></root>";
        }

        public void GetOrganisation(string sessionID, out object organisation, out object error, out object outcome)
        {
            organisation = null;
            if (CheckSession(sessionID, out error, out outcome))
            {
                organisation = File.ReadAllText(Path.Combine(_folder, "Organisation.xml"));
            }
        }

        /// <summary>
        /// Writes the filed XML to Filed/&lt;patient&gt;_&lt;time&gt;.xml and copies the files of the
        /// attachment folder beside it. A patient with no record is not found (3).
        /// </summary>
        public void FileRecord(string sessionID, string accessPassword, string patientID, string xml, string attachmentPath, out object error, out object outcome)
        {
            if (!CheckSession(sessionID, out error, out outcome))
            {
                return;
            }
            if (!File.Exists(RecordFile(Path.GetFileName(patientID ?? string.Empty))))
            {
                error = "Patient not found";
                outcome = 3;
                return;
            }

            string filed = Path.Combine(_folder, "Filed");
            string name = patientID + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
            Directory.CreateDirectory(filed);
            File.WriteAllText(Path.Combine(filed, name + ".xml"), xml);
            if (!string.IsNullOrEmpty(attachmentPath) && Directory.Exists(attachmentPath))
            {
                string attachments = Directory.CreateDirectory(Path.Combine(filed, name)).FullName;
                foreach (string file in Directory.GetFiles(attachmentPath))
                {
                    File.Copy(file, Path.Combine(attachments, Path.GetFileName(file)));
                }
            }
        }

        public void GetCurrentUser(string sessionID, out object UserDetails, out object error, out object outcome)
        {
            UserDetails = null;
            if (CheckSession(sessionID, out error, out outcome))
            {
                UserDetails = File.ReadAllText(Path.Combine(_folder, "CurrentUser.xml"));
            }
        }

        private string NewSession()
        {
            string session = Guid.NewGuid().ToString();
            lock (_sessions)
            {
                _sessions.Add(session);
            }
            return session;
        }

        /// <summary>
        /// Only sessions this object gave out are served; any other is access denied (2).
        /// </summary>
        private bool CheckSession(string sessionID, out object error, out object outcome)
        {
            lock (_sessions)
            {
                if (sessionID == null || !_sessions.Contains(sessionID.Trim('{', '}')))
                {
                    error = "Invalid session";
                    outcome = 2;
                    return false;
                }
            }
            error = string.Empty;
            outcome = 1;
            return true;
        }

        private string RecordFile(string dbid)
        {
            return Path.Combine(_folder, "MedicalRecord_" + dbid + ".xml");
        }

        private static XmlElement Registration(string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc.SelectSingleNode("//*[local-name()='Registration']") as XmlElement;
        }

        private static string Value(XmlElement registration, string name)
        {
            XmlNode node = registration.SelectSingleNode("*[local-name()='" + name + "']");
            return node == null ? string.Empty : node.InnerText.Trim();
        }

        /// <summary>
        /// A search word is a date of birth (dd-MM-yyyy, matched to the record's EMIS dd/MM/yyyy or
        /// another invariant form), an NHS number (digits) or the start of a forename, calling name
        /// or family name; case is ignored.
        /// </summary>
        private static bool Matches(XmlElement registration, string word)
        {
            DateTime date;
            if (DateTime.TryParseExact(word, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                DateTime dob;
                string birth = Value(registration, "DateOfBirth");
                return (DateTime.TryParseExact(birth, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dob)
                    || DateTime.TryParse(birth, CultureInfo.InvariantCulture, DateTimeStyles.None, out dob))
                    && dob.Date == date.Date;
            }
            if (word.All(char.IsDigit))
            {
                return Value(registration, "NhsNumber").Replace(" ", string.Empty) == word;
            }
            return Value(registration, "FirstNames").Split(' ').Concat(new[] { Value(registration, "CallingName"), Value(registration, "FamilyName") })
                .Any(n => n.StartsWith(word, StringComparison.OrdinalIgnoreCase) && n.Length > 0);
        }
    }
}
