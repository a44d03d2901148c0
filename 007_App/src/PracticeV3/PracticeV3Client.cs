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
}
