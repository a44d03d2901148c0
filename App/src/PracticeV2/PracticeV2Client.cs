namespace App.PracticeV2 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PracticeV2.IPracticeV2")]
    public interface IPracticeV2 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV2/GetPracticeData", ReplyAction="http://tempuri.org/IPracticeV2/GetPracticeDataResponse")]
        string GetPracticeData(string PracticeId, string Type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV2/UpdatePracticeData", ReplyAction="http://tempuri.org/IPracticeV2/UpdatePracticeDataResponse")]
        void UpdatePracticeData(string PracticeId, string Type, string Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV2/GetRequestList", ReplyAction="http://tempuri.org/IPracticeV2/GetRequestListResponse")]
        App.PracticeV2.Request[] GetRequestList(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV2/GetPracticeDetails", ReplyAction="http://tempuri.org/IPracticeV2/GetPracticeDetailsResponse")]
        App.PracticeV2.Practice GetPracticeDetails(string practiceId, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV2/GetNotifications", ReplyAction="http://tempuri.org/IPracticeV2/GetNotificationsResponse")]
        App.PracticeV2.Notification[] GetNotifications(string practiceId, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV2/UpdateEmailPreference", ReplyAction="http://tempuri.org/IPracticeV2/UpdateEmailPreferenceResponse")]
        bool UpdateEmailPreference(string practiceId, string email, int type, int options);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV2/GetEmailPreferences", ReplyAction="http://tempuri.org/IPracticeV2/GetEmailPreferencesResponse")]
        App.PracticeV2.EmailPreference[] GetEmailPreferences(string practiceId, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV2/RequestPrepayment", ReplyAction="http://tempuri.org/IPracticeV2/RequestPrepaymentResponse")]
        App.PracticeV2.RequestPrepaymentResponse RequestPrepayment(App.PracticeV2.PrepaymentUpdate request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPracticeV2/GetPrepaymentData", ReplyAction="http://tempuri.org/IPracticeV2/GetPrepaymentDataResponse")]
        System.IO.Stream GetPrepaymentData(string practiceId, string requestId);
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
    public class PracticeV2Client : System.ServiceModel.ClientBase<IPracticeV2>, IPracticeV2 {
        
        public PracticeV2Client() {
        }
        
        public PracticeV2Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string GetPracticeData(string PracticeId, string Type) {
            return base.Channel.GetPracticeData(PracticeId, Type);
        }
        
        public void UpdatePracticeData(string PracticeId, string Type, string Data) {
            base.Channel.UpdatePracticeData(PracticeId, Type, Data);
        }
        
        public App.PracticeV2.Request[] GetRequestList(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate) {
            return base.Channel.GetRequestList(PracticeId, LowestState, HighestState, StartDate);
        }
        
        public App.PracticeV2.Practice GetPracticeDetails(string practiceId, string version) {
            return base.Channel.GetPracticeDetails(practiceId, version);
        }
        
        public App.PracticeV2.Notification[] GetNotifications(string practiceId, string version) {
            return base.Channel.GetNotifications(practiceId, version);
        }
        
        public bool UpdateEmailPreference(string practiceId, string email, int type, int options) {
            return base.Channel.UpdateEmailPreference(practiceId, email, type, options);
        }
        
        public App.PracticeV2.EmailPreference[] GetEmailPreferences(string practiceId, string version) {
            return base.Channel.GetEmailPreferences(practiceId, version);
        }
        
        public App.PracticeV2.RequestPrepaymentResponse RequestPrepayment(App.PracticeV2.PrepaymentUpdate request) {
            return base.Channel.RequestPrepayment(request);
        }
        
        public System.IO.Stream GetPrepaymentData(string practiceId, string requestId) {
            return base.Channel.GetPrepaymentData(practiceId, requestId);
        }
    }
}
