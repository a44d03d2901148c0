/*
 * Wraps an EMIS clinical system behind the ExtractCore.ClinicalSystem contract. Each call goes
 * either to a WebWrapper instance, when the system type is Web, or otherwise to a QuasaVo
 * instance. Most read methods first call BeforeSyscall, which waits for the web wrapper to be
 * ready and logs in through Login when no session id is held. They then call the API with
 * _sessionid and pass the outcome and error values to one of the HandleEmisResponse variants.
 * Those handlers turn failure codes into exceptions: internal Emis exception types or a WCF
 * FaultException, chosen by _exceptionMode. Returned XML is then inflated into the Emis patient,
 * user, practice and list types, while _sessionid, _loginid and _currentStatus carry session state
 * from one call to the next.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Extract.Patient.Emis;
using System.IO;
using Extract.Practice.Emis;
using ExtractCore.Utility;
using ExtractCore.Patient;
using ExtractCore.Clinical;
using System.Xml;
using System.Data.Common;
using WebWrapper;
using QuasaVo;
using System.ServiceModel;

namespace Extract.Clinical {
    /// <summary>
    /// An EMIS-backed clinical system whose session state lives in this instance, so calls on one
    /// object share the same login.
    /// </summary>
    public class Emis : ExtractCore.ClinicalSystem {

        // Configuration
        protected string _server;
        /// <summary>
        /// Username and password are set only by the PCS and LV constructors, and only Logon reads
        /// them.
        /// </summary>
        protected string _username;
        protected string _password;
        protected string _database;
        protected string _apiKey;
        /// <summary>
        /// The cdb value is sent by Login to the web wrapper; the PCS path of Login sends _database
        /// instead.
        /// </summary>
        protected string _cdb;

        /// <summary>
        /// Set by Login with braces stripped, and read by Logon, so Login has to run before Logon.
        /// </summary>
        protected string _loginid;
        /// <summary>
        /// An empty or null value makes BeforeSyscall call Login; every API call passes this value
        /// as its session argument.
        /// </summary>
        protected string _sessionid;

        /// <summary>
        /// NotSet is -1, so Lv, Pcs and Web take the values 0, 1 and 2.
        /// </summary>
        public enum EmisSystemType { NotSet = -1, Lv, Pcs, Web }
        /// <summary>
        /// Built by the Web constructor or by SetPatientAccess; only the Web paths read it.
        /// </summary>
        private WebWrapper.WebWrapper _webApi = null;
        protected QuasaVo.QuasaVo _pcsApi = null;
        /// <summary>
        /// Every API method branches on this: Web goes to _webApi, and any other value goes to
        /// _pcsApi.
        /// </summary>
        protected EmisSystemType _systemType = EmisSystemType.NotSet;


        //
        // Construction
        //

        /// <summary>
        /// Web constructor
        /// </summary>
        /// <param name="cdb"></param>
        /// <param name="apiKey"></param>
        /// <param name="server"></param>
        public Emis(string cdb, string apiKey, string server, EmisSystemType type = EmisSystemType.Web, ExceptionType exceptionMode = ExceptionType.Internal) {

            // Stores the chosen exception mode; only this constructor builds the web wrapper at
            // once.
            this._exceptionMode = exceptionMode;

            _systemType = type;
            _apiKey = apiKey;
            _server = server;
            _cdb = cdb;
            // With any other type no wrapper is built here, and the web wrapper can be supplied
            // later through SetPatientAccess.
            if (type == EmisSystemType.Web) {
                _webApi = new WebWrapper.WebWrapper();

                // A false result from Init throws right away, so a Web instance never exists with
                // an uninitialised wrapper.
                if (!_webApi.Init()) {
                    RLog.Debug("Failed to initialize webApi - COM issue?");
                    if (this._exceptionMode == ExceptionType.Internal) {
                        throw new EmisNoApiException("Failed to initialize API (Web)");
                    }
                    else {
                        throw new FaultException("Failed to initialize API (Web)", new FaultCode("InitFailure"));
                    }
                }
            }

        }


        /// <summary>
        /// PCS constructor
        /// </summary>
        /// <param name="server"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public Emis(string server, string username, string password, string apiKey, EmisSystemType type = EmisSystemType.Web, ExceptionType exceptionMode = ExceptionType.Internal) {

            // No API object is created here, so a Web-typed instance built this way needs
            // SetPatientAccess before any call.
            this._exceptionMode = exceptionMode;

            _systemType = type;
            _server = server;
            _username = username;
            _password = password;
            _apiKey = apiKey;

        }


        /// <summary>
        /// LV Constructor
        /// </summary>
        /// <param name="cdb"></param>
        /// <param name="server"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public Emis(string cdb, string server, string username, string password, string apiKey, EmisSystemType type = EmisSystemType.Web, ExceptionType exceptionMode = ExceptionType.Internal) {

            // The log line has the cdb, server and user name; the password is not logged.
            RLog.Debug("CDB: " + cdb + ", Server: " + server + ", User: " + username);
            this._exceptionMode = exceptionMode;
            _cdb = cdb;
            _systemType = type;
            _server = server;
            _username = username;
            _password = password;
            _apiKey = apiKey;

        }



        /// <summary>
        /// Builds the web wrapper from the given access object only when none exists, so it does
        /// nothing after the Web constructor has already built one. This path does not call Init.
        /// </summary>
        public void SetPatientAccess(object access) {
            if (_webApi == null) {
                _webApi = new WebWrapper.WebWrapper(access);
            }
        }

        /// <summary>
        /// Do this BEFORE EVERY system call
        /// </summary>
        private void BeforeSyscall(bool skipLogin = false) {

            // If we're using the web service then wait for it to be ready!
            // Waits for max 25s
            if (_systemType == EmisSystemType.Web) {
                // Checks the ready flag every 50ms and leaves the loop as soon as it turns true,
                // so the wait lasts only as long as needed.
                for (var i = 0; i < 500 && !_webApi.ready; i++) {
                    System.Threading.Thread.Sleep(50);
                }
                if (!_webApi.ready) {
                    RLog.Debug(string.Format("Waited {0}ms and webApi still not ready", 500 * 50));
                    if (this._exceptionMode == ExceptionType.Internal) {
                        // In internal mode the exception carries no message; the log line above is
                        // the only record of the timeout.
                        throw new Exception();
                    }
                    else {
                        throw new FaultException("Web API Not ready", new FaultCode("NotReady"));
                    }
                }
            }
            else if (_systemType == EmisSystemType.Pcs) {
                // The break comes after the first sleep, so for PCS this is a single 50ms pause
                // and not a loop.
                for (var i = 0; i < 500; i++) {
                    System.Threading.Thread.Sleep(50);
                    break;
                }
            }

            // Login passes true here so that BeforeSyscall does not call Login again from inside
            // Login.
            if (skipLogin)
                return;

            // A stored session id is reused as it is; a login happens only when none has been set
            // yet.
            if (string.IsNullOrEmpty(_sessionid)) { // Always login before a sycall
                Login();
            }

        }

        /// <summary>
        /// Gets one attachment as base64 text. The patient id must be an integer string, or
        /// int.Parse throws a FormatException. The file name output is passed to HandleEmisResponse
        /// in the error position.
        /// </summary>
        public override string GetAttachmentData(string patientId, string documentId) {
            BeforeSyscall();
            int pid = int.Parse(patientId);
            object outcome;
            object fileData, filename;
            if (_systemType == EmisSystemType.Web) {
                _webApi.GetBase64AttachmentData(_sessionid, pid, documentId, out fileData, out filename, out outcome);
            }
            else {
                _pcsApi.GetBase64AttachmentData(_sessionid, pid, documentId, out fileData, out filename, out outcome);
            }
            HandleEmisResponse(outcome, filename);
            // The returned file data is an XML document, and only the text of its filedata element
            // is returned.
            var xml = ExtractCore.Utility.Xml.ParseDocument(fileData.ToString(), "");
            return ExtractCore.Utility.Xml.GetValue(xml, "//filedata");
        }

        /// <summary>
        /// Fills the attachment's data and extension. An .xx2 file takes the extension hidden
        /// before it: "scan.pdf.xx2" gives ".pdf", while "scan.xx2" has no other dot and gives
        /// ".tif".
        /// </summary>
        public override bool GetAttachment(string patientId, ExtractCore.Patient.Attachment a) {
            BeforeSyscall();
            a.FileData = GetAttachmentData(patientId, a.DocumentId);
            string currentExtesion = Path.GetExtension(a.Filename.Value);
            a.Extension.Value = currentExtesion;
            if (a.Extension.Value.Equals(".xx2", StringComparison.OrdinalIgnoreCase)) {
                // Replace removes every occurrence of the extension text in the file name, not
                // just the trailing one, before looking for another dot.
                if (a.Filename.Value.Replace(currentExtesion, string.Empty).Contains('.')) {
                    a.Extension.Value = Path.GetExtension(a.Filename.Value.Replace(currentExtesion, string.Empty));
                }
                else {
                    a.Extension.Value = ".tif";
                }
            }
            // Every path that gets this far returns true; failures show up as exceptions from
            // GetAttachmentData.
            return true;
        }

        /// <summary>
        /// Attachments come back as base64 data through GetAttachmentData; there are no files to
        /// hand over.
        /// </summary>
        public override System.Collections.Generic.List<string> GetAttachmentStreams(string patientId, string documentId) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Login runs on every call, even when a session id is already held. A true result adds the
        /// Active flag, and nothing here clears it.
        /// </summary>
        public override ClientStatus GetCurrentStatus() {
            RLog.Debug("GetCurrentStatus");
            if (Login()) {
                _currentStatus = _currentStatus | ClientStatus.Active;
            }
            return _currentStatus;
        }

        /// <summary>
        /// The session user comes back as XML in the EMIS MedicalRecord namespace, and only its
        /// first Person node is inflated.
        /// </summary>
        public override ExtractCore.Patient.User GetCurrentUser() {
            RLog.Debug("GetCurrentUser");
            BeforeSyscall();
            object outcome, err, xml;
            if (_systemType == EmisSystemType.Web) {
                _webApi.GetCurrentUser(_sessionid, out xml, out err, out outcome);
            }
            else {
                _pcsApi.GetCurrentUser(_sessionid, out xml, out err, out outcome);
            }
            HandleEmisResponse(outcome, err);

            var emisUser = new UserEmis();
            var doc = ExtractCore.Utility.Xml.ParseDocument(xml.ToString(), "xmlns=\"http://www.e-mis.com/emisopen/MedicalRecord\"");
            emisUser.Inflate(doc.SelectSingleNode("//Person"));
            return emisUser;
        }

        /// <summary>
        /// Gets the full medical record XML and lets PatientEmis inflate it. demographicsOnly is
        /// passed to Inflate, while the XML request itself always asks for the full record.
        /// </summary>
        public override ExtractCore.Patient.Patient GetPatient(string id, bool demographicsOnly = false) {
            RLog.Debug("GetPatient");
            BeforeSyscall();
            var p = new PatientEmis(id, this);
            p.Inflate(GetPatientXml(id, false), demographicsOnly);

            return p;
        }

        /// <summary>
        /// Searches by the NHS number, then loads the matching patient's record.
        /// </summary>
        public override ExtractCore.Patient.Patient GetPatientByNhsNumber(string nhsNumber) {
            // GetPatientListByDetails throws when nothing matches. First throws
            // InvalidOperationException when results come back but none has exactly this NHS
            // number.
            RLog.Debug("GetPatientByNhsNumber");
            var plist = GetPatientListByDetails(new PatientSearchOptions() { NHSNumber = nhsNumber });
            return GetPatient(plist.First(p => p.NHSNumber.Value == nhsNumber).Id);
        }

        public override PatientList GetPatientList(PatientSearchOptions searchOptions) {
            RLog.Debug("GetPatientList");
            return GetPatientListByDetails(searchOptions);
        }

        /// <summary>
        /// Builds one search string and runs a matched-patient search. A non-empty NHS number
        /// always takes priority over names and date of birth.
        /// </summary>
        public override PatientList GetPatientListByDetails(PatientSearchOptions searchOptions) {
            RLog.Debug("GetPatientListByDetails");
            BeforeSyscall();
            if (!string.IsNullOrEmpty(searchOptions.NHSNumber)) {
                searchOptions.SearchString = searchOptions.NHSNumber ?? "";
            }
            // Forename and Surname are trimmed here, so a null value for either throws a
            // NullReferenceException when no search string or NHS number was given.
            if (string.IsNullOrEmpty(searchOptions.SearchString)) {
                if (_systemType == EmisSystemType.Pcs) {
                    searchOptions.SearchString = searchOptions.Forename.Trim() + " " + searchOptions.Surname.Trim();
                }
                else {
                    // This branch covers Web and LV. " Jane " and "Doe" born 7 March 1980 become
                    // "Jane Doe 07-03-1980", and a date in year 9999 leaves the date off.
                    searchOptions.SearchString = searchOptions.Forename.Trim() + " " + searchOptions.Surname.Trim();
                    if (searchOptions.DateOfBirth.Year != 9999) {
                        searchOptions.SearchString = searchOptions.SearchString + " " + searchOptions.DateOfBirth.ToString("dd-MM-yyyy");
                    }
                }
            }

            object outcome, err, xml;
            if (_systemType == EmisSystemType.Web) {
                // The patient list text comes from the first out argument and the status from the
                // third, which is the reverse of the order used by the other API calls.
                _webApi.GetMatchedPatient(_sessionid, searchOptions.SearchString, out outcome, out err, out xml);
            }
            else {
                _pcsApi.GetMatchedPatient(_sessionid, searchOptions.SearchString, out outcome, out err, out xml);
                // A null list from the PCS call becomes an empty string, so the list object is
                // always given a string on this path.
                if (outcome == null) {
                    outcome = string.Empty;
                }
            }

            EmisResponse response = HandleEmisResponse(xml, err);
            // An outcome of 3 throws only when no API error text came back; with error text the
            // code goes on and builds a list from whatever was returned.
            if (response.Outcome == (int)EmisResponseStatus.NoPatientsFound && string.IsNullOrEmpty(response.ApiError)) {
                if (this._exceptionMode == ExceptionType.Internal) {
                    throw new EmisNoPatientsFoundException("Searchstring: " + searchOptions.SearchString);
                }
                else {
                    throw new FaultException("No patients found", new FaultCode("NoPatientsFound"));
                }
            }

            var plist = new PatientListEmis(outcome as string, this);
            plist.Inflate();

            return plist;
        }


        /// <summary>
        /// Patient ids must parse as integers. The whole medical record is requested, whatever
        /// demographicsOnly is set to.
        /// </summary>
        public override string GetPatientXml(string id, bool demographicsOnly = false) {
            RLog.Debug("GetPatientXml");
            BeforeSyscall();
            var pid = int.Parse(id);

            object xml = null, err = null, outcome;
            if (_systemType == EmisSystemType.Web) {
                _webApi.GetMedicalRecord(_sessionid, pid, out xml, out err, out outcome);
            }
            else {
                _pcsApi.GetMedicalRecord(_sessionid, pid, out xml, out err, out outcome);
            }

            EmisResponse response = HandleEmisResponse(outcome, err);
            // HandleEmisResponse passes outcome 3 through, so it is turned into a
            // patient-not-found error here.
            if (response.Outcome == (int)EmisResponseStatus.NoPatientsFound) { // Not found
                if (this._exceptionMode == ExceptionType.Internal) {
                    throw new EmisPatientNotFoundException("ID: " + id + ". Error: " + err.ToString());
                }
                else {
                    throw new FaultException("Emis Patient Not Found", new FaultCode("PatientNotFound"));
                }
            }

            // Removes every "<c>" marker and its escaped form, so "<c>Smith" becomes "Smith".
            // Closing tags are left as they are.
            return xml.ToString().Replace("<c>", "").Replace("&lt;c&gt;", "");
        }

        /// <summary>
        /// The practice and GetUsers both read the same GetOrganisation XML and only inflate it
        /// into different types.
        /// </summary>
        public override ExtractCore.Clinical.Practice GetPracticeDetails() {
            RLog.Debug("GetPracticeDetails");
            BeforeSyscall();
            object xml, err, outcome;

            if (_systemType == EmisSystemType.Web) {
                _webApi.GetOrganisation(_sessionid, out xml, out err, out outcome);
            }
            else {
                _pcsApi.GetOrganisation(_sessionid, out xml, out err, out outcome);
            }

            HandleEmisResponse(outcome, err);

            var p = new PracticeEmis(xml.ToString());
            p.Inflate();
            return p;
        }

        /// <summary>
        /// The user list is taken from the organisation XML, so each call fetches the whole
        /// organisation document again.
        /// </summary>
        public override UserList GetUsers() {
            RLog.Debug("GetUsers");
            BeforeSyscall();
            object xml, err, outcome;
            if (_systemType == EmisSystemType.Web) {
                _webApi.GetOrganisation(_sessionid, out xml, out err, out outcome);
            }
            else {
                _pcsApi.GetOrganisation(_sessionid, out xml, out err, out outcome);
            }

            HandleEmisResponse(outcome, err);
            var ul = new UserListEmis();
            ul.Inflate(xml.ToString());

            return ul;
        }

        /// <summary>
        /// The LoggedIn flag is set by an autologin in HandleEmisResponseInit or a successful
        /// Logon, and an init outcome of LoginSuccess clears it.
        /// </summary>
        public override bool IsLoggedIn() {
            return (_currentStatus).HasFlag(ClientStatus.LoggedIn);
        }

        /// <summary>
        /// Starts an API session and stores the session and login ids. It returns true only for
        /// autologin (outcome 4). Outcome 1 also stores a session but returns false, because a
        /// Logon with username and password is still needed.
        /// </summary>
        public override bool Login() {

            RLog.Debug("Login");
            BeforeSyscall(true); // skiplogin - do not call BeforeSyscall without this or you'll never login


            object outcome;
            object sessionid, loginid, cdb, masterId, apiKey, err;
            if (_systemType == EmisSystemType.Web) {
                _webApi.InitializeWithID(2, _server, "", "", _cdb, Convert.ToString(_apiKey), out cdb, out masterId, out apiKey, out loginid, out err, out outcome, out sessionid);
            }
            else {
                _pcsApi.InitializeWithID(2, _server, "", "", _database, Convert.ToString(_apiKey), out cdb, out masterId, out apiKey, out loginid, out err, out outcome, out sessionid);

            }

            // Returns only for outcomes 1 and 4; a missing or unparsable outcome reads as 0 and
            // reaches the default case, which throws.
            var response = HandleEmisResponseInit(outcome, err);

            // The ids come back wrapped in braces, so "{ABC-123}" is stored as "ABC-123".
            _sessionid = sessionid.ToString().Replace("{", "").Replace("}", "");
            _loginid = loginid.ToString().Replace("{", "").Replace("}", "");

            RLog.Debug(string.Format("Login outcome: {0}", response.Outcome));
            RLog.Debug("Login sessionid: " + _sessionid);
            RLog.Debug("Login loginid: " + _loginid);

            return response.Outcome == (int)EmisResponseStatusInit.AutologinSuccess;


        }


        /// <summary>
        /// Finishes a login for the Web system with the username and password, using the login id
        /// kept by Login. For any other system type it returns false and makes no call.
        /// </summary>
        public bool Logon() {

            if (_systemType != EmisSystemType.Web)
                return false;
            object outcome;
            object sessionid, err;

            _webApi.Logon(_loginid, _username, _password, out sessionid, out err, out outcome);

            RLog.Debug(string.Format("Logon outcome: {0}", outcome));
            // The session id logged here is still the one from before this call; it is replaced a
            // few lines below.
            RLog.Debug("Logon sessionid: " + _sessionid);
            RLog.Debug("Logon loginid: " + _loginid);
            // Outcome 1 adds the LoggedIn flag. Codes -1 and 2 to 4 throw. Any other code, such as
            // 0, passes through, and this method still returns true.
            HandleEmisResponseLogin(outcome, err);
            _sessionid = sessionid.ToString().Replace("{", "").Replace("}", "");
            return true;

        }

        /// <summary>
        /// Outcome code and error text from one API call, converted from the untyped out values.
        /// </summary>
        public struct EmisResponse {
            public int Outcome;
            public string ApiError;

            public static EmisResponse FromResponse(object outcome, object apiError) {
                var newResp = new EmisResponse();
                if (outcome != null) {
                    // When the outcome is null or does not parse, Outcome stays 0, so the handlers
                    // read it as code 0: "7" gives 7, while null or "abc" gives 0.
                    int.TryParse(outcome.ToString(), out newResp.Outcome);
                }
                if (apiError != null) {
                    newResp.ApiError = apiError.ToString();
                }
                return newResp;
            }
        }

        /// <summary>
        /// Maps general API outcomes. Codes -1, 0 and 2 throw and 1 passes. Code 3 and any code
        /// that is not listed, such as 5, are returned unchanged for the caller to check.
        /// </summary>
        protected EmisResponse HandleEmisResponse(object outcome, object error) {
            EmisResponse response = EmisResponse.FromResponse(outcome, error);
            switch ((EmisResponseStatus)response.Outcome) {
                // Error text is logged only here; the exceptions thrown below carry a fixed
                // message and not the API error.
                case EmisResponseStatus.Unknown:
                    RLog.Debug("EmisResponse,EmisTechnicalError (-1)");
                    RLog.Debug("Outcome: " + (outcome == null ? null : outcome.ToString()));
                    RLog.Debug("Error: " + (error == null ? null : error.ToString()));
                    if (this._exceptionMode == ExceptionType.Internal) {
                        throw new EmisTechnicalErrorException("GeneralResponse");
                    }
                    else {
                        throw new FaultException("EmisGeneralResponse", new FaultCode("EmisTechnicalError"));
                    }

                case EmisResponseStatus.TechnicalIssue:
                    RLog.Debug("EmisResponse,EmisGenericError (0)");
                    RLog.Debug("Outcome: " + (outcome == null ? null : outcome.ToString()));
                    RLog.Debug("Error: " + (error == null ? null : error.ToString()));
                    if (this._exceptionMode == ExceptionType.Internal) {
                        throw new EmisGenericApiException("GeneralResponse");
                    }
                    else {
                        throw new FaultException("GeneralResponse", new FaultCode("EmisGenericError"));
                    }

                case EmisResponseStatus.Success:
                    RLog.Debug("EmisResponse,EmisSuccess (1)");
                    break;
                case EmisResponseStatus.AccessDenied:
                    RLog.Debug("EmisResponse,EmisAccessDenied (2)");
                    RLog.Debug("Outcome: " + (outcome == null ? null : outcome.ToString()));
                    RLog.Debug("Error: " + (error == null ? null : error.ToString()));
                    if (this._exceptionMode == ExceptionType.Internal) {
                        throw new EmisAccessDeniedException();
                    }
                    else {
                        throw new FaultException("Emis access denied", new FaultCode("AccessDenied"));
                    }
            }
            return response;
        }

        /// <summary>
        /// Handles the outcome of Logon. Only code 1 changes state, by adding LoggedIn to the
        /// existing flags. Codes 2 to 4 become login exceptions, and unlisted codes fall through.
        /// </summary>
        protected EmisResponse HandleEmisResponseLogin(object outcome, object error) {
            EmisResponse response = EmisResponse.FromResponse(outcome, error);
            switch ((EmisResponseStatusLogin)response.Outcome) {
                case EmisResponseStatusLogin.Unknown:
                    RLog.Debug("EmisResponseLogin,EmisTechnicalError (-1)");
                    RLog.Debug("Error: " + (error == null ? null : error.ToString()));
                    if (this._exceptionMode == ExceptionType.Internal) {
                        throw new EmisTechnicalErrorException("Login");
                    }
                    else {
                        throw new FaultException("Login", new FaultCode("EmisTechnicalError"));
                    }

                case EmisResponseStatusLogin.Success:
                    RLog.Debug("EmisResponseLogin,EmisSuccess (1)");
                    RLog.Debug("Error: " + (error == null ? null : error.ToString()));
                    _currentStatus = _currentStatus | ClientStatus.LoggedIn;
                    break;
                case EmisResponseStatusLogin.LoginExpired:
                    RLog.Debug("EmisResponseLogin,EmisLoginExpired (2)");
                    RLog.Debug("Error: " + (error == null ? null : error.ToString()));
                    if (this._exceptionMode == ExceptionType.Internal) {
                        throw new EmisLoginException("Login Expired");
                    }
                    else {
                        throw new FaultException("Login Expired", new FaultCode("EmisLoginException"));
                    }

                case EmisResponseStatusLogin.LoginFailed:
                    RLog.Debug("EmisResponseLogin,EmisLoginFailed (3)");
                    RLog.Debug("Error: " + (error == null ? null : error.ToString()));
                    if (this._exceptionMode == ExceptionType.Internal) {
                        throw new EmisLoginException("Login Failed");
                    }
                    else {
                        throw new FaultException("Login Failed", new FaultCode("EmisLoginException"));
                    }

                case EmisResponseStatusLogin.LoginInvalidId:
                    RLog.Debug("EmisResponseLogin,EmisLoginInvalidId (4)");
                    RLog.Debug("Error: " + (error == null ? null : error.ToString()));
                    if (this._exceptionMode == ExceptionType.Internal) {
                        throw new EmisLoginException("Login Invalid ID");
                    }
                    else {
                        throw new FaultException("Login Invalid ID", new FaultCode("EmisLoginException"));
                    }
            }
            return response;
        }

        /// <summary>
        /// Handles the outcome of InitializeWithID. Unlike the other handlers, it throws for every
        /// code except 1 and 4, including 0 and any code not listed.
        /// </summary>
        protected EmisResponse HandleEmisResponseInit(object outcome, object error) {
            EmisResponse response = EmisResponse.FromResponse(outcome, error);
            switch ((EmisResponseStatusInit)response.Outcome) {

                case EmisResponseStatusInit.Unknown:
                    RLog.Debug("EmisResponseInit,EmisGenericError (-1)");
                    RLog.Debug("Error: " + (error == null ? null : error.ToString()));
                    if (this._exceptionMode == ExceptionType.Internal) {
                        throw new EmisGenericApiException(error.ToString());
                    }
                    else {
                        throw new FaultException(error.ToString(), new FaultCode("EmisGenericError"));
                    }
                case EmisResponseStatusInit.AutologinSuccess:
                    RLog.Debug("EmisResponseInit,EmisAutologinSuccess (4)");
                    // Autologin needs no Logon, so the instance is marked logged in at once.
                    _currentStatus = _currentStatus | ClientStatus.LoggedIn;
                    break;
                case EmisResponseStatusInit.LoginSuccess:
                    RLog.Debug("EmisResponseInit,EmisLoginSuccess (1)");
                    // Replaces all status flags with None, which also clears any Active flag set
                    // before.
                    _currentStatus = ClientStatus.None;

                    break;

                case EmisResponseStatusInit.InitFailureException:
                    RLog.Debug("EmisResponseInit,EmisInitFailure (2)");
                    RLog.Debug("Error: " + (error == null ? null : error.ToString()));
                    if (this._exceptionMode == ExceptionType.Internal) {
                        throw new EmisApiInitException("Init Failure, " + error.ToString());
                    }
                    else {
                        throw new FaultException("Init Failure: " + error.ToString(), new FaultCode("EmisApiInit"));
                    }
                case EmisResponseStatusInit.InvalidSupplierId:
                    RLog.Debug("EmisResponseInit,EmisInvalidSupplierId (2)");
                    RLog.Debug("Error: " + (error == null ? null : error.ToString()));

                    if (this._exceptionMode == ExceptionType.Internal) {
                        throw new EmisApiInitException("Invalid Supplier Id, " + error.ToString());
                    }
                    else {
                        throw new FaultException("Invalid Supplier Id, " + error.ToString(), new FaultCode("EmisApiInit"));
                    }

                default:
                    RLog.Debug(string.Format("EmisResponseInit,EmisUnknownError ({0})", response.Outcome));
                    RLog.Debug("Error: " + (error == null ? null : error.ToString()));

                    if (this._exceptionMode == ExceptionType.Internal) {
                        throw new ExtractCore.Clinical.EmisApiInitException(string.Format("Unknown EMIS error {0}, {1}", response.Outcome, error.ToString()));
                    }
                    else {
                        throw new FaultException(string.Format("Unknown EMIS error {0}, {1}", response.Outcome, error.ToString()) ,new FaultCode("EmisApiInit"));
                    }
            }
            return response;
        }

        /// <summary>
        /// Files a record for the patient. It does not call BeforeSyscall, so a session id from an
        /// earlier call must already exist. It returns false for outcome 3 or for any unlisted code
        /// that HandleEmisResponse lets through.
        /// </summary>
        public override bool Writeback(string patientId, string xml, string attachmentDir) {

            object outcome, err;

            if (_systemType == EmisSystemType.Web) {
                _webApi.FileRecord(_sessionid, "PASS", patientId, xml, attachmentDir, out err, out outcome);
            }
            else {
                _pcsApi.FileRecord(_sessionid, "PASS", patientId, xml, attachmentDir, out err, out outcome);
            }

            var resp = HandleEmisResponse(outcome, err);
            return resp.Outcome == (int)EmisResponseStatus.Success;

        }

        /// <summary>
        /// General result codes. The handler throws on -1, 0 and 2. NoPatientsFound (3) is handled
        /// by each caller.
        /// </summary>
        protected enum EmisResponseStatus : int {
            Unknown = -1,
            TechnicalIssue, // 0
            Success, // 1
            AccessDenied, // 2
            NoPatientsFound // 3
        }
        /// <summary>
        /// Codes from Logon. Zero has no member, so it passes through HandleEmisResponseLogin
        /// without an error.
        /// </summary>
        protected enum EmisResponseStatusLogin : int {
            Unknown = -1,
            Success = 1,
            LoginExpired, // 2
            LoginFailed, // 3
            LoginInvalidId // 4
        }
        /// <summary>
        /// Codes from InitializeWithID. Only LoginSuccess and AutologinSuccess let Login return
        /// normally.
        /// </summary>
        protected enum EmisResponseStatusInit : int {
            Unknown = -1, // -1
            LoginSuccess = 1, // 1
            InitFailureException, // 2
            InvalidSupplierId, // 3
            /// <summary>This occurs if your system is on a lan, and the website is also on the lan so you dont need to login</summary>
            AutologinSuccess // 4
        }

    }

}
