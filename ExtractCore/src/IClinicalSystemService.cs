/*
 * WCF service contract for a host that works with a clinical system. It covers setup and login,
 * patient, practice and attachment queries, writeback, and control of the host process. The
 * interface itself enforces no call order; its regions place Initialize and Login ahead of the
 * clinical operations.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace ExtractCore
{
    [ServiceContract]
    public interface IClinicalSystemService
    {
        #region Host Creation

        /// <summary>
        /// Takes the settings the host needs before Login, including whether debug logging starts
        /// enabled.
        /// </summary>
        [OperationContract]
        void Initialize(string system, string apikey, string server, string cdb, bool enableDebugLogging);

        // Login needs to be separate from final extract launch,
        // because the ability to debug depends on user rights
        // (which we only know once logged in).
        [OperationContract]
        void Login();

        #endregion Host Creation

        #region ClinicalSystem Interface

        [OperationContract]
        List<string> GetAttachmentFilenames(string patientId, string documentId);

        [OperationContract]
        string GetAttachment(string patientId, string documentId);

        [OperationContract]
        string GetCurrentStatus();

        [OperationContract]
        string GetCurrentUser();

        [OperationContract]
        string GetUsers();

        /// <summary>
        /// Search filters come from ClinicalSystem.PatientSearchOptions, and the list is returned
        /// as one string.
        /// </summary>
        [OperationContract]
        string GetPatientList(ClinicalSystem.PatientSearchOptions searchOptions);

        [OperationContract]
        string GetPatient(string patientId, bool demographicsOnly);

        [OperationContract]
        string GetPatientXml(string patientId, bool demographicsOnly);

        [OperationContract]
        string GetPracticeDetails();

        /// <summary>
        /// Both writeback operations report their outcome as a bool.
        /// </summary>
        [OperationContract]
        bool Writeback(string patientId, string payload, string attachmentDir);

        [OperationContract]
        bool WritebackDetails(string patientId, string code, string term, string freetext, string attachmentFreetext, byte[] data);

        [OperationContract]
        void RunGC();

        #endregion ClinicalSystem Interface

        #region Host control

        [OperationContract]
        void Shutdown();

        [OperationContract]
        int GetPid();

        [OperationContract]
        void SetDebugMode(bool enabled);

        #endregion Host control
    }
}
