namespace Extract.PracticePublic {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="RequestIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    public partial class RequestIdFault : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <remarks/>
        [System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateStateFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    public partial class UpdateStateFault : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <remarks/>
        [System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DownloadStateFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    public partial class DownloadStateFault : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <remarks/>
        [System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NoDataToDownloadFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    public partial class NoDataToDownloadFault : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <remarks/>
        [System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(
        WrapperName="RequestUpdate",
        WrapperNamespace="http://schemas.talvevo.co.uk/Practice",
        IsWrapped=true)]
    public partial class RequestUpdate {
        
        [System.ServiceModel.MessageHeaderAttribute(
            Namespace="http://schemas.talvevo.co.uk/Practice")]
        public string InternalMessage;
        
        [System.ServiceModel.MessageHeaderAttribute(
            Namespace="http://schemas.talvevo.co.uk/Practice")]
        public string NewState;
        
        [System.ServiceModel.MessageHeaderAttribute(
            Namespace="http://schemas.talvevo.co.uk/Practice")]
        public string PracticeId;
        
        [System.ServiceModel.MessageHeaderAttribute(
            Namespace="http://schemas.talvevo.co.uk/Practice")]
        public string RequestId;
        
        [System.ServiceModel.MessageHeaderAttribute(
            Namespace="http://schemas.talvevo.co.uk/Practice")]
        public bool UpdateData;
        
        [System.ServiceModel.MessageHeaderAttribute(
            Namespace="http://schemas.talvevo.co.uk/Practice")]
        public bool UpdateInternalMessage;
        
        [System.ServiceModel.MessageBodyMemberAttribute(
            Namespace="http://schemas.talvevo.co.uk/Practice",
            Order=0)]
        public System.IO.Stream Data;
        
        public RequestUpdate() {
        }
        
        public RequestUpdate(
                    string InternalMessage, 
                    string NewState, 
                    string PracticeId, 
                    string RequestId, 
                    bool UpdateData, 
                    bool UpdateInternalMessage, 
                    System.IO.Stream Data) {
            this.InternalMessage = InternalMessage;
            this.NewState = NewState;
            this.PracticeId = PracticeId;
            this.RequestId = RequestId;
            this.UpdateData = UpdateData;
            this.UpdateInternalMessage = UpdateInternalMessage;
            this.Data = Data;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class UpdateRequestResponse {
        
        public UpdateRequestResponse() {
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(
        WrapperName="PrepaymentUpdate",
        WrapperNamespace="http://schemas.talvevo.co.uk/Practice",
        IsWrapped=true)]
    public partial class PrepaymentUpdate {
        
        [System.ServiceModel.MessageHeaderAttribute(
            Namespace="http://schemas.talvevo.co.uk/Practice")]
        public string PracticeId;
        
        [System.ServiceModel.MessageHeaderAttribute(
            Namespace="http://schemas.talvevo.co.uk/Practice")]
        public string RequestId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(
            Namespace="http://schemas.talvevo.co.uk/Practice",
            Order=0)]
        public System.IO.Stream Data;
        
        public PrepaymentUpdate() {
        }
        
        public PrepaymentUpdate(
                    string PracticeId, 
                    string RequestId, 
                    System.IO.Stream Data) {
            this.PracticeId = PracticeId;
            this.RequestId = RequestId;
            this.Data = Data;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RequestPrepaymentResponse {
        
        public RequestPrepaymentResponse() {
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class PracticeClient : System.ServiceModel.ClientBase<Extract.PracticePublic.IPractice>, Extract.PracticePublic.IPractice {
        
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
        
        public Extract.PracticePublic.Request[] GetRequestList(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate) {
            return base.Channel.GetRequestList(PracticeId, LowestState, HighestState, StartDate);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Extract.PracticePublic.UpdateRequestResponse Extract.PracticePublic.IPractice.UpdateRequest(Extract.PracticePublic.RequestUpdate request) {
            return base.Channel.UpdateRequest(request);
        }
        
        public void UpdateRequest(string InternalMessage, string NewState, string PracticeId, string RequestId, bool UpdateData, bool UpdateInternalMessage, System.IO.Stream Data) {
            Extract.PracticePublic.RequestUpdate inValue = new Extract.PracticePublic.RequestUpdate();
            inValue.InternalMessage = InternalMessage;
            inValue.NewState = NewState;
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            inValue.UpdateData = UpdateData;
            inValue.UpdateInternalMessage = UpdateInternalMessage;
            inValue.Data = Data;
            Extract.PracticePublic.UpdateRequestResponse retVal = ((Extract.PracticePublic.IPractice)(this)).UpdateRequest(inValue);
        }
        
        public System.IO.Stream GetRequestData(string PracticeId, string RequestId, string DataType) {
            return base.Channel.GetRequestData(PracticeId, RequestId, DataType);
        }
        
        public void UpdatePracticeData(string PracticeId, string Type, string Data) {
            base.Channel.UpdatePracticeData(PracticeId, Type, Data);
        }
        
        public string GetPracticeData(string PracticeId, string Type) {
            return base.Channel.GetPracticeData(PracticeId, Type);
        }
        
        public void LogEvent(string PracticeId, string ClientName, string ClientVersion, string Type, string SubType, string Text1, string Text2, System.Nullable<System.DateTime> TimeStamp1, System.Nullable<System.DateTime> TimeStamp2, System.Nullable<int> Integer1, System.Nullable<int> Integer2, byte[] Binary1, byte[] Binary2) {
            base.Channel.LogEvent(PracticeId, ClientName, ClientVersion, Type, SubType, Text1, Text2, TimeStamp1, TimeStamp2, Integer1, Integer2, Binary1, Binary2);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Extract.PracticePublic.RequestPrepaymentResponse Extract.PracticePublic.IPractice.RequestPrepayment(Extract.PracticePublic.PrepaymentUpdate request) {
            return base.Channel.RequestPrepayment(request);
        }
        
        public void RequestPrepayment(string PracticeId, string RequestId, System.IO.Stream Data) {
            Extract.PracticePublic.PrepaymentUpdate inValue = new Extract.PracticePublic.PrepaymentUpdate();
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            inValue.Data = Data;
            Extract.PracticePublic.RequestPrepaymentResponse retVal = ((Extract.PracticePublic.IPractice)(this)).RequestPrepayment(inValue);
        }
        
        public System.IO.Stream GetPrepaymentData(string PracticeId, string RequestId) {
            return base.Channel.GetPrepaymentData(PracticeId, RequestId);
        }
        
        public string ClinicalGetAttachmentData(string PracticeId, string PatientId, string DocumentId) {
            return base.Channel.ClinicalGetAttachmentData(PracticeId, PatientId, DocumentId);
        }
        
        public string ClinicalGetPatientXml(string PracticeId, string PatientId, bool DemographicsOnly) {
            return base.Channel.ClinicalGetPatientXml(PracticeId, PatientId, DemographicsOnly);
        }
        
        public string ClinicalGetPatientList(string PracticeId, string SearchString, System.Nullable<System.DateTime> DateOfBirth) {
            return base.Channel.ClinicalGetPatientList(PracticeId, SearchString, DateOfBirth);
        }
        
        public string ClinicalGetPatientListByDetails(string PracticeId, string Forename, string Surname, System.Nullable<System.DateTime> DateOfBirth) {
            return base.Channel.ClinicalGetPatientListByDetails(PracticeId, Forename, Surname, DateOfBirth);
        }
        
        public string GetPracticeDetails(string PracticeId) {
            return base.Channel.GetPracticeDetails(PracticeId);
        }
        
        public string GetCurrentUser(string PracticeId) {
            return base.Channel.GetCurrentUser(PracticeId);
        }
        
        public string GetUsers(string PracticeId) {
            return base.Channel.GetUsers(PracticeId);
        }
        
        public bool ClinicalWriteback(string PracticeId, string PatientId, string code, string term, string freetext, string attachmentFreetext, byte[] data) {
            return base.Channel.ClinicalWriteback(PracticeId, PatientId, code, term, freetext, attachmentFreetext, data);
        }
    }
}
