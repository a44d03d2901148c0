using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using App.PracticeV2;
using App.PracticeV3;
using App.UploadService;

namespace App.WebService
{
    /// <summary>
    /// Remote mode: the practice, V2, V3 and upload contracts served by the one public practice
    /// service (App.PracticePublic). Ids the contracts type as Guid travel as strings there, and
    /// its data types are copied into the contracts' own. SSO login and ResendReportEmailNew go
    /// to the V3 contract (GetV3Client). Other operations the public service does not offer throw
    /// NotSupportedException, which callers catch as any other service failure.
    /// </summary>
    public class RemoteService : IPractice, IPracticeV2, IPracticeV3, IReportService
    {
        /// <summary>
        /// The public service address, the same one Service.GetService gives in remote mode.
        /// </summary>
        public static string ServerUrl
        {
            get { return Config.RemoteTestSystem ? Service.TestRemoteUrl : Service.LiveRemoteUrl; }
        }

        private App.PracticePublic.PracticeClient GetClient(bool aIncreaseSendTimeout, bool aIncreaseReceiveTimeout)
        {
            return new App.PracticePublic.PracticeClient(
                RequestList.GetBinding(aIncreaseSendTimeout, aIncreaseReceiveTimeout, ServerUrl),
                new EndpointAddress(ServerUrl));
        }

        private App.PracticePublic.PracticeClient GetClient()
        {
            return GetClient(false, false);
        }

        /// <summary>
        /// A V3 client built as Service.GetPracticeClientV3 builds it outside remote mode.
        /// </summary>
        private static App.PracticeV3.PracticeV3Client GetV3Client()
        {
            Service service = Service.GetService("V3");
            return new App.PracticeV3.PracticeV3Client(RequestList.GetBinding(false, false, service.Server), new EndpointAddress(service.Server));
        }

        private static Exception NotOffered(string aOperation)
        {
            return new NotSupportedException(aOperation + " is not offered by the remote practice service");
        }

        public bool RequestLogin(string PracticeId)
        {
            return GetClient().RequestLogin(PracticeId);
        }

        /// <summary>
        /// Used to test a login: aIncreaseTimeout lengthens both timeouts of this one call.
        /// </summary>
        public string GetPracticeData(string PracticeId, string Type, bool aIncreaseTimeout)
        {
            return GetClient(aIncreaseTimeout, aIncreaseTimeout).GetPracticeData(PracticeId, Type);
        }

        #region IPractice

        public Request[] GetRequestList(string PracticeId, int LowestState, int HighestState, DateTime StartDate)
        {
            return GetClient().GetRequestList(PracticeId, LowestState, HighestState, StartDate)
                .Select(r => Request.FromRequestV3(Request.FromPublicRequest(r))).ToArray();
        }

        public UpdateRequestResponse UpdateRequest(RequestUpdate request)
        {
            GetClient().UpdateRequest(request.InternalMessage, request.NewState, request.PracticeId, request.RequestId,
                request.UpdateData, request.UpdateInternalMessage, request.Data);
            return new UpdateRequestResponse();
        }

        public Stream GetRequestData(string PracticeId, string RequestId, string DataType)
        {
            return GetClient().GetRequestData(PracticeId, RequestId, DataType);
        }

        public void UpdatePracticeData(string PracticeId, string Type, string Data)
        {
            GetClient().UpdatePracticeData(PracticeId, Type, Data);
        }

        public string GetPracticeData(string PracticeId, string Type)
        {
            return GetClient().GetPracticeData(PracticeId, Type);
        }

        public void LogEvent(string PracticeId, string ClientName, string ClientVersion, string Type, string SubType, string Text1, string Text2, DateTime TimeStamp1, DateTime TimeStamp2, int Integer1, int Integer2, byte[] Binary1, byte[] Binary2)
        {
            GetClient().LogEvent(PracticeId, ClientName, ClientVersion, Type, SubType, Text1, Text2, TimeStamp1, TimeStamp2, Integer1, Integer2, Binary1, Binary2);
        }

        #endregion

        #region IPracticeV2

        App.PracticeV2.Request[] IPracticeV2.GetRequestList(string PracticeId, int LowestState, int HighestState, DateTime StartDate)
        {
            return GetClient().GetRequestList(PracticeId, LowestState, HighestState, StartDate).Select(r => new App.PracticeV2.Request
            {
                Id = r.Id,
                State = r.State,
                TypeXml = r.TypeXml,
                ThirdPartyId = r.ThirdPartyId,
                ThirdPartyReference = r.ThirdPartyReference,
                ThirdPartyKey = r.ThirdPartyKey,
                PatientForenames = r.PatientForenames,
                PatientSurname = r.PatientSurname,
                PatientTitle = r.PatientTitle,
                PatientDateOfBirth = r.PatientDateOfBirth,
                PatientNhsNo = r.PatientNhsNo,
                PracticePaymentFee = r.PracticePaymentFee,
                PracticePaymentBonus = r.PracticePaymentBonus,
                PracticeBonusTimeFrame = r.PracticeBonusTimeFrame,
                InternalMessage = r.InternalMessage,
                DateCreated = r.DateCreated,
                DateDeliveredToPractice = r.DateDeliveredToPractice,
                DateRetracted = r.DateRetracted,
                DateAccepted = r.DateAccepted,
                DateReadyToSign = r.DateReadyToSign,
                DateRejected = r.DateRejected,
                DateCompleted = r.DateCompleted,
                DateToExpire = r.DateToExpire,
                DatePrepaymentRequested = r.DatePrepaymentRequested,
                DatePrepaymentCompleted = r.DatePrepaymentCompleted,
                PrepaymentState = (App.PracticeV2.PrepaymentState)r.PrepaymentState
            }).ToArray();
        }

        public App.PracticeV2.Practice GetPracticeDetails(string practiceId, string version)
        {
            throw NotOffered("GetPracticeDetails");
        }

        public App.PracticeV2.Notification[] GetNotifications(string practiceId, string version)
        {
            throw NotOffered("GetNotifications");
        }

        public bool UpdateEmailPreference(string practiceId, string email, int type, int options)
        {
            throw NotOffered("UpdateEmailPreference");
        }

        public App.PracticeV2.EmailPreference[] GetEmailPreferences(string practiceId, string version)
        {
            throw NotOffered("GetEmailPreferences");
        }

        public RequestPrepaymentResponse RequestPrepayment(PrepaymentUpdate request)
        {
            GetClient().RequestPrepayment(request.PracticeId, request.RequestId, request.Data);
            return new RequestPrepaymentResponse();
        }

        public Stream GetPrepaymentData(string practiceId, string requestId)
        {
            return GetClient().GetPrepaymentData(practiceId, requestId);
        }

        #endregion

        #region IPracticeV3

        public Guid GetRequestId(string practiceId, string forename, string surname, string address, DateTime dob, string reference, string requestType, string options, string clinicalUser)
        {
            return Guid.Parse(GetClient().GetRequestId(practiceId, forename, surname, address, dob, reference, requestType, options, clinicalUser));
        }

        public void AssignRequest(string practiceId, Guid requestId, string person, int state)
        {
            GetClient().AssignRequest(practiceId, requestId.ToString(), person, state);
        }

        public App.PracticeV3.UpdateRequestResponse UpdateRequest(UpdateRequestData request)
        {
            GetClient().UpdateRequestV3(request.Message, request.NewState, request.PracticeId, request.RequestId,
                request.UpdateData, request.UpdateState, request.Data);
            return new App.PracticeV3.UpdateRequestResponse();
        }

        public void UpdateRequestMessage(UpdateRequestMessageData data)
        {
            GetClient().UpdateRequestMessage(new App.PracticePublic.UpdateRequestMessageData
            {
                Message = data.Message,
                PracticeId = data.PracticeId,
                RequestId = data.RequestId,
                State = data.State,
                StateSpecified = true
            });
        }

        public void UpdateRequestOptions(string practiceId, Guid requestId, string optionsData)
        {
            GetClient().UpdateRequestOptions(practiceId, requestId.ToString(), optionsData);
        }

        public bool ClearRequest(string practiceId, Guid requestId)
        {
            return GetClient().ClearRequest(practiceId, requestId.ToString());
        }

        public Stream GetReportData(string practiceId, Guid requestId)
        {
            return GetClient().GetReportData(practiceId, requestId.ToString());
        }

        public ManualReport[] GetRequests(string practiceId, bool active)
        {
            return GetClient().GetRequests(practiceId, active).Select(r => new ManualReport
            {
                ReportId = Guid.Parse(r.ReportId),
                PatientForename = r.PatientForename,
                PatientSurname = r.PatientSurname,
                PatientAddress = r.PatientAddress,
                PatientDateOfBirth = r.PatientDateOfBirth,
                CreatedBy = r.CreatedBy,
                InternalMessage = r.InternalMessage,
                ReportType = r.ReportType,
                ReportOptions = r.ReportOptions,
                ReportReference = r.ReportReference,
                DateCreated = r.DateCreated,
                DateCompleted = r.DateCompleted,
                DateUpdated = r.DateUpdated,
                ExpiryTime = r.ExpiryTime
            }).ToArray();
        }

        public void AddManualEvent(string practiceId, Guid reportId, int eventType, string userData)
        {
            GetClient().AddManualEvent(practiceId, reportId.ToString(), eventType, userData);
        }

        public bool AddReportSent(string practiceId, string reportId, string sendType, string reportType, string recipientType, string recipient, string user)
        {
            return GetClient().AddReportSent(practiceId, reportId, sendType, reportType, recipientType, recipient, user);
        }

        public bool UpdateReportSent(string practiceId, Guid requestId)
        {
            return GetClient().UpdateReportSent(practiceId, requestId.ToString());
        }

        public bool ResendReportEmail(string practiceId, Guid uploadToken)
        {
            return GetClient().ResendReportEmail(practiceId, uploadToken.ToString());
        }

        public SentReport[] GetSentRequests(string PracticeId, string ReportId, int Offset)
        {
            return GetClient().GetSentRequests(PracticeId, ReportId, Offset).Select(r => new SentReport
            {
                ClinicalUser = r.ClinicalUser,
                DateSent = r.DateSent,
                Id = r.Id,
                Recipient = r.Recipient,
                RecipientType = r.RecipientType,
                ReportType = r.ReportType,
                SendType = r.SendType,
                UploadToken = r.UploadToken
            }).ToArray();
        }

        public App.PracticeV3.Request[] GetRequestList(string PracticeId, int LowestState, int HighestState, DateTime StartDate, int MaxRequests, int Offset)
        {
            return GetClient().GetRequestListV3(PracticeId, LowestState, HighestState, StartDate, MaxRequests, Offset)
                .Select(Request.FromPublicRequest).ToArray();
        }

        public int GetRequestListCount(string PracticeId, int LowestState, int HighestState, DateTime StartDate)
        {
            return GetClient().GetRequestListCount(PracticeId, LowestState, HighestState, StartDate);
        }

        public PracticeEmail[] GetPracticeEmails(string PracticeId)
        {
            return GetClient().GetPracticeEmails(PracticeId)
                .Select(e => new PracticeEmail { Id = e.Id, Email = e.Email, NotificationsEnabled = e.NotificationsEnabled }).ToArray();
        }

        public DefinitionCount[] GetDefinitionCounts(string PracticeId)
        {
            return GetClient().GetDefinitionCounts(PracticeId)
                .Select(d => new DefinitionCount { Count = d.Count, Definition = d.Definition }).ToArray();
        }

        public bool AddPracticeEmail(string PracticeId, string Email)
        {
            return GetClient().AddPracticeEmail(PracticeId, Email);
        }

        public void UpdatePracticeEmail(string Practiceid, int EmailId, bool Enabled)
        {
            GetClient().UpdatePracticeEmail(Practiceid, EmailId, Enabled);
        }

        public void DeletePracticeEmail(string PracticeId, int EmailId)
        {
            GetClient().DeletePracticeEmail(PracticeId, EmailId);
        }

        public PracticeSettingItem[] GetPracticeSettingItems(string PracticeId)
        {
            return GetClient().GetPracticeSettingItems(PracticeId)
                .Select(s => new PracticeSettingItem { Name = s.Name, Value = s.Value }).ToArray();
        }

        private static PracticeTemplate FromPublicTemplate(App.PracticePublic.PracticeTemplate aTemplate)
        {
            return aTemplate == null ? null : new PracticeTemplate { Id = aTemplate.Id, Name = aTemplate.Name, TemplateData = aTemplate.TemplateData };
        }

        public PracticeTemplate[] GetPracticeTemplates(string PracticeId)
        {
            return GetClient().GetPracticeTemplates(PracticeId).Select(FromPublicTemplate).ToArray();
        }

        public PracticeTemplate GetPracticeTemplate(string PracticeId, int Id)
        {
            return FromPublicTemplate(GetClient().GetPracticeTemplate(PracticeId, Id));
        }

        public bool DeletePracticeTemplate(string PracticeId, int Id)
        {
            return GetClient().DeletePracticeTemplate(PracticeId, Id);
        }

        public bool AddPracticeTemplate(string PracticeId, string Name, string TemplateData)
        {
            return GetClient().AddPracticeTemplate(PracticeId, Name, TemplateData);
        }

        public bool UpdatePracticeTemplate(string PracticeId, int Id, string Name, string TemplateData)
        {
            return GetClient().UpdatePracticeTemplate(PracticeId, Id, Name, TemplateData);
        }

        public bool UpdatePracticeTemplateName(string PracticeId, int Id, string Name)
        {
            return GetClient().UpdatePracticeTemplateName(PracticeId, Id, Name);
        }

        public bool HomeWorkingEnabled(string PracticeId)
        {
            return GetClient().HomeWorkingEnabled(PracticeId);
        }

        public Guid RequestSSOLogin()
        {
            return GetV3Client().RequestSSOLogin();
        }

        public SSOLoginDetails GetSSOLoginToken(Guid loginToken)
        {
            return GetV3Client().GetSSOLoginToken(loginToken);
        }

        public string PracticeEmailConfigured(string PracticeId)
        {
            return GetClient().PracticeEmailConfigured(PracticeId);
        }

        public string RegisterPracticeCustomer(string PracticeId, string Email)
        {
            return GetClient().RegisterPracticeCustomer(PracticeId, Email);
        }

        public string SubscribePractice(string PracticeId, string PaymentMethodId, string CustomerId, string PriceId)
        {
            return GetClient().SubscribePractice(PracticeId, PaymentMethodId, CustomerId, PriceId);
        }

        public string UpdatePracticeSubscription(string PracticeId, string SubscriptionId, string PriceId)
        {
            return GetClient().UpdatePracticeSubscription(PracticeId, SubscriptionId, PriceId);
        }

        public string RetrySubscribePractice(string PracticeId, string PaymentMethodId, string CustomerId, string InvoiceId)
        {
            return GetClient().RetrySubscribePractice(PracticeId, PaymentMethodId, CustomerId, InvoiceId);
        }

        public string RetrieveUpgradeDetails(string PracticeId, string CustomerId, string SubscriptionId, string PriceId)
        {
            return GetClient().RetrieveUpgradeDetails(PracticeId, CustomerId, SubscriptionId, PriceId);
        }

        public string GetPricing(string PracticeId, string ProductId)
        {
            return GetClient().GetPricing(PracticeId, ProductId);
        }

        public string GetPracticeCurrentSubscription(string PracticeId, string CustomerId)
        {
            return GetClient().GetPracticeCurrentSubscription(PracticeId, CustomerId);
        }

        public string GetProducts(string PracticeId)
        {
            return GetClient().GetProducts(PracticeId);
        }

        public string GetPriceIdForProduct(string PracticeId, string ProductId)
        {
            return GetClient().GetPriceIdForProduct(PracticeId, ProductId);
        }

        public DateTime[] GetReportDownloadDates(string PracticeId, string ReportId)
        {
            return GetClient().GetReportDownloadDates(PracticeId, ReportId);
        }

        public bool SendSupportEmail(string PracticeId, string Problem, string Details, string Username, string Email, string contactNo)
        {
            return GetClient().SendSupportEmail(PracticeId, Problem, Details, Username, Email, contactNo);
        }

        public bool ResendReportEmailNew(string PracticeId, string ExistingUploadTokenStr, string newEmail, string newPhone)
        {
            return GetV3Client().ResendReportEmailNew(PracticeId, ExistingUploadTokenStr, newEmail, newPhone);
        }

        #endregion

        #region IReportService

        public GetUploadsResponse GetUploads(GetUploadsRequest request)
        {
            return new GetUploadsResponse(GetClient().GetUploads(request.param));
        }

        public Task<GetUploadsResponse> GetUploadsAsync(GetUploadsRequest request)
        {
            return Task.Factory.StartNew(() => GetUploads(request));
        }

        public RetractUploadResponse RetractUpload(RetractUploadRequest request)
        {
            return new RetractUploadResponse(GetClient().RetractUpload(request.param));
        }

        public Task<RetractUploadResponse> RetractUploadAsync(RetractUploadRequest request)
        {
            return Task.Factory.StartNew(() => RetractUpload(request));
        }

        public GetUploadTokenResponse GetUploadToken(GetUploadTokenRequest request)
        {
            return new GetUploadTokenResponse(GetClient().GetUploadToken(request.param));
        }

        public Task<GetUploadTokenResponse> GetUploadTokenAsync(GetUploadTokenRequest request)
        {
            return Task.Factory.StartNew(() => GetUploadToken(request));
        }

        public UploadDataResponse UploadData(UploadDataRequest request)
        {
            string errorMessage;
            ErrorState errorState;
            ErrorCode errorCode = GetClient().UploadData(request.PracticeId, request.Token, request.UserData, request.Data, out errorMessage, out errorState);
            return new UploadDataResponse(errorCode, errorMessage, errorState);
        }

        public Task<UploadDataResponse> UploadDataAsync(UploadDataRequest request)
        {
            return Task.Factory.StartNew(() => UploadData(request));
        }

        #endregion
    }
}
