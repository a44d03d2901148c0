/*
 * Implements the ClinicalSystem contract by talking to a SystmOne client over a TCP socket on the
 * loopback address. Each operation ensures a connection, wraps its XML parameters in a
 * ClientIntegrationRequest envelope carrying the API key and device id, and sends it through
 * SendAndReceiveMessage. That method writes a CRLF-terminated ASCII message, reads until the reply
 * ends in CRLF, turns an ErrorMessage reply into an exception, and reconnects and retries on I/O
 * failure. The exception mode chooses between SystmOne-specific exceptions and FaultExceptions
 * with fault codes. GetCurrentStatus caches the login state, and IsLoggedIn reads it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using ExtractCore;
using ExtractCore.Patient;
using ExtractCore.Patient.Extract;
using ExtractCore.Clinical;
using ExtractCore.Utility;
using Extract.Patient.SystmOne;
using System.IO;
using System.Linq;

namespace Extract.Clinical
{
	public class SystmOne : ClinicalSystem
	{
		#region Variables
		/// <summary>
		/// Connect always dials IPAddress.Loopback on this port.
		/// </summary>
		const int SystmOnePort = 40700;
		/// <summary>
		/// The first attempt waits 30 s for a reply; each retry waits 120 s.
		/// </summary>
		const int ReadTimeoutShortMs = 30000;
		const int ReadTimeoutLongMs = 120000;
		const int WriteTimeoutMs = 10000;
		/// <summary>
		/// Shared by every request; Connect replaces it whenever it is missing or disconnected, and
		/// SendAndReceiveMessage closes it before reconnecting.
		/// </summary>
		TcpClient _tcpClient;
		string _apiKey, _deviceId;
		/// <summary>
		/// Appended to the ApplicationData folder path to form the directory named in the WriteTo
		/// element of document requests.
		/// </summary>
		string TempAttachmentDirectory = "\\Contoso\\iGPR\\SystmOneTmp\\";
		#endregion Variables

		#region Helper Methods
		/// <summary>
		// Should be called at the start of methods that require access to SystmOne
		// Checks that the client is connected to SystmOne
		/// </summary>
		void Connect()
		{
			// An existing connected socket is reused, so repeated calls do not reopen it.
			if (_tcpClient != null && _tcpClient.Connected)
			{
				return;
			}

			try
			{
				_tcpClient = new TcpClient();
				_tcpClient.Connect(IPAddress.Loopback, SystmOnePort);
			}
			catch (Exception e)
			{
				if (_exceptionMode == ExceptionType.Exceptions)
				{
					throw new SystmOneConnectException(e);
				}
				else
				{
					throw new FaultException("Failed to connect", new FaultCode("SystmOneConnection"));
				}
			}
		}

		void BeforeSysCall()
		{
			Connect();
		}

		private static string EscapeXml(string value)
		{
			return System.Security.SecurityElement.Escape(value);
		}

		/// <summary>
		/// Cuts a display name at its first parenthesis and trims it, e.g. "Name (Role)" becomes
		/// "Name"; null or empty gives an empty string.
		/// </summary>
		public static string ExtractUser(string user)
		{
			if (String.IsNullOrEmpty(user))
			{
				return String.Empty;
			}

			if (user.Contains('('))
			{
				user = user.Substring(0, user.IndexOf('('));
			}

			return user.Trim();
		}

		/// <summary>
		/// API key and device id are XML-escaped, but method and methodParams go in raw because
		/// callers pass ready-made XML fragments. A new GUID is drawn per call, so every retry of
		/// one built message reuses the same RequestUID.
		/// </summary>
		string MakeIntegrationRequest(string method, string methodParams = "")
		{
			var request = new StringBuilder();
			request.Append("<ClientIntegrationRequest>");
			request.AppendFormat("<RequestUID>{0}</RequestUID>", Guid.NewGuid().ToString());
			request.AppendFormat("<APIKey>{0}</APIKey>", EscapeXml(_apiKey));
			request.AppendFormat("<DeviceID>{0}</DeviceID>", EscapeXml(_deviceId));
			request.Append("<DeviceVersion>v1.0</DeviceVersion>");
			request.AppendFormat("<FunctionVersion>1.0</FunctionVersion>");
			request.AppendFormat("<Function>{0}</Function>", method);
			request.AppendFormat("<FunctionParameters>{0}</FunctionParameters>", methodParams);
			request.Append("</ClientIntegrationRequest>");
			return request.ToString();
		}

		void SendMessage(string message)
		{
			// This throws a non-IO exception, so SendAndReceiveMessage does not retry it.
			if (_tcpClient == null || !_tcpClient.Connected)
			{
				if (_exceptionMode == ExceptionType.Exceptions)
				{
					throw new SystmOneClientClosedException();
				}
				else
				{
					throw new FaultException("Client closed", new FaultCode("SystmOneConnection"));
				}
			}

			NetworkStream stream = _tcpClient.GetStream();
			stream.WriteTimeout = WriteTimeoutMs;
			// Each request is ASCII-encoded and framed by a trailing CRLF, the same terminator
			// ReceiveMessage waits for.
			byte[] bits = Encoding.ASCII.GetBytes(message + "\r\n");
			stream.Write(bits, 0, bits.Length);
		}

		string ReceiveMessage(int timeout)
		{
			DateTime startTime = DateTime.Now;
			DateTime responseTime = DateTime.MinValue;

			NetworkStream stream = _tcpClient.GetStream();
			stream.ReadTimeout = timeout;

			StringBuilder result = new StringBuilder();
			byte[] bytes = new byte[102400];
			string decodedString = String.Empty;
			// Reads up to 102400 bytes at a time and stops once the chunk just read ends in CRLF.
			// A read of 0 bytes means the peer closed, and a read timeout also surfaces as
			// IOException; both make SendAndReceiveMessage retry.
			do
			{
				int i = stream.Read(bytes, 0, 102400);
				if (i == 0)
				{
					throw new IOException("Connection closed while receiving a response");
				}
				if (responseTime == DateTime.MinValue)
				{
					responseTime = DateTime.Now;
				}
				decodedString = Encoding.ASCII.GetString(bytes, 0, i);
				result.Append(decodedString);
			} while (!decodedString.EndsWith("\r\n"));
			return result.ToString();
		}

		/// <summary>
		/// Files the given XML via UpdatePatientRecord and returns the raw reply, whereas Writeback
		/// returns only true.
		/// </summary>
		public string FileDataDirect(string filingXml)
		{
			BeforeSysCall();
			return SendAndReceiveMessage(MakeIntegrationRequest("UpdatePatientRecord", filingXml));
		}

		private void CheckErrorResponse(string response)
		{
			XmlDocument xDoc = Xml.ParseDocument(response, "");
			// Any ErrorMessage under Response becomes an exception, so callers only ever receive
			// replies without one.
			if (Xml.HasNode(xDoc, "//Response/ErrorMessage"))
			{
				if (_exceptionMode == ExceptionType.Exceptions)
				{
					throw new SystmOneResponseErrorException(Xml.GetValue(xDoc, "//Response/ErrorMessage"), response);
				}
				else
				{
					throw new FaultException("Response error: " + Xml.GetValue(xDoc, "//Response/ErrorMessage"),
						new FaultCode("ResponseError")
					);
				}
			}
		}

		string SendAndReceiveMessage(string message)
		{
			// Attempt to send the message repeatedly up to three times
			int i = 0;
			// i runs from 1 to 4, so a message is sent at most four times: the first attempt uses
			// the short timeout, the rest the long one.
			while (i <= 3)
			{
				++i;

				int timeout = ReadTimeoutShortMs;
				if (i > 1)
				{
					// Extend the time we're willing to wait for the initial response
					timeout = ReadTimeoutLongMs;
				}

				try
				{
					SendMessage(message);
					string response = ReceiveMessage(timeout);
					// A response error thrown here is not an IOException, so it leaves the loop at
					// once with no retry.
					CheckErrorResponse(response);
					return response;
				}
				catch (IOException e)
				{
					// Our attempt to send the message appears to have failed
					// Reinitialize the socket and attempt to retry

					Thread.Sleep(5000 * i);

					// The sleep above grows 5 s per attempt (5, 10, 15, 20 s); even the fourth
					// failure sleeps and reconnects before the loop ends. Closing the old socket
					// makes Connect build a new one.
					try
					{
						_tcpClient.Close();
					}
					catch (Exception ex)
					{
						if (_exceptionMode == ExceptionType.Exceptions)
						{
							throw new SystmOneSocketReinitException(ex);
						}
						else
						{
							throw new FaultException("SystmOne Reinit Exception", new FaultCode("SystmOneConnection"));
						}
					}

					try
					{
						Connect();
					}
					catch (Exception reconnectException)
					{
						// Check if the reconnect attempt failed due to being forcibly disconnected by the remote host, or if it is a genuine problem
						bool forcedDisconnection = false;

						// Walks the inner-exception chains of both the reconnect error and the
						// original IOException; a forcibly-closed-connection message in either
						// lets the loop retry, and anything else aborts with a reinit error.
						Exception thisException = reconnectException;
						while (thisException != null)
						{
							if (thisException.Message.Contains("existing connection was forcibly closed by the remote host"))
							{
								forcedDisconnection = true;
								break;
							}
							else
							{
								thisException = thisException.InnerException;
							}
						}

						thisException = e;
						while (thisException != null)
						{
							if (thisException.Message.Contains("existing connection was forcibly closed by the remote host"))
							{
								forcedDisconnection = true;
								break;
							}
							else
							{
								thisException = thisException.InnerException;
							}
						}

						// In Exceptions mode the reinit error wraps the original IOException, not
						// the reconnect failure.
						if (!forcedDisconnection)
						{
							if (_exceptionMode == ExceptionType.Exceptions)
							{
								throw new SystmOneSocketReinitException(e);
							}
							else
							{
								throw new FaultException("SystmOne Reinit Exception", new FaultCode("SystmOneConnection"));
							}
						}
					}
				}
			}

			// We're out of retries
			if (_exceptionMode == ExceptionType.Exceptions)
			{
				// Reached only after four failed attempts whose reconnects either succeeded or
				// were forced disconnections.
				throw new SystmOneTimeoutException();
			}
			else
			{
				throw new FaultException("SystmOne Timeout Exception", new FaultCode("SystmOneConnection"));
			}
		}

		public string GetUsersDirect(bool currentUser)
		{
			// currentUser adds a LoggedOnUserOnly element to the GetOrganisationMetaData request;
			// GetCurrentUser passes true, while GetUsers and GetPracticeDetails pass false.
			string requestParams =
				currentUser
				? "<LoggedOnUserOnly />"
				: string.Empty;

			return SendAndReceiveMessage(MakeIntegrationRequest("GetOrganisationMetaData", requestParams));
		}
		#endregion Helper Methods

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="SystmOne"/> class.
		/// </summary>
		public SystmOne(string apiKey, string deviceId, ExceptionType exceptionMode = ExceptionType.Exceptions)
		{
			// No connection is made here; the socket opens on the first request.
			_exceptionMode = exceptionMode;
			_apiKey = apiKey;
			_deviceId = deviceId;
		}
		#endregion Constructors

		#region Public Methods
		/// <summary>
		/// SystmOne is signed into by its own user; this only reads whether that user is in.
		/// </summary>
		public override bool Login()
		{
			// Queries the activity first so that the cached LoggedIn flag read by IsLoggedIn is
			// current.
			GetCurrentStatus();
			return IsLoggedIn();
		}

		public override List<string> GetAttachmentStreams(string patientId, string documentId)
		{
			string res = GetAttachmentDataResponse(patientId, documentId);
			List<string> l = new List<string>();
			try
			{
				// Returns each DocumentFile's text without opening a file; GetAttachmentData
				// instead treats that text as a path to read and delete.
				foreach (XmlNode node in Xml.ParseDocument(res, "").SelectNodes("//DocumentFile"))
				{
					l.Add(node.InnerText);
				}

			}
			catch (ExtractException e)
			{
				// Parse errors raised as ExtractException are logged, and the partly filled list
				// is returned.
				RLog.Debug("[GetAttachmentData] Exception [" + documentId + "]");
				RLog.Debug(e.ToString());
			}
			return l;
		}
		public override string GetAttachmentData(string patientId, string documentId)
		{
			string res = GetAttachmentDataResponse(patientId, documentId);
			string dataOut = "";
			try
			{
				// Each Response's DocumentFile is read, Base64-encoded and then deleted; with
				// several Response nodes, only the last file's data is returned.
				foreach (XmlNode node in Xml.ParseDocument(res, "").SelectNodes("//Response"))
				{
					string path = Xml.GetValue(node, "DocumentFile");
					dataOut = Convert.ToBase64String(System.IO.File.ReadAllBytes(path));
					System.GC.Collect();
					if (!String.IsNullOrEmpty(path))
					{
						System.IO.File.Delete(path);
					}
				}

			}
			catch (ExtractException e)
			{
				RLog.Debug("[GetAttachmentData] Exception [" + documentId + "]");
				RLog.Debug(e.ToString());
			}
			return dataOut;
		}

		private string GetAttachmentDataResponse(string patientId, string documentId)
		{
			BeforeSysCall();

			// Returns an empty reply when no document id is given, after the connection has
			// already been ensured.
			if (string.IsNullOrEmpty(documentId))
			{
				return "";
			}

			var extractRequest = new StringBuilder();
			// An NHS-prefixed id sends the remaining digits as NHSNumber, e.g. NHS1234567890 sends
			// 1234567890; any other id also loses its first three characters and is sent as
			// PseudoNumber.
			if (patientId.StartsWith("NHS"))
			{
				extractRequest.AppendFormat("<Identity><NHSNumber>{0}</NHSNumber></Identity>", EscapeXml(patientId.Substring(3)));
			}
			else
			{
				extractRequest.AppendFormat("<Identity><PseudoNumber>{0}</PseudoNumber></Identity>", EscapeXml(patientId.Substring(3)));
			}
			extractRequest.Append("<DocumentUID>" + EscapeXml(documentId) + "</DocumentUID>");
			string fileLocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
				+ TempAttachmentDirectory;
			// The folder is created if missing, because its path is sent as WriteTo and the
			// returned DocumentFile paths are later read from it.
			if (!Directory.Exists(fileLocation))
			{
				Directory.CreateDirectory(fileLocation);
			}
			extractRequest.Append("<WriteTo>" + EscapeXml(fileLocation) + "</WriteTo>");
			string extractReq = MakeIntegrationRequest("GetDocument", extractRequest.ToString());

			return SendAndReceiveMessage(extractReq);
		}


		
		public override bool GetAttachment(string patientId, ExtractCore.Patient.Attachment a)
		{
			a.FileData = GetAttachmentData(patientId, a.DocumentId);
			return true;
		}

		public override ClientStatus GetCurrentStatus()
		{
			BeforeSysCall();
			string requestString = MakeIntegrationRequest("GetCurrentActivity", "");
			string response = SendAndReceiveMessage(requestString);
			// Connected and LoggedIn are set on top of any earlier flags; LoggedIn is then cleared
			// if any Activity reads Lock Out Security, compared case-insensitively.
			_currentStatus |= ClientStatus.Connected | ClientStatus.LoggedIn;
			try
			{
				foreach (XmlNode node in Xml.ParseDocument(response, "").SelectNodes("//Activity"))
				{
					if (node.InnerText.Equals("Lock Out Security", StringComparison.InvariantCultureIgnoreCase))
					{
						_currentStatus &= ~ClientStatus.LoggedIn;
					}
				}
			}
			catch (ExtractException)
			{
				// A reply that fails to parse marks the client Disconnected and drops all other
				// flags.
				_currentStatus = ClientStatus.Disconnected;
			}
			return _currentStatus;
		}

		public override User GetCurrentUser()
		{
			BeforeSysCall();
			string users = GetUsersDirect(true);
			UserListSystmOne ul = new UserListSystmOne();
			ul.Inflate(users);
			// The first user in the list is returned; First throws if the reply holds none.
			return ul.First();
		}

		public override ExtractCore.Patient.Patient GetPatient(string id, bool demographicsOnly = false)
		{
			PatientSystmOne p = new PatientSystmOne(id, this);
			string patientXml = GetPatientXml(id, demographicsOnly);
			XmlDocument xdoc = Xml.ParseDocument(patientXml, "");
			p.Inflate(patientXml, demographicsOnly);
			return p;
		}

		public override string GetPatientXml(string id, bool demographicsOnly = false)
		{
			BeforeSysCall();
			StringBuilder extractRequest = new StringBuilder();
			if (id.StartsWith("NHS"))
			{
				extractRequest.AppendFormat("<Identity><NHSNumber>{0}</NHSNumber></Identity>", EscapeXml(id.Substring(3)));
			}
			else
			{
				extractRequest.AppendFormat("<Identity><PseudoNumber>{0}</PseudoNumber></Identity>", EscapeXml(id.Substring(3)));
			}
			// A Demographics filter limits the request; without it no filter is sent.
			if (demographicsOnly)
			{
				extractRequest.AppendFormat("<Filter><Demographics></Demographics></Filter>");
			}
			string extractReq = MakeIntegrationRequest("GetPatientRecord", extractRequest.ToString());

			return SendAndReceiveMessage(extractReq);
		}

		public override PatientList GetPatientList(PatientSearchOptions searchOptions)
		{
			BeforeSysCall();
			StringBuilder requestContents = new StringBuilder();

			// Only criteria actually given go into the search: empty names are skipped, and a date
			// of birth equal to DateTime.MinValue or in year 9999 is left out.
			if (!string.IsNullOrEmpty(searchOptions.Forename))
			{
				requestContents.AppendFormat("<FirstName>{0}</FirstName>", EscapeXml(searchOptions.Forename));
			}
			if (!string.IsNullOrEmpty(searchOptions.Surname))
			{
				requestContents.AppendFormat("<Surname>{0}</Surname>", EscapeXml(searchOptions.Surname));
			}
			if ((searchOptions.DateOfBirth != DateTime.MinValue) && (searchOptions.DateOfBirth.Year != 9999))
			{
				requestContents.AppendFormat("<DateOfBirth>{0}</DateOfBirth>", searchOptions.DateOfBirth.ToString("yyyy-MM-dd"));
			}

			var p = new PatientListSystmOne(SendAndReceiveMessage(MakeIntegrationRequest("PatientSearch", requestContents.ToString())), this);
			p.Inflate();
			// An empty result is raised as an error here instead of being returned as an empty
			// list.
			if (p.Count <= 0)
			{
				if (_exceptionMode == ExceptionType.Exceptions)
				{
					throw new SystmOneNoPatientsFoundException("");
				}
				else
				{
					throw new FaultException("No patients found", new FaultCode("NoPatientsFound"));
				}
			}
			return p;
		}

		public override PatientList GetPatientListByDetails(PatientSearchOptions searchOptions)
		{
			return GetPatientList(searchOptions);
		}

		public override ExtractCore.Patient.Patient GetPatientByNhsNumber(string nhsNumber)
		{
			// Adds the NHS prefix when missing so that GetPatientXml sends an NHSNumber identity,
			// e.g. 1234567890 becomes NHS1234567890.
			if (!nhsNumber.StartsWith("NHS"))
			{
				return GetPatient("NHS" + nhsNumber);
			}
			return GetPatient(nhsNumber);
		}

		public override ExtractCore.Clinical.Practice GetPracticeDetails()
		{
			BeforeSysCall();
			string users = GetUsersDirect(false);
			// Practice details come from the same organisation metadata reply used for the user
			// list.
			Practice.SystmOne.PracticeSystmOne ps = new Practice.SystmOne.PracticeSystmOne(users);
			ps.Inflate();
			return ps;
		}

		public override UserList GetUsers()
		{
			BeforeSysCall();
			string users = GetUsersDirect(false);
			UserListSystmOne ul = new UserListSystmOne();
			ul.Inflate(users);
			return ul;
		}

		public override bool IsLoggedIn()
		{
			// Reads only the flags cached by the last GetCurrentStatus; no request is made.
			return _currentStatus.HasFlag(ClientStatus.LoggedIn);
		}

		public override bool Writeback(string patientId, string xml, string attachmentDir)
		{
			BeforeSysCall();
			// The reply is only checked for an error message, so a call that does not throw
			// returns true.
			SendAndReceiveMessage(MakeIntegrationRequest("UpdatePatientRecord", xml));
			return true;
		}
		#endregion Public Methods
	}
}
