/*
 * Connects the extraction framework to a Microtest clinical system through an HTTPS RPC interface
 * that authenticates with a client certificate. The current user and the server host come from a
 * window message exchange: GetCurrentUser sends a CheckUser message through the proxy and waits
 * for CopyDataHandler to deliver a semicolon-separated reply, which also sets the base URL.
 * ConnectIfNeeded then creates and authenticates a session and stores its ids in the shared
 * _state, and GetClient adds those ids as headers on later requests. Each data call runs
 * ConnectIfNeeded and CheckReady before posting. CheckIfError turns an error reply into an
 * exception and resets the session, so the next call reconnects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.ServiceModel;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using ExtractCore.Utility;
using System.Net.Security;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using Extract.Utility;
using WebWrapper;
using ExtractCore;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using QuasaVo;
using Extract.Patient;
using ExtractCore.Patient;
using ExtractCore.Clinical;
using Extract.Patient.Microtest;
using Extract.Practice;
using Extract.Practice.Microtest;


// to link to GP systems
namespace Extract
{
	namespace Clinical
	{
		public class Microtest : ExtractCore.ClinicalSystem
		{
			/// <summary>
			/// Sent with every request as the X-MTRPC-PRODUCT-VERSION header.
			/// </summary>
			private const string PRODUCT_VERSION = "1.0";
			/// <summary>
			/// Upper bound in milliseconds on how long GetCurrentUser polls for a CheckUser reply.
			/// </summary>
			private const int CHECKUSER_TIMEOUT = 10000; // 10 seconds

			/// <summary>
			/// Base64 client certificate and its password, decoded into a new certificate for each
			/// client that GetClient builds; the user password is sent to session.authenticate.
			/// </summary>
			private string _cert = null;
			private string _certPass = null;
			private string _userPass = null;

			/// <summary>
			/// Stays empty until a CheckUser reply supplies the host; ConnectIfNeeded checks it to
			/// decide whether to fetch the current user first.
			/// </summary>
			private string _baseUrl = string.Empty;

			/// <summary>
			/// Carries window messages to and from the clinical client; the constructor builds it
			/// with CopyDataHandler as its data callback.
			/// </summary>
			private Extract.Utility.MicrotestMessageProxy _proxy;

			public enum MicrotestApiStatus
			{
				Uninitialized, 
				SessionCreated,
				Ready
			}

			/// <summary>
			/// Progress of a CheckUser request, shared between GetCurrentUser and CopyDataHandler.
			/// </summary>
			private enum WindowStateStatus
			{
				Waiting, Idle, DataAvailable
			};

			/// <summary>
			/// Session state for the RPC interface. A new instance starts at Uninitialized, the
			/// enum's default; Parse moves it to SessionCreated and ParseAuthenticate moves it to
			/// Ready.
			/// </summary>
			public class MicrotestApiState
			{
				public MicrotestApiStatus Status;
				public bool Ready { get { return Status == MicrotestApiStatus.Ready; } }
				public string RecordNo = string.Empty;
				public string SessionId = string.Empty;
				public string SessionToken = string.Empty;
				public string UserCode = string.Empty;
				public string DBName = string.Empty;
				public string PracticeNACS = string.Empty;
				public string PracticeSiteCode = string.Empty;
				/// <summary>
				/// Reads the session id and token from a session.create reply and picks the
				/// practice site whose record number, NACS and code are used in later calls.
				/// </summary>
				public void Parse(string xml)
				{
					var xmlDoc = ExtractCore.Utility.Xml.ParseDocument(xml, "");
					var sessionNodes = xmlDoc.SelectNodes("//result/session.create");
					if (sessionNodes.Count > 0)
					{
						SessionId = sessionNodes[0].Attributes["sessionId"].Value.ToString();
						SessionToken = sessionNodes[0].Attributes["sessionToken"].Value.ToString();
						// If the reply has no practiceSite element, Status stays Uninitialized
						// even though the session ids were read, so ConnectIfNeeded skips
						// authentication.
						var practiceNodes = xmlDoc.SelectNodes("//practiceSite");
						// With several sites, a site of type Main is preferred, and the last one
						// wins if there are several; otherwise the first site is used.
						if (practiceNodes.Count > 1)
						{
							foreach (XmlNode pr in practiceNodes)
							{
								var typeAttrib = ExtractCore.Utility.Xml.TryGetAttributeValue(pr, "type");
								if (typeAttrib == "Main")
								{
									RecordNo = ExtractCore.Utility.Xml.TryGetAttributeValue(pr, "recordNumber");
									PracticeNACS = ExtractCore.Utility.Xml.TryGetAttributeValue(pr, "nacs");
									PracticeSiteCode = ExtractCore.Utility.Xml.TryGetAttributeValue(pr, "code");
									Status = MicrotestApiStatus.SessionCreated;
								}
							}
							if (Status != MicrotestApiStatus.SessionCreated)
							{
								RecordNo = ExtractCore.Utility.Xml.TryGetAttributeValue(practiceNodes[0], "recordNumber");
								PracticeNACS = ExtractCore.Utility.Xml.TryGetAttributeValue(practiceNodes[0], "nacs");
								PracticeSiteCode = ExtractCore.Utility.Xml.TryGetAttributeValue(practiceNodes[0], "code");
								Status = MicrotestApiStatus.SessionCreated;
							}
						}
						else if (practiceNodes.Count > 0)
						{
							// A single site is taken as it is.
							RecordNo = ExtractCore.Utility.Xml.TryGetAttributeValue(practiceNodes[0], "recordNumber");
							PracticeNACS = practiceNodes[0].Attributes["nacs"].Value.ToString();
							PracticeSiteCode = practiceNodes[0].Attributes["code"].Value.ToString();
							Status = MicrotestApiStatus.SessionCreated;
						}
						RLog.Debug("Record number: " + RecordNo);
						RLog.Debug("SessionId: " + SessionId);
						RLog.Debug("SessionToken: " + (string.IsNullOrEmpty(SessionToken) ? "" : "*****"));
					}
				}

				/// <summary>
				/// Reads the database name and user code from a session.authenticate reply; only a
				/// user code marks the state Ready, so a reply without one leaves the session
				/// unauthenticated.
				/// </summary>
				public void ParseAuthenticate(string xml)
				{
					var xmlDoc = ExtractCore.Utility.Xml.ParseDocument(xml, "");
					var userNodes = xmlDoc.SelectNodes("//result/session.authenticate");
					if (userNodes.Count > 0)
					{
						var user = userNodes[0];
						var dbNode = user.SelectSingleNode("connectionDetails");
						var userNode = user.SelectSingleNode("userDetails");
						if (dbNode != null)
						{
							XmlAttribute dbAtt = dbNode.Attributes["dbname"];
							if (dbAtt != null)
								DBName = dbAtt.Value.ToString();
						}
						if (userNode != null)
						{
							XmlAttribute userAtt = userNode.Attributes["code"];
							if(userAtt != null)
							{
								UserCode = userAtt.Value.ToString();
								Status = MicrotestApiStatus.Ready;
							}
						}
					}
				}
			}
			// class variables
			private MicrotestApiState _state = new MicrotestApiState();

			/// <summary>
			/// The proxy name ends with the process id, so each process gets its own name; process
			/// id 4242, for example, adds _4242.
			/// </summary>
			public Microtest(string certBase64, string certPassword, string userPassword)
			{
				_cert = certBase64;
				_certPass = certPassword;
				_userPass = userPassword;

				_proxy = new Extract.Utility.MicrotestMessageProxy($"NicheExtractMsgProxy_{(Process.GetCurrentProcess()).Id}", CopyDataHandler);
				_proxy.RegisterMessages(GetWindowMsgsToRegister());
			}

			/// <summary>
			/// Latest CheckUser reply and the request's progress; CopyDataHandler writes them and
			/// GetCurrentUser reads and resets them.
			/// </summary>
			string _checkUserResponseData = "";
			WindowStateStatus _checkUserState = WindowStateStatus.Idle;
			private void CopyDataHandler(object sender, Extract.Utility.MicrotestMessageProxy.CopyDataEventArgs e)
			{
				if (e.Data == null)
					return;

				// Only data with exactly eight semicolon-separated fields counts as the CheckUser
				// answer; any other data is only logged.
				var parts = e.Data.Split(';');
				if (parts.Length == 8)
				{
					_checkUserResponseData = e.Data;
					_checkUserState = WindowStateStatus.DataAvailable;
				}
				RLog.Debug("CopyDataHandler: " + e.Data);
				RLog.Debug("Components: " + parts.Length);
			}

			/// <summary>
			/// Maps window message names to handlers. The notification messages update
			/// _currentStatus, while CheckUser has no handler because its reply is picked up in
			/// CopyDataHandler.
			/// </summary>
			public Dictionary<string, Action> GetWindowMsgsToRegister()
			{
				return new Dictionary<string, Action>()
				{
					{"Microtest.CheckUser", null},
					{"Microtest.NotifyEvoClosed", () =>
						{
							_currentStatus = ClientStatus.NotRunning;
							RLog.Debug($"EvoClosed {_currentStatus}");
						}
					},
					{"Microtest.NotifyEvoTimeout", () =>
						{
							_currentStatus = ClientStatus.NotLoggedIn;
							RLog.Debug($"EvoTimeout {_currentStatus}");
						}
					},
					{"Microtest.NotifyEvoLogin", () =>
						{
							// GetCurrentStatus produces the same combination when the client runs
							// with a logged-in window title, so IsLoggedIn becomes true.
							_currentStatus = ClientStatus.NotLoggedIn | ClientStatus.LoggedIn;
							RLog.Debug($"EvoLogin {_currentStatus}");
						}
					},
					{"Microtest.NotifyEvoLockout", () =>
						{
							_currentStatus = ClientStatus.NotLoggedIn;
							RLog.Debug($"EvoLockout {_currentStatus}");
						}
					},
				};
			}

			public void WindowMsg(string msg, string data)
			{
				if (msg == "Microtest.CheckUser")
				{
				}
			}


			// connects with username+password
			private void ConnectIfNeeded()
			{
				User curUser = null;
				// With no base URL known yet, the current user is fetched first, because
				// GetCurrentUser is what sets _baseUrl from the CheckUser reply.
				if (string.IsNullOrEmpty(_baseUrl))
				{
					curUser = GetCurrentUser();
				}
				
				RLog.Debug("State: " + _state.Status);
				// A Ready session is reused; otherwise a fresh state is built, so session.create
				// goes out without stale session headers.
				if (_state.Status != MicrotestApiStatus.Ready)
				{
					_state = new MicrotestApiState();
					var client = GetClient();
					byte[] emptyBytes = new byte[0];
					// Both RPC calls post an empty body, and every parameter travels in the query
					// string.
					var output = client.UploadData(_baseUrl + "/rpc/session.create", emptyBytes);
					var response = Encoding.UTF8.GetString(output);
					_state.Parse(response);
					RLog.Debug("Response from session.create:");
					RLog.Debug("SessionId: " + _state.SessionId);
					if(_state.Status == MicrotestApiStatus.SessionCreated)
					{
						// curUser is still null here only when the base URL was already known on
						// entry.
						if (curUser == null)
							curUser = GetCurrentUser();
						// A new client is needed so that GetClient can add the session id and
						// token that Parse just stored.
						client = GetClient();
						// Login uses the current user's name, the password given to the
						// constructor and the site code chosen by Parse.
						var sessionAuthURL = _baseUrl + "/rpc/session.authenticate?login=" + curUser.Username + "&password=" + _userPass + "&practiceSiteCode=" + _state.PracticeSiteCode;
						output = client.UploadData(sessionAuthURL, emptyBytes);
						response = Encoding.UTF8.GetString(output);
						RLog.Debug("Making call to /rpc/session.authenticate?login=" + curUser.Username + "&password=*****&practiceSiteCode="+_state.PracticeSiteCode);
						RLog.Debug("Response from session.authenticate:");
						RLog.Debug(response);
						_state.ParseAuthenticate(response);
					}
				}
			}

			/// <summary>
			/// Throws when the session is not Ready; the inherited _exceptionMode chooses between a
			/// plain MicrotestException and one wrapped in a FaultException.
			/// </summary>
			private void CheckReady(string call, string message = "")
			{
				RLog.Debug($"[{call}]");
				
				if (!_state.Ready)
				{
					if (_exceptionMode == ExceptionType.PASSTHROUGH)
						throw new MicrotestException($"{call} - Cannot connect. {message}");
					else
						throw new FaultException<MicrotestException>(new MicrotestException($"{call} - Cannot connect. {message}"));  
				}
			}

			/// <summary>
			/// Parses the raw reply and applies the document check below.
			/// </summary>
			private void CheckIfError(string xml, string call)
			{
				var doc = ExtractCore.Utility.Xml.ParseDocument(xml, "");
				CheckIfError(doc, call);
			}

			/// <summary>
			/// Throws for a null document or for a non-empty error attribute on the root element; a
			/// reply without that attribute passes.
			/// </summary>
			private void CheckIfError(System.Xml.XmlDocument root, string call)
			{
				if(root == null)
				{
					if (_exceptionMode == ExceptionType.PASSTHROUGH)
						throw new MicrotestException($"Exception: {call}, missing response");
					else
						throw new FaultException<MicrotestException>(new MicrotestException($"Exception: {call}, missing response"));
				}
				else
				{
					var xmlStatus = ExtractCore.Utility.Xml.TryGetAttributeValue(root.DocumentElement, "status");
					var xmlError = ExtractCore.Utility.Xml.TryGetAttributeValue(root.DocumentElement, "error");
					if(!string.IsNullOrEmpty(xmlError))
					{
						// The display text comes from the first error element's display attribute,
						// falling back to its inner text; a failure here is logged and leaves the
						// text empty.
						var xmlDisplayError = "";
						try
						{
							var errorNode = root.SelectSingleNode("//error");
							if (errorNode != null)
							{
								xmlDisplayError = ExtractCore.Utility.Xml.TryGetAttributeValue(errorNode, "display");
								if(string.IsNullOrEmpty(xmlDisplayError))
								{
									xmlDisplayError = errorNode.InnerText;
								}
							}
						}
						catch
						{
							RLog.Debug("Exception finding error displaystring");
						}
						// Resetting the status makes the next ConnectIfNeeded create and
						// authenticate a new session.
						_state.Status = MicrotestApiStatus.Uninitialized;
						RLog.Debug($"Microtest - encountered error [{call}][{xmlStatus}][{xmlError}]");
						if (root !=  null)
						{
							RLog.Debug("Response: " + root.OuterXml);
						}
						if (_exceptionMode == ExceptionType.PASSTHROUGH)
						{
							throw new MicrotestSpiderException(xmlError, xmlDisplayError, "Call: " + call);
						}
						else
							throw new FaultException<MicrotestSpiderException>(new MicrotestSpiderException(xmlError, xmlDisplayError, "Call: " + call + ", Status: " + xmlStatus));
					}
				}
			}



			/// <summary>
			/// WebClient that attaches a client certificate, decoded from base64, to every request.
			/// </summary>
			class WebClientWCert : WebClient
			{
				private X509Certificate2 _cert = null;

				public WebClientWCert(string cert, string pass) : base()
				{
					try
					{
						var cert1 = Convert.FromBase64String(cert);
						_cert = new X509Certificate2(cert1, pass);
					}
					catch (Exception e)
					{
						// A bad certificate or password is only logged, which leaves _cert null.
						RLog.Log($"Cert load error: {e.ToString()}");
					}
				}

				protected override WebRequest GetWebRequest(Uri address)
				{
					// These ServicePointManager settings apply to the whole process and are set
					// again on every request to force TLS 1.2.
					ServicePointManager.Expect100Continue = true;
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
					HttpWebRequest hwr = (HttpWebRequest)base.GetWebRequest(address);
					hwr.ClientCertificates.Add(_cert);
					return hwr;
				}
			}

			/// <summary>
			/// Builds a new client for each call, with XML content headers. Session headers are
			/// added only when both id and token are non-empty, so the session.create call goes
			/// without them.
			/// </summary>
			private WebClientWCert GetClient()
			{
				var client = new WebClientWCert(_cert, _certPass);
				client.Headers.Add(HttpRequestHeader.Accept, "*/*");
				client.Headers.Add(HttpRequestHeader.ContentType, "text/xml");
				client.Headers.Add("X-MTRPC-PRODUCT-VERSION", PRODUCT_VERSION);
				if (_state.SessionId.Length > 0 && _state.SessionToken.Length > 0)
				{
					client.Headers.Add("X-MTRPC-SESSION-ID", _state.SessionId);
					client.Headers.Add("X-MTRPC-SESSION-TOKEN", _state.SessionToken);
				}
				return client;
			}




			// Interface calls - 1:1 relationship with the ClinicalSystem interface

			public override bool GetAttachment(string patientId, Attachment a)
			{
				// A null attachment returns false; otherwise its file name serves as the document
				// id.
				if (a == null)
					return false;
				a.FileData = GetAttachmentData(patientId, a.Filename.Value);
				return true;
			}
			public override string GetAttachmentData(string patientId, string documentId)
			{
				ConnectIfNeeded();
				CheckReady("GetAttachmentData");
				var client = GetClient();
				// The file name is URI-escaped, so a space becomes %20.
				var uri = _baseUrl + $"/rpc/im.document.get?patientId={patientId}&filename={Uri.EscapeDataString(documentId)}&file=true";
				var responseBytes = client.UploadData(uri, "POST", new byte[0]);
				RLog.Debug("GetAttachmentData - url = " + uri);
				var doc = ExtractCore.Utility.Xml.ParseDocument(Encoding.UTF8.GetString(responseBytes), "");
				CheckIfError(doc, "im.document.get");
				// Returns the text of the im.document.get element once the error check passes.
				return ExtractCore.Utility.Xml.GetValue(doc.DocumentElement, "//im.document.get");
			}

			public override List<string> GetAttachmentStreams(string patientId, string documentId)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Derives the status from running processes with a fixed name; a main window title
			/// that starts with that name and a dash suffix counts as logged in.
			/// </summary>
			public override ClientStatus GetCurrentStatus()
			{
				Process[] theprocesses = Process.GetProcessesByName("Practice Manager for Windows");
				_currentStatus = ClientStatus.NotRunning;
				bool isRunning = false; bool loggedIn = false;
				RLog.Debug($"Process ct: {theprocesses.Length}");
				foreach (Process index in theprocesses)
				{
					isRunning = true;
					if (index.MainWindowTitle.StartsWith("Practice Manager for Windows - "))
					{
						loggedIn = true;
					}
				}
				RLog.Debug($"Running: {isRunning}");
				RLog.Debug($"LoggedIn: {loggedIn}");
				// No process gives NotRunning; a running process without that title gives
				// NotLoggedIn|NotRunning; with the title it gives NotLoggedIn|LoggedIn.
				if (isRunning) _currentStatus = ClientStatus.NotLoggedIn;
				if (loggedIn)
					_currentStatus |= ClientStatus.LoggedIn;
				else
					_currentStatus |= ClientStatus.NotRunning;

				RLog.Debug($"Status: {_currentStatus}");
				return _currentStatus;
			}

			/// <summary>
			/// Counts callers waiting in GetCurrentUser; the last one to leave resets the shared
			/// reply and state.
			/// </summary>
			int _checkUserRefCount = 0;
			public override User GetCurrentUser()
			{
				RLog.Log("GetCurrentUser");

				// A new CheckUser message is sent unless a request is already waiting, so
				// overlapping callers share one reply.
				if (_checkUserState != WindowStateStatus.Waiting)
				{
					_proxy.SendMessage("Microtest.CheckUser");
				}
				// If data from an overlapping request is already available, the state is not set
				// to Waiting and the loop returns at once with that data.
				if (_checkUserState == WindowStateStatus.Idle)
				{
					_checkUserState = WindowStateStatus.Waiting;
				}
				_checkUserRefCount++;
				// Polls every 10 ms until CopyDataHandler reports data or the 10000 ms budget runs
				// out, which is about 1000 sleeps.
				for (int response = 0; _checkUserState == WindowStateStatus.Waiting 
					&& response < CHECKUSER_TIMEOUT; response += 10)
				{
					System.Threading.Thread.Sleep(10);
				}

				var responseData = _checkUserResponseData;
				_checkUserRefCount--;
				if (_checkUserRefCount == 0)
				{
					_checkUserState = WindowStateStatus.Idle;
					_checkUserResponseData = "";
				}
				// An empty reply after the wait means no answer came, and it is reported as
				// MicrotestSystemNotRunningException in the current exception mode.
				if (!string.IsNullOrEmpty(responseData))
				{
					if (_checkUserRefCount < 0)
						_checkUserRefCount = 0;
					var m = new UserMicrotest(responseData);
					RLog.Debug("Got this response: " + responseData);
					var components = responseData.Split(';');
					if (components.Length >= 7 && string.IsNullOrEmpty(_baseUrl))
					{
						_baseUrl = $"https://{components[1]}:4510";
						RLog.Debug("Set baseURL to: " + _baseUrl);
					}
					return m;
				}
				else
				{
					RLog.Debug("ResponseData: " + responseData);
					if (_exceptionMode == ExceptionType.PASSTHROUGH)
						throw new MicrotestSystemNotRunningException();
					else
						throw new FaultException<MicrotestSystemNotRunningException>(new MicrotestSystemNotRunningException());
				}
			}
		
			/// <summary>
			/// Inflates a PatientExtract from the XML that GetPatientXml builds.
			/// </summary>
			public override ExtractCore.Patient.Patient GetPatient(string id, bool demographicsOnly = false)
			{
				var patient = new ExtractCore.Patient.Extract.PatientExtract(id, this);
				patient.Inflate(GetPatientXml(id, demographicsOnly),demographicsOnly);
				return patient;
			}

			public override ExtractCore.Patient.Patient GetPatientByNhsNumber(string nhsNumber)
			{
				throw new NotSupportedException();
			}

			public override ExtractCore.Patient.PatientList GetPatientList(PatientSearchOptions searchOptions)
			{
				ConnectIfNeeded();
				CheckReady("GetPatientList");
				System.Threading.Thread.Sleep(100);
				var client = GetClient();
				var uri = _baseUrl + $"/rpc/reg.trace?search={searchOptions.SearchString}";
				var responseBytes = client.UploadData(uri, "POST", new byte[0]);
				var response = Encoding.UTF8.GetString(responseBytes);
				var doc = ExtractCore.Utility.Xml.ParseDocument(response, "");
				CheckIfError(doc, "reg.trace");
				// The reply is checked for errors first and then handed whole to
				// PatientListMicrotest.
				var x = new PatientListMicrotest(response,this);
				x.Inflate();
				return x;
			}

			public override ExtractCore.Patient.PatientList GetPatientListByDetails(PatientSearchOptions searchOptions)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Posts one table request, checks the reply and fills the patient through
			/// inflateMethod; an error reply throws before any inflation.
			/// </summary>
			private void GetPatientTable(WebClientWCert client, string url, Action<XmlDocument> inflateMethod)
			{
				//post to the microserver
				var response = client.UploadData(url, "POST", new byte[0]);
				RLog.Debug($"Microtest - calling {url}");
				var doc = ExtractCore.Utility.Xml.ParseDocument(Encoding.UTF8.GetString(response), "");

				CheckIfError(doc, url);
				inflateMethod(doc);
			}

			/// <summary>
			/// Returns the raw reply text with no error check, so error replies are saved as they
			/// are.
			/// </summary>
			private string DumpPatientTable(WebClientWCert client, string url)
			{
				//post to the microserver
				var response = client.UploadData(url, "POST", new byte[0]);
				RLog.Debug($"Microtest - calling {url}");
				return Encoding.UTF8.GetString(response);
			}

			/// <summary>
			/// Saves a patient's six raw tables in directory as id_regload.xml, id_encounters.xml
			/// and so on; write failures are logged, not thrown.
			/// </summary>
			public void RawPatientXml(string id, string directory)
			{
				ConnectIfNeeded();
				CheckReady("GetPatientXml");
				var client = GetClient();

				var p = new PatientMicrotest(id, this);
				var regLoad = DumpPatientTable(client, _baseUrl + $"/rpc/reg.load?patientId={id}");
				var enctrTable = DumpPatientTable(client, _baseUrl + $"/rpc/im.clinical.get?patientId={id}&table=encounters&fields=all");
				var histTable = DumpPatientTable(client, _baseUrl + $"/rpc/im.clinical.get?patientId={id}&table=history&fields=all");
				var drugsTable = DumpPatientTable(client, _baseUrl + $"/rpc/im.clinical.get?patientId={id}&table=drugs&fields=all");
				var notesTable = DumpPatientTable(client, _baseUrl + $"/rpc/im.clinical.get?patientId={id}&table=notes&fields=all");
				var docsTable = DumpPatientTable(client, _baseUrl + $"/rpc/im.clinical.get?patientId={id}&table=documents&fields=all");

				try
				{
					// The file order matches the index order that InflateFromFiles expects.
					System.IO.File.WriteAllText(Path.Combine(directory, id + "_regload.xml"), regLoad);
					System.IO.File.WriteAllText(Path.Combine(directory, id + "_encounters.xml"), enctrTable);
					System.IO.File.WriteAllText(Path.Combine(directory, id + "_history.xml"), histTable);
					System.IO.File.WriteAllText(Path.Combine(directory, id + "_drugs.xml"), drugsTable);
					System.IO.File.WriteAllText(Path.Combine(directory, id + "_notes.xml"), notesTable);
					System.IO.File.WriteAllText(Path.Combine(directory, id + "_documents.xml"), docsTable);
				}
				catch (Exception e)
				{
					RLog.Log(e.ToString());
				}
			}

			/// <summary>
			/// Rebuilds patient XML offline from six saved table files in the order registration,
			/// encounters, history, drugs, notes, documents; the patient uses id 0 and no clinical
			/// system.
			/// </summary>
			public static string InflateFromFiles(string [] files)
			{
				var p = new PatientMicrotest("0", null);
				p.InflateRegistration(ExtractCore.Utility.Xml.ParseDocument(System.IO.File.ReadAllText(files[0]), ""));
				p.InflateEncounters(ExtractCore.Utility.Xml.ParseDocument(System.IO.File.ReadAllText(files[1]), ""));
				p.InflateHistory(ExtractCore.Utility.Xml.ParseDocument(System.IO.File.ReadAllText(files[2]), ""));
				p.InflateDrugs(ExtractCore.Utility.Xml.ParseDocument(System.IO.File.ReadAllText(files[3]), ""));
				p.InflateNotes(ExtractCore.Utility.Xml.ParseDocument(System.IO.File.ReadAllText(files[4]), ""));
				p.InflateAttachments(ExtractCore.Utility.Xml.ParseDocument(System.IO.File.ReadAllText(files[5]), ""));
				p.ConnectEncounters();
				return p.ToXml(null, "");
			}

			/// <summary>
			/// Loads registration and five clinical tables into one PatientMicrotest and stops at
			/// the first error reply; encounters are linked only after every table is in.
			/// </summary>
			public override string GetPatientXml(string id, bool demographicsOnly = false)
			{
				ConnectIfNeeded();
				CheckReady("GetPatientXml");
				var client = GetClient();

				var p = new PatientMicrotest(id, this);
				GetPatientTable(client, _baseUrl + $"/rpc/reg.load?patientId={id}",  p.InflateRegistration);
				GetPatientTable(client, _baseUrl + $"/rpc/im.clinical.get?patientId={id}&table=encounters&fields=all", p.InflateEncounters);
				GetPatientTable(client, _baseUrl + $"/rpc/im.clinical.get?patientId={id}&table=history&fields=all", p.InflateHistory);
				GetPatientTable(client, _baseUrl + $"/rpc/im.clinical.get?patientId={id}&table=drugs&fields=all", p.InflateDrugs);
				GetPatientTable(client, _baseUrl + $"/rpc/im.clinical.get?patientId={id}&table=notes&fields=all", p.InflateNotes);
				GetPatientTable(client, _baseUrl + $"/rpc/im.clinical.get?patientId={id}&table=documents&fields=all", p.InflateAttachments);
				p.ConnectEncounters();
				return p.ToXml(null, "");
			}

			public override ExtractCore.Clinical.Practice GetPracticeDetails()
			{
				ConnectIfNeeded();
				CheckReady("GetPracticeDetails");
				var client = GetClient();
				// Any failure inside the try, including a network error, returns null; an
				// exception from CheckReady above is not caught.
				try
				{
					// Uses the practice NACS and record number that MicrotestApiState.Parse chose.
					var url = _baseUrl + $"/rpc/pmsystems.practice.load?nacs={_state.PracticeNACS}&recordNo={_state.RecordNo}";

					//post to the microserver
					var responseBytes = client.UploadData(url, "POST", new byte[0]);
					RLog.Log($"GetPracticeDetails: Calling - " + url);
					var response = "";
					if (responseBytes != null)
					{
						response = Encoding.UTF8.GetString(responseBytes);
						RLog.Debug("Got response: " + response);
					}
					else
					{
						RLog.Debug("Got no response!");
					}

					// An empty reply also returns null.
					if (response != "")
					{
						PracticeMicrotest p = new PracticeMicrotest(response);
						p.Inflate();
						return p;
					}
					return null;
				}
				catch(Exception e)
				{
					RLog.Debug(e.ToString());
					return null;
				}
			}
			public override UserList GetUsers()
			{
				ConnectIfNeeded();
				CheckReady("GetUsers");
				var client = GetClient();
				// The user list is inflated from the raw reply with no error check.
				var responseBytes = client.UploadData(_baseUrl + "/rpc/user.enum", "POST", new byte[0]);
				var list = new UserListMicrotest();
				list.Inflate(Encoding.UTF8.GetString(responseBytes));
				return list;
			}

			/// <summary>
			/// Tests the LoggedIn bit of _currentStatus, which GetCurrentStatus or the window
			/// notifications set.
			/// </summary>
			public override bool IsLoggedIn()
			{
				return (_currentStatus & ClientStatus.LoggedIn) != 0;
			}

			public override bool Login()
			{
				throw new NotSupportedException();
			}

			public override bool Writeback(string patientId, string xml, string attachmentDir)
			{
				throw new NotSupportedException();
			}
		}
	}
}
