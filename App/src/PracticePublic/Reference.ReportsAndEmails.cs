#pragma warning disable 1591

namespace App.PracticePublic {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/PracticeService.Models")]
    public partial class ManualReport : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string assignedToField;
        
        private string createdByField;
        
        private long dataSizeField;
        
        private bool dataSizeFieldSpecified;
        
        private System.Nullable<System.DateTime> dateCompletedField;
        
        private bool dateCompletedFieldSpecified;
        
        private System.Nullable<System.DateTime> dateCreatedField;
        
        private bool dateCreatedFieldSpecified;
        
        private System.Nullable<System.DateTime> dateExpiredField;
        
        private bool dateExpiredFieldSpecified;
        
        private System.Nullable<System.DateTime> dateUpdatedField;
        
        private bool dateUpdatedFieldSpecified;
        
        private int expiryTimeField;
        
        private bool expiryTimeFieldSpecified;
        
        private string internalMessageField;
        
        private string patientAddressField;
        
        private System.Nullable<System.DateTime> patientDateOfBirthField;
        
        private bool patientDateOfBirthFieldSpecified;
        
        private string patientForenameField;
        
        private string patientSurnameField;
        
        private string reportIdField;
        
        private string reportOptionsField;
        
        private string reportReferenceField;
        
        private string reportTypeField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string AssignedTo {
            get {
                return this.assignedToField;
            }
            set {
                this.assignedToField = value;
                this.RaisePropertyChanged("AssignedTo");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string CreatedBy {
            get {
                return this.createdByField;
            }
            set {
                this.createdByField = value;
                this.RaisePropertyChanged("CreatedBy");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public long DataSize {
            get {
                return this.dataSizeField;
            }
            set {
                this.dataSizeField = value;
                this.RaisePropertyChanged("DataSize");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DataSizeSpecified {
            get {
                return this.dataSizeFieldSpecified;
            }
            set {
                this.dataSizeFieldSpecified = value;
                this.RaisePropertyChanged("DataSizeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public System.Nullable<System.DateTime> DateCompleted {
            get {
                return this.dateCompletedField;
            }
            set {
                this.dateCompletedField = value;
                this.RaisePropertyChanged("DateCompleted");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateCompletedSpecified {
            get {
                return this.dateCompletedFieldSpecified;
            }
            set {
                this.dateCompletedFieldSpecified = value;
                this.RaisePropertyChanged("DateCompletedSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public System.Nullable<System.DateTime> DateCreated {
            get {
                return this.dateCreatedField;
            }
            set {
                this.dateCreatedField = value;
                this.RaisePropertyChanged("DateCreated");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateCreatedSpecified {
            get {
                return this.dateCreatedFieldSpecified;
            }
            set {
                this.dateCreatedFieldSpecified = value;
                this.RaisePropertyChanged("DateCreatedSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public System.Nullable<System.DateTime> DateExpired {
            get {
                return this.dateExpiredField;
            }
            set {
                this.dateExpiredField = value;
                this.RaisePropertyChanged("DateExpired");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateExpiredSpecified {
            get {
                return this.dateExpiredFieldSpecified;
            }
            set {
                this.dateExpiredFieldSpecified = value;
                this.RaisePropertyChanged("DateExpiredSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public System.Nullable<System.DateTime> DateUpdated {
            get {
                return this.dateUpdatedField;
            }
            set {
                this.dateUpdatedField = value;
                this.RaisePropertyChanged("DateUpdated");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateUpdatedSpecified {
            get {
                return this.dateUpdatedFieldSpecified;
            }
            set {
                this.dateUpdatedFieldSpecified = value;
                this.RaisePropertyChanged("DateUpdatedSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public int ExpiryTime {
            get {
                return this.expiryTimeField;
            }
            set {
                this.expiryTimeField = value;
                this.RaisePropertyChanged("ExpiryTime");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExpiryTimeSpecified {
            get {
                return this.expiryTimeFieldSpecified;
            }
            set {
                this.expiryTimeFieldSpecified = value;
                this.RaisePropertyChanged("ExpiryTimeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string InternalMessage {
            get {
                return this.internalMessageField;
            }
            set {
                this.internalMessageField = value;
                this.RaisePropertyChanged("InternalMessage");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string PatientAddress {
            get {
                return this.patientAddressField;
            }
            set {
                this.patientAddressField = value;
                this.RaisePropertyChanged("PatientAddress");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public System.Nullable<System.DateTime> PatientDateOfBirth {
            get {
                return this.patientDateOfBirthField;
            }
            set {
                this.patientDateOfBirthField = value;
                this.RaisePropertyChanged("PatientDateOfBirth");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PatientDateOfBirthSpecified {
            get {
                return this.patientDateOfBirthFieldSpecified;
            }
            set {
                this.patientDateOfBirthFieldSpecified = value;
                this.RaisePropertyChanged("PatientDateOfBirthSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string PatientForename {
            get {
                return this.patientForenameField;
            }
            set {
                this.patientForenameField = value;
                this.RaisePropertyChanged("PatientForename");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public string PatientSurname {
            get {
                return this.patientSurnameField;
            }
            set {
                this.patientSurnameField = value;
                this.RaisePropertyChanged("PatientSurname");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public string ReportId {
            get {
                return this.reportIdField;
            }
            set {
                this.reportIdField = value;
                this.RaisePropertyChanged("ReportId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public string ReportOptions {
            get {
                return this.reportOptionsField;
            }
            set {
                this.reportOptionsField = value;
                this.RaisePropertyChanged("ReportOptions");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public string ReportReference {
            get {
                return this.reportReferenceField;
            }
            set {
                this.reportReferenceField = value;
                this.RaisePropertyChanged("ReportReference");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public string ReportType {
            get {
                return this.reportTypeField;
            }
            set {
                this.reportTypeField = value;
                this.RaisePropertyChanged("ReportType");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace App.PracticePublic {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRequests", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public partial class GetRequestsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string practiceId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public bool active;
        
        public GetRequestsRequest() {
        }
        
        public GetRequestsRequest(string practiceId, bool active) {
            this.practiceId = practiceId;
            this.active = active;
        }
    }
}

namespace App.PracticePublic {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddManualEvent", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public partial class AddManualEventRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string practiceId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public string reportId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        public int eventType;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string userData;
        
        public AddManualEventRequest() {
        }
        
        public AddManualEventRequest(string practiceId, string reportId, int eventType, string userData) {
            this.practiceId = practiceId;
            this.reportId = reportId;
            this.eventType = eventType;
            this.userData = userData;
        }
    }
}

namespace App.PracticePublic {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddReportSent", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public partial class AddReportSentRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string practiceId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string reportId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sendType;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string reportType;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string recipientType;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=5)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string recipient;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=6)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string user;
        
        public AddReportSentRequest() {
        }
        
        public AddReportSentRequest(string practiceId, string reportId, string sendType, string reportType, string recipientType, string recipient, string user) {
            this.practiceId = practiceId;
            this.reportId = reportId;
            this.sendType = sendType;
            this.reportType = reportType;
            this.recipientType = recipientType;
            this.recipient = recipient;
            this.user = user;
        }
    }
}

namespace App.PracticePublic {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UpdateReportSent", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public partial class UpdateReportSentRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string practiceId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public string requestId;
        
        public UpdateReportSentRequest() {
        }
        
        public UpdateReportSentRequest(string practiceId, string requestId) {
            this.practiceId = practiceId;
            this.requestId = requestId;
        }
    }
}

namespace App.PracticePublic {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/PracticeService.Models")]
    public partial class SentReport : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string clinicalUserField;
        
        private System.Nullable<System.DateTime> dateSentField;
        
        private bool dateSentFieldSpecified;
        
        private string idField;
        
        private string recipientField;
        
        private string recipientTypeField;
        
        private string reportTypeField;
        
        private string sendTypeField;
        
        private string uploadTokenField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string ClinicalUser {
            get {
                return this.clinicalUserField;
            }
            set {
                this.clinicalUserField = value;
                this.RaisePropertyChanged("ClinicalUser");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public System.Nullable<System.DateTime> DateSent {
            get {
                return this.dateSentField;
            }
            set {
                this.dateSentField = value;
                this.RaisePropertyChanged("DateSent");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateSentSpecified {
            get {
                return this.dateSentFieldSpecified;
            }
            set {
                this.dateSentFieldSpecified = value;
                this.RaisePropertyChanged("DateSentSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
                this.RaisePropertyChanged("Id");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string Recipient {
            get {
                return this.recipientField;
            }
            set {
                this.recipientField = value;
                this.RaisePropertyChanged("Recipient");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string RecipientType {
            get {
                return this.recipientTypeField;
            }
            set {
                this.recipientTypeField = value;
                this.RaisePropertyChanged("RecipientType");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string ReportType {
            get {
                return this.reportTypeField;
            }
            set {
                this.reportTypeField = value;
                this.RaisePropertyChanged("ReportType");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string SendType {
            get {
                return this.sendTypeField;
            }
            set {
                this.sendTypeField = value;
                this.RaisePropertyChanged("SendType");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string UploadToken {
            get {
                return this.uploadTokenField;
            }
            set {
                this.uploadTokenField = value;
                this.RaisePropertyChanged("UploadToken");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace App.PracticePublic {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetSentRequests", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public partial class GetSentRequestsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ReportId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        public int Offset;
        
        public GetSentRequestsRequest() {
        }
        
        public GetSentRequestsRequest(string PracticeId, string ReportId, int Offset) {
            this.PracticeId = PracticeId;
            this.ReportId = ReportId;
            this.Offset = Offset;
        }
    }
}

namespace App.PracticePublic {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRequestListV3", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public partial class GetRequestListV3Request {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public int LowestState;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        public int HighestState;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=3)]
        public System.DateTime StartDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=4)]
        public int MaxRequests;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=5)]
        public int Offset;
        
        public GetRequestListV3Request() {
        }
        
        public GetRequestListV3Request(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate, int MaxRequests, int Offset) {
            this.PracticeId = PracticeId;
            this.LowestState = LowestState;
            this.HighestState = HighestState;
            this.StartDate = StartDate;
            this.MaxRequests = MaxRequests;
            this.Offset = Offset;
        }
    }
}

namespace App.PracticePublic {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRequestListCount", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public partial class GetRequestListCountRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public int LowestState;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        public int HighestState;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=3)]
        public System.DateTime StartDate;
        
        public GetRequestListCountRequest() {
        }
        
        public GetRequestListCountRequest(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate) {
            this.PracticeId = PracticeId;
            this.LowestState = LowestState;
            this.HighestState = HighestState;
            this.StartDate = StartDate;
        }
    }
}

namespace App.PracticePublic {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/PracticeService.Models")]
    public partial class PracticeEmail : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string emailField;
        
        private int idField;
        
        private bool idFieldSpecified;
        
        private bool notificationsEnabledField;
        
        private bool notificationsEnabledFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
                this.RaisePropertyChanged("Email");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
                this.RaisePropertyChanged("Id");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdSpecified {
            get {
                return this.idFieldSpecified;
            }
            set {
                this.idFieldSpecified = value;
                this.RaisePropertyChanged("IdSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool NotificationsEnabled {
            get {
                return this.notificationsEnabledField;
            }
            set {
                this.notificationsEnabledField = value;
                this.RaisePropertyChanged("NotificationsEnabled");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NotificationsEnabledSpecified {
            get {
                return this.notificationsEnabledFieldSpecified;
            }
            set {
                this.notificationsEnabledFieldSpecified = value;
                this.RaisePropertyChanged("NotificationsEnabledSpecified");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
