// Stand-in for the SystmOne client-integration host: the service a running SystmOne client offers
// on TCP 127.0.0.1:40700 (the address the SystmOne driver connects to). Each request is
// <ClientIntegrationRequest> XML ended by CRLF (its payload may hold line ends); each reply is one line of
// <ClientIntegrationResponse> XML ended by CRLF. It answers from the files of a folder:
//   Session.xml          <Session><UserName/><Activity/></Session>: who is signed in, what they do
//   Organisation.xml     <Organisation> (ODSCode, Name, Address) with <Users><User>...</User></Users>
//   Patients/*.xml       <Patient><Identity/><Demographics/><Clinical/></Patient>, one per patient
//   Documents/<UID>      document files, copied to the request's WriteTo folder by GetDocument
//   Filed/               what UpdatePatientRecord files is written here
// The files are read on every request, so a change to them shows at the next call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace ClinicalHosts
{
    public class SystmOneHost : IDisposable
    {
        public const int Port = 40700;

        private readonly string _folder;
        private TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public SystmOneHost(string folder)
        {
            _folder = folder;
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, Port);
            // A host started again at once may find the port's last connections still closing.
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            var thread = new Thread(Accept) { IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
            {
                _clients.ForEach(c => c.Close());
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    var received = new StringBuilder();
                    byte[] buffer = new byte[65536];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        received.Append(Encoding.ASCII.GetString(buffer, 0, read));
                        int end;
                        while ((end = received.ToString().IndexOf("</ClientIntegrationRequest>\r\n", StringComparison.Ordinal)) >= 0)
                        {
                            end += "</ClientIntegrationRequest>".Length;
                            string request = received.ToString(0, end);
                            received.Remove(0, end + 2);
                            byte[] reply = Encoding.ASCII.GetBytes(Answer(request) + "\r\n");
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (IOException)
                {
                    // The driver closed the connection.
                }
                catch (ObjectDisposedException)
                {
                    // The host was stopped.
                }
            }
        }

        /// <summary>
        /// Builds the reply to one request. A failure is reported the way the driver reads it, as
        /// Response/ErrorMessage.
        /// </summary>
        private string Answer(string request)
        {
            var requestDoc = new XmlDocument();
            var replyDoc = new XmlDocument();
            XmlElement root = replyDoc.CreateElement("ClientIntegrationResponse");
            replyDoc.AppendChild(root);
            XmlElement response = replyDoc.CreateElement("Response");
            try
            {
                requestDoc.LoadXml(request);
                string function = Text(requestDoc, "/ClientIntegrationRequest/Function");
                Add(root, "RequestUID", Text(requestDoc, "/ClientIntegrationRequest/RequestUID"));
                Add(root, "Function", function);
                XmlNode parameters = requestDoc.SelectSingleNode("/ClientIntegrationRequest/FunctionParameters");
                switch (function)
                {
                    case "GetCurrentActivity":
                        Add(response, "Activity", Text(Load("Session.xml"), "/Session/Activity"));
                        break;
                    case "GetOrganisationMetaData":
                        Organisation(response, parameters.SelectSingleNode("LoggedOnUserOnly") != null);
                        break;
                    case "PatientSearch":
                        Search(response, parameters);
                        break;
                    case "GetPatientRecord":
                        Record(response, parameters);
                        break;
                    case "GetDocument":
                        Document(response, parameters);
                        break;
                    case "UpdatePatientRecord":
                        File(response, parameters);
                        break;
                    default:
                        throw new InvalidOperationException("Unknown function " + function);
                }
            }
            catch (Exception e)
            {
                response.RemoveAll();
                Add(response, "ErrorMessage", e.Message);
            }
            root.AppendChild(response);

            // Line breaks inside the XML are written as entities, so the reply stays one line.
            var settings = new XmlWriterSettings() { OmitXmlDeclaration = true, NewLineHandling = NewLineHandling.Entitize };
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, settings))
            {
                replyDoc.Save(writer);
            }
            return text.ToString();
        }

        private void Organisation(XmlElement response, bool loggedOnUserOnly)
        {
            XmlDocument organisation = Load("Organisation.xml");
            string userName = Text(Load("Session.xml"), "/Session/UserName");
            foreach (XmlNode user in organisation.SelectNodes("/Organisation/Users/User").Cast<XmlNode>().ToList())
            {
                if (loggedOnUserOnly && !Text(user, "UserName").Equals(userName, StringComparison.OrdinalIgnoreCase))
                {
                    user.ParentNode.RemoveChild(user);
                }
            }
            response.AppendChild(response.OwnerDocument.ImportNode(organisation.DocumentElement, true));
        }

        /// <summary>
        /// Given names must start the patient's, case ignored; a date of birth must be equal.
        /// </summary>
        private void Search(XmlElement response, XmlNode parameters)
        {
            string firstName = Text(parameters, "FirstName");
            string surname = Text(parameters, "Surname");
            string dateOfBirth = Text(parameters, "DateOfBirth");
            foreach (XmlDocument patient in Patients())
            {
                XmlNode demographics = patient.SelectSingleNode("/Patient/Demographics");
                if (Text(demographics, "FirstName").StartsWith(firstName, StringComparison.OrdinalIgnoreCase)
                    && Text(demographics, "Surname").StartsWith(surname, StringComparison.OrdinalIgnoreCase)
                    && (dateOfBirth.Length == 0 || SameDate(Text(demographics, "DateOfBirth"), dateOfBirth)))
                {
                    XmlElement result = Add(response, "Result", null);
                    result.AppendChild(response.OwnerDocument.ImportNode(patient.SelectSingleNode("/Patient/Identity"), true));
                    foreach (XmlNode field in demographics.ChildNodes)
                    {
                        result.AppendChild(response.OwnerDocument.ImportNode(field, true));
                    }
                }
            }
        }

        private void Record(XmlElement response, XmlNode parameters)
        {
            XmlDocument patient = Find(parameters);
            bool demographicsOnly = parameters.SelectSingleNode("Filter/Demographics") != null;
            foreach (XmlNode part in patient.DocumentElement.ChildNodes)
            {
                if (!(demographicsOnly && part.Name == "Clinical"))
                {
                    response.AppendChild(response.OwnerDocument.ImportNode(part, true));
                }
            }
        }

        private void Document(XmlElement response, XmlNode parameters)
        {
            Find(parameters);
            string uid = Path.GetFileName(Text(parameters, "DocumentUID"));
            string source = Path.Combine(_folder, "Documents", uid);
            if (!System.IO.File.Exists(source))
            {
                throw new FileNotFoundException("Document not found: " + uid);
            }
            string target = Path.Combine(Text(parameters, "WriteTo"), uid);
            System.IO.File.Copy(source, target, true);
            Add(response, "DocumentFile", target);
        }

        private void File(XmlElement response, XmlNode parameters)
        {
            Find(parameters);
            string filed = Directory.CreateDirectory(Path.Combine(_folder, "Filed")).FullName;
            string name = DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + ".xml";
            System.IO.File.WriteAllText(Path.Combine(filed, name), parameters.OuterXml);
            Add(response, "Response", "1");
            Add(response, "Text", "Filed");
        }

        /// <summary>
        /// The patient named by Identity/NHSNumber (or NhsNumber) or Identity/PseudoNumber.
        /// </summary>
        private XmlDocument Find(XmlNode parameters)
        {
            string nhs = Text(parameters, "Identity/NHSNumber") + Text(parameters, "Identity/NhsNumber");
            string pseudo = Text(parameters, "Identity/PseudoNumber");
            foreach (XmlDocument patient in Patients())
            {
                if ((nhs.Length > 0 && Text(patient, "/Patient/Identity/NHSNumber") == nhs)
                    || (pseudo.Length > 0 && Text(patient, "/Patient/Identity/PseudoNumber") == pseudo))
                {
                    return patient;
                }
            }
            throw new InvalidOperationException("Patient not found");
        }

        private IEnumerable<XmlDocument> Patients()
        {
            string folder = Path.Combine(_folder, "Patients");
            if (!Directory.Exists(folder))
            {
                yield break;
            }
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                var doc = new XmlDocument();
                doc.Load(file);
                yield return doc;
            }
        }

        private XmlDocument Load(string name)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(_folder, name));
            return doc;
        }

        private static bool SameDate(string a, string b)
        {
            DateTime da, db;
            return DateTime.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.None, out da)
                && DateTime.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.None, out db)
                && da.Date == db.Date;
        }

        private static string Text(XmlNode node, string path)
        {
            XmlNode found = node == null ? null : node.SelectSingleNode(path);
            return found == null ? string.Empty : found.InnerText.Trim();
        }

        private static XmlElement Add(XmlElement parent, string name, string value)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(name);
            if (value != null)
            {
                element.InnerText = value;
            }
            parent.AppendChild(element);
            return element;
        }
    }
}
