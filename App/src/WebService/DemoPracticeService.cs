/*
 * Serves the V1, V2 and V3 practice service contracts from local files and memory. The constructor
 * reads the practice data texts, the sample requests and two display values from files in the demo
 * base directory. Later calls read and change the in-memory lists and dictionaries. GetService
 * keeps one shared instance and marks the demo as in use. The sample request list is shared by all
 * three contracts, and V2 and V3 callers get new objects copied field by field. Manual reports
 * exist from GetRequestId on, and uploaded report and prepayment bytes are kept by id until read
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ExtractCore.Utility;

namespace App.WebService
{
    public class DemoPracticeService : IPractice, PracticeV2.IPracticeV2, PracticeV3.IPracticeV3
    {
        /// <summary>
        /// GetService sets this to true when it first builds the shared instance, and this class
        /// never clears it.
        /// </summary>
        public static bool UsingDemoService { get; set; }
        /// <summary>
        /// Filled from the ClinicalSystem element of DemoData.xml while an instance is being built,
        /// so it is only meaningful once the constructor has run.
        /// </summary>
        public static string DisplayClinicalSystem { get; set; }
        /// <summary>
        /// The constructor, DownloadFile and GetRequestData combine every file name they read with
        /// this directory.
        /// </summary>
        public static string DemoBaseDirectory { get { return _baseDirectory;} }
        /// <summary>
        /// Filled from the NACSCode element of DemoData.xml, at the same time as
        /// DisplayClinicalSystem.
        /// </summary>
        public static string DisplayNACSCode { get; set; }
        #region Statics

        /// <summary>
        /// GetService creates this shared instance on first use. The constructor is also public, so
        /// other instances, each with its own copy of the data, can exist.
        /// </summary>
        private static DemoPracticeService _instance = null;
        /// <summary>
        /// It is readonly and only set here, so every path built in this class uses the same
        /// directory.
        /// </summary>
        private static readonly string _baseDirectory = string.Empty;
        /// <summary>
        /// The first call builds the instance, which reads every demo file. Later calls return the
        /// same object, so a change made through one caller is seen by all.
        /// </summary>
        public static DemoPracticeService GetService()
        {
            if (_instance == null)
            {
                _instance = new DemoPracticeService();
                // The flag is raised only when the instance is made here, not when the constructor
                // is called directly.
                UsingDemoService = true;
            }
            return _instance;
        }
        #endregion

        /// <summary>
        /// Holds the sample requests in file order. That order is the order V2 and V3 return them
        /// in, and the Offset of the V3 GetRequestList counts through it.
        /// </summary>
        private List<Request> _requestList = new List<Request>();
        /// <summary>
        /// Prepayment uploads, keyed by request id. RequestPrepayment writes them and
        /// GetPrepaymentData reads them, and a later upload for the same id replaces the earlier
        /// one.
        /// </summary>
        private Dictionary<string, byte[]> _prepaymentData = new Dictionary<string, byte[]>();
        /// <summary>
        /// The four practice data texts, keyed by type. GetPracticeData reads them and
        /// UpdatePracticeData replaces them, in memory only.
        /// </summary>
        private Dictionary<PracticeDataType, string> _practiceData = new Dictionary<PracticeDataType, string>();
        /// <summary>
        /// Manual reports in creation order. GetRequestId adds them and ClearRequest removes them.
        /// </summary>
        private List<PracticeV3.ManualReport> _manualReports = new List<PracticeV3.ManualReport>();
        /// <summary>
        /// Uploaded report bodies by report id, written by the V3 UpdateRequest and read by
        /// GetReportData. An entry stays here after ClearRequest has removed its report from the
        /// list.
        /// </summary>
        private Dictionary<Guid, byte[]> _reportData = new Dictionary<Guid, byte[]>();

        /// <summary>
        /// Reads PracticeData.xml and RedactionData.txt first, then the request list, then the
        /// display values. A missing or malformed file makes construction throw, so no instance is
        /// returned.
        /// </summary>
        public DemoPracticeService()
        {
            var pdataxml = Xml.ParseDocument(System.IO.File.ReadAllText(Path.Combine(_baseDirectory, "PracticeData.xml")), "");

            // Functionality and configuration are taken as XML fragments, while the EULA is taken
            // as a plain value. GetPracticeData later hands each one back unchanged.
            var funcData = Xml.GetValueXml(pdataxml.DocumentElement, "//FunctionalityData");
            var configData = Xml.GetValueXml(pdataxml.DocumentElement, "//ConfigurationData");
            var eulaData = Xml.GetValue(pdataxml.DocumentElement, "//EulaData");
            // The redaction text is the whole file, not an element of the XML document.
            var redactionData = System.IO.File.ReadAllText(Path.Combine(_baseDirectory, "RedactionData.txt"));
            
            // All four keys are filled here, so the dictionary lookups in GetPracticeData cannot
            // miss for the four known type names.
            _practiceData[PracticeDataType.Functionality] = funcData;
            _practiceData[PracticeDataType.Configuration] = configData;
            _practiceData[PracticeDataType.Eula] = eulaData;
            _practiceData[PracticeDataType.Redaction] = redactionData;

            //create request list
            LoadRequests();
            LoadDemoData();
        }

        /// <summary>
        /// Combines the caller's address with the demo directory and returns the whole file. An
        /// address that names no file makes ReadAllBytes throw.
        /// </summary>
        public byte[] DownloadFile(string address)
        {
            return System.IO.File.ReadAllBytes(System.IO.Path.Combine(_baseDirectory, address));
        }

        /// <summary>
        /// Sets the two static display properties, so building a later instance overwrites the
        /// values an earlier one set.
        /// </summary>
        private void LoadDemoData()
        {
            var demoData = Xml.ParseDocument(System.IO.File.ReadAllText(Path.Combine(_baseDirectory, "DemoData.xml")), "");
            DisplayClinicalSystem = Xml.GetValue(demoData.DocumentElement, "//ClinicalSystem");
            DisplayNACSCode = Xml.GetValue(demoData.DocumentElement, "//NACSCode");
        }
        /// <summary>
        /// Each Request element under RequestList becomes one entry in _requestList, in document
        /// order. The // path finds such elements anywhere in the document.
        /// </summary>
        private void LoadRequests()
        {
            var request_xml = System.IO.File.ReadAllText(Path.Combine(_baseDirectory, "RequestList.xml"));
            var xd = Xml.ParseDocument(request_xml,"");
            var instances = xd.DocumentElement.SelectNodes("//RequestList/Request");
            foreach (XmlNode instance in instances)
            {
                LoadRequest(instance);
            }
        }

        /// <summary>
        /// Maps the stored number to a request state. Both 0 and 1 give DeliveredToPractice, and so
        /// does any number outside 0 to 7: State 9 gives DeliveredToPractice, State 5 gives
        /// Rejected.
        /// </summary>
        private Request.States StateFromInt (int state)
        {
            switch (state)
            {
                case 0:
                case 1:
                    return Request.States.DeliveredToPractice;
                case 2:
                    return  Request.States.Retracted;
                case 3:
                    return Request.States.Accepted;
                case 4:
                    return Request.States.ReadyToSign;
                case 5:
                    return Request.States.Rejected;
                case 6:
                    return Request.States.Completed;
                case 7:
                    return Request.States.DeliveredToThirdParty;
                default:
                    return Request.States.DeliveredToPractice;
            }
        }
        /// <summary>
        /// Builds one request from the element's children. Fields the file does not supply get
        /// fixed values, so every sample request is supported, is marked as a V2 request and counts
        /// as delivered when it was created.
        /// </summary>
        private void LoadRequest(XmlNode node)
        {
            Request r = new Request();

            r.Id = Xml.GetValue(node, "RequestId");

            // The state is stored as the name of the enum member, so State 4 is stored as
            // "ReadyToSign".
            r.State = StateFromInt(Xml.GetInt(node, "State")).ToString();

            r.TypeXml = Xml.GetValueXml(node,"TypeXml");

            r.PatientForenames = Xml.GetValue(node, "PatientForenames");
            r.PatientSurname = Xml.GetValue(node, "PatientSurname");
            r.PatientDateOfBirth = Xml.GetDate(node, "PatientDateOfBirth");

            // Every sample request gets the same fixed third-party id, whatever the file holds.
            r.ThirdPartyId = "Niche";
            r.ThirdPartyReference = Xml.GetValueXml(node, "ThirdPartyReference");
            r.PracticePaymentFee = Xml.GetInt(node, "PracticePaymentFee");
            r.DateCreated = Xml.GetDate(node, "DateCreated");
            r.ThirdPartyKey = Xml.GetValue(node, "ThirdPartyKey");

            // The delivery date copies the creation date, so the two are equal for every sample
            // request.
            r.DateDeliveredToPractice = r.DateCreated;
            r.IsSupported = true;
            r.InternalMessage = string.Empty;
            r.PatientNhsNo = string.Empty;
            r.PatientTitle = string.Empty;
            r.RequestV2 = true;

            _requestList.Add(r);

        }

        #region IPractice

        /// <summary>
        /// Type must exactly match one of four case-sensitive names. Any other name, such as
        /// "eula", returns an empty string. PracticeId is not used.
        /// </summary>
        public string GetPracticeData(string PracticeId, string Type)
        {
            switch (Type)
            {
                case "Functionality":
                    return _practiceData[PracticeDataType.Functionality];
                case "Configuration":
                    return _practiceData[PracticeDataType.Configuration];
                case "EULA":
                    return _practiceData[PracticeDataType.Eula];
                case "Redaction":
                    return _practiceData[PracticeDataType.Redaction];
                default:
                    return "";
            }
        }

        /// <summary>
        /// "Patient" returns the bytes last uploaded for that request through UpdateRequest. Any
        /// other data type returns Consent.pdf from the demo directory, the same file for every
        /// request.
        /// </summary>
        public System.IO.Stream GetRequestData(string PracticeId, string RequestId, string DataType)
        {
            System.IO.MemoryStream ms;
            if (DataType == "Patient")
            {
                ms = new System.IO.MemoryStream(GetRequestById(RequestId).DemoData);
            }
            else
            {
                ms = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(Path.Combine(_baseDirectory, "Consent.pdf")));
            }
            return ms;
        }

        /// <summary>
        /// All filters are ignored. The whole sample list is returned, including requests whose
        /// states lie outside LowestState..HighestState.
        /// </summary>
        public Request[] GetRequestList(string PracticeId, int LowestState, int HighestState, DateTime StartDate)
        {
            // ToArray makes a new array but holds the same Request objects, so a caller that
            // changes an entry changes the stored request.
            return _requestList.ToArray();
        }

        /// <summary>
        /// Searches the list in order for an exact id and returns the first match, or null when no
        /// request has that id.
        /// </summary>
        private Request GetRequestById(string requestId)
        {
            Request thisRequest = null;
            foreach(Request r in _requestList)
            {
                if (r.Id == requestId)
                {
                    thisRequest = r;
                    break;
                }
            }
            return thisRequest;
        }
        /// <summary>
        /// Only writes the arguments to the log. Binary1 and Binary2 are not logged, and nothing is
        /// stored.
        /// </summary>
        public void LogEvent(string PracticeId, string ClientName, string ClientVersion, string Type, string SubType, string Text1, string Text2, DateTime TimeStamp1, DateTime TimeStamp2, int Integer1, int Integer2, byte[] Binary1, byte[] Binary2)
        {
            RLog.Log(string.Format(" [DEMO] LogEvent: [{0}][{1}][{2}][{3}][{4}][{5}][{6}][{7}][{8}][{9}][{10}][{11}]",
                PracticeId,
                ClientName,
                ClientName,
                ClientVersion,
                Type,
                SubType,
                Text1,
                Text2,
                TimeStamp1,
                TimeStamp2,
                Integer1,
                Integer2
                ));
        }

        /// <summary>
        /// Replaces the stored text for the four known type names and ignores any other name
        /// without error. Changes last only as long as this instance, because no file is written.
        /// </summary>
        public void UpdatePracticeData(string PracticeId, string Type, string Data)
        {
            switch (Type)
            {
                case "Functionality":
                    _practiceData[PracticeDataType.Functionality] = Data;
                    break;
                case "Configuration":
                    _practiceData[PracticeDataType.Configuration] = Data;
                    break;
                case "EULA":
                    _practiceData[PracticeDataType.Eula] = Data;
                    break;
                case "Redaction":
                    _practiceData[PracticeDataType.Redaction] = Data;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// With UpdateData, reads the whole upload into memory and replaces the request's saved
        /// data, so the next "Patient" GetRequestData returns this upload; with
        /// UpdateInternalMessage, replaces the message. The incoming stream is not disposed here.
        /// </summary>
        public UpdateRequestResponse UpdateRequest(RequestUpdate request)
        {
            Request r = GetRequestById(request.RequestId);
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                if (request.UpdateData)
                {
                    request.Data.CopyTo(ms);
                    r.DemoData = ms.ToArray();
                }
                // The state is set on every call, whether or not data or a message is also
                // updated.
                r.State = request.NewState;
                if (request.UpdateInternalMessage)
                    r.InternalMessage = request.InternalMessage;
            }
            return new UpdateRequestResponse();
        }

        #endregion
        #region IPracticeV2

        /// <summary>
        /// Copies into a new object the fields that the V2 contract shares with the V1 request.
        /// DemoData, IsSupported, RequestV2 and DatePaid are not carried over.
        /// </summary>
        private PracticeV2.Request V2FromV1(Request r)
        {
            PracticeV2.Request r2 = new PracticeV2.Request
            {
                Id = r.Id,
                InternalMessage = r.InternalMessage,
                DateAccepted = r.DateAccepted,
                DateCompleted = r.DateCompleted,
                DateCreated = r.DateCreated,
                DateDeliveredToPractice = r.DateDeliveredToPractice,
                DatePrepaymentCompleted = r.DatePrepaymentCompleted,
                DatePrepaymentRequested = r.DatePrepaymentRequested,
                DateReadyToSign = r.DateReadyToSign,
                DateRejected = r.DateRejected,
                DateRetracted = r.DateRetracted,
                DateToExpire = r.DateToExpire,
                PatientDateOfBirth = r.PatientDateOfBirth,
                PatientForenames = r.PatientForenames,
                PatientNhsNo = r.PatientNhsNo,
                PatientSurname = r.PatientSurname,
                PatientTitle = r.PatientTitle,
                PracticePaymentFee = r.PracticePaymentFee,
                ThirdPartyId = r.ThirdPartyId,
                ThirdPartyKey = r.ThirdPartyKey,
                ThirdPartyReference = r.ThirdPartyReference,
                TypeXml = r.TypeXml,
                State = r.State,
                PrepaymentState = r.PrepaymentState
            };
            return r2;
        }

        /// <summary>
        /// This is an explicit V2 implementation, so it is reached only through an IPracticeV2
        /// reference. Like the V1 version, it ignores its filters and returns every sample request
        /// in list order.
        /// </summary>
        PracticeV2.Request[] PracticeV2.IPracticeV2.GetRequestList(string PracticeId, int LowestState, int HighestState, DateTime StartDate)
        {
            PracticeV2.Request[] rlist = new PracticeV2.Request[_requestList.Count];
            for (int i = 0; i < _requestList.Count; ++i)
            {
                rlist[i] = V2FromV1(_requestList[i]);
            }
            return rlist;
        }
        
        /// <summary>
        /// Every call throws, so a client working against the demo service must not reach this
        /// member or the other V2 members that throw below.
        /// </summary>
        public PracticeV2.Practice GetPracticeDetails(string practiceId, string version)
        {
            throw new NotImplementedException();
        }

        public PracticeV2.Notification[] GetNotifications(string practiceId, string version)
        {
            throw new NotImplementedException();
        }

        public bool UpdateEmailPreference(string practiceId, string email, int type, int options)
        {
            throw new NotImplementedException();
        }

        public PracticeV2.EmailPreference[] GetEmailPreferences(string practiceId, string version)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Marks the matching request's prepayment as complete at once, with the requested and
        /// completed dates both set to now, and keeps the uploaded bytes under the request id. An
        /// unknown id changes nothing and still returns an empty response.
        /// </summary>
        public PracticeV2.RequestPrepaymentResponse RequestPrepayment(PracticeV2.PrepaymentUpdate request)
        {
            for (int i = 0; i < _requestList.Count; ++i)
            {
                if (_requestList[i].Id == request.RequestId)
                {
                    _requestList[i].PrepaymentState = PracticeV2.PrepaymentState.Complete;
                    _requestList[i].DatePrepaymentRequested = System.DateTime.Now;
                    _requestList[i].DatePrepaymentCompleted = System.DateTime.Now;
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        // The whole upload is copied into a byte array before it is stored, so
                        // GetPrepaymentData can return it after the caller's stream has gone.
                        request.Data.CopyTo(ms);
                        _prepaymentData[request.RequestId] = ms.ToArray();
                    }
                }
            }
            
            return new PracticeV2.RequestPrepaymentResponse();
        }

        /// <summary>
        /// Each call returns a new stream over the stored bytes. An id that was never given to
        /// RequestPrepayment makes the dictionary lookup throw KeyNotFoundException.
        /// </summary>
        public System.IO.Stream GetPrepaymentData(string practiceId, string requestId)
        {
            return new System.IO.MemoryStream(_prepaymentData[requestId]);
        }

        #endregion

        #region IPracticeV3

        /// <summary>
        /// Copies the fields shared with the V3 contract, as V2FromV1 does for V2.
        /// </summary>
        private PracticeV3.Request V3FromV1(Request r)
        {
            // The PrepaymentState cast keeps the underlying number, so each V1 prepayment state
            // becomes the V3 member with the same numeric value.
            return new PracticeV3.Request
            {
                Id = r.Id,
                InternalMessage = r.InternalMessage,
                DateAccepted = r.DateAccepted,
                DateCompleted = r.DateCompleted,
                DateCreated = r.DateCreated,
                DateDeliveredToPractice = r.DateDeliveredToPractice,
                DatePaid = r.DatePaid,
                DatePrepaymentCompleted = r.DatePrepaymentCompleted,
                DatePrepaymentRequested = r.DatePrepaymentRequested,
                DateReadyToSign = r.DateReadyToSign,
                DateRejected = r.DateRejected,
                DateRetracted = r.DateRetracted,
                DateToExpire = r.DateToExpire,
                PatientDateOfBirth = r.PatientDateOfBirth,
                PatientForenames = r.PatientForenames,
                PatientNhsNo = r.PatientNhsNo,
                PatientSurname = r.PatientSurname,
                PatientTitle = r.PatientTitle,
                PracticePaymentFee = r.PracticePaymentFee,
                ThirdPartyId = r.ThirdPartyId,
                ThirdPartyKey = r.ThirdPartyKey,
                ThirdPartyReference = r.ThirdPartyReference,
                TypeXml = r.TypeXml,
                State = r.State,
                PrepaymentState = (PracticeV3.PrepaymentState)r.PrepaymentState
            };
        }

        /// <summary>
        /// Returns the manual report with the id, or null if none has it.
        /// </summary>
        private PracticeV3.ManualReport GetManualReportById(Guid reportId)
        {
            return _manualReports.FirstOrDefault(m => m.ReportId == reportId);
        }

        /// <summary>
        /// This overload, which has no address parameter, throws. The overload that takes an
        /// address is the one that creates manual reports.
        /// </summary>
        public Guid GetRequestId(string practiceId, string forename, string surname, DateTime dob, string reference, string requestType, string options, string clinicalUser)
        {
            throw new NotImplementedException();
        }

        public void AssignRequest(string practiceId, Guid requestId, string person)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Keeps the upload for the manual report, so the next GetReportData returns it, and the
        /// message when one is given. The state flags are not used: manual reports have no state
        /// here. An unknown id keeps the data all the same.
        /// </summary>
        public PracticeV3.UpdateRequestResponse UpdateRequest(PracticeV3.UpdateRequestData request)
        {
            // An id that is not in GUID form makes Guid.Parse throw FormatException before
            // anything is stored.
            Guid reportId = Guid.Parse(request.RequestId);
            if (request.UpdateData)
            {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    request.Data.CopyTo(ms);
                    // A second upload for the same id replaces the first.
                    _reportData[reportId] = ms.ToArray();
                }
            }
            PracticeV3.ManualReport report = GetManualReportById(reportId);
            if (report != null)
            {
                if (request.Message != null)
                {
                    report.InternalMessage = request.Message;
                }
                // For a known report, DateUpdated changes on every call, even when neither data
                // nor a message was given.
                report.DateUpdated = System.DateTime.Now;
            }
            return new PracticeV3.UpdateRequestResponse();
        }

        /// <summary>
        /// Drops the manual report from the list. Returns false for an unknown id.
        /// </summary>
        public bool ClearRequest(string practiceId, Guid requestId)
        {
            return _manualReports.RemoveAll(m => m.ReportId == requestId) > 0;
        }

        /// <summary>
        /// Valid only after UpdateRequest has stored data for this id. Otherwise the dictionary
        /// lookup throws KeyNotFoundException.
        /// </summary>
        public System.IO.Stream GetReportData(string practiceId, Guid requestId)
        {
            return new System.IO.MemoryStream(_reportData[requestId]);
        }

        /// <summary>
        /// Every manual report made by GetRequestId and not cleared; active is ignored, as the
        /// request list ignores its filters.
        /// </summary>
        public PracticeV3.ManualReport[] GetRequests(string practiceId, bool active)
        {
            // The array is new, but the reports in it are the stored objects, so changes made
            // through it persist.
            return _manualReports.ToArray();
        }

        /// <summary>
        /// Only writes to the log, as LogEvent does.
        /// </summary>
        public void AddManualEvent(string practiceId, Guid reportId, int eventType, string userData)
        {
            RLog.Log(string.Format(" [DEMO] AddManualEvent: [{0}][{1}][{2}][{3}]", practiceId, reportId, eventType, userData));
        }

        /// <summary>
        /// Replaces the internal message of the manual report or, failing that, of the sample
        /// request with the id. An unknown id changes nothing.
        /// </summary>
        public void UpdateRequestMessage(PracticeV3.UpdateRequestMessageData data)
        {
            Guid reportId;
            // The id is first tried as the GUID of a manual report. An id that is not a GUID, or a
            // GUID that no report has, falls through to the search of the sample requests by exact
            // string.
            PracticeV3.ManualReport report = Guid.TryParse(data.RequestId, out reportId) ? GetManualReportById(reportId) : null;
            if (report != null)
            {
                report.InternalMessage = data.Message;
                // Returning here means a manual report with the id ends the search, and a sample
                // request with the same text is left unchanged.
                return;
            }
            Request r = GetRequestById(data.RequestId);
            if (r != null)
            {
                r.InternalMessage = data.Message;
            }
        }

        /// <summary>
        /// Like V1, the state and date filters are ignored. MaxRequests and Offset page through
        /// the sample requests; a MaxRequests of 0 returns all from Offset on.
        /// </summary>
        public PracticeV3.Request[] GetRequestList(string PracticeId, int LowestState, int HighestState, DateTime StartDate, int MaxRequests, int Offset)
        {
            // With 10 requests, Offset 4 and MaxRequests 3 give list indexes 4 to 6, and Offset 8
            // with MaxRequests 0 gives the last two. An Offset past the end gives an empty array,
            // and a negative Offset skips nothing.
            IEnumerable<Request> page = _requestList.Skip(Offset);
            if (MaxRequests > 0)
            {
                page = page.Take(MaxRequests);
            }
            // Each entry is a new V3 object from V3FromV1, so changing the returned requests does
            // not touch the stored ones.
            return page.Select(V3FromV1).ToArray();
        }

        /// <summary>
        /// The number of sample requests, the filters ignored as in GetRequestList.
        /// </summary>
        public int GetRequestListCount(string PracticeId, int LowestState, int HighestState, DateTime StartDate)
        {
            return _requestList.Count;
        }

        /// <summary>
        /// Makes a manual report in memory and returns its new id; GetRequests lists it from then
        /// on. The address is kept as the caller sends it.
        /// </summary>
        public Guid GetRequestId(string practiceId, string forename, string surname, string address, DateTime dob, string reference, string requestType, string options, string clinicalUser)
        {
            // Guid.NewGuid gives each call its own report, even when the patient details are
            // identical.
            PracticeV3.ManualReport report = new PracticeV3.ManualReport
            {
                ReportId = Guid.NewGuid(),
                PatientForename = forename,
                PatientSurname = surname,
                PatientAddress = address,
                PatientDateOfBirth = dob,
                ReportReference = reference,
                ReportType = requestType,
                ReportOptions = options,
                CreatedBy = clinicalUser,
                InternalMessage = string.Empty,
                DateCreated = System.DateTime.Now
            };
            _manualReports.Add(report);
            return report.ReportId;
        }

        public PracticeV3.PracticeEmail[] GetPracticeEmails(string PracticeId)
        {
            throw new NotImplementedException();
        }

        public bool AddPracticeEmail(string PracticeId, string Email)
        {
            throw new NotImplementedException();
        }

        public void UpdatePracticeEmail(string Practiceid, int EmailId, bool Enabled)
        {
            throw new NotImplementedException();
        }

        public void DeletePracticeEmail(string PracticeId, int EmailId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The demo practice has no remote settings.
        /// </summary>
        public PracticeV3.PracticeSettingItem[] GetPracticeSettingItems(string PracticeId)
        {
            // An empty array rather than null, so callers can loop over the result without a null
            // check.
            return new PracticeV3.PracticeSettingItem[0];
        }

        public Guid RequestSSOLogin()
        {
            throw new NotImplementedException();
        }

        public PracticeV3.SSOLoginDetails GetSSOLoginToken(Guid loginToken)
        {
            throw new NotImplementedException();
        }

        public PracticeV3.PracticeTemplate[] GetPracticeTemplates(string PracticeId)
        {
            throw new NotImplementedException();
        }

        public PracticeV3.PracticeTemplate GetPracticeTemplate(string PracticeId, int Id)
        {
            throw new NotImplementedException();
        }

        public bool DeletePracticeTemplate(string PracticeId, int Id)
        {
            throw new NotImplementedException();
        }

        public bool AddPracticeTemplate(string PracticeId, string Name, string TemplateData)
        {
            throw new NotImplementedException();
        }

        public bool UpdatePracticeTemplate(string PracticeId, int Id, string Name, string TemplateData)
        {
            throw new NotImplementedException();
        }

        public bool UpdatePracticeTemplateName(string PracticeId, int Id, string Name)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only writes to the log, as LogEvent does.
        /// </summary>
        public void AssignRequest(string practiceId, Guid requestId, string person, int state)
        {
            // Only logs. The three-argument overload of AssignRequest throws instead.
            RLog.Log(string.Format(" [DEMO] AssignRequest: [{0}][{1}][{2}][{3}]", practiceId, requestId, person, state));
        }

        public bool AddReportSent(string practiceId, string reportId, string sendType, string reportType, string recipientType, string recipient, string user)
        {
            throw new NotImplementedException();
        }

        public PracticeV3.Request[] GetSentRequests(string PracticeId, int Offset)
        {
            throw new NotImplementedException();
        }

        public bool UpdateReportSent(string practiceId, Guid requestId)
        {
            throw new NotImplementedException();
        }

        public string PracticeEmailConfigured(string PracticeId)
        {
            throw new NotImplementedException();
        }

        public string RegisterPracticeCustomer(string PracticeId, string Email)
        {
            throw new NotImplementedException();
        }

        public string SubscribePractice(string PracticeId, string PaymentMethodId, string CustomerId, string PriceId)
        {
            throw new NotImplementedException();
        }

        public string UpdatePracticeSubscription(string PracticeId, string SubscriptionId, string PriceId)
        {
            throw new NotImplementedException();
        }

        public string RetrySubscribePractice(string PracticeId, string PaymentMethodId, string CustomerId, string InvoiceId)
        {
            throw new NotImplementedException();
        }

        public string RetrieveUpgradeDetails(string PracticeId, string CustomerId, string SubscriptionId)
        {
            throw new NotImplementedException();
        }

        public string GetPricing(string PracticeId, string ProductId)
        {
            throw new NotImplementedException();
        }

        public string GetProducts(string PracticeId)
        {
            throw new NotImplementedException();
        }

        public string GetPriceIdForProduct(string PracticeId, string ProductId)
        {
            throw new NotImplementedException();
        }

        public string GetPracticeCurrentSubscription(string PracticeId, string CustomerId)
        {
            throw new NotImplementedException();
        }

        public string RetrieveUpgradeDetails(string PracticeId, string CustomerId, string SubscriptionId, string PriceId)
        {
            throw new NotImplementedException();
        }

        PracticeV3.SentReport[] PracticeV3.IPracticeV3.GetSentRequests(string PracticeId, string reportId, int Offset)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Off, as the demo practice has no settings.
        /// </summary>
        public bool HomeWorkingEnabled(string PracticeId)
        {
            return false;
        }

        public PracticeV3.DefinitionCount[] GetDefinitionCounts(string PracticeId)
        {
            throw new NotImplementedException();
        }

        public DateTime[] GetReportDownloadDates(string PracticeId, string ReportId)
        {
            throw new NotImplementedException();
        }

        public bool SendSupportEmail(string PracticeId, string Problem, string Details, string Username, string Email)
        {
            throw new NotImplementedException();
        }

        public bool ResendReportEmail(string practiceId, Guid uploadToken)
        {
            throw new NotImplementedException();
        }

        public bool SendSupportEmail(string PracticeId, string Problem, string Details, string Username, string Email, string contactNo)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Replaces the options of the manual report with the id. An unknown id changes nothing.
        /// </summary>
        public void UpdateRequestOptions(string practiceId, Guid requestId, string optionsData)
        {
            PracticeV3.ManualReport report = GetManualReportById(requestId);
            if (report != null)
            {
                report.ReportOptions = optionsData;
            }
        }

        public bool ResendReportEmailNew(string PracticeId, Guid ExistingUploadToken, string newEmail, string newPhone)
        {
            throw new NotImplementedException();
        }

        public bool ResendReportEmailNew(string PracticeId, string ExistingUploadTokenStr, string newEmail, string newPhone)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Other

        /// <summary>
        /// Keys of _practiceData. GetPracticeData and UpdatePracticeData map the service's type
        /// names onto these members, with "EULA" mapping to Eula.
        /// </summary>
        private enum PracticeDataType
        {
            Functionality,
            Configuration,
            Eula,
            Redaction
        }
        #endregion
    }
}
