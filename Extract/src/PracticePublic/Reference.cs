namespace Extract.PracticePublic {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Request", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    [System.SerializableAttribute()]
    public partial class Request : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DataSizeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DateAcceptedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DateCompletedField;
        
        private System.DateTime DateCreatedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DateDeliveredToPracticeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DateDeliveredToThirdPartyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DatePrepaymentCompletedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DatePrepaymentRequestedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DateReadyToSignField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DateRejectedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DateRetractedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DateToExpireField;
        
        private string IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InternalMessageField;
        
        private System.DateTime PatientDateOfBirthField;
        
        private string PatientForenamesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PatientNhsNoField;
        
        private string PatientSurnameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PatientTitleField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PracticeBonusTimeFrameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PracticeIdField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int PracticePaymentBonusField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int PracticePaymentFeeField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private PrepaymentState PrepaymentStateField;

        private string StateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ThirdPartyIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ThirdPartyKeyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ThirdPartyReferenceField;
        
        private string TypeXmlField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public int DataSize {
            get {
                return this.DataSizeField;
            }
            set {
                if ((this.DataSizeField.Equals(value) != true)) {
                    this.DataSizeField = value;
                    this.RaisePropertyChanged("DataSize");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.DateTime DateAccepted {
            get {
                return this.DateAcceptedField;
            }
            set {
                if ((this.DateAcceptedField.Equals(value) != true)) {
                    this.DateAcceptedField = value;
                    this.RaisePropertyChanged("DateAccepted");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.DateTime DateCompleted {
            get {
                return this.DateCompletedField;
            }
            set {
                if ((this.DateCompletedField.Equals(value) != true)) {
                    this.DateCompletedField = value;
                    this.RaisePropertyChanged("DateCompleted");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.DateTime DateCreated {
            get {
                return this.DateCreatedField;
            }
            set {
                if ((this.DateCreatedField.Equals(value) != true)) {
                    this.DateCreatedField = value;
                    this.RaisePropertyChanged("DateCreated");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.DateTime DateDeliveredToPractice {
            get {
                return this.DateDeliveredToPracticeField;
            }
            set {
                if ((this.DateDeliveredToPracticeField.Equals(value) != true)) {
                    this.DateDeliveredToPracticeField = value;
                    this.RaisePropertyChanged("DateDeliveredToPractice");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.DateTime DateDeliveredToThirdParty {
            get {
                return this.DateDeliveredToThirdPartyField;
            }
            set {
                if ((this.DateDeliveredToThirdPartyField.Equals(value) != true)) {
                    this.DateDeliveredToThirdPartyField = value;
                    this.RaisePropertyChanged("DateDeliveredToThirdParty");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.DateTime DatePrepaymentCompleted {
            get {
                return this.DatePrepaymentCompletedField;
            }
            set {
                if ((this.DatePrepaymentCompletedField.Equals(value) != true)) {
                    this.DatePrepaymentCompletedField = value;
                    this.RaisePropertyChanged("DatePrepaymentCompleted");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.DateTime DatePrepaymentRequested {
            get {
                return this.DatePrepaymentRequestedField;
            }
            set {
                if ((this.DatePrepaymentRequestedField.Equals(value) != true)) {
                    this.DatePrepaymentRequestedField = value;
                    this.RaisePropertyChanged("DatePrepaymentRequested");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.DateTime DateReadyToSign {
            get {
                return this.DateReadyToSignField;
            }
            set {
                if ((this.DateReadyToSignField.Equals(value) != true)) {
                    this.DateReadyToSignField = value;
                    this.RaisePropertyChanged("DateReadyToSign");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.DateTime DateRejected {
            get {
                return this.DateRejectedField;
            }
            set {
                if ((this.DateRejectedField.Equals(value) != true)) {
                    this.DateRejectedField = value;
                    this.RaisePropertyChanged("DateRejected");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.DateTime DateRetracted {
            get {
                return this.DateRetractedField;
            }
            set {
                if ((this.DateRetractedField.Equals(value) != true)) {
                    this.DateRetractedField = value;
                    this.RaisePropertyChanged("DateRetracted");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.DateTime DateToExpire {
            get {
                return this.DateToExpireField;
            }
            set {
                if ((this.DateToExpireField.Equals(value) != true)) {
                    this.DateToExpireField = value;
                    this.RaisePropertyChanged("DateToExpire");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                if ((object.ReferenceEquals(this.IdField, value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string InternalMessage {
            get {
                return this.InternalMessageField;
            }
            set {
                if ((object.ReferenceEquals(this.InternalMessageField, value) != true)) {
                    this.InternalMessageField = value;
                    this.RaisePropertyChanged("InternalMessage");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.DateTime PatientDateOfBirth {
            get {
                return this.PatientDateOfBirthField;
            }
            set {
                if ((this.PatientDateOfBirthField.Equals(value) != true)) {
                    this.PatientDateOfBirthField = value;
                    this.RaisePropertyChanged("PatientDateOfBirth");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string PatientForenames {
            get {
                return this.PatientForenamesField;
            }
            set {
                if ((object.ReferenceEquals(this.PatientForenamesField, value) != true)) {
                    this.PatientForenamesField = value;
                    this.RaisePropertyChanged("PatientForenames");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string PatientNhsNo {
            get {
                return this.PatientNhsNoField;
            }
            set {
                if ((object.ReferenceEquals(this.PatientNhsNoField, value) != true)) {
                    this.PatientNhsNoField = value;
                    this.RaisePropertyChanged("PatientNhsNo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string PatientSurname {
            get {
                return this.PatientSurnameField;
            }
            set {
                if ((object.ReferenceEquals(this.PatientSurnameField, value) != true)) {
                    this.PatientSurnameField = value;
                    this.RaisePropertyChanged("PatientSurname");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string PatientTitle {
            get {
                return this.PatientTitleField;
            }
            set {
                if ((object.ReferenceEquals(this.PatientTitleField, value) != true)) {
                    this.PatientTitleField = value;
                    this.RaisePropertyChanged("PatientTitle");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string PracticeBonusTimeFrame {
            get {
                return this.PracticeBonusTimeFrameField;
            }
            set {
                if ((object.ReferenceEquals(this.PracticeBonusTimeFrameField, value) != true)) {
                    this.PracticeBonusTimeFrameField = value;
                    this.RaisePropertyChanged("PracticeBonusTimeFrame");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string PracticeId {
            get {
                return this.PracticeIdField;
            }
            set {
                if ((object.ReferenceEquals(this.PracticeIdField, value) != true)) {
                    this.PracticeIdField = value;
                    this.RaisePropertyChanged("PracticeId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public int PracticePaymentBonus {
            get {
                return this.PracticePaymentBonusField;
            }
            set {
                if ((this.PracticePaymentBonusField.Equals(value) != true)) {
                    this.PracticePaymentBonusField = value;
                    this.RaisePropertyChanged("PracticePaymentBonus");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public int PracticePaymentFee {
            get {
                return this.PracticePaymentFeeField;
            }
            set {
                if ((this.PracticePaymentFeeField.Equals(value) != true)) {
                    this.PracticePaymentFeeField = value;
                    this.RaisePropertyChanged("PracticePaymentFee");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public PrepaymentState PrepaymentState {
            get {
                return this.PrepaymentStateField;
            }
            set {
                if ((this.PrepaymentStateField.Equals(value) != true)) {
                    this.PrepaymentStateField = value;
                    this.RaisePropertyChanged("PrepaymentState");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string State {
            get {
                return this.StateField;
            }
            set {
                if ((object.ReferenceEquals(this.StateField, value) != true)) {
                    this.StateField = value;
                    this.RaisePropertyChanged("State");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string ThirdPartyId {
            get {
                return this.ThirdPartyIdField;
            }
            set {
                if ((object.ReferenceEquals(this.ThirdPartyIdField, value) != true)) {
                    this.ThirdPartyIdField = value;
                    this.RaisePropertyChanged("ThirdPartyId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string ThirdPartyKey {
            get {
                return this.ThirdPartyKeyField;
            }
            set {
                if ((object.ReferenceEquals(this.ThirdPartyKeyField, value) != true)) {
                    this.ThirdPartyKeyField = value;
                    this.RaisePropertyChanged("ThirdPartyKey");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string ThirdPartyReference {
            get {
                return this.ThirdPartyReferenceField;
            }
            set {
                if ((object.ReferenceEquals(this.ThirdPartyReferenceField, value) != true)) {
                    this.ThirdPartyReferenceField = value;
                    this.RaisePropertyChanged("ThirdPartyReference");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string TypeXml {
            get {
                return this.TypeXmlField;
            }
            set {
                if ((object.ReferenceEquals(this.TypeXmlField, value) != true)) {
                    this.TypeXmlField = value;
                    this.RaisePropertyChanged("TypeXml");
                }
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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ParameterFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    [System.SerializableAttribute()]
    public partial class ParameterFault : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PracticeIdFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    [System.SerializableAttribute()]
    public partial class PracticeIdFault : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="NewStateFault", Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    [System.SerializableAttribute()]
    public partial class NewStateFault : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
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
}
