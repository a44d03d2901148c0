/*
 * Sends signed SOAP requests to a remote web service to search for patients, fetch medical records
 * and attachment data, and file records or attachments back. Each public operation builds a
 * dictionary of parameters and passes it to MakeCall. MakeCall has BuildCall join GetSoapHeader
 * and GetSoapBody into one envelope and parse it. BuildCall then signs the EWDS payload with a
 * certificate unpacked from the constructor's comma-separated ods argument, and writes the token,
 * digest and signature into the header's spec attributes before the POST. Each response is parsed,
 * HandleError throws if it holds an errorInfo element, and the payload's contents go to the
 * patient and list types. Status, login and user queries return local values without contacting
 * the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExtractCore;
using ExtractCore.Patient;
using ExtractCore.Utility;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Net.NetworkInformation;
using System.Security;
using Extract.Patient.Emis;

namespace Extract.Clinical
{
	/// <summary>
	/// Clinical system backed by a remote SOAP service. Every network call is signed per request by
	/// the nested DigitalSignature class, using the certificate fields set in the constructor.
	/// </summary>
	public class EmisIM1 : ExtractCore.ClinicalSystem
	{
        private string _webserviceAddress = string.Empty;
        /// <summary>
        /// The practice code sent in the address list and sender address of every envelope, and
        /// used as the practice id in GetPracticeDetails.
        /// </summary>
        protected string _odsCode = string.Empty;
        protected string _username = string.Empty;
        /// <summary>
        /// Colon-separated hardware address, worked out once in the constructor and sent as
        /// MacAddress in every request body.
        /// </summary>
        protected string _macAddress = string.Empty;
        /// <summary>
        /// Base64 certificate data and its password, read by DigitalSignature.CreateSignature
        /// through the EmisIM1 instance it is given. Both stay empty unless the constructor's ods
        /// string has exactly three parts.
        /// </summary>
        protected string _certB64 = string.Empty;
        protected string _certPass = string.Empty;

        /// <summary>
        /// Each member is a key into Messages, which supplies the action string and the method name
        /// for that request.
        /// </summary>
        enum EmisIM1Call
        {
            GetMatchedPatients,
            GetPatientRecord,
            GetPatientDemographics,
            GetAttachmentData,
            FileRecord,
            FileAttachment
        }

        /// <summary>
        /// Item1 is the action string, placed in the SOAP Action header and the envelope's service
        /// attribute. Item2 is the method name written into MethodDefinition/Name.
        /// </summary>
        private Dictionary<EmisIM1Call, Tuple<string, string>> Messages = new Dictionary<EmisIM1Call, Tuple<string, string>>()
        {
            { EmisIM1Call.GetMatchedPatients, new Tuple<string, string>("emis:transactionim:demographics:req_Search_V1_0", "Emis.Interop.PatientAPI.GetMatchedPatients") },
            { EmisIM1Call.GetPatientRecord, new Tuple<string, string>("emis:transactionim:records:req_GetRecord_V1_0", "Emis.Interop.PatientAPI.GetMedicalRecord") },
            { EmisIM1Call.GetPatientDemographics, new Tuple<string, string>("emis:transactionim:records:req_GetDemo_V1_0", "Emis.Interop.PatientAPI.GetPatientDemographics") },
            { EmisIM1Call.GetAttachmentData, new Tuple<string, string>("emis:transactionim:records:req_GetAttachment_V1_0", "Emis.Interop.PatientAPI.GetBase64AttachmentData") },
            { EmisIM1Call.FileRecord, new Tuple<string, string>("emis:transactionim:records:req_FileRecord_V1_0", "Emis.Interop.PatientAPI.FileRecord") },
            { EmisIM1Call.FileAttachment, new Tuple<string, string>("emis:transactionim:records:req_FileAttachment_V1_0", "Emis.Interop.PatientAPI.FileAttachment") }
        };

        /// <summary>
        /// The ods argument packs three comma-separated values: practice code, certificate password
        /// and base64 certificate. For example "A1,pw,MIIB..." gives practice code "A1". Any other
        /// part count, such as a password that contains a comma, leaves all three fields empty.
        /// </summary>
        public EmisIM1(string ods, string username, string server)
        {
            _macAddress = GetMacAddress();            
            var certData = ods.Split(',');
            if (certData.Length == 3)
            {
                _odsCode = certData[0];
                _certPass = certData[1];
                _certB64 = certData[2];
            }
            _username = username;
            _webserviceAddress = server;
        }

        private string GetMacAddress()
        {
            var macAddresses = string.Empty;

            // Only the first interface whose status is Up is used, in the order the platform lists
            // them. If no interface is up, the result is an empty string.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Up)
                {
                    macAddresses += nic.GetPhysicalAddress().ToString();
                    break;
                }
            }

            StringBuilder sb = new StringBuilder();
            // Adds a colon after every second hex digit except the last. For example,
            // "001122AABBCC" becomes "00:11:22:AA:BB:CC".
            for (int i = 0; i < macAddresses.Length; i++)
            {
                sb.Append(macAddresses[i]);
                if (i % 2 == 1 && i != 0 && i != macAddresses.Length - 1)
                {
                    sb.Append(':');
                }
            }

            return sb.ToString();            
        }

        /// <summary>
        /// Posts the signed envelope as UTF-8 and returns the response body as text, leaving all
        /// error checks to the caller. skipEscape is passed through so parameter values can go in
        /// as raw markup.
        /// </summary>
        private string MakeCall(EmisIM1Call call, Dictionary<string, string> parameters, bool skipEscape = false)
        {
            DigitalSignature ds;
            var xml = BuildCall(call, parameters, out ds, skipEscape);
            var request = HttpWebRequest.Create(new Uri(_webserviceAddress)) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/xml";
            // ds is filled by BuildCall's out parameter after its certificate is loaded, so the
            // common name is available here.
            request.Headers.Add("CertificateCommonName", ds.CommonName);
            StringBuilder builder = new StringBuilder();
            builder.Append(xml);
            var data = Encoding.UTF8.GetBytes(builder.ToString());
            request.ContentLength = data.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            // HTTP error statuses raise a WebException that still carries a response. That body is
            // read below like a success, so callers can find errorInfo in it.
            try
            {
                response = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException e)
            {
                // Failures with no response at all, such as a connection that could not be made,
                // are rethrown unchanged.
                if (e.Response == null)
                {
                    throw;
                }
                response = e.Response as HttpWebResponse;
            }
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Builds the addressing header. A fresh upper-case GUID is used as MessageID on each call,
        /// the action comes from Messages, and To is the configured service address.
        /// </summary>
        private string GetSoapHeader(EmisIM1Call call)
        {
            var messageId = Messages[call];     
            return "<soap:Header><MessageID xmlns=\"http://www.w3.org/2005/08/addressing\">" + System.Guid.NewGuid().ToString("D").ToUpper() + "</MessageID><Action xmlns=\"http://www.w3.org/2005/08/addressing\">" + messageId.Item1 + "</Action><To xmlns=\"http://www.w3.org/2005/08/addressing\">" + _webserviceAddress + "</To><From xmlns=\"http://www.w3.org/2005/08/addressing\">http://127.0.0.1:4848/syncsoap/</From><ReplyTo xmlns=\"http://www.w3.org/2005/08/addressing\"><Address>http://www.w3.org/2005/08/addressing/anonymous</Address></ReplyTo></soap:Header>";
        }

        /// <summary>
        /// Turns each parameter into an element named after its key, for example NhsNumber "123"
        /// becomes "&lt;NhsNumber&gt;123&lt;/NhsNumber&gt;". Values are XML-escaped unless
        /// skipEscape is set, which Writeback uses to embed record XML as markup. Keys are never
        /// escaped.
        /// </summary>
        private string GetSoapBody(Guid payloadId, EmisIM1Call call, Dictionary<string, string> parameters, bool skipEscape = false)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var p in parameters)
            {
                if (skipEscape)
                {
                    sb.AppendLine("<" + p.Key + ">" + p.Value + "</" + p.Key + ">");    
                }
                else
                {
                    sb.AppendLine("<" + p.Key + ">" + SecurityElement.Escape(p.Value) + "</" + p.Key + ">");    
                }                
            }
            // Placeholders: {0} method name, {1} practice code, {2} payload id (used in both the
            // manifest item and the payload so they match), {3} a new tracking id, {4} user name,
            // {5} machine name, {6} parameter elements, {7} MAC address, {8} action. The three
            // handlingSpecification values are left empty here and filled in by BuildCall after
            // signing.
            return string.Format(@"<soap:Body>
                <itk:DistributionEnvelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:itk=""urn:nhs-itk:ns:201005"">
                  <itk:header trackingid=""{3}"" service=""{8}"">
                    <itk:addresslist>
                      <itk:address uri=""urn:nhs-uk:addressing:ods:{1}"" />
				            </itk:addresslist>
                    <itk:auditIdentity>
                      <itk:id uri=""emisweb"" />
                    </itk:auditIdentity>
                    <itk:manifest count=""1"">
                      <itk:manifestitem id=""uuid_{2}"" mimetype=""application/xml"" />
                    </itk:manifest>
                    <itk:senderAddress uri=""urn:nhs-uk:addressing:ods:{1}"" />
                    <itk:handlingSpecification>
                      <itk:spec key=""emis:BinarySecurityToken"" value="""" />
                      <itk:spec key=""emis:MessageDigest"" value="""" />
                      <itk:spec key=""emis:Signature"" value="""" />
                    </itk:handlingSpecification>
                  </itk:header>
                  <itk:payloads count=""1"">
                        <itk:payload id=""uuid_{2}"">
                        <EWDS xmlns=""urn:nhs-itk:ns:201005"">
				                  <RequestHeader>
					                  <ExternalUserName>{4}</ExternalUserName>
					                  <MachineName>{5}</MachineName>
                                      <APIVersion>1.0.0.0</APIVersion>
				                  </RequestHeader>
				                  <RequestBody>
					                  <RequestMethod>
						                  <MethodDefinition>
							                  <Name>{0}</Name>
							                  <Version>1.0.0.0</Version>
						                  </MethodDefinition>
						                  <Content>
							                  <PatientAPI>
								                  <SmartCardTokenId></SmartCardTokenId>
                                  <MacAddress>{7}</MacAddress>
                                  {6}
								                  <CompressData>True</CompressData>
							                  </PatientAPI>
						                  </Content>
					                  </RequestMethod>
				                  </RequestBody>
                        </EWDS>
                      </itk:payload>
                  </itk:payloads>
                </itk:DistributionEnvelope>
              </soap:Body>", Messages[call].Item2, SecurityElement.Escape(_odsCode), payloadId.ToString("D").ToUpper(), System.Guid.NewGuid().ToString("D").ToUpper(), SecurityElement.Escape(_username), SecurityElement.Escape(System.Environment.MachineName), sb.ToString(), _macAddress, Messages[call].Item1);
        }

        /// <summary>
        /// Order matters here. The envelope must be complete and parsed before signing, and the
        /// signature covers only the EWDS element. That lets the spec attributes in the envelope
        /// header be filled in afterwards without changing the signed content.
        /// </summary>
        private string BuildCall(EmisIM1Call call, Dictionary<string, string> parameters, out DigitalSignature signature, bool skipEscape = false)
        {
            // make the unique identifier for the payload
            var payloadId = Guid.NewGuid();
            StringBuilder builder = new StringBuilder("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
            builder.Append(GetSoapHeader(call));
            builder.Append(GetSoapBody(payloadId, call, parameters, skipEscape));            
            builder.Append("</soap:Envelope>");
            
            var theXml = ExtractCore.Utility.Xml.ParseDocument(builder.ToString(), "");
            
            // update the canonicalisation            
            signature = new DigitalSignature(theXml);
            // Loads the certificate from this instance's fields, then computes the digest and
            // signature over the canonical EWDS XML.
            signature.CreateSignature(this);
            // Selects every spec element in the envelope namespace. When one of its attributes
            // holds a known key, the second attribute is overwritten. This relies on the template
            // writing key before value.
            var headers = theXml.GetElementsByTagName("spec", @"urn:nhs-itk:ns:201005");
            foreach (XmlNode node in headers)
            {           
                foreach (XmlAttribute childNode in node.Attributes)
                {                    
                    if (childNode.InnerText == @"emis:BinarySecurityToken")
                    {
                        // Token, digest and signature are each base64-encoded into the attribute
                        // text.
                        node.Attributes[1].InnerText = Convert.ToBase64String(signature.BinarySecurityToken);
                    }
                    if (childNode.InnerText == @"emis:MessageDigest")
                    {
                        node.Attributes[1].InnerText = Convert.ToBase64String(signature.MessageHash);
                    }
                    if (childNode.InnerText == @"emis:Signature")
                    {
                        node.Attributes[1].InnerText = Convert.ToBase64String(signature.Signature);
                    }
                }
            }
            // Returns the serialised document with the filled-in spec values, ready for MakeCall
            // to post.
            return theXml.OuterXml;
        }

        /// <summary>
        /// Downloads an attachment
        /// </summary>
        /// <param name="patientId">The identifier for the patient</param>
        /// <param name="a">The attachment.</param>
        /// <returns><c>true</c> if the attachment was downloaded, <c>false</c> otherwise</returns>
		public override bool GetAttachment(string patientId, ExtractCore.Patient.Attachment a)
		{
            // Always reports success, even when the call returns no payload and FileData is set to
            // null.
            a.FileData = GetAttachmentData(patientId, a.DocumentId);
            return true;
        }

        /// <summary>
        /// Attachments come back as base64 data through GetAttachmentData; there are no files to
        /// hand over.
        /// </summary>
        public override List<string> GetAttachmentStreams(string patientId, string documentId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the attachment data
        /// </summary>
        /// <param name="patientId">The patient identifier.</param>
        /// <param name="documentId">The document identifier.</param>
        /// <returns>A base64 encoded string containing the raw file data</returns>
        public override string GetAttachmentData(string patientId, string documentId)
        {
            // The patient identifier is sent as NhsNumber, so callers must pass an NHS number
            // rather than a local id.
            var parameters = new Dictionary<string, string>();
            parameters["NhsNumber"] = patientId;
            parameters["DocumentId"] = documentId;
            var xml = MakeCall(EmisIM1Call.GetAttachmentData, parameters);
            var doc = ExtractCore.Utility.Xml.ParseDocument(xml, "");
            var nsMgr = GetNamespaceManager(doc);
            // Throws before any data is read if the response carries errorInfo.
            HandleError(doc, nsMgr);
            var payloadNode = doc.SelectSingleNode("//q1:payload", nsMgr);
            // Returns null when the response has no payload, otherwise the text at root/filedata
            // inside it.
            return payloadNode == null ? null : ExtractCore.Utility.Xml.GetValue(payloadNode, "root/filedata");
        }

        /// <summary>
        /// Gets the current status
        /// </summary>
        public override ClinicalSystem.ClientStatus GetCurrentStatus()
        {
            // Returns a fixed value, because no connection is kept between calls.
            return ClinicalSystem.ClientStatus.Connected;
        }

        /// <summary>
        /// Gets the current user
        /// </summary>
        public override ExtractCore.Patient.User GetCurrentUser()
        {
            // Built only from the user name given to the constructor. The service is not queried.
            var user = new ExtractCore.Patient.Extract.UserExtract(_username);
            return user;
		}

        /// <summary>
        /// Gets the patient
        /// </summary>
        /// <param name="id">The id for the given patient</param>
        /// <param name="demographicsOnly">if set to <c>true</c> [demographics only].</param>
        /// <returns>The patient details</returns>
		public override ExtractCore.Patient.Patient GetPatient(string id, bool demographicsOnly = false)
		{
            // The full record is always fetched, and demographicsOnly only affects how Inflate
            // reads it. Id is then replaced by the NHS number parsed from the record, which
            // matches the key later calls send.
            var patient = new PatientEmis(id, this);
            var xml = GetPatientXml(id);
            patient.Inflate(xml, demographicsOnly);
            patient.Id = patient.NHSNumber.Value;
            return patient;
        }

        /// <summary>
        /// Gets the patient template by NHS number
        /// </summary>
        /// <param name="nhsNumber">The NHS number</param>
        /// <returns>The patient object</returns>
        public override ExtractCore.Patient.Patient GetPatientByNhsNumber(string nhsNumber)
        {
            return GetPatient(nhsNumber);
        }

        /// <summary>
        /// Gets a patient summary list based on the search options
        /// </summary>
        /// <param name="searchOptions">The search options</param>
        /// <returns>A summary list of patients</returns>
		public override ExtractCore.Patient.PatientList GetPatientList(ClinicalSystem.PatientSearchOptions searchOptions)
		{
            // When no search string is given but a forename is, the search string is built from
            // the names. For example, forename "Ann" with no surname gives "Ann" after Trim. This
            // changes the caller's options object, and a surname-only search leaves SearchString
            // empty.
            if (string.IsNullOrEmpty(searchOptions.SearchString) && string.IsNullOrEmpty(searchOptions.Forename) == false)
            {
                searchOptions.SearchString = (searchOptions.Forename + " " + searchOptions.Surname).Trim();
            }
            var parameters = new Dictionary<string, string>();
            parameters["MatchedTerms"] = searchOptions.SearchString;            
            var xml = MakeCall(EmisIM1Call.GetMatchedPatients, parameters);
            var doc = ExtractCore.Utility.Xml.ParseDocument(xml, "");
            var nsMgr = GetNamespaceManager(doc);
            HandleError(doc, nsMgr);
            var payloadNode = doc.SelectSingleNode("//q1:payload", nsMgr);
            if (payloadNode == null)
            {
                // Returns null rather than an empty list when the response has no payload.
                return null;
            }
            var listEmis = new PatientListEmis(payloadNode.InnerXml, this);            
            listEmis.Inflate();
            // Each patient's Id is set to its NHS number, so passing it back to GetPatient sends a
            // valid NhsNumber parameter.
            foreach (ExtractCore.Patient.Patient emisPatient in listEmis)
            {
                emisPatient.Id = emisPatient.NHSNumber.Value;
            }
            return listEmis;
        }

        /// <summary>
        /// Gets the patient list by details
        /// </summary>
        /// <param name="searchOptions">The search options</param>
        /// <returns>The object containing the patient list</returns>
        public override ExtractCore.Patient.PatientList GetPatientListByDetails(ClinicalSystem.PatientSearchOptions searchOptions)
        {
            // Only forename and surname are used, joined into a free-text search. Any other
            // options, such as date of birth, are dropped.
            return GetPatientList(new ClinicalSystem.PatientSearchOptions() { SearchString = (searchOptions.Forename + " " + searchOptions.Surname).Trim() });
        }

        /// <summary>
        /// Maps the q1 and itk prefixes to the same namespace, since both appear in this file's
        /// XPath queries.
        /// </summary>
        private static XmlNamespaceManager GetNamespaceManager(XmlDocument doc)
        {
            var nsMgr = new XmlNamespaceManager(doc.NameTable);
            nsMgr.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
            nsMgr.AddNamespace("q1", "urn:nhs-itk:ns:201005");
            nsMgr.AddNamespace("itk", "urn:nhs-itk:ns:201005");
            return nsMgr;
        }

        /// <summary>
        /// Logs the id, code and text of the first errorInfo element, then throws them as an
        /// EmisIM1Exception. Returns without effect when there is no error.
        /// </summary>
        private void HandleError(XmlDocument doc, XmlNamespaceManager nsMgr)
        {
            var errorInfo = doc.SelectSingleNode("//itk:errorInfo", nsMgr);
            if (errorInfo != null)
            {
                var errorId = ExtractCore.Utility.Xml.GetValue(errorInfo, "itk:ErrorID", nsMgr);
                var errorCode = ExtractCore.Utility.Xml.GetValue(errorInfo, "itk:ErrorCode", nsMgr);
                var errorText = ExtractCore.Utility.Xml.GetValue(errorInfo, "itk:ErrorText", nsMgr);
                ExtractCore.Utility.Logger.LogDebug("Error: [" + errorId + "],[" + errorCode + "],[" + errorText + "]");
                throw new ExtractCore.Clinical.EmisIM1Exception(errorId, errorCode, errorText);
            }
        }

        /// <summary>
        /// Gets the patient.
        /// </summary>
        /// <param name="id">NHS number of patient.</param>
        /// <param name="demographicsOnly">if set to <c>true</c> [demographics only].</param>
        /// <returns></returns>
		public override string GetPatientXml(string id, bool demographicsOnly = false)
		{
            var parameters = new Dictionary<string, string>();
            parameters["NhsNumber"] = id;
            var xml = MakeCall(EmisIM1Call.GetPatientRecord, parameters);
            var doc = ExtractCore.Utility.Xml.ParseDocument(xml, "");
            var nsMgr = GetNamespaceManager(doc);
            // The payload node is selected before the error check, but HandleError still throws
            // before anything is returned.
            var payloadNode = doc.SelectSingleNode("//q1:payload", nsMgr);
            HandleError(doc, nsMgr);
            if (payloadNode == null)
            {
                return null;
            }
            return payloadNode.InnerXml;
        }

        /// <summary>
        /// Gets the practice details
        /// </summary>
        /// <returns>The practice details</returns>
		public override ExtractCore.Clinical.Practice GetPracticeDetails()
		{
			// The practice is built only from the stored practice code, placed as-is into a
			// minimal Surgery document.
			var xml = "<Surgery><Id>" + _odsCode + "</Id></Surgery>";
			var practice = new ExtractCore.Clinical.PracticeExtract(xml);
			practice.Inflate();
			return practice;
		}

        /// <summary>
        /// Gets the user list
        /// </summary>
        /// <returns>The user list</returns>
        public override ExtractCore.Patient.UserList GetUsers()
        {
			// Always returns an empty list.
			return new ExtractCore.Patient.Extract.UserListExtract();
        }

        /// <summary>
        /// Checks if the user is logged in
        /// </summary>
        /// <returns><c>true</c> if the user is logged in, <c>false</c> otherwise</returns>
        public override bool IsLoggedIn()
        {
            // Always true, because each request carries its own signature and no session exists.
            return true;
        }

        /// <summary>
        /// Logs the user in using the login credentials as default
        /// </summary>
        /// <returns></returns>
        public override bool Login()
        {
            return true;
        }

        /// <summary>
        /// Writesback the document to the patient record
        /// </summary>
        /// <param name="patientId">The patient identifier.</param>
        /// <param name="xml">The xml representation of the medical record.</param>
        /// <param name="attachmentDir">The attachment directory.</param>
        /// <returns><c>true</c> if the data was written back succesfully, <c>false</c> otherwise</returns>
        public override bool Writeback(string patientId, string xml, string attachmentDir)
        {
            // An empty attachmentDir selects FileRecord; any other value selects FileAttachment,
            // and the directory is not used beyond that choice. Both calls send MrXml unescaped,
            // so xml must be well-formed or parsing the envelope in BuildCall fails. Returns true
            // only when there is no errorInfo and a SimpleMessageResponse element is present.
            string result = string.Empty;
            if (string.IsNullOrEmpty(attachmentDir))
            {
                result = MakeCall(EmisIM1Call.FileRecord, new Dictionary<string, string>() { { "NhsNumber", patientId }, { "MrXml", xml } }, true);
            }
            else
            {
                result = MakeCall(EmisIM1Call.FileAttachment, new Dictionary<string, string>() { { "NhsNumber", patientId }, { "MrXml", xml } }, true);
            }
            var doc = ExtractCore.Utility.Xml.ParseDocument(result, "");
            var nsMgr = GetNamespaceManager(doc);
            var respNode = doc.SelectSingleNode("//itk:SimpleMessageResponse", nsMgr);
            HandleError(doc, nsMgr);
            if (respNode != null)
            {                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Signs one parsed envelope. CreateSignature must run before BinarySecurityToken or
        /// CommonName are read, because _certificate stays null until then. MessageHash and
        /// Signature are also unset before that call.
        /// </summary>
        private class DigitalSignature
        {
            private XmlDocument _document;
            private X509Certificate2 _certificate;

            public byte[] MessageHash { get; private set; }

            public byte[] Signature { get; private set; }

            public byte[] BinarySecurityToken
            {
                // The certificate's raw encoded bytes, which BuildCall sends base64-encoded as the
                // security token.
                get { return _certificate.RawData; }
            }

            public string CommonName
            {
                get
                {
                    // Takes the simple name from the subject, because false selects subject rather
                    // than issuer. MakeCall sends it as a request header.
                    return _certificate.GetNameInfo(X509NameType.SimpleName, false);
                }
            }

            public DigitalSignature(XmlDocument document)
            {
                _document = document;
            }

            public void CreateSignature(EmisIM1 cs)
            {
                // decode the base 64 to a cert
                _certificate = new X509Certificate2(System.Convert.FromBase64String(cs._certB64), cs._certPass);

                // Takes the first element named EWDS, of which the template has exactly one. Its
                // outer XML is canonicalised as a standalone fragment.
                string normalizedMessageString = CanonicaliseXml(_document.GetElementsByTagName("EWDS")[0].OuterXml);

                // compute the digest
                MessageHash = CreateDigest(normalizedMessageString);

                // sign the digest
                Signature = CreateSignature(_certificate, MessageHash);
            }

            private static string CanonicaliseXml(string inputXml)
            {
                XmlDocument xmlTransformTarget = new XmlDocument();
                // Line endings are made uniform before loading, because any change in the
                // canonical text changes the digest.
                var tempXml = inputXml.Replace(Environment.NewLine, "\n");
                xmlTransformTarget.LoadXml(tempXml);

                // Exclusive canonicalisation without comments gives the exact text that is hashed.
                XmlDsigExcC14NTransform transform = new XmlDsigExcC14NTransform(false);
                transform.LoadInput(xmlTransformTarget);
                using (StreamReader sr = new StreamReader(transform.GetOutput(typeof(Stream)) as Stream))
                {
                    var xml = sr.ReadToEnd();
                    return xml;
                }
            }

            /// <summary>
            /// Computes a 20-byte SHA-1 digest over the UTF-8 bytes of the canonical text. The same
            /// bytes are later signed and sent as MessageDigest.
            /// </summary>
            private static byte[] CreateDigest(string inputXml)
            {
                // Create the SHA1 hash for the canonicalized payload.	
                // This hash is stored in the signed info element
                using (var cryptoProvider = new SHA1CryptoServiceProvider())
                {
                    var inputBytes = Encoding.UTF8.GetBytes(inputXml);
                    return cryptoProvider.ComputeHash(inputBytes);
                }
            }

            /// <summary>
            /// Create an RSA signature using PKCS #1 padding and SHA1
            /// This signature is set in the 'SignatureValue' element in the message
            /// </summary>
            /// <param name="certificate">The certificate to use</param>
            /// <param name="hash">The hash to sign (in this case it is the SHA1 of our canonicalised message)</param>
            /// <returns>The signature</returns>
            private byte[] CreateSignature(X509Certificate2 certificate, byte[] hash)
            {
                // Needs the private key from the password-protected certificate data loaded in
                // CreateSignature(EmisIM1).
                RSAPKCS1SignatureFormatter signer = new RSAPKCS1SignatureFormatter(certificate.PrivateKey);
                signer.SetHashAlgorithm("SHA1");
                return signer.CreateSignature(hash);
            }
        }											
	}
}
