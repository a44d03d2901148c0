using System;
using System.Collections.Generic;
using System.Linq;
using ExtractCore;
using ExtractCore.Utility;
using ExtractCore.Patient;
using ExtractCore.Patient.Extract;
using System.IO;
using System.ServiceModel;

namespace Extract.Clinical
{
	/// <summary>
	/// Serves practice, user and patient data from XML and text files in a per-user directory, for
	/// use without a live service.
	/// </summary>
	public class LocalFile : ClinicalSystem
	{
		/// <summary>
		/// The trailing separator lets other methods append file names by plain concatenation.
		/// </summary>
		protected string _baseDirectory = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"\Corvane\iGPR\Local\");
		protected Dictionary<string, string> _fileMaps = new Dictionary<string, string>()
		{
			{"GetCurrentStatus","GetCurrentStatus.xml"},
			{"GetPatientList","GetPatientList.xml"},
			{"GetPatient","GetPatient.xml"},
			{"GetUsers","GetUsers.xml"},
			{"GetCurrentUser","GetCurrentUser.xml"},
			{"GetAttachment","GetAttachment.xml"},
			{"GetPracticeDetails","GetPracticeDetails.xml"}
		};

        /// <summary>
        /// Gets the practice details
        /// </summary>
        /// <returns>The practice details</returns>
		public override ExtractCore.Clinical.Practice GetPracticeDetails()
		{
			try
			{
				ExtractCore.Clinical.Practice practice = new ExtractCore.Clinical.PracticeExtract(File.ReadAllText(_baseDirectory + _fileMaps["GetPracticeDetails"]));
				practice.Inflate();
				return practice;
			}
			catch (FileNotFoundException fnf)
			{
				throw new ExtractCore.Clinical.LocalFileLoadException(fnf);
			}
		}		

        /// <summary>
        /// Logs the user in using the login credentials as default
        /// </summary>
        /// <returns></returns>
		public override bool Login()
		{
			// Status passes through Connecting before ending at Connected.
			_currentStatus = ClientStatus.Connecting;
			_currentStatus = ClientStatus.Connected;
			return true;
		}

        /// <summary>
        /// Downloads an attachment
        /// </summary>
        /// <param name="patientId">The identifier for the patient</param>
        /// <param name="a">The attachment.</param>
        /// <returns><c>true</c> if the attachment was downloaded, <c>false</c> otherwise</returns>
		public override bool GetAttachment(string patientId, ExtractCore.Patient.Attachment a)
		{
			a.FileData = GetAttachmentData(patientId, a.DocumentId);
			return !string.IsNullOrEmpty(a.FileData);
		}

        /// <summary>
        /// Gets the attachment data
        /// </summary>
        /// <param name="patientId">The patient identifier.</param>
        /// <param name="documentId">The document identifier.</param>
        /// <returns>A base64 encoded string containing the raw file data</returns>
        public override string GetAttachmentData(string patientId, string documentId)
        {
            try
            {
				// Any failure, including a path rejected by CombineInBase, gives an empty string
				// rather than an exception.
				return File.ReadAllText(CombineInBase(patientId, documentId + ".txt"));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the attachment streams.
        /// </summary>
        /// <param name="patientId">The patient identifier.</param>
        /// <param name="documentId">The document identifier.</param>
        /// <returns></returns>
        public override List<string> GetAttachmentStreams(string patientId, string documentId)
        {
            MemoryStream ms = null;
            var fileName = CombineInBase(patientId, documentId + ".txt");
            // Returns the file path, not its contents. OperationContext.Current must exist, so
            // this only works inside a WCF operation; the handler runs once that operation
            // completes.
            OperationContext.Current.OperationCompleted += (sender, args) =>
            {
                if (ms != null)
                {                    
                    ms.Close();
                    ms.Dispose();
                }
                GC.Collect();
            };
            return new List<string>() { fileName };
        }

        /// <summary>
        /// Gets the current status
        /// </summary>
        public override ClinicalSystem.ClientStatus GetCurrentStatus()
        {
			return ClientStatus.Connected;
        }

        /// <summary>
        /// Gets the current user
        /// </summary>
        public override ExtractCore.Patient.User GetCurrentUser()
        {
			var xml = File.ReadAllText(_baseDirectory + _fileMaps["GetCurrentUser"]);
			var users = new UserListExtract();
			users.Inflate(xml);

			// First throws when the file holds no users.
			return users.First();
		}

        /// <summary>
        /// Gets the patient
        /// </summary>
        /// <param name="id">The id for the given patient</param>
        /// <param name="demographicsOnly">if set to <c>true</c> [demographics only].</param>
        /// <returns>The patient details</returns>
		public override ExtractCore.Patient.Patient GetPatient(string id, bool demographicsOnly = false)
		{
			var patient = (ExtractCore.Patient.Patient)new PatientExtract(id, this);
			// demographicsOnly is ignored; the full record is always inflated.
			patient.Inflate(GetPatientXml(id), false);
			return patient;
		}

        /// <summary>
        /// Gets the patient.
        /// </summary>
        /// <param name="id">NHS number of patient.</param>
        /// <param name="demographicsOnly">if set to <c>true</c> [demographics only].</param>
        /// <returns></returns>
		public override string GetPatientXml(string id, bool demographicsOnly = false)
		{
			var tempFileBase = Path.GetFileNameWithoutExtension(_fileMaps["GetPatient"]);
			// Reads GetPatient_<id>.xml, e.g. GetPatient_123.xml for id "123".
			var fileName = CombineInBase(tempFileBase + "_" + id + ".xml");
			var text = File.ReadAllText(fileName);
			return text;
        }

        /// <summary>
        /// Joins parts under the base directory and throws if the resolved full path leaves it; an
        /// id such as "..\x" is rejected. The comparison ignores case. The joined path is returned,
        /// not the resolved one.
        /// </summary>
        private string CombineInBase(params string[] parts)
        {
            var baseDirectory = _baseDirectory ?? string.Empty;
            var path = Path.Combine(new[] { baseDirectory }.Concat(parts).ToArray());
            var baseFull = Path.GetFullPath(baseDirectory.Length == 0 ? "." : baseDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("The requested file is outside the local data directory.");
            }
            return path;
        }

        /// <summary>
        /// Gets a patient summary list based on the search options
        /// </summary>
        /// <param name="searchOptions">The search options</param>
        /// <returns>A summary list of patients</returns>
		public override ExtractCore.Patient.PatientList GetPatientList(ClinicalSystem.PatientSearchOptions searchOptions)
		{
			var listXml = File.ReadAllText(_baseDirectory + _fileMaps["GetPatientList"]);
			var patientList = new PatientListExtract(listXml);
			patientList.Inflate();

			// The search string is split on single spaces. An empty word stops checking the
			// remaining words, so an empty search, or one with a leading space, matches no words.
			var splitSearch = (searchOptions.SearchString ?? "").Split(' ');
			var removeThese = new List<PatientExtract>();

			foreach (PatientExtract p in patientList)
			{
				bool removeFlag = false;
				foreach (var s in splitSearch)
				{
					if (string.IsNullOrEmpty(s))
					{
						break;
					}
					// A patient is kept when any word is a case-insensitive prefix of the first
					// name or the surname.
					if (p.Firstname.Value.StartsWith(s, StringComparison.InvariantCultureIgnoreCase) ||
						p.Surname.Value.StartsWith(s, StringComparison.InvariantCultureIgnoreCase))
					{
						removeFlag = true;
						break;
					}
				}

				// A patient is also kept when the forename or surname matches exactly and the date
				// part of the date of birth matches. The year and month checks are implied by the
				// date check.
				if (p.Firstname.Value.Equals(searchOptions.Forename, StringComparison.InvariantCultureIgnoreCase) ||
					p.Surname.Value.Equals(searchOptions.Surname, StringComparison.InvariantCultureIgnoreCase))
				{
					if (p.DOB.Year == searchOptions.DateOfBirth.Year)
					{
						if (p.DOB.Month == searchOptions.DateOfBirth.Month)
						{
							if (p.DOB.Date == searchOptions.DateOfBirth.Date)
							{
								removeFlag = true;
							}
						}
					}
				}

				// Patients without the flag are collected and removed after the loop, because the
				// list cannot change while it is being enumerated.
				if (!removeFlag)
				{
					removeThese.Add(p);
				}
			}

			foreach (var r in removeThese)
			{
				patientList.Remove(r);
			}

			return patientList;
		}

        /// <summary>
        /// Finds the patient with this NHS number in the patient list, then loads its record.
        /// </summary>
        public override ExtractCore.Patient.Patient GetPatientByNhsNumber(string nhsNumber)
        {
			var listXml = File.ReadAllText(_baseDirectory + _fileMaps["GetPatientList"]);
			var patientList = new PatientListExtract(listXml);
			patientList.Inflate();
			return GetPatient(patientList.First(p => p.NHSNumber.Value == nhsNumber).Id);
        }

        /// <summary>
        /// Gets the patient list by details
        /// </summary>
        /// <param name="searchOptions">The search options</param>
        /// <returns>The object containing the patient list</returns>
		public override ExtractCore.Patient.PatientList GetPatientListByDetails(ClinicalSystem.PatientSearchOptions searchOptions)
		{
			return GetPatientList(searchOptions);
        }

        /// <summary>
        /// Gets the user list
        /// </summary>
        /// <returns>The user list</returns>
		public override ExtractCore.Patient.UserList GetUsers()
		{
			var xml = File.ReadAllText(_baseDirectory + _fileMaps["GetUsers"]);
			var users = (UserList)new UserListExtract();
			users.Inflate(xml);
			return users;
        }

        /// <summary>
        /// Checks if the user is logged in
        /// </summary>
        /// <returns><c>true</c> if the user is logged in, <c>false</c> otherwise</returns>
        public override bool IsLoggedIn()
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
            return true;
        }
	}
}
