namespace Extract.PracticePublic
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", ConfigurationName="PracticePublic.IPractice")]
    public interface IPractice
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestList", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestListPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        Extract.PracticePublic.Request[] GetRequestList(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequest", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.NewStateFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestNewStateFaultFault", Name="NewStateFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.RequestIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestRequestIdFaultFault", Name="RequestIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.UpdateStateFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdateRequestUpdateStateFaultFault", Name="UpdateStateFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        Extract.PracticePublic.UpdateRequestResponse UpdateRequest(Extract.PracticePublic.RequestUpdate request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestDataParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestDataPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.RequestIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestDataRequestIdFaultFault", Name="RequestIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.DownloadStateFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestDataDownloadStateFaultFault", Name="DownloadStateFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.NoDataToDownloadFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetRequestDataNoDataToDownloadFaultFault", Name="NoDataToDownloadFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        System.IO.Stream GetRequestData(string PracticeId, string RequestId, string DataType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeDataParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/UpdatePracticeDataPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        void UpdatePracticeData(string PracticeId, string Type, string Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDataParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDataPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        string GetPracticeData(string PracticeId, string Type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/LogEvent", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/LogEventResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/LogEventParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/LogEventPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        void LogEvent(string PracticeId, string ClientName, string ClientVersion, string Type, string SubType, string Text1, string Text2, System.Nullable<System.DateTime> TimeStamp1, System.Nullable<System.DateTime> TimeStamp2, System.Nullable<int> Integer1, System.Nullable<int> Integer2, byte[] Binary1, byte[] Binary2);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/RequestPrepayment", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/RequestPrepaymentResponse")]
        Extract.PracticePublic.RequestPrepaymentResponse RequestPrepayment(Extract.PracticePublic.PrepaymentUpdate request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPrepaymentData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPrepaymentDataResponse")]
        System.IO.Stream GetPrepaymentData(string PracticeId, string RequestId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetAttachmentData", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetAttachmentDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetAttachmentDataParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetAttachmentDataPracticeIdFaultF" +
            "ault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        string ClinicalGetAttachmentData(string PracticeId, string PatientId, string DocumentId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientXml", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientXmlResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientXmlParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientXmlPracticeIdFaultFault" +
            "", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        string ClinicalGetPatientXml(string PracticeId, string PatientId, bool DemographicsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientList", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListPracticeIdFaultFault" +
            "", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        string ClinicalGetPatientList(string PracticeId, string SearchString, System.Nullable<System.DateTime> DateOfBirth);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListByDetails", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListByDetailsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListByDetailsParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalGetPatientListByDetailsPractic" +
            "eIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        string ClinicalGetPatientListByDetails(string PracticeId, string Forename, string Surname, System.Nullable<System.DateTime> DateOfBirth);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDetails", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDetailsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDetailsParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetPracticeDetailsPracticeIdFaultFault" +
            "", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        string GetPracticeDetails(string PracticeId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetCurrentUser", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetCurrentUserResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetCurrentUserParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetCurrentUserPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        string GetCurrentUser(string PracticeId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetUsers", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/GetUsersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetUsersParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/GetUsersPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        string GetUsers(string PracticeId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalWriteback", ReplyAction="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalWritebackResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.ParameterFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalWritebackParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        [System.ServiceModel.FaultContractAttribute(typeof(Extract.PracticePublic.PracticeIdFault), Action="http://schemas.talvevo.co.uk/Practice/IPractice/ClinicalWritebackPracticeIdFaultFaul" +
            "t", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
        bool ClinicalWriteback(string PracticeId, string PatientId, string code, string term, string freetext, string attachmentFreetext, byte[] data);
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrepaymentState", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    public enum PrepaymentState
    {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Awaiting,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Agreed,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Delivered,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Complete,
    }
}
