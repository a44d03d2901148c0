// Stand-in for the EMIS PatientAccess COM interface (type library EM_PACC). Only the members that
// QuasaVo and WebWrapper call. The real object is created by CLSID on a machine where EMIS is
// installed; a class implementing this interface can be handed to Emis.SetPatientAccess instead.
// Results come back in the out parameters as untyped objects (XML strings and outcome codes).
namespace EM_PACC
{
    public interface PatientAccess
    {
        object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string SupplierID, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID);

        void Logon(string loginID, string userName, string password, out object sessionID, out object error, out object outcome);

        void GetMatchedPatient(string sessionID, string matchTerm, out object matches, out object error, out object outcome);

        void GetMedicalRecord(string sessionID, int number, out object MedicalRecord, out object error, out object outcome);

        void GetBookedPatients(string sessionID, int within, int before, out object booked, out object error, out object outcome);

        void GetBase64AttachmentData(string CurrentSessionID, int patientID, string DDSGuid, out object XMLResult, out object error, out object outcome);

        void GetOrganisation(string sessionID, out object organisation, out object error, out object outcome);

        void FileRecord(string sessionID, string accessPassword, string patientID, string xml, string attachmentPath, out object error, out object outcome);

        void GetCurrentUser(string sessionID, out object UserDetails, out object error, out object outcome);
    }
}
