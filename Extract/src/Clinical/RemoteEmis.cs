/*
 * Implements the ClinicalSystem contract by forwarding each request to a remote practice web
 * service through a PracticeClient, passing the practice id given to the constructor on every
 * call. The service returns XML strings, which the Extract-family patient, list, user and practice
 * types Inflate into objects. Where a call is wrapped in try/catch, the exception mode decides
 * whether the original exception is rethrown or a FaultException carrying its full text is raised.
 * Connection and login state are never queried; the status and login methods return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using ExtractCore;
using ExtractCore.Patient;
using Extract.PracticePublic;
using ExtractCore.Utility;

namespace Extract.Clinical
{
	public class RemoteEmis : ClinicalSystem
	{
		#region Variables

		/// <summary>
		/// Service proxy built once in the constructor and shared by every call; its binding comes
		/// from GetBinding.
		/// </summary>
		PracticeClient _client;
		/// <summary>
		/// Passed as the first argument of every service call.
		/// </summary>
		string practiceId = string.Empty;
		#endregion Variables

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteEmis"/> class.
		/// </summary>
		public RemoteEmis(string endpoint, string practiceId, ExceptionType exceptionMode)
		{
			_exceptionMode = exceptionMode;
			this.practiceId = practiceId;
			// Only the URL is passed, so the binding keeps its default send and receive timeouts;
			// an https URL switches on transport security.
			BasicHttpBinding b = GetBinding(serverUrl: endpoint);

			_client = new PracticeClient(b, new EndpointAddress(endpoint));
		}

		#endregion Constructors

		#region Implementing ClinicalSystem
		public override bool GetAttachment(string patientId, ExtractCore.Patient.Attachment a)
		{
			// Any failure surfaces as an exception from GetAttachmentData, so a call that
			// completes always returns true.
			string fileData = GetAttachmentData(patientId, a.DocumentId);
			a.FileData = fileData;
			return true;
		}

		public override string GetAttachmentData(string patientId, string documentId)
		{
			try
			{
				return _client.ClinicalGetAttachmentData(practiceId, patientId, documentId);
			}
			catch (Exception e)
			{
				// In Faults mode the whole exception text, stack trace included, becomes the fault
				// message; otherwise the caught exception is thrown again.
				if (_exceptionMode == ExceptionType.Faults)
				{
					throw new FaultException(e.ToString());
				}
				else
				{
					throw e;
				}
			}
		}

		public override List<string> GetAttachmentStreams(string patientId, string documentId)
		{
			try
			{
				// The service returns one string per document, so the list always holds exactly
				// one entry, the same value GetAttachmentData returns.
				List<string> s = new List<string> { _client.ClinicalGetAttachmentData(practiceId, patientId, documentId) };
				return s;
			}
			catch (Exception e)
			{
				if (_exceptionMode == ExceptionType.Faults)
				{
					throw new FaultException(e.ToString());
				}
				else
				{
					throw e;
				}
			}
		}

		public override ClientStatus GetCurrentStatus()
		{
			// Fixed flags; no call is made to the service.
			return ClientStatus.Connected | ClientStatus.LoggedIn;
		}

		public override User GetCurrentUser()
		{
			User u = new ExtractCore.Patient.Extract.UserExtract();
			// The user XML is parsed and the first User element found anywhere in it fills the
			// UserExtract.
			XmlDocument xml = Xml.ParseDocument(_client.GetCurrentUser(practiceId), "");
			u.Inflate(xml.SelectSingleNode("//User"));
			return u;
		}

		public override ExtractCore.Patient.Patient GetPatient(string id, bool demographicsOnly = false)
		{
			string patientXml = GetPatientXml(id, demographicsOnly);
			var p = new ExtractCore.Patient.Extract.PatientExtract(id, this);
			// demographicsOnly goes both to the service request and to Inflate.
			p.Inflate(patientXml, demographicsOnly);
			return p;
		}

		public override PatientList GetPatientList(PatientSearchOptions searchOptions)
		{
			try
			{
				// A non-empty free-text SearchString takes precedence; only without one are
				// forename and surname used, exactly as in GetPatientListByDetails. Date of birth
				// is sent with either query.
				if (!string.IsNullOrEmpty(searchOptions.SearchString))
				{
					var p = new ExtractCore.Patient.Extract.PatientListExtract(_client.ClinicalGetPatientList(practiceId,
						searchOptions.SearchString, searchOptions.DateOfBirth), null);
					p.Inflate();
					return p;
				}
				else
				{
					var p = new ExtractCore.Patient.Extract.PatientListExtract(_client.ClinicalGetPatientListByDetails(practiceId,
						searchOptions.Forename, searchOptions.Surname, searchOptions.DateOfBirth), null);
					p.Inflate();
					return p;
				}

			}
			catch (Exception e)
			{
				if (_exceptionMode == ExceptionType.Faults)
				{
					throw new FaultException(e.ToString());
				}
				else
				{
					throw e;
				}
			}
		}

		public override PatientList GetPatientListByDetails(PatientSearchOptions searchOptions)
		{
			try
			{
				var p = new ExtractCore.Patient.Extract.PatientListExtract(_client.ClinicalGetPatientListByDetails(practiceId,
					searchOptions.Forename, searchOptions.Surname, searchOptions.DateOfBirth), null);
				p.Inflate();
				return p;
			}
			catch (Exception e)
			{
				if (_exceptionMode == ExceptionType.Faults)
				{
					throw new FaultException(e.ToString());
				}
				else
				{
					throw e;
				}
			}
		}

		public override string GetPatientXml(string id, bool demographicsOnly = false)
		{
			try
			{
				return _client.ClinicalGetPatientXml(practiceId, id, demographicsOnly);
			}
			catch (Exception e)
			{
				if (_exceptionMode == ExceptionType.Faults)
				{
					throw new FaultException(e.ToString());
				}
				else
				{
					throw e;
				}
			}
		}

		/// <summary>
		/// Searches the practice by the NHS number, then loads the matching patient's record.
		/// </summary>
		public override ExtractCore.Patient.Patient GetPatientByNhsNumber(string nhsNumber)
		{
			var p = GetPatientList(new PatientSearchOptions() { SearchString = nhsNumber });
			// First throws InvalidOperationException when no returned patient has exactly this NHS
			// number; other matches in the search result are skipped.
			return GetPatient(p.First(patient => patient.NHSNumber.Value == nhsNumber).Id);
		}

		public override ExtractCore.Clinical.Practice GetPracticeDetails()
		{
			try
			{
				var p = new ExtractCore.Clinical.PracticeExtract(_client.GetPracticeDetails(practiceId));
				p.Inflate();
				return p;
			}
			catch (Exception e)
			{
				if (_exceptionMode == ExceptionType.Faults)
				{
					throw new FaultException(e.ToString());
				}
				else
				{
					throw e;
				}
			}
		}

		public override UserList GetUsers()
		{
			// Not wrapped in try/catch, so failures reach the caller unchanged in either exception
			// mode.
			string xml = _client.GetUsers(practiceId);
			var ul = new ExtractCore.Patient.Extract.UserListExtract();
			ul.Inflate(xml);
			return ul;
		}

		public override bool IsLoggedIn()
		{
			// Always true; with Login also returning true, there is no sign-in step for this
			// system.
			return true;
		}

		public override bool Login()
		{
			return true;
		}

		public override bool WritebackDetails(string PatientId, string code, string term, string freetext,
			string attachmentFreetext, byte[] data)
		{
			// The service's boolean result is returned as is; no exception translation is applied
			// here.
			return _client.ClinicalWriteback(practiceId, PatientId, code, term, freetext, attachmentFreetext, data);
		}
		/// <summary>
		/// The practice service files coded entries only (WritebackDetails); it takes no record
		/// XML, so this files nothing.
		/// </summary>
		public override bool Writeback(string patientId, string xml, string attachmentDir)
		{
			return false;
		}
		#endregion Implementing ClinicalSystem

		static BasicHttpBinding GetBinding(bool increaseSendTimeout = false, bool increaseReceiveTimeout = false,
			string serverUrl = "")
		{
			var myBinding = new BasicHttpBinding();
			if (!string.IsNullOrEmpty(serverUrl))
			{
				if (serverUrl.ToLower().StartsWith("https"))
				{
					myBinding.Security.Mode = BasicHttpSecurityMode.Transport;
				}
			}
			else
			{
				if (serverUrl.ToLower().StartsWith("https"))
				{
					myBinding.Security.Mode = BasicHttpSecurityMode.Transport;
				}
			}
			myBinding.TransferMode = TransferMode.Streamed;
			// Each flag raises its timeout to 5 minutes; unset flags leave the binding defaults.
			int timeoutMinutes = 5;
			if (increaseSendTimeout)
			{
				myBinding.SendTimeout = new TimeSpan(0, timeoutMinutes, 0);
			}
			if (increaseReceiveTimeout)
			{
				myBinding.ReceiveTimeout = new TimeSpan(0, timeoutMinutes, 0);
			}

			// 2147483648 bytes is 2^31, i.e. 2 GiB; string content length is raised to
			// Int32.MaxValue so large XML strings pass the reader quotas.
			myBinding.MaxReceivedMessageSize = 2147483648L;
			myBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
			return myBinding;
		}
	}
}
