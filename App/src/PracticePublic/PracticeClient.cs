#pragma warning disable 1591

using App.UploadService;

namespace App.PracticePublic {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class PracticeClient : System.ServiceModel.ClientBase<IPractice>, IPractice {
        
        public PracticeClient() {
        }
        
        public PracticeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PracticeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PracticeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PracticeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRequestListResponse IPractice.GetRequestList(GetRequestListRequest request) {
            return base.Channel.GetRequestList(request);
        }
        
        public Request[] GetRequestList(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate) {
            GetRequestListRequest inValue = new GetRequestListRequest();
            inValue.PracticeId = PracticeId;
            inValue.LowestState = LowestState;
            inValue.HighestState = HighestState;
            inValue.StartDate = StartDate;
            GetRequestListResponse retVal = ((IPractice)(this)).GetRequestList(inValue);
            return retVal.GetRequestListResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRequestListResponse> IPractice.GetRequestListAsync(GetRequestListRequest request) {
            return base.Channel.GetRequestListAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetRequestListResponse> GetRequestListAsync(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate) {
            GetRequestListRequest inValue = new GetRequestListRequest();
            inValue.PracticeId = PracticeId;
            inValue.LowestState = LowestState;
            inValue.HighestState = HighestState;
            inValue.StartDate = StartDate;
            return ((IPractice)(this)).GetRequestListAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateRequestResponse IPractice.UpdateRequest(RequestUpdate request) {
            return base.Channel.UpdateRequest(request);
        }
        
        public void UpdateRequest(string InternalMessage, string NewState, string PracticeId, string RequestId, bool UpdateData, bool UpdateInternalMessage, System.IO.Stream Data) {
            RequestUpdate inValue = new RequestUpdate();
            inValue.InternalMessage = InternalMessage;
            inValue.NewState = NewState;
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            inValue.UpdateData = UpdateData;
            inValue.UpdateInternalMessage = UpdateInternalMessage;
            inValue.Data = Data;
            ((IPractice)(this)).UpdateRequest(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdateRequestResponse> IPractice.UpdateRequestAsync(RequestUpdate request) {
            return base.Channel.UpdateRequestAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdateRequestResponse> UpdateRequestAsync(string InternalMessage, string NewState, string PracticeId, string RequestId, bool UpdateData, bool UpdateInternalMessage, System.IO.Stream Data) {
            RequestUpdate inValue = new RequestUpdate();
            inValue.InternalMessage = InternalMessage;
            inValue.NewState = NewState;
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            inValue.UpdateData = UpdateData;
            inValue.UpdateInternalMessage = UpdateInternalMessage;
            inValue.Data = Data;
            return ((IPractice)(this)).UpdateRequestAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRequestDataResponse IPractice.GetRequestData(GetRequestDataRequest request) {
            return base.Channel.GetRequestData(request);
        }
        
        public System.IO.Stream GetRequestData(string PracticeId, string RequestId, string DataType) {
            GetRequestDataRequest inValue = new GetRequestDataRequest();
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            inValue.DataType = DataType;
            GetRequestDataResponse retVal = ((IPractice)(this)).GetRequestData(inValue);
            return retVal.GetRequestDataResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRequestDataResponse> IPractice.GetRequestDataAsync(GetRequestDataRequest request) {
            return base.Channel.GetRequestDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetRequestDataResponse> GetRequestDataAsync(string PracticeId, string RequestId, string DataType) {
            GetRequestDataRequest inValue = new GetRequestDataRequest();
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            inValue.DataType = DataType;
            return ((IPractice)(this)).GetRequestDataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdatePracticeDataResponse IPractice.UpdatePracticeData(UpdatePracticeDataRequest request) {
            return base.Channel.UpdatePracticeData(request);
        }
        
        public void UpdatePracticeData(string PracticeId, string Type, string Data) {
            UpdatePracticeDataRequest inValue = new UpdatePracticeDataRequest();
            inValue.PracticeId = PracticeId;
            inValue.Type = Type;
            inValue.Data = Data;
            ((IPractice)(this)).UpdatePracticeData(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdatePracticeDataResponse> IPractice.UpdatePracticeDataAsync(UpdatePracticeDataRequest request) {
            return base.Channel.UpdatePracticeDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdatePracticeDataResponse> UpdatePracticeDataAsync(string PracticeId, string Type, string Data) {
            UpdatePracticeDataRequest inValue = new UpdatePracticeDataRequest();
            inValue.PracticeId = PracticeId;
            inValue.Type = Type;
            inValue.Data = Data;
            return ((IPractice)(this)).UpdatePracticeDataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPracticeDataResponse IPractice.GetPracticeData(GetPracticeDataRequest request) {
            return base.Channel.GetPracticeData(request);
        }
        
        public string GetPracticeData(string PracticeId, string Type) {
            GetPracticeDataRequest inValue = new GetPracticeDataRequest();
            inValue.PracticeId = PracticeId;
            inValue.Type = Type;
            GetPracticeDataResponse retVal = ((IPractice)(this)).GetPracticeData(inValue);
            return retVal.GetPracticeDataResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPracticeDataResponse> IPractice.GetPracticeDataAsync(GetPracticeDataRequest request) {
            return base.Channel.GetPracticeDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPracticeDataResponse> GetPracticeDataAsync(string PracticeId, string Type) {
            GetPracticeDataRequest inValue = new GetPracticeDataRequest();
            inValue.PracticeId = PracticeId;
            inValue.Type = Type;
            return ((IPractice)(this)).GetPracticeDataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LogEventResponse IPractice.LogEvent(LogEventRequest request) {
            return base.Channel.LogEvent(request);
        }
        
        public void LogEvent(string PracticeId, string ClientName, string ClientVersion, string Type, string SubType, string Text1, string Text2, System.Nullable<System.DateTime> TimeStamp1, System.Nullable<System.DateTime> TimeStamp2, System.Nullable<int> Integer1, System.Nullable<int> Integer2, byte[] Binary1, byte[] Binary2) {
            LogEventRequest inValue = new LogEventRequest();
            inValue.PracticeId = PracticeId;
            inValue.ClientName = ClientName;
            inValue.ClientVersion = ClientVersion;
            inValue.Type = Type;
            inValue.SubType = SubType;
            inValue.Text1 = Text1;
            inValue.Text2 = Text2;
            inValue.TimeStamp1 = TimeStamp1;
            inValue.TimeStamp2 = TimeStamp2;
            inValue.Integer1 = Integer1;
            inValue.Integer2 = Integer2;
            inValue.Binary1 = Binary1;
            inValue.Binary2 = Binary2;
            ((IPractice)(this)).LogEvent(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LogEventResponse> IPractice.LogEventAsync(LogEventRequest request) {
            return base.Channel.LogEventAsync(request);
        }
        
        public System.Threading.Tasks.Task<LogEventResponse> LogEventAsync(string PracticeId, string ClientName, string ClientVersion, string Type, string SubType, string Text1, string Text2, System.Nullable<System.DateTime> TimeStamp1, System.Nullable<System.DateTime> TimeStamp2, System.Nullable<int> Integer1, System.Nullable<int> Integer2, byte[] Binary1, byte[] Binary2) {
            LogEventRequest inValue = new LogEventRequest();
            inValue.PracticeId = PracticeId;
            inValue.ClientName = ClientName;
            inValue.ClientVersion = ClientVersion;
            inValue.Type = Type;
            inValue.SubType = SubType;
            inValue.Text1 = Text1;
            inValue.Text2 = Text2;
            inValue.TimeStamp1 = TimeStamp1;
            inValue.TimeStamp2 = TimeStamp2;
            inValue.Integer1 = Integer1;
            inValue.Integer2 = Integer2;
            inValue.Binary1 = Binary1;
            inValue.Binary2 = Binary2;
            return ((IPractice)(this)).LogEventAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RequestPrepaymentResponse IPractice.RequestPrepayment(PrepaymentUpdate request) {
            return base.Channel.RequestPrepayment(request);
        }
        
        public void RequestPrepayment(string PracticeId, string RequestId, System.IO.Stream Data) {
            PrepaymentUpdate inValue = new PrepaymentUpdate();
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            inValue.Data = Data;
            ((IPractice)(this)).RequestPrepayment(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RequestPrepaymentResponse> IPractice.RequestPrepaymentAsync(PrepaymentUpdate request) {
            return base.Channel.RequestPrepaymentAsync(request);
        }
        
        public System.Threading.Tasks.Task<RequestPrepaymentResponse> RequestPrepaymentAsync(string PracticeId, string RequestId, System.IO.Stream Data) {
            PrepaymentUpdate inValue = new PrepaymentUpdate();
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            inValue.Data = Data;
            return ((IPractice)(this)).RequestPrepaymentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPrepaymentDataResponse IPractice.GetPrepaymentData(GetPrepaymentDataRequest request) {
            return base.Channel.GetPrepaymentData(request);
        }
        
        public System.IO.Stream GetPrepaymentData(string PracticeId, string RequestId) {
            GetPrepaymentDataRequest inValue = new GetPrepaymentDataRequest();
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            GetPrepaymentDataResponse retVal = ((IPractice)(this)).GetPrepaymentData(inValue);
            return retVal.GetPrepaymentDataResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPrepaymentDataResponse> IPractice.GetPrepaymentDataAsync(GetPrepaymentDataRequest request) {
            return base.Channel.GetPrepaymentDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPrepaymentDataResponse> GetPrepaymentDataAsync(string PracticeId, string RequestId) {
            GetPrepaymentDataRequest inValue = new GetPrepaymentDataRequest();
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            return ((IPractice)(this)).GetPrepaymentDataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRequestIdResponse IPractice.GetRequestId(GetRequestIdRequest request) {
            return base.Channel.GetRequestId(request);
        }
        
        public string GetRequestId(string practiceId, string forename, string surname, string address, System.DateTime dob, string reference, string requestType, string options, string clinicalUser) {
            GetRequestIdRequest inValue = new GetRequestIdRequest();
            inValue.practiceId = practiceId;
            inValue.forename = forename;
            inValue.surname = surname;
            inValue.address = address;
            inValue.dob = dob;
            inValue.reference = reference;
            inValue.requestType = requestType;
            inValue.options = options;
            inValue.clinicalUser = clinicalUser;
            GetRequestIdResponse retVal = ((IPractice)(this)).GetRequestId(inValue);
            return retVal.GetRequestIdResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRequestIdResponse> IPractice.GetRequestIdAsync(GetRequestIdRequest request) {
            return base.Channel.GetRequestIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetRequestIdResponse> GetRequestIdAsync(string practiceId, string forename, string surname, string address, System.DateTime dob, string reference, string requestType, string options, string clinicalUser) {
            GetRequestIdRequest inValue = new GetRequestIdRequest();
            inValue.practiceId = practiceId;
            inValue.forename = forename;
            inValue.surname = surname;
            inValue.address = address;
            inValue.dob = dob;
            inValue.reference = reference;
            inValue.requestType = requestType;
            inValue.options = options;
            inValue.clinicalUser = clinicalUser;
            return ((IPractice)(this)).GetRequestIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AssignRequestResponse IPractice.AssignRequest(AssignRequestRequest request) {
            return base.Channel.AssignRequest(request);
        }
        
        public void AssignRequest(string practiceId, string requestId, string person, int state) {
            AssignRequestRequest inValue = new AssignRequestRequest();
            inValue.practiceId = practiceId;
            inValue.requestId = requestId;
            inValue.person = person;
            inValue.state = state;
            ((IPractice)(this)).AssignRequest(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AssignRequestResponse> IPractice.AssignRequestAsync(AssignRequestRequest request) {
            return base.Channel.AssignRequestAsync(request);
        }
        
        public System.Threading.Tasks.Task<AssignRequestResponse> AssignRequestAsync(string practiceId, string requestId, string person, int state) {
            AssignRequestRequest inValue = new AssignRequestRequest();
            inValue.practiceId = practiceId;
            inValue.requestId = requestId;
            inValue.person = person;
            inValue.state = state;
            return ((IPractice)(this)).AssignRequestAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateRequestV3Response IPractice.UpdateRequestV3(UpdateRequestData request) {
            return base.Channel.UpdateRequestV3(request);
        }
        
        public void UpdateRequestV3(string Message, int NewState, string PracticeId, string RequestId, bool UpdateData, bool UpdateState, System.IO.Stream Data) {
            UpdateRequestData inValue = new UpdateRequestData();
            inValue.Message = Message;
            inValue.NewState = NewState;
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            inValue.UpdateData = UpdateData;
            inValue.UpdateState = UpdateState;
            inValue.Data = Data;
            ((IPractice)(this)).UpdateRequestV3(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdateRequestV3Response> IPractice.UpdateRequestV3Async(UpdateRequestData request) {
            return base.Channel.UpdateRequestV3Async(request);
        }
        
        public System.Threading.Tasks.Task<UpdateRequestV3Response> UpdateRequestV3Async(string Message, int NewState, string PracticeId, string RequestId, bool UpdateData, bool UpdateState, System.IO.Stream Data) {
            UpdateRequestData inValue = new UpdateRequestData();
            inValue.Message = Message;
            inValue.NewState = NewState;
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            inValue.UpdateData = UpdateData;
            inValue.UpdateState = UpdateState;
            inValue.Data = Data;
            return ((IPractice)(this)).UpdateRequestV3Async(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateRequestMessageResponse IPractice.UpdateRequestMessage(UpdateRequestMessageRequest request) {
            return base.Channel.UpdateRequestMessage(request);
        }
        
        public void UpdateRequestMessage(UpdateRequestMessageData data) {
            UpdateRequestMessageRequest inValue = new UpdateRequestMessageRequest();
            inValue.data = data;
            ((IPractice)(this)).UpdateRequestMessage(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdateRequestMessageResponse> IPractice.UpdateRequestMessageAsync(UpdateRequestMessageRequest request) {
            return base.Channel.UpdateRequestMessageAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdateRequestMessageResponse> UpdateRequestMessageAsync(UpdateRequestMessageData data) {
            UpdateRequestMessageRequest inValue = new UpdateRequestMessageRequest();
            inValue.data = data;
            return ((IPractice)(this)).UpdateRequestMessageAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ClearRequestResponse IPractice.ClearRequest(ClearRequestRequest request) {
            return base.Channel.ClearRequest(request);
        }
        
        public bool ClearRequest(string practiceId, string requestId) {
            ClearRequestRequest inValue = new ClearRequestRequest();
            inValue.practiceId = practiceId;
            inValue.requestId = requestId;
            ClearRequestResponse retVal = ((IPractice)(this)).ClearRequest(inValue);
            return retVal.ClearRequestResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ClearRequestResponse> IPractice.ClearRequestAsync(ClearRequestRequest request) {
            return base.Channel.ClearRequestAsync(request);
        }
        
        public System.Threading.Tasks.Task<ClearRequestResponse> ClearRequestAsync(string practiceId, string requestId) {
            ClearRequestRequest inValue = new ClearRequestRequest();
            inValue.practiceId = practiceId;
            inValue.requestId = requestId;
            return ((IPractice)(this)).ClearRequestAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetReportDataResponse IPractice.GetReportData(GetReportDataRequest request) {
            return base.Channel.GetReportData(request);
        }
        
        public System.IO.Stream GetReportData(string practiceId, string requestId) {
            GetReportDataRequest inValue = new GetReportDataRequest();
            inValue.practiceId = practiceId;
            inValue.requestId = requestId;
            GetReportDataResponse retVal = ((IPractice)(this)).GetReportData(inValue);
            return retVal.GetReportDataResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetReportDataResponse> IPractice.GetReportDataAsync(GetReportDataRequest request) {
            return base.Channel.GetReportDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetReportDataResponse> GetReportDataAsync(string practiceId, string requestId) {
            GetReportDataRequest inValue = new GetReportDataRequest();
            inValue.practiceId = practiceId;
            inValue.requestId = requestId;
            return ((IPractice)(this)).GetReportDataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRequestsResponse IPractice.GetRequests(GetRequestsRequest request) {
            return base.Channel.GetRequests(request);
        }
        
        public ManualReport[] GetRequests(string practiceId, bool active) {
            GetRequestsRequest inValue = new GetRequestsRequest();
            inValue.practiceId = practiceId;
            inValue.active = active;
            GetRequestsResponse retVal = ((IPractice)(this)).GetRequests(inValue);
            return retVal.GetRequestsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRequestsResponse> IPractice.GetRequestsAsync(GetRequestsRequest request) {
            return base.Channel.GetRequestsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetRequestsResponse> GetRequestsAsync(string practiceId, bool active) {
            GetRequestsRequest inValue = new GetRequestsRequest();
            inValue.practiceId = practiceId;
            inValue.active = active;
            return ((IPractice)(this)).GetRequestsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AddManualEventResponse IPractice.AddManualEvent(AddManualEventRequest request) {
            return base.Channel.AddManualEvent(request);
        }
        
        public void AddManualEvent(string practiceId, string reportId, int eventType, string userData) {
            AddManualEventRequest inValue = new AddManualEventRequest();
            inValue.practiceId = practiceId;
            inValue.reportId = reportId;
            inValue.eventType = eventType;
            inValue.userData = userData;
            ((IPractice)(this)).AddManualEvent(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddManualEventResponse> IPractice.AddManualEventAsync(AddManualEventRequest request) {
            return base.Channel.AddManualEventAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddManualEventResponse> AddManualEventAsync(string practiceId, string reportId, int eventType, string userData) {
            AddManualEventRequest inValue = new AddManualEventRequest();
            inValue.practiceId = practiceId;
            inValue.reportId = reportId;
            inValue.eventType = eventType;
            inValue.userData = userData;
            return ((IPractice)(this)).AddManualEventAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AddReportSentResponse IPractice.AddReportSent(AddReportSentRequest request) {
            return base.Channel.AddReportSent(request);
        }
        
        public bool AddReportSent(string practiceId, string reportId, string sendType, string reportType, string recipientType, string recipient, string user) {
            AddReportSentRequest inValue = new AddReportSentRequest();
            inValue.practiceId = practiceId;
            inValue.reportId = reportId;
            inValue.sendType = sendType;
            inValue.reportType = reportType;
            inValue.recipientType = recipientType;
            inValue.recipient = recipient;
            inValue.user = user;
            AddReportSentResponse retVal = ((IPractice)(this)).AddReportSent(inValue);
            return retVal.AddReportSentResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddReportSentResponse> IPractice.AddReportSentAsync(AddReportSentRequest request) {
            return base.Channel.AddReportSentAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddReportSentResponse> AddReportSentAsync(string practiceId, string reportId, string sendType, string reportType, string recipientType, string recipient, string user) {
            AddReportSentRequest inValue = new AddReportSentRequest();
            inValue.practiceId = practiceId;
            inValue.reportId = reportId;
            inValue.sendType = sendType;
            inValue.reportType = reportType;
            inValue.recipientType = recipientType;
            inValue.recipient = recipient;
            inValue.user = user;
            return ((IPractice)(this)).AddReportSentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateReportSentResponse IPractice.UpdateReportSent(UpdateReportSentRequest request) {
            return base.Channel.UpdateReportSent(request);
        }
        
        public bool UpdateReportSent(string practiceId, string requestId) {
            UpdateReportSentRequest inValue = new UpdateReportSentRequest();
            inValue.practiceId = practiceId;
            inValue.requestId = requestId;
            UpdateReportSentResponse retVal = ((IPractice)(this)).UpdateReportSent(inValue);
            return retVal.UpdateReportSentResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdateReportSentResponse> IPractice.UpdateReportSentAsync(UpdateReportSentRequest request) {
            return base.Channel.UpdateReportSentAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdateReportSentResponse> UpdateReportSentAsync(string practiceId, string requestId) {
            UpdateReportSentRequest inValue = new UpdateReportSentRequest();
            inValue.practiceId = practiceId;
            inValue.requestId = requestId;
            return ((IPractice)(this)).UpdateReportSentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetSentRequestsResponse IPractice.GetSentRequests(GetSentRequestsRequest request) {
            return base.Channel.GetSentRequests(request);
        }
        
        public SentReport[] GetSentRequests(string PracticeId, string ReportId, int Offset) {
            GetSentRequestsRequest inValue = new GetSentRequestsRequest();
            inValue.PracticeId = PracticeId;
            inValue.ReportId = ReportId;
            inValue.Offset = Offset;
            GetSentRequestsResponse retVal = ((IPractice)(this)).GetSentRequests(inValue);
            return retVal.GetSentRequestsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetSentRequestsResponse> IPractice.GetSentRequestsAsync(GetSentRequestsRequest request) {
            return base.Channel.GetSentRequestsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetSentRequestsResponse> GetSentRequestsAsync(string PracticeId, string ReportId, int Offset) {
            GetSentRequestsRequest inValue = new GetSentRequestsRequest();
            inValue.PracticeId = PracticeId;
            inValue.ReportId = ReportId;
            inValue.Offset = Offset;
            return ((IPractice)(this)).GetSentRequestsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRequestListV3Response IPractice.GetRequestListV3(GetRequestListV3Request request) {
            return base.Channel.GetRequestListV3(request);
        }
        
        public Request[] GetRequestListV3(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate, int MaxRequests, int Offset) {
            GetRequestListV3Request inValue = new GetRequestListV3Request();
            inValue.PracticeId = PracticeId;
            inValue.LowestState = LowestState;
            inValue.HighestState = HighestState;
            inValue.StartDate = StartDate;
            inValue.MaxRequests = MaxRequests;
            inValue.Offset = Offset;
            GetRequestListV3Response retVal = ((IPractice)(this)).GetRequestListV3(inValue);
            return retVal.GetRequestListV3Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRequestListV3Response> IPractice.GetRequestListV3Async(GetRequestListV3Request request) {
            return base.Channel.GetRequestListV3Async(request);
        }
        
        public System.Threading.Tasks.Task<GetRequestListV3Response> GetRequestListV3Async(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate, int MaxRequests, int Offset) {
            GetRequestListV3Request inValue = new GetRequestListV3Request();
            inValue.PracticeId = PracticeId;
            inValue.LowestState = LowestState;
            inValue.HighestState = HighestState;
            inValue.StartDate = StartDate;
            inValue.MaxRequests = MaxRequests;
            inValue.Offset = Offset;
            return ((IPractice)(this)).GetRequestListV3Async(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRequestListCountResponse IPractice.GetRequestListCount(GetRequestListCountRequest request) {
            return base.Channel.GetRequestListCount(request);
        }
        
        public int GetRequestListCount(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate) {
            GetRequestListCountRequest inValue = new GetRequestListCountRequest();
            inValue.PracticeId = PracticeId;
            inValue.LowestState = LowestState;
            inValue.HighestState = HighestState;
            inValue.StartDate = StartDate;
            GetRequestListCountResponse retVal = ((IPractice)(this)).GetRequestListCount(inValue);
            return retVal.GetRequestListCountResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRequestListCountResponse> IPractice.GetRequestListCountAsync(GetRequestListCountRequest request) {
            return base.Channel.GetRequestListCountAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetRequestListCountResponse> GetRequestListCountAsync(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate) {
            GetRequestListCountRequest inValue = new GetRequestListCountRequest();
            inValue.PracticeId = PracticeId;
            inValue.LowestState = LowestState;
            inValue.HighestState = HighestState;
            inValue.StartDate = StartDate;
            return ((IPractice)(this)).GetRequestListCountAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPracticeEmailsResponse IPractice.GetPracticeEmails(GetPracticeEmailsRequest request) {
            return base.Channel.GetPracticeEmails(request);
        }
        
        public PracticeEmail[] GetPracticeEmails(string PracticeId) {
            GetPracticeEmailsRequest inValue = new GetPracticeEmailsRequest();
            inValue.PracticeId = PracticeId;
            GetPracticeEmailsResponse retVal = ((IPractice)(this)).GetPracticeEmails(inValue);
            return retVal.GetPracticeEmailsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPracticeEmailsResponse> IPractice.GetPracticeEmailsAsync(GetPracticeEmailsRequest request) {
            return base.Channel.GetPracticeEmailsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPracticeEmailsResponse> GetPracticeEmailsAsync(string PracticeId) {
            GetPracticeEmailsRequest inValue = new GetPracticeEmailsRequest();
            inValue.PracticeId = PracticeId;
            return ((IPractice)(this)).GetPracticeEmailsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AddPracticeEmailResponse IPractice.AddPracticeEmail(AddPracticeEmailRequest request) {
            return base.Channel.AddPracticeEmail(request);
        }
        
        public bool AddPracticeEmail(string PracticeId, string Email) {
            AddPracticeEmailRequest inValue = new AddPracticeEmailRequest();
            inValue.PracticeId = PracticeId;
            inValue.Email = Email;
            AddPracticeEmailResponse retVal = ((IPractice)(this)).AddPracticeEmail(inValue);
            return retVal.AddPracticeEmailResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddPracticeEmailResponse> IPractice.AddPracticeEmailAsync(AddPracticeEmailRequest request) {
            return base.Channel.AddPracticeEmailAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddPracticeEmailResponse> AddPracticeEmailAsync(string PracticeId, string Email) {
            AddPracticeEmailRequest inValue = new AddPracticeEmailRequest();
            inValue.PracticeId = PracticeId;
            inValue.Email = Email;
            return ((IPractice)(this)).AddPracticeEmailAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdatePracticeEmailResponse IPractice.UpdatePracticeEmail(UpdatePracticeEmailRequest request) {
            return base.Channel.UpdatePracticeEmail(request);
        }
        
        public void UpdatePracticeEmail(string Practiceid, int EmailId, bool Enabled) {
            UpdatePracticeEmailRequest inValue = new UpdatePracticeEmailRequest();
            inValue.Practiceid = Practiceid;
            inValue.EmailId = EmailId;
            inValue.Enabled = Enabled;
            ((IPractice)(this)).UpdatePracticeEmail(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdatePracticeEmailResponse> IPractice.UpdatePracticeEmailAsync(UpdatePracticeEmailRequest request) {
            return base.Channel.UpdatePracticeEmailAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdatePracticeEmailResponse> UpdatePracticeEmailAsync(string Practiceid, int EmailId, bool Enabled) {
            UpdatePracticeEmailRequest inValue = new UpdatePracticeEmailRequest();
            inValue.Practiceid = Practiceid;
            inValue.EmailId = EmailId;
            inValue.Enabled = Enabled;
            return ((IPractice)(this)).UpdatePracticeEmailAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeletePracticeEmailResponse IPractice.DeletePracticeEmail(DeletePracticeEmailRequest request) {
            return base.Channel.DeletePracticeEmail(request);
        }
        
        public void DeletePracticeEmail(string PracticeId, int EmailId) {
            DeletePracticeEmailRequest inValue = new DeletePracticeEmailRequest();
            inValue.PracticeId = PracticeId;
            inValue.EmailId = EmailId;
            ((IPractice)(this)).DeletePracticeEmail(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeletePracticeEmailResponse> IPractice.DeletePracticeEmailAsync(DeletePracticeEmailRequest request) {
            return base.Channel.DeletePracticeEmailAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeletePracticeEmailResponse> DeletePracticeEmailAsync(string PracticeId, int EmailId) {
            DeletePracticeEmailRequest inValue = new DeletePracticeEmailRequest();
            inValue.PracticeId = PracticeId;
            inValue.EmailId = EmailId;
            return ((IPractice)(this)).DeletePracticeEmailAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPracticeSettingItemsResponse IPractice.GetPracticeSettingItems(GetPracticeSettingItemsRequest request) {
            return base.Channel.GetPracticeSettingItems(request);
        }
        
        public PracticeSettingItem[] GetPracticeSettingItems(string PracticeId) {
            GetPracticeSettingItemsRequest inValue = new GetPracticeSettingItemsRequest();
            inValue.PracticeId = PracticeId;
            GetPracticeSettingItemsResponse retVal = ((IPractice)(this)).GetPracticeSettingItems(inValue);
            return retVal.GetPracticeSettingItemsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPracticeSettingItemsResponse> IPractice.GetPracticeSettingItemsAsync(GetPracticeSettingItemsRequest request) {
            return base.Channel.GetPracticeSettingItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPracticeSettingItemsResponse> GetPracticeSettingItemsAsync(string PracticeId) {
            GetPracticeSettingItemsRequest inValue = new GetPracticeSettingItemsRequest();
            inValue.PracticeId = PracticeId;
            return ((IPractice)(this)).GetPracticeSettingItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPracticeTemplatesResponse IPractice.GetPracticeTemplates(GetPracticeTemplatesRequest request) {
            return base.Channel.GetPracticeTemplates(request);
        }
        
        public PracticeTemplate[] GetPracticeTemplates(string PracticeId) {
            GetPracticeTemplatesRequest inValue = new GetPracticeTemplatesRequest();
            inValue.PracticeId = PracticeId;
            GetPracticeTemplatesResponse retVal = ((IPractice)(this)).GetPracticeTemplates(inValue);
            return retVal.GetPracticeTemplatesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPracticeTemplatesResponse> IPractice.GetPracticeTemplatesAsync(GetPracticeTemplatesRequest request) {
            return base.Channel.GetPracticeTemplatesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPracticeTemplatesResponse> GetPracticeTemplatesAsync(string PracticeId) {
            GetPracticeTemplatesRequest inValue = new GetPracticeTemplatesRequest();
            inValue.PracticeId = PracticeId;
            return ((IPractice)(this)).GetPracticeTemplatesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPracticeTemplateResponse IPractice.GetPracticeTemplate(GetPracticeTemplateRequest request) {
            return base.Channel.GetPracticeTemplate(request);
        }
        
        public PracticeTemplate GetPracticeTemplate(string PracticeId, int Id) {
            GetPracticeTemplateRequest inValue = new GetPracticeTemplateRequest();
            inValue.PracticeId = PracticeId;
            inValue.Id = Id;
            GetPracticeTemplateResponse retVal = ((IPractice)(this)).GetPracticeTemplate(inValue);
            return retVal.GetPracticeTemplateResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPracticeTemplateResponse> IPractice.GetPracticeTemplateAsync(GetPracticeTemplateRequest request) {
            return base.Channel.GetPracticeTemplateAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPracticeTemplateResponse> GetPracticeTemplateAsync(string PracticeId, int Id) {
            GetPracticeTemplateRequest inValue = new GetPracticeTemplateRequest();
            inValue.PracticeId = PracticeId;
            inValue.Id = Id;
            return ((IPractice)(this)).GetPracticeTemplateAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeletePracticeTemplateResponse IPractice.DeletePracticeTemplate(DeletePracticeTemplateRequest request) {
            return base.Channel.DeletePracticeTemplate(request);
        }
        
        public bool DeletePracticeTemplate(string PracticeId, int Id) {
            DeletePracticeTemplateRequest inValue = new DeletePracticeTemplateRequest();
            inValue.PracticeId = PracticeId;
            inValue.Id = Id;
            DeletePracticeTemplateResponse retVal = ((IPractice)(this)).DeletePracticeTemplate(inValue);
            return retVal.DeletePracticeTemplateResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeletePracticeTemplateResponse> IPractice.DeletePracticeTemplateAsync(DeletePracticeTemplateRequest request) {
            return base.Channel.DeletePracticeTemplateAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeletePracticeTemplateResponse> DeletePracticeTemplateAsync(string PracticeId, int Id) {
            DeletePracticeTemplateRequest inValue = new DeletePracticeTemplateRequest();
            inValue.PracticeId = PracticeId;
            inValue.Id = Id;
            return ((IPractice)(this)).DeletePracticeTemplateAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AddPracticeTemplateResponse IPractice.AddPracticeTemplate(AddPracticeTemplateRequest request) {
            return base.Channel.AddPracticeTemplate(request);
        }
        
        public bool AddPracticeTemplate(string PracticeId, string Name, string TemplateData) {
            AddPracticeTemplateRequest inValue = new AddPracticeTemplateRequest();
            inValue.PracticeId = PracticeId;
            inValue.Name = Name;
            inValue.TemplateData = TemplateData;
            AddPracticeTemplateResponse retVal = ((IPractice)(this)).AddPracticeTemplate(inValue);
            return retVal.AddPracticeTemplateResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddPracticeTemplateResponse> IPractice.AddPracticeTemplateAsync(AddPracticeTemplateRequest request) {
            return base.Channel.AddPracticeTemplateAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddPracticeTemplateResponse> AddPracticeTemplateAsync(string PracticeId, string Name, string TemplateData) {
            AddPracticeTemplateRequest inValue = new AddPracticeTemplateRequest();
            inValue.PracticeId = PracticeId;
            inValue.Name = Name;
            inValue.TemplateData = TemplateData;
            return ((IPractice)(this)).AddPracticeTemplateAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdatePracticeTemplateResponse IPractice.UpdatePracticeTemplate(UpdatePracticeTemplateRequest request) {
            return base.Channel.UpdatePracticeTemplate(request);
        }
        
        public bool UpdatePracticeTemplate(string PracticeId, int Id, string Name, string TemplateData) {
            UpdatePracticeTemplateRequest inValue = new UpdatePracticeTemplateRequest();
            inValue.PracticeId = PracticeId;
            inValue.Id = Id;
            inValue.Name = Name;
            inValue.TemplateData = TemplateData;
            UpdatePracticeTemplateResponse retVal = ((IPractice)(this)).UpdatePracticeTemplate(inValue);
            return retVal.UpdatePracticeTemplateResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdatePracticeTemplateResponse> IPractice.UpdatePracticeTemplateAsync(UpdatePracticeTemplateRequest request) {
            return base.Channel.UpdatePracticeTemplateAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdatePracticeTemplateResponse> UpdatePracticeTemplateAsync(string PracticeId, int Id, string Name, string TemplateData) {
            UpdatePracticeTemplateRequest inValue = new UpdatePracticeTemplateRequest();
            inValue.PracticeId = PracticeId;
            inValue.Id = Id;
            inValue.Name = Name;
            inValue.TemplateData = TemplateData;
            return ((IPractice)(this)).UpdatePracticeTemplateAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdatePracticeTemplateNameResponse IPractice.UpdatePracticeTemplateName(UpdatePracticeTemplateNameRequest request) {
            return base.Channel.UpdatePracticeTemplateName(request);
        }
        
        public bool UpdatePracticeTemplateName(string PracticeId, int Id, string Name) {
            UpdatePracticeTemplateNameRequest inValue = new UpdatePracticeTemplateNameRequest();
            inValue.PracticeId = PracticeId;
            inValue.Id = Id;
            inValue.Name = Name;
            UpdatePracticeTemplateNameResponse retVal = ((IPractice)(this)).UpdatePracticeTemplateName(inValue);
            return retVal.UpdatePracticeTemplateNameResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdatePracticeTemplateNameResponse> IPractice.UpdatePracticeTemplateNameAsync(UpdatePracticeTemplateNameRequest request) {
            return base.Channel.UpdatePracticeTemplateNameAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdatePracticeTemplateNameResponse> UpdatePracticeTemplateNameAsync(string PracticeId, int Id, string Name) {
            UpdatePracticeTemplateNameRequest inValue = new UpdatePracticeTemplateNameRequest();
            inValue.PracticeId = PracticeId;
            inValue.Id = Id;
            inValue.Name = Name;
            return ((IPractice)(this)).UpdatePracticeTemplateNameAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        HomeWorkingEnabledResponse IPractice.HomeWorkingEnabled(HomeWorkingEnabledRequest request) {
            return base.Channel.HomeWorkingEnabled(request);
        }
        
        public bool HomeWorkingEnabled(string PracticeId) {
            HomeWorkingEnabledRequest inValue = new HomeWorkingEnabledRequest();
            inValue.PracticeId = PracticeId;
            HomeWorkingEnabledResponse retVal = ((IPractice)(this)).HomeWorkingEnabled(inValue);
            return retVal.HomeWorkingEnabledResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<HomeWorkingEnabledResponse> IPractice.HomeWorkingEnabledAsync(HomeWorkingEnabledRequest request) {
            return base.Channel.HomeWorkingEnabledAsync(request);
        }
        
        public System.Threading.Tasks.Task<HomeWorkingEnabledResponse> HomeWorkingEnabledAsync(string PracticeId) {
            HomeWorkingEnabledRequest inValue = new HomeWorkingEnabledRequest();
            inValue.PracticeId = PracticeId;
            return ((IPractice)(this)).HomeWorkingEnabledAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ClinicalGetAttachmentDataResponse IPractice.ClinicalGetAttachmentData(ClinicalGetAttachmentDataRequest request) {
            return base.Channel.ClinicalGetAttachmentData(request);
        }
        
        public string ClinicalGetAttachmentData(string PracticeId, string PatientId, string DocumentId) {
            ClinicalGetAttachmentDataRequest inValue = new ClinicalGetAttachmentDataRequest();
            inValue.PracticeId = PracticeId;
            inValue.PatientId = PatientId;
            inValue.DocumentId = DocumentId;
            ClinicalGetAttachmentDataResponse retVal = ((IPractice)(this)).ClinicalGetAttachmentData(inValue);
            return retVal.ClinicalGetAttachmentDataResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ClinicalGetAttachmentDataResponse> IPractice.ClinicalGetAttachmentDataAsync(ClinicalGetAttachmentDataRequest request) {
            return base.Channel.ClinicalGetAttachmentDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<ClinicalGetAttachmentDataResponse> ClinicalGetAttachmentDataAsync(string PracticeId, string PatientId, string DocumentId) {
            ClinicalGetAttachmentDataRequest inValue = new ClinicalGetAttachmentDataRequest();
            inValue.PracticeId = PracticeId;
            inValue.PatientId = PatientId;
            inValue.DocumentId = DocumentId;
            return ((IPractice)(this)).ClinicalGetAttachmentDataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ClinicalGetPatientXmlResponse IPractice.ClinicalGetPatientXml(ClinicalGetPatientXmlRequest request) {
            return base.Channel.ClinicalGetPatientXml(request);
        }
        
        public string ClinicalGetPatientXml(string PracticeId, string PatientId, bool DemographicsOnly) {
            ClinicalGetPatientXmlRequest inValue = new ClinicalGetPatientXmlRequest();
            inValue.PracticeId = PracticeId;
            inValue.PatientId = PatientId;
            inValue.DemographicsOnly = DemographicsOnly;
            ClinicalGetPatientXmlResponse retVal = ((IPractice)(this)).ClinicalGetPatientXml(inValue);
            return retVal.ClinicalGetPatientXmlResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ClinicalGetPatientXmlResponse> IPractice.ClinicalGetPatientXmlAsync(ClinicalGetPatientXmlRequest request) {
            return base.Channel.ClinicalGetPatientXmlAsync(request);
        }
        
        public System.Threading.Tasks.Task<ClinicalGetPatientXmlResponse> ClinicalGetPatientXmlAsync(string PracticeId, string PatientId, bool DemographicsOnly) {
            ClinicalGetPatientXmlRequest inValue = new ClinicalGetPatientXmlRequest();
            inValue.PracticeId = PracticeId;
            inValue.PatientId = PatientId;
            inValue.DemographicsOnly = DemographicsOnly;
            return ((IPractice)(this)).ClinicalGetPatientXmlAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ClinicalGetPatientListResponse IPractice.ClinicalGetPatientList(ClinicalGetPatientListRequest request) {
            return base.Channel.ClinicalGetPatientList(request);
        }
        
        public string ClinicalGetPatientList(string PracticeId, string SearchString, System.Nullable<System.DateTime> DateOfBirth) {
            ClinicalGetPatientListRequest inValue = new ClinicalGetPatientListRequest();
            inValue.PracticeId = PracticeId;
            inValue.SearchString = SearchString;
            inValue.DateOfBirth = DateOfBirth;
            ClinicalGetPatientListResponse retVal = ((IPractice)(this)).ClinicalGetPatientList(inValue);
            return retVal.ClinicalGetPatientListResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ClinicalGetPatientListResponse> IPractice.ClinicalGetPatientListAsync(ClinicalGetPatientListRequest request) {
            return base.Channel.ClinicalGetPatientListAsync(request);
        }
        
        public System.Threading.Tasks.Task<ClinicalGetPatientListResponse> ClinicalGetPatientListAsync(string PracticeId, string SearchString, System.Nullable<System.DateTime> DateOfBirth) {
            ClinicalGetPatientListRequest inValue = new ClinicalGetPatientListRequest();
            inValue.PracticeId = PracticeId;
            inValue.SearchString = SearchString;
            inValue.DateOfBirth = DateOfBirth;
            return ((IPractice)(this)).ClinicalGetPatientListAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ClinicalGetPatientListByDetailsResponse IPractice.ClinicalGetPatientListByDetails(ClinicalGetPatientListByDetailsRequest request) {
            return base.Channel.ClinicalGetPatientListByDetails(request);
        }
        
        public string ClinicalGetPatientListByDetails(string PracticeId, string Forename, string Surname, System.Nullable<System.DateTime> DateOfBirth) {
            ClinicalGetPatientListByDetailsRequest inValue = new ClinicalGetPatientListByDetailsRequest();
            inValue.PracticeId = PracticeId;
            inValue.Forename = Forename;
            inValue.Surname = Surname;
            inValue.DateOfBirth = DateOfBirth;
            ClinicalGetPatientListByDetailsResponse retVal = ((IPractice)(this)).ClinicalGetPatientListByDetails(inValue);
            return retVal.ClinicalGetPatientListByDetailsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ClinicalGetPatientListByDetailsResponse> IPractice.ClinicalGetPatientListByDetailsAsync(ClinicalGetPatientListByDetailsRequest request) {
            return base.Channel.ClinicalGetPatientListByDetailsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ClinicalGetPatientListByDetailsResponse> ClinicalGetPatientListByDetailsAsync(string PracticeId, string Forename, string Surname, System.Nullable<System.DateTime> DateOfBirth) {
            ClinicalGetPatientListByDetailsRequest inValue = new ClinicalGetPatientListByDetailsRequest();
            inValue.PracticeId = PracticeId;
            inValue.Forename = Forename;
            inValue.Surname = Surname;
            inValue.DateOfBirth = DateOfBirth;
            return ((IPractice)(this)).ClinicalGetPatientListByDetailsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPracticeDetailsResponse IPractice.GetPracticeDetails(GetPracticeDetailsRequest request) {
            return base.Channel.GetPracticeDetails(request);
        }
        
        public string GetPracticeDetails(string PracticeId) {
            GetPracticeDetailsRequest inValue = new GetPracticeDetailsRequest();
            inValue.PracticeId = PracticeId;
            GetPracticeDetailsResponse retVal = ((IPractice)(this)).GetPracticeDetails(inValue);
            return retVal.GetPracticeDetailsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPracticeDetailsResponse> IPractice.GetPracticeDetailsAsync(GetPracticeDetailsRequest request) {
            return base.Channel.GetPracticeDetailsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPracticeDetailsResponse> GetPracticeDetailsAsync(string PracticeId) {
            GetPracticeDetailsRequest inValue = new GetPracticeDetailsRequest();
            inValue.PracticeId = PracticeId;
            return ((IPractice)(this)).GetPracticeDetailsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetCurrentUserResponse IPractice.GetCurrentUser(GetCurrentUserRequest request) {
            return base.Channel.GetCurrentUser(request);
        }
        
        public string GetCurrentUser(string PracticeId) {
            GetCurrentUserRequest inValue = new GetCurrentUserRequest();
            inValue.PracticeId = PracticeId;
            GetCurrentUserResponse retVal = ((IPractice)(this)).GetCurrentUser(inValue);
            return retVal.GetCurrentUserResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetCurrentUserResponse> IPractice.GetCurrentUserAsync(GetCurrentUserRequest request) {
            return base.Channel.GetCurrentUserAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetCurrentUserResponse> GetCurrentUserAsync(string PracticeId) {
            GetCurrentUserRequest inValue = new GetCurrentUserRequest();
            inValue.PracticeId = PracticeId;
            return ((IPractice)(this)).GetCurrentUserAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUsersResponse IPractice.GetUsers(GetUsersRequest request) {
            return base.Channel.GetUsers(request);
        }
        
        public string GetUsers(string PracticeId) {
            GetUsersRequest inValue = new GetUsersRequest();
            inValue.PracticeId = PracticeId;
            GetUsersResponse retVal = ((IPractice)(this)).GetUsers(inValue);
            return retVal.GetUsersResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetUsersResponse> IPractice.GetUsersAsync(GetUsersRequest request) {
            return base.Channel.GetUsersAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetUsersResponse> GetUsersAsync(string PracticeId) {
            GetUsersRequest inValue = new GetUsersRequest();
            inValue.PracticeId = PracticeId;
            return ((IPractice)(this)).GetUsersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ClinicalWritebackResponse IPractice.ClinicalWriteback(ClinicalWritebackRequest request) {
            return base.Channel.ClinicalWriteback(request);
        }
        
        public bool ClinicalWriteback(string PracticeId, string PatientId, string code, string term, string freetext, string attachmentFreetext, byte[] data) {
            ClinicalWritebackRequest inValue = new ClinicalWritebackRequest();
            inValue.PracticeId = PracticeId;
            inValue.PatientId = PatientId;
            inValue.code = code;
            inValue.term = term;
            inValue.freetext = freetext;
            inValue.attachmentFreetext = attachmentFreetext;
            inValue.data = data;
            ClinicalWritebackResponse retVal = ((IPractice)(this)).ClinicalWriteback(inValue);
            return retVal.ClinicalWritebackResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ClinicalWritebackResponse> IPractice.ClinicalWritebackAsync(ClinicalWritebackRequest request) {
            return base.Channel.ClinicalWritebackAsync(request);
        }
        
        public System.Threading.Tasks.Task<ClinicalWritebackResponse> ClinicalWritebackAsync(string PracticeId, string PatientId, string code, string term, string freetext, string attachmentFreetext, byte[] data) {
            ClinicalWritebackRequest inValue = new ClinicalWritebackRequest();
            inValue.PracticeId = PracticeId;
            inValue.PatientId = PatientId;
            inValue.code = code;
            inValue.term = term;
            inValue.freetext = freetext;
            inValue.attachmentFreetext = attachmentFreetext;
            inValue.data = data;
            return ((IPractice)(this)).ClinicalWritebackAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RequestLoginResponse IPractice.RequestLogin(RequestLoginRequest request) {
            return base.Channel.RequestLogin(request);
        }
        
        public bool RequestLogin(string PracticeId) {
            RequestLoginRequest inValue = new RequestLoginRequest();
            inValue.PracticeId = PracticeId;
            RequestLoginResponse retVal = ((IPractice)(this)).RequestLogin(inValue);
            return retVal.RequestLoginResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RequestLoginResponse> IPractice.RequestLoginAsync(RequestLoginRequest request) {
            return base.Channel.RequestLoginAsync(request);
        }
        
        public System.Threading.Tasks.Task<RequestLoginResponse> RequestLoginAsync(string PracticeId) {
            RequestLoginRequest inValue = new RequestLoginRequest();
            inValue.PracticeId = PracticeId;
            return ((IPractice)(this)).RequestLoginAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        PracticeEmailConfiguredResponse IPractice.PracticeEmailConfigured(PracticeEmailConfiguredRequest request) {
            return base.Channel.PracticeEmailConfigured(request);
        }
        
        public string PracticeEmailConfigured(string PracticeId) {
            PracticeEmailConfiguredRequest inValue = new PracticeEmailConfiguredRequest();
            inValue.PracticeId = PracticeId;
            PracticeEmailConfiguredResponse retVal = ((IPractice)(this)).PracticeEmailConfigured(inValue);
            return retVal.PracticeEmailConfiguredResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<PracticeEmailConfiguredResponse> IPractice.PracticeEmailConfiguredAsync(PracticeEmailConfiguredRequest request) {
            return base.Channel.PracticeEmailConfiguredAsync(request);
        }
        
        public System.Threading.Tasks.Task<PracticeEmailConfiguredResponse> PracticeEmailConfiguredAsync(string PracticeId) {
            PracticeEmailConfiguredRequest inValue = new PracticeEmailConfiguredRequest();
            inValue.PracticeId = PracticeId;
            return ((IPractice)(this)).PracticeEmailConfiguredAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RegisterPracticeCustomerResponse IPractice.RegisterPracticeCustomer(RegisterPracticeCustomerRequest request) {
            return base.Channel.RegisterPracticeCustomer(request);
        }
        
        public string RegisterPracticeCustomer(string PracticeId, string Email) {
            RegisterPracticeCustomerRequest inValue = new RegisterPracticeCustomerRequest();
            inValue.PracticeId = PracticeId;
            inValue.Email = Email;
            RegisterPracticeCustomerResponse retVal = ((IPractice)(this)).RegisterPracticeCustomer(inValue);
            return retVal.RegisterPracticeCustomerResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RegisterPracticeCustomerResponse> IPractice.RegisterPracticeCustomerAsync(RegisterPracticeCustomerRequest request) {
            return base.Channel.RegisterPracticeCustomerAsync(request);
        }
        
        public System.Threading.Tasks.Task<RegisterPracticeCustomerResponse> RegisterPracticeCustomerAsync(string PracticeId, string Email) {
            RegisterPracticeCustomerRequest inValue = new RegisterPracticeCustomerRequest();
            inValue.PracticeId = PracticeId;
            inValue.Email = Email;
            return ((IPractice)(this)).RegisterPracticeCustomerAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SubscribePracticeResponse IPractice.SubscribePractice(SubscribePracticeRequest request) {
            return base.Channel.SubscribePractice(request);
        }
        
        public string SubscribePractice(string PracticeId, string PaymentMethodId, string CustomerId, string PriceId) {
            SubscribePracticeRequest inValue = new SubscribePracticeRequest();
            inValue.PracticeId = PracticeId;
            inValue.PaymentMethodId = PaymentMethodId;
            inValue.CustomerId = CustomerId;
            inValue.PriceId = PriceId;
            SubscribePracticeResponse retVal = ((IPractice)(this)).SubscribePractice(inValue);
            return retVal.SubscribePracticeResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SubscribePracticeResponse> IPractice.SubscribePracticeAsync(SubscribePracticeRequest request) {
            return base.Channel.SubscribePracticeAsync(request);
        }
        
        public System.Threading.Tasks.Task<SubscribePracticeResponse> SubscribePracticeAsync(string PracticeId, string PaymentMethodId, string CustomerId, string PriceId) {
            SubscribePracticeRequest inValue = new SubscribePracticeRequest();
            inValue.PracticeId = PracticeId;
            inValue.PaymentMethodId = PaymentMethodId;
            inValue.CustomerId = CustomerId;
            inValue.PriceId = PriceId;
            return ((IPractice)(this)).SubscribePracticeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdatePracticeSubscriptionResponse IPractice.UpdatePracticeSubscription(UpdatePracticeSubscriptionRequest request) {
            return base.Channel.UpdatePracticeSubscription(request);
        }
        
        public string UpdatePracticeSubscription(string PracticeId, string SubscriptionId, string PriceId) {
            UpdatePracticeSubscriptionRequest inValue = new UpdatePracticeSubscriptionRequest();
            inValue.PracticeId = PracticeId;
            inValue.SubscriptionId = SubscriptionId;
            inValue.PriceId = PriceId;
            UpdatePracticeSubscriptionResponse retVal = ((IPractice)(this)).UpdatePracticeSubscription(inValue);
            return retVal.UpdatePracticeSubscriptionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdatePracticeSubscriptionResponse> IPractice.UpdatePracticeSubscriptionAsync(UpdatePracticeSubscriptionRequest request) {
            return base.Channel.UpdatePracticeSubscriptionAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdatePracticeSubscriptionResponse> UpdatePracticeSubscriptionAsync(string PracticeId, string SubscriptionId, string PriceId) {
            UpdatePracticeSubscriptionRequest inValue = new UpdatePracticeSubscriptionRequest();
            inValue.PracticeId = PracticeId;
            inValue.SubscriptionId = SubscriptionId;
            inValue.PriceId = PriceId;
            return ((IPractice)(this)).UpdatePracticeSubscriptionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RetrySubscribePracticeResponse IPractice.RetrySubscribePractice(RetrySubscribePracticeRequest request) {
            return base.Channel.RetrySubscribePractice(request);
        }
        
        public string RetrySubscribePractice(string PracticeId, string PaymentMethodId, string CustomerId, string InvoiceId) {
            RetrySubscribePracticeRequest inValue = new RetrySubscribePracticeRequest();
            inValue.PracticeId = PracticeId;
            inValue.PaymentMethodId = PaymentMethodId;
            inValue.CustomerId = CustomerId;
            inValue.InvoiceId = InvoiceId;
            RetrySubscribePracticeResponse retVal = ((IPractice)(this)).RetrySubscribePractice(inValue);
            return retVal.RetrySubscribePracticeResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RetrySubscribePracticeResponse> IPractice.RetrySubscribePracticeAsync(RetrySubscribePracticeRequest request) {
            return base.Channel.RetrySubscribePracticeAsync(request);
        }
        
        public System.Threading.Tasks.Task<RetrySubscribePracticeResponse> RetrySubscribePracticeAsync(string PracticeId, string PaymentMethodId, string CustomerId, string InvoiceId) {
            RetrySubscribePracticeRequest inValue = new RetrySubscribePracticeRequest();
            inValue.PracticeId = PracticeId;
            inValue.PaymentMethodId = PaymentMethodId;
            inValue.CustomerId = CustomerId;
            inValue.InvoiceId = InvoiceId;
            return ((IPractice)(this)).RetrySubscribePracticeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RetrieveUpgradeDetailsResponse IPractice.RetrieveUpgradeDetails(RetrieveUpgradeDetailsRequest request) {
            return base.Channel.RetrieveUpgradeDetails(request);
        }
        
        public string RetrieveUpgradeDetails(string PracticeId, string CustomerId, string SubscriptionId, string PriceId) {
            RetrieveUpgradeDetailsRequest inValue = new RetrieveUpgradeDetailsRequest();
            inValue.PracticeId = PracticeId;
            inValue.CustomerId = CustomerId;
            inValue.SubscriptionId = SubscriptionId;
            inValue.PriceId = PriceId;
            RetrieveUpgradeDetailsResponse retVal = ((IPractice)(this)).RetrieveUpgradeDetails(inValue);
            return retVal.RetrieveUpgradeDetailsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RetrieveUpgradeDetailsResponse> IPractice.RetrieveUpgradeDetailsAsync(RetrieveUpgradeDetailsRequest request) {
            return base.Channel.RetrieveUpgradeDetailsAsync(request);
        }
        
        public System.Threading.Tasks.Task<RetrieveUpgradeDetailsResponse> RetrieveUpgradeDetailsAsync(string PracticeId, string CustomerId, string SubscriptionId, string PriceId) {
            RetrieveUpgradeDetailsRequest inValue = new RetrieveUpgradeDetailsRequest();
            inValue.PracticeId = PracticeId;
            inValue.CustomerId = CustomerId;
            inValue.SubscriptionId = SubscriptionId;
            inValue.PriceId = PriceId;
            return ((IPractice)(this)).RetrieveUpgradeDetailsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPricingResponse IPractice.GetPricing(GetPricingRequest request) {
            return base.Channel.GetPricing(request);
        }
        
        public string GetPricing(string PracticeId, string ProductId) {
            GetPricingRequest inValue = new GetPricingRequest();
            inValue.PracticeId = PracticeId;
            inValue.ProductId = ProductId;
            GetPricingResponse retVal = ((IPractice)(this)).GetPricing(inValue);
            return retVal.GetPricingResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPricingResponse> IPractice.GetPricingAsync(GetPricingRequest request) {
            return base.Channel.GetPricingAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPricingResponse> GetPricingAsync(string PracticeId, string ProductId) {
            GetPricingRequest inValue = new GetPricingRequest();
            inValue.PracticeId = PracticeId;
            inValue.ProductId = ProductId;
            return ((IPractice)(this)).GetPricingAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPracticeCurrentSubscriptionResponse IPractice.GetPracticeCurrentSubscription(GetPracticeCurrentSubscriptionRequest request) {
            return base.Channel.GetPracticeCurrentSubscription(request);
        }
        
        public string GetPracticeCurrentSubscription(string PracticeId, string CustomerId) {
            GetPracticeCurrentSubscriptionRequest inValue = new GetPracticeCurrentSubscriptionRequest();
            inValue.PracticeId = PracticeId;
            inValue.CustomerId = CustomerId;
            GetPracticeCurrentSubscriptionResponse retVal = ((IPractice)(this)).GetPracticeCurrentSubscription(inValue);
            return retVal.GetPracticeCurrentSubscriptionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPracticeCurrentSubscriptionResponse> IPractice.GetPracticeCurrentSubscriptionAsync(GetPracticeCurrentSubscriptionRequest request) {
            return base.Channel.GetPracticeCurrentSubscriptionAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPracticeCurrentSubscriptionResponse> GetPracticeCurrentSubscriptionAsync(string PracticeId, string CustomerId) {
            GetPracticeCurrentSubscriptionRequest inValue = new GetPracticeCurrentSubscriptionRequest();
            inValue.PracticeId = PracticeId;
            inValue.CustomerId = CustomerId;
            return ((IPractice)(this)).GetPracticeCurrentSubscriptionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProductsResponse IPractice.GetProducts(GetProductsRequest request) {
            return base.Channel.GetProducts(request);
        }
        
        public string GetProducts(string PracticeId) {
            GetProductsRequest inValue = new GetProductsRequest();
            inValue.PracticeId = PracticeId;
            GetProductsResponse retVal = ((IPractice)(this)).GetProducts(inValue);
            return retVal.GetProductsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetProductsResponse> IPractice.GetProductsAsync(GetProductsRequest request) {
            return base.Channel.GetProductsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetProductsResponse> GetProductsAsync(string PracticeId) {
            GetProductsRequest inValue = new GetProductsRequest();
            inValue.PracticeId = PracticeId;
            return ((IPractice)(this)).GetProductsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPriceIdForProductResponse IPractice.GetPriceIdForProduct(GetPriceIdForProductRequest request) {
            return base.Channel.GetPriceIdForProduct(request);
        }
        
        public string GetPriceIdForProduct(string PracticeId, string ProductId) {
            GetPriceIdForProductRequest inValue = new GetPriceIdForProductRequest();
            inValue.PracticeId = PracticeId;
            inValue.ProductId = ProductId;
            GetPriceIdForProductResponse retVal = ((IPractice)(this)).GetPriceIdForProduct(inValue);
            return retVal.GetPriceIdForProductResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPriceIdForProductResponse> IPractice.GetPriceIdForProductAsync(GetPriceIdForProductRequest request) {
            return base.Channel.GetPriceIdForProductAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPriceIdForProductResponse> GetPriceIdForProductAsync(string PracticeId, string ProductId) {
            GetPriceIdForProductRequest inValue = new GetPriceIdForProductRequest();
            inValue.PracticeId = PracticeId;
            inValue.ProductId = ProductId;
            return ((IPractice)(this)).GetPriceIdForProductAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetReportDownloadDatesResponse IPractice.GetReportDownloadDates(GetReportDownloadDatesRequest request) {
            return base.Channel.GetReportDownloadDates(request);
        }
        
        public System.DateTime[] GetReportDownloadDates(string PracticeId, string ReportId) {
            GetReportDownloadDatesRequest inValue = new GetReportDownloadDatesRequest();
            inValue.PracticeId = PracticeId;
            inValue.ReportId = ReportId;
            GetReportDownloadDatesResponse retVal = ((IPractice)(this)).GetReportDownloadDates(inValue);
            return retVal.GetReportDownloadDatesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetReportDownloadDatesResponse> IPractice.GetReportDownloadDatesAsync(GetReportDownloadDatesRequest request) {
            return base.Channel.GetReportDownloadDatesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetReportDownloadDatesResponse> GetReportDownloadDatesAsync(string PracticeId, string ReportId) {
            GetReportDownloadDatesRequest inValue = new GetReportDownloadDatesRequest();
            inValue.PracticeId = PracticeId;
            inValue.ReportId = ReportId;
            return ((IPractice)(this)).GetReportDownloadDatesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SendSupportEmailResponse IPractice.SendSupportEmail(SendSupportEmailRequest request) {
            return base.Channel.SendSupportEmail(request);
        }
        
        public bool SendSupportEmail(string PracticeId, string Problem, string Details, string Username, string Email, string ContactNo) {
            SendSupportEmailRequest inValue = new SendSupportEmailRequest();
            inValue.PracticeId = PracticeId;
            inValue.Problem = Problem;
            inValue.Details = Details;
            inValue.Username = Username;
            inValue.Email = Email;
            inValue.ContactNo = ContactNo;
            SendSupportEmailResponse retVal = ((IPractice)(this)).SendSupportEmail(inValue);
            return retVal.SendSupportEmailResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendSupportEmailResponse> IPractice.SendSupportEmailAsync(SendSupportEmailRequest request) {
            return base.Channel.SendSupportEmailAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendSupportEmailResponse> SendSupportEmailAsync(string PracticeId, string Problem, string Details, string Username, string Email, string ContactNo) {
            SendSupportEmailRequest inValue = new SendSupportEmailRequest();
            inValue.PracticeId = PracticeId;
            inValue.Problem = Problem;
            inValue.Details = Details;
            inValue.Username = Username;
            inValue.Email = Email;
            inValue.ContactNo = ContactNo;
            return ((IPractice)(this)).SendSupportEmailAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDefinitionCountsResponse IPractice.GetDefinitionCounts(GetDefinitionCountsRequest request) {
            return base.Channel.GetDefinitionCounts(request);
        }
        
        public DefinitionCount[] GetDefinitionCounts(string PracticeId) {
            GetDefinitionCountsRequest inValue = new GetDefinitionCountsRequest();
            inValue.PracticeId = PracticeId;
            GetDefinitionCountsResponse retVal = ((IPractice)(this)).GetDefinitionCounts(inValue);
            return retVal.GetDefinitionCountsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetDefinitionCountsResponse> IPractice.GetDefinitionCountsAsync(GetDefinitionCountsRequest request) {
            return base.Channel.GetDefinitionCountsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetDefinitionCountsResponse> GetDefinitionCountsAsync(string PracticeId) {
            GetDefinitionCountsRequest inValue = new GetDefinitionCountsRequest();
            inValue.PracticeId = PracticeId;
            return ((IPractice)(this)).GetDefinitionCountsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateRequestOptionsResponse IPractice.UpdateRequestOptions(UpdateRequestOptionsRequest request) {
            return base.Channel.UpdateRequestOptions(request);
        }
        
        public void UpdateRequestOptions(string PracticeId, string RequestId, string OptionsData) {
            UpdateRequestOptionsRequest inValue = new UpdateRequestOptionsRequest();
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            inValue.OptionsData = OptionsData;
            ((IPractice)(this)).UpdateRequestOptions(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdateRequestOptionsResponse> IPractice.UpdateRequestOptionsAsync(UpdateRequestOptionsRequest request) {
            return base.Channel.UpdateRequestOptionsAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdateRequestOptionsResponse> UpdateRequestOptionsAsync(string PracticeId, string RequestId, string OptionsData) {
            UpdateRequestOptionsRequest inValue = new UpdateRequestOptionsRequest();
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            inValue.OptionsData = OptionsData;
            return ((IPractice)(this)).UpdateRequestOptionsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ResendReportEmailResponse IPractice.ResendReportEmail(ResendReportEmailRequest request) {
            return base.Channel.ResendReportEmail(request);
        }
        
        public bool ResendReportEmail(string practiceId, string uploadToken) {
            ResendReportEmailRequest inValue = new ResendReportEmailRequest();
            inValue.practiceId = practiceId;
            inValue.uploadToken = uploadToken;
            ResendReportEmailResponse retVal = ((IPractice)(this)).ResendReportEmail(inValue);
            return retVal.ResendReportEmailResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ResendReportEmailResponse> IPractice.ResendReportEmailAsync(ResendReportEmailRequest request) {
            return base.Channel.ResendReportEmailAsync(request);
        }
        
        public System.Threading.Tasks.Task<ResendReportEmailResponse> ResendReportEmailAsync(string practiceId, string uploadToken) {
            ResendReportEmailRequest inValue = new ResendReportEmailRequest();
            inValue.practiceId = practiceId;
            inValue.uploadToken = uploadToken;
            return ((IPractice)(this)).ResendReportEmailAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUploadsResponse IPractice.GetUploads(GetUploadsRequest request) {
            return base.Channel.GetUploads(request);
        }
        
        public UploadsResponse GetUploads(PracticeRequest param) {
            GetUploadsRequest inValue = new GetUploadsRequest();
            inValue.param = param;
            GetUploadsResponse retVal = ((IPractice)(this)).GetUploads(inValue);
            return retVal.GetUploadsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetUploadsResponse> IPractice.GetUploadsAsync(GetUploadsRequest request) {
            return base.Channel.GetUploadsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetUploadsResponse> GetUploadsAsync(PracticeRequest param) {
            GetUploadsRequest inValue = new GetUploadsRequest();
            inValue.param = param;
            return ((IPractice)(this)).GetUploadsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RetractUploadResponse IPractice.RetractUpload(RetractUploadRequest request) {
            return base.Channel.RetractUpload(request);
        }
        
        public RetractionResponse RetractUpload(RetractionRequest param) {
            RetractUploadRequest inValue = new RetractUploadRequest();
            inValue.param = param;
            RetractUploadResponse retVal = ((IPractice)(this)).RetractUpload(inValue);
            return retVal.RetractUploadResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RetractUploadResponse> IPractice.RetractUploadAsync(RetractUploadRequest request) {
            return base.Channel.RetractUploadAsync(request);
        }
        
        public System.Threading.Tasks.Task<RetractUploadResponse> RetractUploadAsync(RetractionRequest param) {
            RetractUploadRequest inValue = new RetractUploadRequest();
            inValue.param = param;
            return ((IPractice)(this)).RetractUploadAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUploadTokenResponse IPractice.GetUploadToken(GetUploadTokenRequest request) {
            return base.Channel.GetUploadToken(request);
        }
        
        public UploadTokenResponse GetUploadToken(UploadTokenRequest param) {
            GetUploadTokenRequest inValue = new GetUploadTokenRequest();
            inValue.param = param;
            GetUploadTokenResponse retVal = ((IPractice)(this)).GetUploadToken(inValue);
            return retVal.GetUploadTokenResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetUploadTokenResponse> IPractice.GetUploadTokenAsync(GetUploadTokenRequest request) {
            return base.Channel.GetUploadTokenAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetUploadTokenResponse> GetUploadTokenAsync(UploadTokenRequest param) {
            GetUploadTokenRequest inValue = new GetUploadTokenRequest();
            inValue.param = param;
            return ((IPractice)(this)).GetUploadTokenAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UploadDataResponse IPractice.UploadData(UploadDataRequest request) {
            return base.Channel.UploadData(request);
        }
        
        public ErrorCode UploadData(string PracticeId, string Token, string UserData, System.IO.Stream Data, out string ErrorMessage, out ErrorState ErrorState) {
            UploadDataRequest inValue = new UploadDataRequest();
            inValue.PracticeId = PracticeId;
            inValue.Token = Token;
            inValue.UserData = UserData;
            inValue.Data = Data;
            UploadDataResponse retVal = ((IPractice)(this)).UploadData(inValue);
            ErrorMessage = retVal.ErrorMessage;
            ErrorState = retVal.ErrorState;
            return retVal.ErrorCode;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UploadDataResponse> IPractice.UploadDataAsync(UploadDataRequest request) {
            return base.Channel.UploadDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<UploadDataResponse> UploadDataAsync(string PracticeId, string Token, string UserData, System.IO.Stream Data) {
            UploadDataRequest inValue = new UploadDataRequest();
            inValue.PracticeId = PracticeId;
            inValue.Token = Token;
            inValue.UserData = UserData;
            inValue.Data = Data;
            return ((IPractice)(this)).UploadDataAsync(inValue);
        }
    }
}

#pragma warning restore 1591
