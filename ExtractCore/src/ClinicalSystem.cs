using System;
using System.Collections.Generic;
using System.ServiceModel;
using ExtractCore.Clinical;
using ExtractCore.Patient;

namespace ExtractCore
{
    /// <summary>
    /// Contract each clinical system implements for login, patient lookup, attachments and
    /// writeback. ExceptionMode selects how errors are raised.
    /// </summary>
    public abstract class ClinicalSystem
    {
        protected ClientStatus _currentStatus;
        protected ExceptionType _exceptionMode;

        /// <summary>
        /// Logs into the clinical system
        /// </summary>
        /// <returns></returns>
        public abstract bool Login();

        /// <summary>
        /// Gets a list of including the users of the clinical system
        /// </summary>
        /// <returns></returns>
        public abstract UserList GetUsers();

        /// <summary>
        /// Gets a patient record from it's id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="demographicsOnly"></param>
        /// <returns></returns>
        public abstract Patient.Patient GetPatient(string id, bool demographicsOnly = false);

        /// <summary>
        /// Same lookup as GetPatient, but it returns the record as an XML string instead of a
        /// Patient object.
        /// </summary>
        public abstract string GetPatientXml(string id, bool demographicsOnly = false);


        /// <summary>
        /// Gets a patient record by NHS Number
        /// </summary>
        /// <param name="nhsNumber"></param>
        /// <returns></returns>
        public abstract Patient.Patient GetPatientByNhsNumber(string nhsNumber);

        /// <summary>
        /// Gets a list of patients matching the list of criteria supplied.
        /// </summary>
        /// <returns></returns>
        public abstract PatientList GetPatientList(PatientSearchOptions searchOptions);

        public abstract PatientList GetPatientListByDetails(PatientSearchOptions searchOptions);

        /// <summary>
        /// Gets the attachment data for a specific attachment
        /// </summary>
        /// <param name="patientId"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public abstract string GetAttachmentData(string patientId, string documentId);

        public abstract List<string> GetAttachmentStreams(string patientId, string documentId);

        public abstract ClientStatus GetCurrentStatus();

        public abstract User GetCurrentUser();

        public abstract Practice GetPracticeDetails();

        public abstract bool GetAttachment(string patientId, Attachment a);

        public ExceptionType ExceptionMode
        {
            get { return _exceptionMode; }
            set { _exceptionMode = value; }
        }

        public abstract bool IsLoggedIn();

        /// <summary>
        /// The default reports failure without doing anything. Only systems that support writeback
        /// of a single coded entry override it.
        /// </summary>
        public virtual bool WritebackDetails(string patientId, string code, string term, string freetext, string attachmentFreetext, byte[] data) { return false; }

        public abstract bool Writeback(string patientId, string xml, string attachmentDir);

        #region Internal Classes and Types
        public class PatientSearchOptions
        {
            public string Forename;
            public string Surname;
            public string NHSNumber;

            /// <summary>
            /// Stays at DateTime.MinValue unless the caller sets a date of birth.
            /// </summary>
            public DateTime DateOfBirth = DateTime.MinValue;
            public string SearchString;
            public bool DemographicsOnly = false;
        }

        /// <summary>
        /// LoggedOut is zero, so test for it with equality. HasFlag(LoggedOut) is true for every
        /// value.
        /// </summary>
        [Flags]
        // ReSharper disable once EnumUnderlyingTypeIsInt
        public enum ClientStatus : int
        {
            LoggedOut = 0,
            Running = 1,
            LoggedIn = 2,
            // Running and logged in, as the systems that connect (Local, Remote, IM1, SystmOne) report it.
            Connected = Running | LoggedIn,
            // The names the drivers and the App use for the same states.
            None = LoggedOut, UNKNOWN = LoggedOut, NotRunning = LoggedOut, Disconnected = LoggedOut,
            RUNNING = Running, Active = Running, NotLoggedIn = Running, Connecting = Running, ApiAvailable = Running,
            SHARED = LoggedIn, ApiInitialised = LoggedIn
        }

        /// <summary>
        /// Values are powers of two so that a filing outcome and a login outcome can be combined.
        /// For example, SomeItemsFiled | LoginSuccess is 4 + 16 = 20.
        /// </summary>
        [Flags]
        // ReSharper disable once EnumUnderlyingTypeIsInt
        public enum VisionFilingResult : int
        {
            NoItemsFiled = 1,
            AllItemsFiled = 2,
            SomeItemsFiled = 4,
            ErrorCreatingXml30 = 8,
            LoginSuccess = 16,
            LoginFailed = 32,
            // The names VisionWrapper and Vision use for the same results.
            NoRecordFieldsFiled = NoItemsFiled,
            AllRecordFieldsFiled = AllItemsFiled,
            SomeRecordFieldsFiled = SomeItemsFiled,
            XmlDocumentCreationError = ErrorCreatingXml30,
            FILED = AllItemsFiled
        }

        /// <summary>
        /// Native throws the system's own exceptions, Fault raises FaultExceptions, and Aggregating
        /// is the mode the service gives the drivers it hosts.
        /// </summary>
        public enum ExceptionType
        {
            Native,
            Fault,
            Aggregating,
            // The names the drivers use for the same modes.
            Internal = Native, Exceptions = Native, ECP_EXCEPTION = Native, PASSTHROUGH = Native,
            Faults = Fault, FAULT = Fault
        }

        #endregion
    }
}
