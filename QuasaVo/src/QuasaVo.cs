/*
 * Wraps a COM object, created from a fixed class ID, and exposes its patient-access calls as
 * instance methods. Most methods pass their arguments straight through and hand back the object's
 * out values (a result, error and outcome) unchanged. Init must run first and return true, because
 * every forwarding method dereferences _api without a check. Later calls take a session ID string,
 * which InitializeWithID and Logon supply as out values.
 */
using System;

namespace QuasaVo
{
    public class QuasaVo
    {
        /// <summary>
        /// Set only by Init; stays null until then, or if the created object does not implement
        /// this interface.
        /// </summary>
        protected EM_PACC.PatientAccess_20100519 _api;

        public bool Init()
        {
            // GetTypeFromCLSID finds the registered COM class and Activator creates it; the as
            // cast yields null instead of throwing when the object lacks the interface.
            _api = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("4FC285E0-6BFF-4F71-BF11-B7E022C44228"))) as EM_PACC.PatientAccess_20100519;
            // A false result leaves _api null, so any later forwarding call would throw
            // NullReferenceException.
            return (_api != null);
        }

        public object InitializeWithID(int applicationType, string address,
    string uci, string volumeGroup, string databaseName, string SupplierID, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID)
        {
            // The COM call's return value comes back as a plain object, and all seven out values
            // are passed through unchanged.
            return _api.InitializeWithID(applicationType, address, uci,
                volumeGroup, databaseName, SupplierID, out CDB, out productName, out version, out loginID, out error, out outcome, out sessionID);
        }

        public void Logon(string loginID, string userName, string password,
            out object sessionID, out object error, out object outcome)
        {
            // Logon has no return value; the session ID, error and outcome arrive only through the
            // out parameters.
            _api.Logon(loginID, userName, password,
                out sessionID, out error, out outcome);
        }

        public void GetMatchedPatient(string sessionID, string matchTerm,
            out object matches, out object error, out object outcome)
        {
            _api.GetMatchedPatient(sessionID, matchTerm, out matches,
                out error, out outcome);
        }

        public void GetMedicalRecord(string sessionID,
      int number, out object MedicalRecord, out object error,
      out object outcome)
        {
            _api.GetMedicalRecord(sessionID, number, out MedicalRecord,
                out error, out outcome);
        }

        public void GetBookedPatients(string sessionID, int within,
    int before, out object booked, out object error, out object outcome)
        {
            _api.GetBookedPatients(sessionID, within, before, out booked,
                out error, out outcome);
        }

        public void GetBase64AttachmentData(string CurrentSessionID,
     int patientID, string DDSGuid, out object XMLResult,
     out object error, out object outcome)
        {
            // patientID is an int here, while FileRecord takes patientID as a string.
            _api.GetBase64AttachmentData(CurrentSessionID, patientID, DDSGuid,
                out XMLResult, out error, out outcome);
        }

        public void GetAppointmentSessions(string sessionID, int appsite, string slotType,
      string startDate, string endDate, out object vAppointmentSessions,
      out object vError, out object outcome)
        {
            object vAppointmentSessions1 = null;
            object outcome1 = null;
            vAppointmentSessions = vError = vAppointmentSessions1;
            outcome = outcome1;
        }

        public void GetSlotsForSession(string sessionID, int appointmentSessionID,
        out object vSlotsForSession, out object vError, out object outcome)
        {
            object vAppointmentSessions1 = null;
            object outcome1 = null;
            vSlotsForSession = vError = vAppointmentSessions1;
            outcome = outcome1;
        }

        public void GetOrganisation(string sessionID,
            out object organisation, out object error, out object outcome)
        {
            // As with the other forwarding calls, any exception from the COM object propagates to
            // the caller uncaught.
            _api.GetOrganisation(sessionID, out organisation,
                out error, out outcome);
        }

        public void FileRecord(string sessionID, string accessPassword,
      string patientID, string xml, string attachmentPath, out object error,
      out object outcome)
        {
            // accessPassword and attachmentPath go to the COM object as given, with no checks
            // here.
            _api.FileRecord(sessionID, accessPassword, patientID,
                xml, attachmentPath, out error, out outcome);
        }

        public void GetCurrentUser(string sessionID,
      out object UserDetails, out object error, out object outcome)
        {
            _api.GetCurrentUser(sessionID, out UserDetails,
                out error, out outcome);
        }
    }
}
