namespace App.PracticeV3 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PracticeV3.IPracticeV3")]
    public interface IPracticeV3 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/GetRequestId", ReplyAction="http://tempuri.org/IPracticeV3/GetRequestIdResponse")]
        System.Guid GetRequestId(string practiceId, string forename, string surname, string address, System.DateTime dob, string reference, string requestType, string options, string clinicalUser);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/AssignRequest", ReplyAction="http://tempuri.org/IPracticeV3/AssignRequestResponse")]
        void AssignRequest(string practiceId, System.Guid requestId, string person, int state);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/UpdateRequest", ReplyAction="http://tempuri.org/IPracticeV3/UpdateRequestResponse")]
        App.PracticeV3.UpdateRequestResponse UpdateRequest(App.PracticeV3.UpdateRequestData request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/UpdateRequestMessage", ReplyAction="http://tempuri.org/IPracticeV3/UpdateRequestMessageResponse")]
        void UpdateRequestMessage(App.PracticeV3.UpdateRequestMessageData data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/UpdateRequestOptions", ReplyAction="http://tempuri.org/IPracticeV3/UpdateRequestOptionsResponse")]
        void UpdateRequestOptions(string practiceId, System.Guid requestId, string optionsData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/ClearRequest", ReplyAction="http://tempuri.org/IPracticeV3/ClearRequestResponse")]
        bool ClearRequest(string practiceId, System.Guid requestId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/GetReportData", ReplyAction="http://tempuri.org/IPracticeV3/GetReportDataResponse")]
        System.IO.Stream GetReportData(string practiceId, System.Guid requestId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/GetRequests", ReplyAction="http://tempuri.org/IPracticeV3/GetRequestsResponse")]
        App.PracticeV3.ManualReport[] GetRequests(string practiceId, bool active);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/AddManualEvent", ReplyAction="http://tempuri.org/IPracticeV3/AddManualEventResponse")]
        void AddManualEvent(string practiceId, System.Guid reportId, int eventType, string userData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/AddReportSent", ReplyAction="http://tempuri.org/IPracticeV3/AddReportSentResponse")]
        bool AddReportSent(string practiceId, string reportId, string sendType, string reportType, string recipientType, string recipient, string user);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/UpdateReportSent", ReplyAction="http://tempuri.org/IPracticeV3/UpdateReportSentResponse")]
        bool UpdateReportSent(string practiceId, System.Guid requestId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/ResendReportEmail", ReplyAction="http://tempuri.org/IPracticeV3/ResendReportEmailResponse")]
        bool ResendReportEmail(string practiceId, System.Guid uploadToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/GetSentRequests", ReplyAction="http://tempuri.org/IPracticeV3/GetSentRequestsResponse")]
        App.PracticeV3.SentReport[] GetSentRequests(string PracticeId, string ReportId, int Offset);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/GetRequestList", ReplyAction="http://tempuri.org/IPracticeV3/GetRequestListResponse")]
        App.PracticeV3.Request[] GetRequestList(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate, int MaxRequests, int Offset);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/GetRequestListCount", ReplyAction="http://tempuri.org/IPracticeV3/GetRequestListCountResponse")]
        int GetRequestListCount(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/GetPracticeEmails", ReplyAction="http://tempuri.org/IPracticeV3/GetPracticeEmailsResponse")]
        App.PracticeV3.PracticeEmail[] GetPracticeEmails(string PracticeId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/GetDefinitionCounts", ReplyAction="http://tempuri.org/IPracticeV3/GetDefinitionCountsResponse")]
        App.PracticeV3.DefinitionCount[] GetDefinitionCounts(string PracticeId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/AddPracticeEmail", ReplyAction="http://tempuri.org/IPracticeV3/AddPracticeEmailResponse")]
        bool AddPracticeEmail(string PracticeId, string Email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/UpdatePracticeEmail", ReplyAction="http://tempuri.org/IPracticeV3/UpdatePracticeEmailResponse")]
        void UpdatePracticeEmail(string Practiceid, int EmailId, bool Enabled);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/DeletePracticeEmail", ReplyAction="http://tempuri.org/IPracticeV3/DeletePracticeEmailResponse")]
        void DeletePracticeEmail(string PracticeId, int EmailId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/GetPracticeSettingItems", ReplyAction="http://tempuri.org/IPracticeV3/GetPracticeSettingItemsResponse")]
        App.PracticeV3.PracticeSettingItem[] GetPracticeSettingItems(string PracticeId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/GetPracticeTemplates", ReplyAction="http://tempuri.org/IPracticeV3/GetPracticeTemplatesResponse")]
        App.PracticeV3.PracticeTemplate[] GetPracticeTemplates(string PracticeId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/GetPracticeTemplate", ReplyAction="http://tempuri.org/IPracticeV3/GetPracticeTemplateResponse")]
        App.PracticeV3.PracticeTemplate GetPracticeTemplate(string PracticeId, int Id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/DeletePracticeTemplate", ReplyAction="http://tempuri.org/IPracticeV3/DeletePracticeTemplateResponse")]
        bool DeletePracticeTemplate(string PracticeId, int Id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/AddPracticeTemplate", ReplyAction="http://tempuri.org/IPracticeV3/AddPracticeTemplateResponse")]
        bool AddPracticeTemplate(string PracticeId, string Name, string TemplateData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/UpdatePracticeTemplate", ReplyAction="http://tempuri.org/IPracticeV3/UpdatePracticeTemplateResponse")]
        bool UpdatePracticeTemplate(string PracticeId, int Id, string Name, string TemplateData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/UpdatePracticeTemplateName", ReplyAction="http://tempuri.org/IPracticeV3/UpdatePracticeTemplateNameResponse")]
        bool UpdatePracticeTemplateName(string PracticeId, int Id, string Name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/HomeWorkingEnabled", ReplyAction="http://tempuri.org/IPracticeV3/HomeWorkingEnabledResponse")]
        bool HomeWorkingEnabled(string PracticeId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/RequestSSOLogin", ReplyAction="http://tempuri.org/IPracticeV3/RequestSSOLoginResponse")]
        System.Guid RequestSSOLogin();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/GetSSOLoginToken", ReplyAction="http://tempuri.org/IPracticeV3/GetSSOLoginTokenResponse")]
        App.PracticeV3.SSOLoginDetails GetSSOLoginToken(System.Guid loginToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/PracticeEmailConfigured", ReplyAction="http://tempuri.org/IPracticeV3/PracticeEmailConfiguredResponse")]
        string PracticeEmailConfigured(string PracticeId);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IPracticeV3/RegisterPracticeCustomer", ReplyAction = "http://tempuri.org/IPracticeV3/RegisterPracticeCustomerResponse")]
        string RegisterPracticeCustomer(string PracticeId, string Email);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IPracticeV3/SubscribePractice", ReplyAction = "http://tempuri.org/IPracticeV3/SubscribePracticeResponse")]
        string SubscribePractice(string PracticeId, string PaymentMethodId, string CustomerId, string PriceId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/UpdatePracticeSubscription", ReplyAction="http://tempuri.org/IPracticeV3/UpdatePracticeSubscriptionResponse")]
        string UpdatePracticeSubscription(string PracticeId, string SubscriptionId, string PriceId);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IPracticeV3/RetrySubscribePractice", ReplyAction = "http://tempuri.org/IPracticeV3/RetrySubscribePracticeResponse")]
        string RetrySubscribePractice(string PracticeId, string PaymentMethodId, string CustomerId, string InvoiceId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/RetrieveUpgradeDetails", ReplyAction="http://tempuri.org/IPracticeV3/RetrieveUpgradeDetailsResponse")]
        string RetrieveUpgradeDetails(string PracticeId, string CustomerId, string SubscriptionId, string PriceId);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IPracticeV3/GetPricing", ReplyAction = "http://tempuri.org/IPracticeV3/GetPricingResponse")]
        string GetPricing(string PracticeId, string ProductId);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IPracticeV3/GetPracticeCurrentSubscription", ReplyAction = "http://tempuri.org/IPracticeV3/GetPracticeCurrentSubscriptionResponse")]
        string GetPracticeCurrentSubscription(string PracticeId, string CustomerId);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IPracticeV3/GetProducts", ReplyAction = "http://tempuri.org/IPracticeV3/GetProductsResponse")]
        string GetProducts(string PracticeId);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IPracticeV3/GetPriceIdForProduct", ReplyAction = "http://tempuri.org/IPracticeV3/GetPriceIdForProductResponse")]
        string GetPriceIdForProduct(string PracticeId, string ProductId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/GetReportDownloadDates", ReplyAction="http://tempuri.org/IPracticeV3/GetReportDownloadDatesResponse")]
        System.DateTime[] GetReportDownloadDates(string PracticeId, string ReportId);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IPracticeV3/SendSupportEmail", ReplyAction = "http://tempuri.org/IPracticeV3/SendSupportEmailResponse")]
        bool SendSupportEmail(string PracticeId, string Problem, string Details, string Username, string Email, string contactNo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV3/ResendReportEmailNew", ReplyAction="http://tempuri.org/IPracticeV3/ResendReportEmailNewResponse")]
        bool ResendReportEmailNew(string PracticeId, string ExistingUploadTokenStr, string newEmail, string newPhone);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrepaymentState", Namespace="http://schemas.datacontract.org/2004/07/PracticeService.Models")]
    public enum PrepaymentState {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Awaiting = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Agreed = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Delivered = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Complete = 4,
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class PracticeV3Client : System.ServiceModel.ClientBase<IPracticeV3>, IPracticeV3 {
        
        public PracticeV3Client() {
        }
        
        public PracticeV3Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Guid GetRequestId(string practiceId, string forename, string surname, string address, System.DateTime dob, string reference, string requestType, string options, string clinicalUser) {
            return base.Channel.GetRequestId(practiceId, forename, surname, address, dob, reference, requestType, options, clinicalUser);
        }
        
        public void AssignRequest(string practiceId, System.Guid requestId, string person, int state) {
            base.Channel.AssignRequest(practiceId, requestId, person, state);
        }
        
        public App.PracticeV3.UpdateRequestResponse UpdateRequest(App.PracticeV3.UpdateRequestData request) {
            return base.Channel.UpdateRequest(request);
        }
        
        public void UpdateRequestMessage(App.PracticeV3.UpdateRequestMessageData data) {
            base.Channel.UpdateRequestMessage(data);
        }
        
        public void UpdateRequestOptions(string practiceId, System.Guid requestId, string optionsData) {
            base.Channel.UpdateRequestOptions(practiceId, requestId, optionsData);
        }
        
        public bool ClearRequest(string practiceId, System.Guid requestId) {
            return base.Channel.ClearRequest(practiceId, requestId);
        }
        
        public System.IO.Stream GetReportData(string practiceId, System.Guid requestId) {
            return base.Channel.GetReportData(practiceId, requestId);
        }
        
        public App.PracticeV3.ManualReport[] GetRequests(string practiceId, bool active) {
            return base.Channel.GetRequests(practiceId, active);
        }
        
        public void AddManualEvent(string practiceId, System.Guid reportId, int eventType, string userData) {
            base.Channel.AddManualEvent(practiceId, reportId, eventType, userData);
        }
        
        public bool AddReportSent(string practiceId, string reportId, string sendType, string reportType, string recipientType, string recipient, string user) {
            return base.Channel.AddReportSent(practiceId, reportId, sendType, reportType, recipientType, recipient, user);
        }
        
        public bool UpdateReportSent(string practiceId, System.Guid requestId) {
            return base.Channel.UpdateReportSent(practiceId, requestId);
        }
        
        public bool ResendReportEmail(string practiceId, System.Guid uploadToken) {
            return base.Channel.ResendReportEmail(practiceId, uploadToken);
        }
        
        public App.PracticeV3.SentReport[] GetSentRequests(string PracticeId, string ReportId, int Offset) {
            return base.Channel.GetSentRequests(PracticeId, ReportId, Offset);
        }
        
        public App.PracticeV3.Request[] GetRequestList(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate, int MaxRequests, int Offset) {
            return base.Channel.GetRequestList(PracticeId, LowestState, HighestState, StartDate, MaxRequests, Offset);
        }
        
        public int GetRequestListCount(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate) {
            return base.Channel.GetRequestListCount(PracticeId, LowestState, HighestState, StartDate);
        }
        
        public App.PracticeV3.PracticeEmail[] GetPracticeEmails(string PracticeId) {
            return base.Channel.GetPracticeEmails(PracticeId);
        }
        
        public App.PracticeV3.DefinitionCount[] GetDefinitionCounts(string PracticeId) {
            return base.Channel.GetDefinitionCounts(PracticeId);
        }
        
        public bool AddPracticeEmail(string PracticeId, string Email) {
            return base.Channel.AddPracticeEmail(PracticeId, Email);
        }
        
        public void UpdatePracticeEmail(string Practiceid, int EmailId, bool Enabled) {
            base.Channel.UpdatePracticeEmail(Practiceid, EmailId, Enabled);
        }
        
        public void DeletePracticeEmail(string PracticeId, int EmailId) {
            base.Channel.DeletePracticeEmail(PracticeId, EmailId);
        }
        
        public App.PracticeV3.PracticeSettingItem[] GetPracticeSettingItems(string PracticeId) {
            return base.Channel.GetPracticeSettingItems(PracticeId);
        }
        
        public App.PracticeV3.PracticeTemplate[] GetPracticeTemplates(string PracticeId) {
            return base.Channel.GetPracticeTemplates(PracticeId);
        }
        
        public App.PracticeV3.PracticeTemplate GetPracticeTemplate(string PracticeId, int Id) {
            return base.Channel.GetPracticeTemplate(PracticeId, Id);
        }
        
        public bool DeletePracticeTemplate(string PracticeId, int Id) {
            return base.Channel.DeletePracticeTemplate(PracticeId, Id);
        }
        
        public bool AddPracticeTemplate(string PracticeId, string Name, string TemplateData) {
            return base.Channel.AddPracticeTemplate(PracticeId, Name, TemplateData);
        }
        
        public bool UpdatePracticeTemplate(string PracticeId, int Id, string Name, string TemplateData) {
            return base.Channel.UpdatePracticeTemplate(PracticeId, Id, Name, TemplateData);
        }
        
        public bool UpdatePracticeTemplateName(string PracticeId, int Id, string Name) {
            return base.Channel.UpdatePracticeTemplateName(PracticeId, Id, Name);
        }
        
        public bool HomeWorkingEnabled(string PracticeId) {
            return base.Channel.HomeWorkingEnabled(PracticeId);
        }
        
        public System.Guid RequestSSOLogin() {
            return base.Channel.RequestSSOLogin();
        }
        
        public App.PracticeV3.SSOLoginDetails GetSSOLoginToken(System.Guid loginToken) {
            return base.Channel.GetSSOLoginToken(loginToken);
        }
        
        public string PracticeEmailConfigured(string PracticeId) {
            return base.Channel.PracticeEmailConfigured(PracticeId);
        }
        
        public string RegisterPracticeCustomer(string PracticeId, string Email) {
            return base.Channel.RegisterPracticeCustomer(PracticeId, Email);
        }
        
        public string SubscribePractice(string PracticeId, string PaymentMethodId, string CustomerId, string PriceId) {
            return base.Channel.SubscribePractice(PracticeId, PaymentMethodId, CustomerId, PriceId);
        }
        
        public string UpdatePracticeSubscription(string PracticeId, string SubscriptionId, string PriceId) {
            return base.Channel.UpdatePracticeSubscription(PracticeId, SubscriptionId, PriceId);
        }
        
        public string RetrySubscribePractice(string PracticeId, string PaymentMethodId, string CustomerId, string InvoiceId) {
            return base.Channel.RetrySubscribePractice(PracticeId, PaymentMethodId, CustomerId, InvoiceId);
        }
        
        public string RetrieveUpgradeDetails(string PracticeId, string CustomerId, string SubscriptionId, string PriceId) {
            return base.Channel.RetrieveUpgradeDetails(PracticeId, CustomerId, SubscriptionId, PriceId);
        }
        
        public string GetPricing(string PracticeId, string ProductId) {
            return base.Channel.GetPricing(PracticeId, ProductId);
        }
        
        public string GetPracticeCurrentSubscription(string PracticeId, string CustomerId) {
            return base.Channel.GetPracticeCurrentSubscription(PracticeId, CustomerId);
        }
        
        public string GetProducts(string PracticeId) {
            return base.Channel.GetProducts(PracticeId);
        }
        
        public string GetPriceIdForProduct(string PracticeId, string ProductId) {
            return base.Channel.GetPriceIdForProduct(PracticeId, ProductId);
        }
        
        public System.DateTime[] GetReportDownloadDates(string PracticeId, string ReportId) {
            return base.Channel.GetReportDownloadDates(PracticeId, ReportId);
        }
        
        public bool SendSupportEmail(string PracticeId, string Problem, string Details, string Username, string Email, string contactNo) {
            return base.Channel.SendSupportEmail(PracticeId, Problem, Details, Username, Email, contactNo);
        }
        
        public bool ResendReportEmailNew(string PracticeId, string ExistingUploadTokenStr, string newEmail, string newPhone) {
            return base.Channel.ResendReportEmailNew(PracticeId, ExistingUploadTokenStr, newEmail, newPhone);
        }
    }
}
