namespace App.PracticePublic {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", ConfigurationName="PracticePublic.IPractice")]
    public interface IPractice {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestList", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetRequestListResponse GetRequestList(GetRequestListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestList", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListResponse")]
        System.Threading.Tasks.Task<GetRequestListResponse> GetRequestListAsync(GetRequestListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequest", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.NewStateFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestNewStateFaultFault", Name="NewStateFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.RequestIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestRequestIdFaultFault", Name="RequestIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.UpdateStateFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestUpdateStateFaultFault", Name="UpdateStateFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        UpdateRequestResponse UpdateRequest(RequestUpdate request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequest", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestResponse")]
        System.Threading.Tasks.Task<UpdateRequestResponse> UpdateRequestAsync(RequestUpdate request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestDataParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestDataPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.RequestIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestDataRequestIdFaultFault", Name="RequestIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.DownloadStateFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestDataDownloadStateFaultFault", Name="DownloadStateFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.NoDataToDownloadFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestDataNoDataToDownloadFaultFault", Name="NoDataToDownloadFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetRequestDataResponse GetRequestData(GetRequestDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestDataResponse")]
        System.Threading.Tasks.Task<GetRequestDataResponse> GetRequestDataAsync(GetRequestDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeDataParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeDataPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        UpdatePracticeDataResponse UpdatePracticeData(UpdatePracticeDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeDataResponse")]
        System.Threading.Tasks.Task<UpdatePracticeDataResponse> UpdatePracticeDataAsync(UpdatePracticeDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDataParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDataPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetPracticeDataResponse GetPracticeData(GetPracticeDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDataResponse")]
        System.Threading.Tasks.Task<GetPracticeDataResponse> GetPracticeDataAsync(GetPracticeDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/LogEvent", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/LogEventResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/LogEventParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/LogEventPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        LogEventResponse LogEvent(LogEventRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/LogEvent", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/LogEventResponse")]
        System.Threading.Tasks.Task<LogEventResponse> LogEventAsync(LogEventRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/RequestPrepayment", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/RequestPrepaymentResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        RequestPrepaymentResponse RequestPrepayment(PrepaymentUpdate request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/RequestPrepayment", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/RequestPrepaymentResponse")]
        System.Threading.Tasks.Task<RequestPrepaymentResponse> RequestPrepaymentAsync(PrepaymentUpdate request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPrepaymentData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPrepaymentDataResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetPrepaymentDataResponse GetPrepaymentData(GetPrepaymentDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPrepaymentData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPrepaymentDataResponse")]
        System.Threading.Tasks.Task<GetPrepaymentDataResponse> GetPrepaymentDataAsync(GetPrepaymentDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestId", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestIdResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetRequestIdResponse GetRequestId(GetRequestIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestId", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestIdResponse")]
        System.Threading.Tasks.Task<GetRequestIdResponse> GetRequestIdAsync(GetRequestIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/AssignRequest", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/AssignRequestResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        AssignRequestResponse AssignRequest(AssignRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/AssignRequest", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/AssignRequestResponse")]
        System.Threading.Tasks.Task<AssignRequestResponse> AssignRequestAsync(AssignRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestV3", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestV3Response")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        UpdateRequestV3Response UpdateRequestV3(UpdateRequestData request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestV3", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestV3Response")]
        System.Threading.Tasks.Task<UpdateRequestV3Response> UpdateRequestV3Async(UpdateRequestData request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestMessage", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestMessageResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        UpdateRequestMessageResponse UpdateRequestMessage(UpdateRequestMessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestMessage", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestMessageResponse")]
        System.Threading.Tasks.Task<UpdateRequestMessageResponse> UpdateRequestMessageAsync(UpdateRequestMessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClearRequest", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClearRequestResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        ClearRequestResponse ClearRequest(ClearRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClearRequest", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClearRequestResponse")]
        System.Threading.Tasks.Task<ClearRequestResponse> ClearRequestAsync(ClearRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetReportData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetReportDataResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetReportDataResponse GetReportData(GetReportDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetReportData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetReportDataResponse")]
        System.Threading.Tasks.Task<GetReportDataResponse> GetReportDataAsync(GetReportDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequests", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestsResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetRequestsResponse GetRequests(GetRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequests", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestsResponse")]
        System.Threading.Tasks.Task<GetRequestsResponse> GetRequestsAsync(GetRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/AddManualEvent", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/AddManualEventResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        AddManualEventResponse AddManualEvent(AddManualEventRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/AddManualEvent", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/AddManualEventResponse")]
        System.Threading.Tasks.Task<AddManualEventResponse> AddManualEventAsync(AddManualEventRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/AddReportSent", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/AddReportSentResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        AddReportSentResponse AddReportSent(AddReportSentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/AddReportSent", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/AddReportSentResponse")]
        System.Threading.Tasks.Task<AddReportSentResponse> AddReportSentAsync(AddReportSentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateReportSent", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateReportSentResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        UpdateReportSentResponse UpdateReportSent(UpdateReportSentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateReportSent", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateReportSentResponse")]
        System.Threading.Tasks.Task<UpdateReportSentResponse> UpdateReportSentAsync(UpdateReportSentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetSentRequests", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetSentRequestsResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetSentRequestsResponse GetSentRequests(GetSentRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetSentRequests", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetSentRequestsResponse")]
        System.Threading.Tasks.Task<GetSentRequestsResponse> GetSentRequestsAsync(GetSentRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListV3", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListV3Response")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetRequestListV3Response GetRequestListV3(GetRequestListV3Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListV3", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListV3Response")]
        System.Threading.Tasks.Task<GetRequestListV3Response> GetRequestListV3Async(GetRequestListV3Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListCount", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListCountResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetRequestListCountResponse GetRequestListCount(GetRequestListCountRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListCount", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListCountResponse")]
        System.Threading.Tasks.Task<GetRequestListCountResponse> GetRequestListCountAsync(GetRequestListCountRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeEmails", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeEmailsResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetPracticeEmailsResponse GetPracticeEmails(GetPracticeEmailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeEmails", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeEmailsResponse")]
        System.Threading.Tasks.Task<GetPracticeEmailsResponse> GetPracticeEmailsAsync(GetPracticeEmailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/AddPracticeEmail", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/AddPracticeEmailResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        AddPracticeEmailResponse AddPracticeEmail(AddPracticeEmailRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/AddPracticeEmail", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/AddPracticeEmailResponse")]
        System.Threading.Tasks.Task<AddPracticeEmailResponse> AddPracticeEmailAsync(AddPracticeEmailRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeEmail", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeEmailResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        UpdatePracticeEmailResponse UpdatePracticeEmail(UpdatePracticeEmailRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeEmail", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeEmailResponse")]
        System.Threading.Tasks.Task<UpdatePracticeEmailResponse> UpdatePracticeEmailAsync(UpdatePracticeEmailRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/DeletePracticeEmail", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/DeletePracticeEmailResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        DeletePracticeEmailResponse DeletePracticeEmail(DeletePracticeEmailRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/DeletePracticeEmail", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/DeletePracticeEmailResponse")]
        System.Threading.Tasks.Task<DeletePracticeEmailResponse> DeletePracticeEmailAsync(DeletePracticeEmailRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeSettingItems", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeSettingItemsResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetPracticeSettingItemsResponse GetPracticeSettingItems(GetPracticeSettingItemsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeSettingItems", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeSettingItemsResponse")]
        System.Threading.Tasks.Task<GetPracticeSettingItemsResponse> GetPracticeSettingItemsAsync(GetPracticeSettingItemsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeTemplates", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeTemplatesResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetPracticeTemplatesResponse GetPracticeTemplates(GetPracticeTemplatesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeTemplates", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeTemplatesResponse")]
        System.Threading.Tasks.Task<GetPracticeTemplatesResponse> GetPracticeTemplatesAsync(GetPracticeTemplatesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeTemplate", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeTemplateResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetPracticeTemplateResponse GetPracticeTemplate(GetPracticeTemplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeTemplate", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeTemplateResponse")]
        System.Threading.Tasks.Task<GetPracticeTemplateResponse> GetPracticeTemplateAsync(GetPracticeTemplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/DeletePracticeTemplate", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/DeletePracticeTemplateResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        DeletePracticeTemplateResponse DeletePracticeTemplate(DeletePracticeTemplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/DeletePracticeTemplate", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/DeletePracticeTemplateResponse")]
        System.Threading.Tasks.Task<DeletePracticeTemplateResponse> DeletePracticeTemplateAsync(DeletePracticeTemplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/AddPracticeTemplate", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/AddPracticeTemplateResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        AddPracticeTemplateResponse AddPracticeTemplate(AddPracticeTemplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/AddPracticeTemplate", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/AddPracticeTemplateResponse")]
        System.Threading.Tasks.Task<AddPracticeTemplateResponse> AddPracticeTemplateAsync(AddPracticeTemplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeTemplate", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeTemplateResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        UpdatePracticeTemplateResponse UpdatePracticeTemplate(UpdatePracticeTemplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeTemplate", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeTemplateResponse")]
        System.Threading.Tasks.Task<UpdatePracticeTemplateResponse> UpdatePracticeTemplateAsync(UpdatePracticeTemplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeTemplateName", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeTemplateNameResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        UpdatePracticeTemplateNameResponse UpdatePracticeTemplateName(UpdatePracticeTemplateNameRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeTemplateName", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeTemplateNameResponse")]
        System.Threading.Tasks.Task<UpdatePracticeTemplateNameResponse> UpdatePracticeTemplateNameAsync(UpdatePracticeTemplateNameRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/HomeWorkingEnabled", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/HomeWorkingEnabledResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        HomeWorkingEnabledResponse HomeWorkingEnabled(HomeWorkingEnabledRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/HomeWorkingEnabled", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/HomeWorkingEnabledResponse")]
        System.Threading.Tasks.Task<HomeWorkingEnabledResponse> HomeWorkingEnabledAsync(HomeWorkingEnabledRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetAttachmentData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetAttachmentDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetAttachmentDataParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetAttachmentDataPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        ClinicalGetAttachmentDataResponse ClinicalGetAttachmentData(ClinicalGetAttachmentDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetAttachmentData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetAttachmentDataResponse")]
        System.Threading.Tasks.Task<ClinicalGetAttachmentDataResponse> ClinicalGetAttachmentDataAsync(ClinicalGetAttachmentDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientXml", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientXmlResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientXmlParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientXmlPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        ClinicalGetPatientXmlResponse ClinicalGetPatientXml(ClinicalGetPatientXmlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientXml", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientXmlResponse")]
        System.Threading.Tasks.Task<ClinicalGetPatientXmlResponse> ClinicalGetPatientXmlAsync(ClinicalGetPatientXmlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientList", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        ClinicalGetPatientListResponse ClinicalGetPatientList(ClinicalGetPatientListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientList", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListResponse")]
        System.Threading.Tasks.Task<ClinicalGetPatientListResponse> ClinicalGetPatientListAsync(ClinicalGetPatientListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListByDetails", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListByDetailsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListByDetailsParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListByDetailsPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        ClinicalGetPatientListByDetailsResponse ClinicalGetPatientListByDetails(ClinicalGetPatientListByDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListByDetails", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListByDetailsResponse")]
        System.Threading.Tasks.Task<ClinicalGetPatientListByDetailsResponse> ClinicalGetPatientListByDetailsAsync(ClinicalGetPatientListByDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDetails", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDetailsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDetailsParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDetailsPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetPracticeDetailsResponse GetPracticeDetails(GetPracticeDetailsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDetails", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDetailsResponse")]
        System.Threading.Tasks.Task<GetPracticeDetailsResponse> GetPracticeDetailsAsync(GetPracticeDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetCurrentUser", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetCurrentUserResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetCurrentUserParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetCurrentUserPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetCurrentUserResponse GetCurrentUser(GetCurrentUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetCurrentUser", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetCurrentUserResponse")]
        System.Threading.Tasks.Task<GetCurrentUserResponse> GetCurrentUserAsync(GetCurrentUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetUsers", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetUsersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetUsersParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetUsersPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetUsersResponse GetUsers(GetUsersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetUsers", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetUsersResponse")]
        System.Threading.Tasks.Task<GetUsersResponse> GetUsersAsync(GetUsersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalWriteback", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalWritebackResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalWritebackParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalWritebackPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        ClinicalWritebackResponse ClinicalWriteback(ClinicalWritebackRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalWriteback", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalWritebackResponse")]
        System.Threading.Tasks.Task<ClinicalWritebackResponse> ClinicalWritebackAsync(ClinicalWritebackRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/RequestLogin", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/RequestLoginResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(App.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/RequestLoginParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        RequestLoginResponse RequestLogin(RequestLoginRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/RequestLogin", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/RequestLoginResponse")]
        System.Threading.Tasks.Task<RequestLoginResponse> RequestLoginAsync(RequestLoginRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/PracticeEmailConfigured", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/PracticeEmailConfiguredResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        PracticeEmailConfiguredResponse PracticeEmailConfigured(PracticeEmailConfiguredRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/PracticeEmailConfigured", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/PracticeEmailConfiguredResponse")]
        System.Threading.Tasks.Task<PracticeEmailConfiguredResponse> PracticeEmailConfiguredAsync(PracticeEmailConfiguredRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/RegisterPracticeCustomer", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/RegisterPracticeCustomerResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        RegisterPracticeCustomerResponse RegisterPracticeCustomer(RegisterPracticeCustomerRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/RegisterPracticeCustomer", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/RegisterPracticeCustomerResponse")]
        System.Threading.Tasks.Task<RegisterPracticeCustomerResponse> RegisterPracticeCustomerAsync(RegisterPracticeCustomerRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/SubscribePractice", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/SubscribePracticeResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        SubscribePracticeResponse SubscribePractice(SubscribePracticeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/SubscribePractice", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/SubscribePracticeResponse")]
        System.Threading.Tasks.Task<SubscribePracticeResponse> SubscribePracticeAsync(SubscribePracticeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeSubscription", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeSubscriptionResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        UpdatePracticeSubscriptionResponse UpdatePracticeSubscription(UpdatePracticeSubscriptionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeSubscription", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeSubscriptionResponse")]
        System.Threading.Tasks.Task<UpdatePracticeSubscriptionResponse> UpdatePracticeSubscriptionAsync(UpdatePracticeSubscriptionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/RetrySubscribePractice", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/RetrySubscribePracticeResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        RetrySubscribePracticeResponse RetrySubscribePractice(RetrySubscribePracticeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/RetrySubscribePractice", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/RetrySubscribePracticeResponse")]
        System.Threading.Tasks.Task<RetrySubscribePracticeResponse> RetrySubscribePracticeAsync(RetrySubscribePracticeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/RetrieveUpgradeDetails", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/RetrieveUpgradeDetailsResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        RetrieveUpgradeDetailsResponse RetrieveUpgradeDetails(RetrieveUpgradeDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/RetrieveUpgradeDetails", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/RetrieveUpgradeDetailsResponse")]
        System.Threading.Tasks.Task<RetrieveUpgradeDetailsResponse> RetrieveUpgradeDetailsAsync(RetrieveUpgradeDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPricing", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPricingResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetPricingResponse GetPricing(GetPricingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPricing", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPricingResponse")]
        System.Threading.Tasks.Task<GetPricingResponse> GetPricingAsync(GetPricingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeCurrentSubscription", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeCurrentSubscriptionResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetPracticeCurrentSubscriptionResponse GetPracticeCurrentSubscription(GetPracticeCurrentSubscriptionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeCurrentSubscription", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeCurrentSubscriptionResponse")]
        System.Threading.Tasks.Task<GetPracticeCurrentSubscriptionResponse> GetPracticeCurrentSubscriptionAsync(GetPracticeCurrentSubscriptionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetProducts", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetProductsResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetProductsResponse GetProducts(GetProductsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetProducts", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetProductsResponse")]
        System.Threading.Tasks.Task<GetProductsResponse> GetProductsAsync(GetProductsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPriceIdForProduct", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPriceIdForProductResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetPriceIdForProductResponse GetPriceIdForProduct(GetPriceIdForProductRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPriceIdForProduct", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPriceIdForProductResponse")]
        System.Threading.Tasks.Task<GetPriceIdForProductResponse> GetPriceIdForProductAsync(GetPriceIdForProductRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetReportDownloadDates", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetReportDownloadDatesResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetReportDownloadDatesResponse GetReportDownloadDates(GetReportDownloadDatesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetReportDownloadDates", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetReportDownloadDatesResponse")]
        System.Threading.Tasks.Task<GetReportDownloadDatesResponse> GetReportDownloadDatesAsync(GetReportDownloadDatesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/SendSupportEmail", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/SendSupportEmailResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        SendSupportEmailResponse SendSupportEmail(SendSupportEmailRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/SendSupportEmail", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/SendSupportEmailResponse")]
        System.Threading.Tasks.Task<SendSupportEmailResponse> SendSupportEmailAsync(SendSupportEmailRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetDefinitionCounts", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetDefinitionCountsResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetDefinitionCountsResponse GetDefinitionCounts(GetDefinitionCountsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetDefinitionCounts", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetDefinitionCountsResponse")]
        System.Threading.Tasks.Task<GetDefinitionCountsResponse> GetDefinitionCountsAsync(GetDefinitionCountsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestOptions", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestOptionsResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        UpdateRequestOptionsResponse UpdateRequestOptions(UpdateRequestOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestOptions", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestOptionsResponse")]
        System.Threading.Tasks.Task<UpdateRequestOptionsResponse> UpdateRequestOptionsAsync(UpdateRequestOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ResendReportEmail", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ResendReportEmailResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        ResendReportEmailResponse ResendReportEmail(ResendReportEmailRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ResendReportEmail", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ResendReportEmailResponse")]
        System.Threading.Tasks.Task<ResendReportEmailResponse> ResendReportEmailAsync(ResendReportEmailRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetUploads", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetUploadsResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetUploadsResponse GetUploads(GetUploadsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetUploads", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetUploadsResponse")]
        System.Threading.Tasks.Task<GetUploadsResponse> GetUploadsAsync(GetUploadsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/RetractUpload", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/RetractUploadResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        RetractUploadResponse RetractUpload(RetractUploadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/RetractUpload", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/RetractUploadResponse")]
        System.Threading.Tasks.Task<RetractUploadResponse> RetractUploadAsync(RetractUploadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetUploadToken", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetUploadTokenResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        GetUploadTokenResponse GetUploadToken(GetUploadTokenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetUploadToken", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetUploadTokenResponse")]
        System.Threading.Tasks.Task<GetUploadTokenResponse> GetUploadTokenAsync(GetUploadTokenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UploadData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UploadDataResponse")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults=true)]
        UploadDataResponse UploadData(UploadDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UploadData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UploadDataResponse")]
        System.Threading.Tasks.Task<UploadDataResponse> UploadDataAsync(UploadDataRequest request);
    }
}
