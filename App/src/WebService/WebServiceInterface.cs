using System;
using System.CodeDom.Compiler;
using System.IO;
using System.ServiceModel;

namespace App.WebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WebService.IPractice", Namespace="http://schemas.practicevendor.example/Practice")]
    public interface IPractice {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.practicevendor.example/Practice/IPractice/GetRequestList", ReplyAction="http://schemas.practicevendor.example/Practice/IPractice/GetRequestListResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ParameterFault), Action="http://schemas.practicevendor.example/Practice/IPractice/GetRequestListParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PracticeIdFault), Action="http://schemas.practicevendor.example/Practice/IPractice/GetRequestListPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        Request[] GetRequestList(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.practicevendor.example/Practice/IPractice/UpdateRequest", ReplyAction="http://schemas.practicevendor.example/Practice/IPractice/UpdateRequestResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(NewStateFault), Action="http://schemas.practicevendor.example/Practice/IPractice/UpdateRequestNewStateFaultFault", Name="NewStateFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        [System.ServiceModel.FaultContractAttribute(typeof(RequestIdFault), Action="http://schemas.practicevendor.example/Practice/IPractice/UpdateRequestRequestIdFaultFault", Name="RequestIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        [System.ServiceModel.FaultContractAttribute(typeof(UpdateStateFault), Action="http://schemas.practicevendor.example/Practice/IPractice/UpdateRequestUpdateStateFaultFault", Name="UpdateStateFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        [System.ServiceModel.FaultContractAttribute(typeof(ParameterFault), Action="http://schemas.practicevendor.example/Practice/IPractice/UpdateRequestParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PracticeIdFault), Action="http://schemas.practicevendor.example/Practice/IPractice/UpdateRequestPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        UpdateRequestResponse UpdateRequest(RequestUpdate request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.practicevendor.example/Practice/IPractice/GetRequestData", ReplyAction="http://schemas.practicevendor.example/Practice/IPractice/GetRequestDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DownloadStateFault), Action="http://schemas.practicevendor.example/Practice/IPractice/GetRequestDataDownloadStateFaultFault", Name="DownloadStateFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        [System.ServiceModel.FaultContractAttribute(typeof(NoDataToDownloadFault), Action="http://schemas.practicevendor.example/Practice/IPractice/GetRequestDataNoDataToDownloadFaultFault", Name="NoDataToDownloadFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        [System.ServiceModel.FaultContractAttribute(typeof(ParameterFault), Action="http://schemas.practicevendor.example/Practice/IPractice/GetRequestDataParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PracticeIdFault), Action="http://schemas.practicevendor.example/Practice/IPractice/GetRequestDataPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        [System.ServiceModel.FaultContractAttribute(typeof(RequestIdFault), Action="http://schemas.practicevendor.example/Practice/IPractice/GetRequestDataRequestIdFaultFault", Name="RequestIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        Stream GetRequestData(string PracticeId, string RequestId, string DataType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.practicevendor.example/Practice/IPractice/UpdatePracticeData", ReplyAction="http://schemas.practicevendor.example/Practice/IPractice/UpdatePracticeDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ParameterFault), Action="http://schemas.practicevendor.example/Practice/IPractice/UpdatePracticeDataParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PracticeIdFault), Action="http://schemas.practicevendor.example/Practice/IPractice/UpdatePracticeDataPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        void UpdatePracticeData(string PracticeId, string Type, string Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.practicevendor.example/Practice/IPractice/GetPracticeData", ReplyAction="http://schemas.practicevendor.example/Practice/IPractice/GetPracticeDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ParameterFault), Action="http://schemas.practicevendor.example/Practice/IPractice/GetPracticeDataParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PracticeIdFault), Action="http://schemas.practicevendor.example/Practice/IPractice/GetPracticeDataPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        string GetPracticeData(string PracticeId, string Type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.practicevendor.example/Practice/IPractice/LogEvent", ReplyAction="http://schemas.practicevendor.example/Practice/IPractice/LogEventResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ParameterFault), Action="http://schemas.practicevendor.example/Practice/IPractice/LogEventParameterFaultFault", Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PracticeIdFault), Action="http://schemas.practicevendor.example/Practice/IPractice/LogEventPracticeIdFaultFault", Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripService")]
        void LogEvent(string PracticeId, string ClientName, string ClientVersion, string Type, string SubType, string Text1, string Text2, System.DateTime TimeStamp1, System.DateTime TimeStamp2, int Integer1, int Integer2, byte[] Binary1, byte[] Binary2);
    }

    public enum EventType {
        
        ActionReport,
        
        CreateReport,
        
        Pol,
        
        ThirdPartyReport,
        
        EngineerAccess,
        
        Update,
        
        Ui,
    }

    public enum CreateRequestType {
        
        PolReport,
        
        SAR,
        
        eGPR,
        
        Licenced,

        Interactive,

        Screening,
    }

    [System.FlagsAttribute()]
    public enum DataType : long {
        
        Consultation = 1,
        
        Problem = 2,
        
        ProblemActive = 4,
        
        ProblemSigPast = 8,
        
        ProblemMinorPast = 16,
        
        Alert = 32,
        
        Allergy = 64,
        
        Attachment = 128,
        
        CarePlan = 256,
        
        Medication = 512,
        
        MedicationRepeatMaster = 1024,
        
        MedicationIssue = 2048,
        
        MedicationPast = 4096,
        
        MedicationActive = 8192,
        
        Readcode = 16384,
        
        Recall = 32768,
        
        Referral = 65536,
        
        Relationship = 131072,
        
        TestRequest = 262144,
        
        TestResult = 524288,
        
        Vaccination = 1048576,
        
        Unlinked = 2097152,
        
        Unknown = 4194304,
        
        NotSet = 8388608,
    }

    public enum RedactionMode {
        
        Selected,
        
        All,
    }

    public enum PatientOnlineState {
        
        Enabled,
        
        Disabled,
        
        Hidden,
    }
}
