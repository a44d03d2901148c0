namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="LogEvent", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class LogEventRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ClientName;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ClientVersion;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Type;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string SubType;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=5)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Text1;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=6)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Text2;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=7)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> TimeStamp1;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=8)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> TimeStamp2;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=9)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> Integer1;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=10)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> Integer2;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=11)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        public byte[] Binary1;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=12)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        public byte[] Binary2;
        public LogEventRequest() {
        }
        
        public LogEventRequest(string PracticeId, string ClientName, string ClientVersion, string Type, string SubType, string Text1, string Text2, System.Nullable<System.DateTime> TimeStamp1, System.Nullable<System.DateTime> TimeStamp2, System.Nullable<int> Integer1, System.Nullable<int> Integer2, byte[] Binary1, byte[] Binary2) {
            this.PracticeId = PracticeId;
            this.ClientName = ClientName;
            this.ClientVersion = ClientVersion;
            this.Type = Type;
            this.SubType = SubType;
            this.Text1 = Text1;
            this.Text2 = Text2;
            this.TimeStamp1 = TimeStamp1;
            this.TimeStamp2 = TimeStamp2;
            this.Integer1 = Integer1;
            this.Integer2 = Integer2;
            this.Binary1 = Binary1;
            this.Binary2 = Binary2;
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="PrepaymentUpdate", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class PrepaymentUpdate {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.talvevo.co.uk/Practice")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.talvevo.co.uk/Practice")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string RequestId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        public System.IO.Stream Data;
        
        public PrepaymentUpdate() {
        }
        
        public PrepaymentUpdate(string PracticeId, string RequestId, System.IO.Stream Data) {
            this.PracticeId = PracticeId;
            this.RequestId = RequestId;
            this.Data = Data;
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPrepaymentData", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class GetPrepaymentDataRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string RequestId;
        
        public GetPrepaymentDataRequest() {
        }
        
        public GetPrepaymentDataRequest(string PracticeId, string RequestId) {
            this.PracticeId = PracticeId;
            this.RequestId = RequestId;
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRequestId", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class GetRequestIdRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string practiceId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string forename;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string surname;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string address;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=4)]
        public System.DateTime dob;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=5)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string reference;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=6)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string requestType;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=7)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string options;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=8)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string clinicalUser;
        
        public GetRequestIdRequest() {
        }
        
        public GetRequestIdRequest(string practiceId, string forename, string surname, string address, System.DateTime dob, string reference, string requestType, string options, string clinicalUser) {
            this.practiceId = practiceId;
            this.forename = forename;
            this.surname = surname;
            this.address = address;
            this.dob = dob;
            this.reference = reference;
            this.requestType = requestType;
            this.options = options;
            this.clinicalUser = clinicalUser;
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AssignRequest", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class AssignRequestRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string practiceId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public string requestId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string person;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=3)]
        public int state;
        
        public AssignRequestRequest() {
        }
        
        public AssignRequestRequest(string practiceId, string requestId, string person, int state) {
            this.practiceId = practiceId;
            this.requestId = requestId;
            this.person = person;
            this.state = state;
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UpdateRequestData", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class UpdateRequestData {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Message;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int NewState;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string RequestId;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool UpdateData;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool UpdateState;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream Data;
        
        public UpdateRequestData() {
        }
        
        public UpdateRequestData(string Message, int NewState, string PracticeId, string RequestId, bool UpdateData, bool UpdateState, System.IO.Stream Data) {
            this.Message = Message;
            this.NewState = NewState;
            this.PracticeId = PracticeId;
            this.RequestId = RequestId;
            this.UpdateData = UpdateData;
            this.UpdateState = UpdateState;
            this.Data = Data;
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/PracticeService.Models")]
    public class UpdateRequestMessageData : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string messageField;
        
        private string practiceIdField;
        
        private string requestIdField;
        
        private int stateField;
        
        private bool stateFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
                this.RaisePropertyChanged("Message");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string PracticeId {
            get {
                return this.practiceIdField;
            }
            set {
                this.practiceIdField = value;
                this.RaisePropertyChanged("PracticeId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string RequestId {
            get {
                return this.requestIdField;
            }
            set {
                this.requestIdField = value;
                this.RaisePropertyChanged("RequestId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public int State {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
                this.RaisePropertyChanged("State");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StateSpecified {
            get {
                return this.stateFieldSpecified;
            }
            set {
                this.stateFieldSpecified = value;
                this.RaisePropertyChanged("StateSpecified");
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

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ClearRequest", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class ClearRequestRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string practiceId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public string requestId;
        
        public ClearRequestRequest() {
        }
        
        public ClearRequestRequest(string practiceId, string requestId) {
            this.practiceId = practiceId;
            this.requestId = requestId;
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReportData", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class GetReportDataRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string practiceId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public string requestId;
        
        public GetReportDataRequest() {
        }
        
        public GetReportDataRequest(string practiceId, string requestId) {
            this.practiceId = practiceId;
            this.requestId = requestId;
        }
    }
}
