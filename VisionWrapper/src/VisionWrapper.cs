/*
 * Wraps the Vision login and filing COM objects behind a small set of calls. Init must run first,
 * because both objects stay null until it creates them. Login and GetVisionUserDetails each open a
 * session and close it again within the same call. ParsePatient runs two patient parses, selects
 * the patient by entity id, writes the picklist headers to debug output and returns the first
 * parse's XML. FileDataDirect passes filing XML to the filing object and converts the returned
 * code into a VisionFilingResult.
 */
using VISIONLOGINCOMLib;
using VVFILINGLib;
using static ExtractCore.ClinicalSystem;
using System.Diagnostics;

namespace VisionWrapper
{
    public class VisionWrapper
    {
        private VISIONLOGINCOMLib.VisionLogin _loginInstance = null;
        private VVFILINGLib.VisionFilingObject _filingInstance = null;

        public enum VisionLoginResult
        {
            /// <summary>
            /// Each value is cast from the matching COM constant, so a value can be cast between
            /// the two enums without changing its meaning.
            /// </summary>
            LoginFailed = (int)VisionLoginResultConstants.VISION_LOGIN_FAILED,
            LoginSuccess = (int)VisionLoginResultConstants.VISION_LOGIN_SUCCESS,
            // The names Vision uses for the same results.
            VISION_LOGIN_FAILED = LoginFailed,
            VISION_LOGIN_SUCCESS = LoginSuccess
        }
        /// <summary>
        /// Maps one filing code to the flag with the same meaning. For example,
        /// VVFILING_SOME_ITEMS_FILED yields only SomeRecordFieldsFiled, and a code that matches
        /// none of the six checks yields zero.
        /// </summary>
        public static VisionFilingResult VvResultToVisionFilingResult(VvFilingResultConstants r)
        {
            VisionFilingResult filingResult = VisionFilingResult.NoRecordFieldsFiled;
            // Clears the starting value to zero, so that only the flag for the matched code is
            // set.
            filingResult &= 0;

            if (r == VvFilingResultConstants.VVFILING_ALL_ITEMS_FILED)
                filingResult |= VisionFilingResult.AllRecordFieldsFiled;
            if (r == VvFilingResultConstants.VVFILING_ERROR_CREATING_XML30_DOCUMENT)
                filingResult |= VisionFilingResult.XmlDocumentCreationError;
            if (r == VvFilingResultConstants.VVFILING_LOGIN_FAILED)
                filingResult |= VisionFilingResult.LoginFailed;
            if (r == VvFilingResultConstants.VVFILING_LOGIN_SUCCESS)
                filingResult |= VisionFilingResult.LoginSuccess;
            if (r == VvFilingResultConstants.VVFILING_NO_ITEMS_FILED)
                filingResult |= VisionFilingResult.NoRecordFieldsFiled;
            if (r == VvFilingResultConstants.VVFILING_SOME_ITEMS_FILED)
                filingResult |= VisionFilingResult.SomeRecordFieldsFiled;
            
            return filingResult;
        }
        public void Init()
        {
            _loginInstance = new VisionLogin();
            _filingInstance = new VisionFilingObject();
        }

        public VisionLoginResult Login()
        {
            var loginResult = _loginInstance.Login();
            // Closes the session straight away, so a successful result leaves no session open.
            _loginInstance.Logout();
            // Every result other than the failure constant, including unknown codes, is reported
            // as success.
            if (loginResult == VisionLoginResultConstants.VISION_LOGIN_FAILED)
                return VisionLoginResult.LoginFailed;
            return VisionLoginResult.LoginSuccess;
        }

        public void Logout()
        {
        }

        public string GetVisionUserDetails()
        {
            _loginInstance.Login();
            var userDetails = _loginInstance.GetVisionUserDetails();
            _loginInstance.Logout();
            return userDetails;
        }
        
        public string ParsePatient(string param)
        {
            string vvPatientDataXml;
            int patientId;
            
            //enter details to use
            string patientDetails = @"<patient><forename>john</forename><surname>doe</surname><DOB>01/01/1980</DOB></patient>";
            var parseResult = _filingInstance.ParsePatient(patientDetails, out patientId, out vvPatientDataXml);

            // Looks up the patient by the numeric id from the first parse. The same XML is then
            // used to select the patient by entity id.
            string patDetails = $@"<patient><patient_id>{patientId}</patient_id></patient>";
            string matchingDetails;
            parseResult = _filingInstance.ParsePatient(patDetails, out patientId, out matchingDetails);
            
            
            string selectedPatientXml;
            _filingInstance.SelectPatient(out selectedPatientXml, patDetails, VvFilingPatientAttribKeys.VVFILING_PATATR_ENTITY_ID);
            var picklistHeaderCollection = _filingInstance.GetPicklistHeaders();

            // Header codes and descriptions go only to debug output and do not change the returned
            // string.
            foreach (IPicklistHeader header in picklistHeaderCollection)
            {
                Debug.WriteLine(header.Code + " - " + header.Description);
            }


            // Returns the XML from the first parse, not the XML from the id lookup or the
            // selection.
            return vvPatientDataXml;
        }

        public VisionFilingResult FileDataDirect(string patientId, string filingXml)
        {
            string retValStr;
            // The text output of File is discarded, and only the result code is mapped and
            // returned.
            var filingResult = _filingInstance.File(filingXml, out retValStr);
            return VvResultToVisionFilingResult(filingResult);
        }
    }
}
