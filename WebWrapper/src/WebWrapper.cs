/*
 * Exposes a PatientAccess object through a plain class by forwarding each call unchanged. The
 * object comes either from the constructor that takes one, or from Init, which creates it as a COM
 * object from a fixed class ID. ready reports whether either of these succeeded. Every forwarding
 * method dereferences _api, so one of them must run first or the call throws
 * NullReferenceException. Results come back as untyped objects in out parameters, and every call
 * also returns error and outcome.
 */
using EM_PACC;
using System;

namespace WebWrapper
{
    public class WebWrapper
    {
        /// <summary>
        /// Null until Init or the object constructor sets it. All forwarding methods share this
        /// field.
        /// </summary>
        private PatientAccess _api;

        public bool ready { get { return _api != null; } }

        /// <summary>
        /// Leaves _api null, so Init must be called before any other method.
        /// </summary>
        public WebWrapper()
        {
        }

        /// <summary>
        /// Wraps a PatientAccess object the caller already has, so Init is not needed.
        /// </summary>
        public WebWrapper(object access)
        {
            // The as cast yields null for an object that is not a PatientAccess, which leaves
            // ready false instead of throwing.
            _api = access as PatientAccess;
        }

        public bool Init()
        {
            // Replaces any object already held. The as cast gives null, and so a false result,
            // when the created COM object does not implement PatientAccess.
            _api = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("{4B55F8DE-BE90-4EA5-B5D8-AC505FF304AD}"))) as PatientAccess;

            return _api != null;
        }

        /// <summary>
        /// Unlike the other calls, this one also passes back the underlying method's own return
        /// value as an object.
        /// </summary>
        public object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string SupplierID, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID)
        {
            return _api.InitializeWithID(applicationType, address, uci, volumeGroup, databaseName, SupplierID, out CDB, out productName, out version, out loginID, out error, out outcome, out sessionID);
        }

        public void Logon(string loginID, string userName, string password, out object sessionID, out object error, out object outcome)
        {
            _api.Logon(loginID, userName, password, out sessionID, out error, out outcome);
        }

        public void GetMatchedPatient(string sessionID, string matchTerm, out object matches, out object error, out object outcome)
        {
            _api.GetMatchedPatient(sessionID, matchTerm, out matches, out error, out outcome);
        }

        public void GetMedicalRecord(string sessionID, int number, out object MedicalRecord, out object error, out object outcome)
        {
            _api.GetMedicalRecord(sessionID, number, out MedicalRecord, out error, out outcome);
        }

        public void GetBookedPatients(string sessionID, int within, int before, out object booked, out object error, out object outcome)
        {
            _api.GetBookedPatients(sessionID, within, before, out booked, out error, out outcome);
        }

        public void GetOrganisation(string sessionID, out object organisation, out object error, out object outcome)
        {
            _api.GetOrganisation(sessionID, out organisation, out error, out outcome);
        }

        public void GetBase64AttachmentData(string CurrentSessionID, int patientID, string DDSGuid, out object XMLResult, out object error, out object outcome)
        {
            _api.GetBase64AttachmentData(CurrentSessionID, patientID, DDSGuid, out XMLResult, out error, out outcome);
        }

        /// <summary>
        /// Returns no data of its own, so error and outcome carry its only result.
        /// </summary>
        public void FileRecord(string sessionID, string accessPassword, string patientID, string xml, string attachmentPath, out object error, out object outcome)
        {
            _api.FileRecord(sessionID, accessPassword, patientID, xml, attachmentPath, out error, out outcome);
        }

        public void GetCurrentUser(string sessionID, out object UserDetails, out object error, out object outcome)
        {
            _api.GetCurrentUser(sessionID, out UserDetails, out error, out outcome);
        }
    }
}
