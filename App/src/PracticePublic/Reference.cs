namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Request : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int dataSizeField;

        private bool dataSizeFieldSpecified;

        private System.DateTime dateAcceptedField;

        private bool dateAcceptedFieldSpecified;

        private System.DateTime dateCompletedField;

        private bool dateCompletedFieldSpecified;

        private System.DateTime dateCreatedField;

        private System.DateTime dateDeliveredToPracticeField;

        private bool dateDeliveredToPracticeFieldSpecified;

        private System.DateTime dateDeliveredToThirdPartyField;

        private bool dateDeliveredToThirdPartyFieldSpecified;

        private System.DateTime datePaidField;

        private bool datePaidFieldSpecified;

        private System.DateTime datePrepaymentCompletedField;

        private bool datePrepaymentCompletedFieldSpecified;

        private System.DateTime datePrepaymentRequestedField;

        private bool datePrepaymentRequestedFieldSpecified;

        private System.DateTime dateReadyToSignField;

        private bool dateReadyToSignFieldSpecified;

        private System.DateTime dateRejectedField;

        private bool dateRejectedFieldSpecified;

        private System.DateTime dateRetractedField;

        private bool dateRetractedFieldSpecified;

        private System.DateTime dateToExpireField;

        private bool dateToExpireFieldSpecified;

        private string idField;

        private string internalMessageField;

        private System.DateTime patientDateOfBirthField;

        private string patientForenamesField;

        private string patientNhsNoField;

        private string patientSurnameField;

        private string patientTitleField;

        private string practiceBonusTimeFrameField;

        private string practiceIdField;

        private int practicePaymentBonusField;

        private bool practicePaymentBonusFieldSpecified;

        private int practicePaymentFeeField;

        private bool practicePaymentFeeFieldSpecified;

        private PrepaymentState prepaymentStateField;

        private bool prepaymentStateFieldSpecified;

        private string stateField;

        private string thirdPartyIdField;

        private string thirdPartyKeyField;

        private string thirdPartyReferenceField;

        private string typeXmlField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int DataSize {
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

        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public System.DateTime DateAccepted {
            get {
                return this.dateAcceptedField;
            }
            set {
                this.dateAcceptedField = value;
                this.RaisePropertyChanged("DateAccepted");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateAcceptedSpecified {
            get {
                return this.dateAcceptedFieldSpecified;
            }
            set {
                this.dateAcceptedFieldSpecified = value;
                this.RaisePropertyChanged("DateAcceptedSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public System.DateTime DateCompleted {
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

        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public System.DateTime DateCreated {
            get {
                return this.dateCreatedField;
            }
            set {
                this.dateCreatedField = value;
                this.RaisePropertyChanged("DateCreated");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public System.DateTime DateDeliveredToPractice {
            get {
                return this.dateDeliveredToPracticeField;
            }
            set {
                this.dateDeliveredToPracticeField = value;
                this.RaisePropertyChanged("DateDeliveredToPractice");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateDeliveredToPracticeSpecified {
            get {
                return this.dateDeliveredToPracticeFieldSpecified;
            }
            set {
                this.dateDeliveredToPracticeFieldSpecified = value;
                this.RaisePropertyChanged("DateDeliveredToPracticeSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public System.DateTime DateDeliveredToThirdParty {
            get {
                return this.dateDeliveredToThirdPartyField;
            }
            set {
                this.dateDeliveredToThirdPartyField = value;
                this.RaisePropertyChanged("DateDeliveredToThirdParty");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateDeliveredToThirdPartySpecified {
            get {
                return this.dateDeliveredToThirdPartyFieldSpecified;
            }
            set {
                this.dateDeliveredToThirdPartyFieldSpecified = value;
                this.RaisePropertyChanged("DateDeliveredToThirdPartySpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public System.DateTime DatePaid {
            get {
                return this.datePaidField;
            }
            set {
                this.datePaidField = value;
                this.RaisePropertyChanged("DatePaid");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DatePaidSpecified {
            get {
                return this.datePaidFieldSpecified;
            }
            set {
                this.datePaidFieldSpecified = value;
                this.RaisePropertyChanged("DatePaidSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public System.DateTime DatePrepaymentCompleted {
            get {
                return this.datePrepaymentCompletedField;
            }
            set {
                this.datePrepaymentCompletedField = value;
                this.RaisePropertyChanged("DatePrepaymentCompleted");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DatePrepaymentCompletedSpecified {
            get {
                return this.datePrepaymentCompletedFieldSpecified;
            }
            set {
                this.datePrepaymentCompletedFieldSpecified = value;
                this.RaisePropertyChanged("DatePrepaymentCompletedSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public System.DateTime DatePrepaymentRequested {
            get {
                return this.datePrepaymentRequestedField;
            }
            set {
                this.datePrepaymentRequestedField = value;
                this.RaisePropertyChanged("DatePrepaymentRequested");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DatePrepaymentRequestedSpecified {
            get {
                return this.datePrepaymentRequestedFieldSpecified;
            }
            set {
                this.datePrepaymentRequestedFieldSpecified = value;
                this.RaisePropertyChanged("DatePrepaymentRequestedSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public System.DateTime DateReadyToSign {
            get {
                return this.dateReadyToSignField;
            }
            set {
                this.dateReadyToSignField = value;
                this.RaisePropertyChanged("DateReadyToSign");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateReadyToSignSpecified {
            get {
                return this.dateReadyToSignFieldSpecified;
            }
            set {
                this.dateReadyToSignFieldSpecified = value;
                this.RaisePropertyChanged("DateReadyToSignSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public System.DateTime DateRejected {
            get {
                return this.dateRejectedField;
            }
            set {
                this.dateRejectedField = value;
                this.RaisePropertyChanged("DateRejected");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateRejectedSpecified {
            get {
                return this.dateRejectedFieldSpecified;
            }
            set {
                this.dateRejectedFieldSpecified = value;
                this.RaisePropertyChanged("DateRejectedSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public System.DateTime DateRetracted {
            get {
                return this.dateRetractedField;
            }
            set {
                this.dateRetractedField = value;
                this.RaisePropertyChanged("DateRetracted");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateRetractedSpecified {
            get {
                return this.dateRetractedFieldSpecified;
            }
            set {
                this.dateRetractedFieldSpecified = value;
                this.RaisePropertyChanged("DateRetractedSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public System.DateTime DateToExpire {
            get {
                return this.dateToExpireField;
            }
            set {
                this.dateToExpireField = value;
                this.RaisePropertyChanged("DateToExpire");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateToExpireSpecified {
            get {
                return this.dateToExpireFieldSpecified;
            }
            set {
                this.dateToExpireFieldSpecified = value;
                this.RaisePropertyChanged("DateToExpireSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
                this.RaisePropertyChanged("Id");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public string InternalMessage {
            get {
                return this.internalMessageField;
            }
            set {
                this.internalMessageField = value;
                this.RaisePropertyChanged("InternalMessage");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public System.DateTime PatientDateOfBirth {
            get {
                return this.patientDateOfBirthField;
            }
            set {
                this.patientDateOfBirthField = value;
                this.RaisePropertyChanged("PatientDateOfBirth");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public string PatientForenames {
            get {
                return this.patientForenamesField;
            }
            set {
                this.patientForenamesField = value;
                this.RaisePropertyChanged("PatientForenames");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=17)]
        public string PatientNhsNo {
            get {
                return this.patientNhsNoField;
            }
            set {
                this.patientNhsNoField = value;
                this.RaisePropertyChanged("PatientNhsNo");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=18)]
        public string PatientSurname {
            get {
                return this.patientSurnameField;
            }
            set {
                this.patientSurnameField = value;
                this.RaisePropertyChanged("PatientSurname");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=19)]
        public string PatientTitle {
            get {
                return this.patientTitleField;
            }
            set {
                this.patientTitleField = value;
                this.RaisePropertyChanged("PatientTitle");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=20)]
        public string PracticeBonusTimeFrame {
            get {
                return this.practiceBonusTimeFrameField;
            }
            set {
                this.practiceBonusTimeFrameField = value;
                this.RaisePropertyChanged("PracticeBonusTimeFrame");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=21)]
        public string PracticeId {
            get {
                return this.practiceIdField;
            }
            set {
                this.practiceIdField = value;
                this.RaisePropertyChanged("PracticeId");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=22)]
        public int PracticePaymentBonus {
            get {
                return this.practicePaymentBonusField;
            }
            set {
                this.practicePaymentBonusField = value;
                this.RaisePropertyChanged("PracticePaymentBonus");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PracticePaymentBonusSpecified {
            get {
                return this.practicePaymentBonusFieldSpecified;
            }
            set {
                this.practicePaymentBonusFieldSpecified = value;
                this.RaisePropertyChanged("PracticePaymentBonusSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=23)]
        public int PracticePaymentFee {
            get {
                return this.practicePaymentFeeField;
            }
            set {
                this.practicePaymentFeeField = value;
                this.RaisePropertyChanged("PracticePaymentFee");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PracticePaymentFeeSpecified {
            get {
                return this.practicePaymentFeeFieldSpecified;
            }
            set {
                this.practicePaymentFeeFieldSpecified = value;
                this.RaisePropertyChanged("PracticePaymentFeeSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=24)]
        public PrepaymentState PrepaymentState {
            get {
                return this.prepaymentStateField;
            }
            set {
                this.prepaymentStateField = value;
                this.RaisePropertyChanged("PrepaymentState");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrepaymentStateSpecified {
            get {
                return this.prepaymentStateFieldSpecified;
            }
            set {
                this.prepaymentStateFieldSpecified = value;
                this.RaisePropertyChanged("PrepaymentStateSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=25)]
        public string State {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
                this.RaisePropertyChanged("State");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=26)]
        public string ThirdPartyId {
            get {
                return this.thirdPartyIdField;
            }
            set {
                this.thirdPartyIdField = value;
                this.RaisePropertyChanged("ThirdPartyId");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=27)]
        public string ThirdPartyKey {
            get {
                return this.thirdPartyKeyField;
            }
            set {
                this.thirdPartyKeyField = value;
                this.RaisePropertyChanged("ThirdPartyKey");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=28)]
        public string ThirdPartyReference {
            get {
                return this.thirdPartyReferenceField;
            }
            set {
                this.thirdPartyReferenceField = value;
                this.RaisePropertyChanged("ThirdPartyReference");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=29)]
        public string TypeXml {
            get {
                return this.typeXmlField;
            }
            set {
                this.typeXmlField = value;
                this.RaisePropertyChanged("TypeXml");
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PracticeIdFault : object, System.ComponentModel.INotifyPropertyChanged {

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class NewStateFault : object, System.ComponentModel.INotifyPropertyChanged {

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class RequestIdFault : object, System.ComponentModel.INotifyPropertyChanged {

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class UpdateStateFault : object, System.ComponentModel.INotifyPropertyChanged {

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DownloadStateFault : object, System.ComponentModel.INotifyPropertyChanged {

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/TripServicePublic")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class NoDataToDownloadFault : object, System.ComponentModel.INotifyPropertyChanged {

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRequestList", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class GetRequestListRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        public string PracticeId;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public int LowestState;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        public int HighestState;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=3)]
        public System.DateTime StartDate;
        
        public GetRequestListRequest() {
        }
        
        public GetRequestListRequest(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate) {
            this.PracticeId = PracticeId;
            this.LowestState = LowestState;
            this.HighestState = HighestState;
            this.StartDate = StartDate;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RequestUpdate", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class RequestUpdate {
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.talvevo.co.uk/Practice")]
        public string InternalMessage;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.talvevo.co.uk/Practice")]
        public string NewState;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.talvevo.co.uk/Practice")]
        public string PracticeId;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.talvevo.co.uk/Practice")]
        public string RequestId;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.talvevo.co.uk/Practice")]
        public bool UpdateData;

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.talvevo.co.uk/Practice")]
        public bool UpdateInternalMessage;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        public System.IO.Stream Data;
        
        public RequestUpdate() {
        }
        
        public RequestUpdate(string InternalMessage, string NewState, string PracticeId, string RequestId, bool UpdateData, bool UpdateInternalMessage, System.IO.Stream Data) {
            this.InternalMessage = InternalMessage;
            this.NewState = NewState;
            this.PracticeId = PracticeId;
            this.RequestId = RequestId;
            this.UpdateData = UpdateData;
            this.UpdateInternalMessage = UpdateInternalMessage;
            this.Data = Data;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRequestData", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class GetRequestDataRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        public string PracticeId;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public string RequestId;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        public string DataType;
        
        public GetRequestDataRequest() {
        }
        
        public GetRequestDataRequest(string PracticeId, string RequestId, string DataType) {
            this.PracticeId = PracticeId;
            this.RequestId = RequestId;
            this.DataType = DataType;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UpdatePracticeData", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class UpdatePracticeDataRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        public string PracticeId;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public string Type;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        public string Data;
        
        public UpdatePracticeDataRequest() {
        }
        
        public UpdatePracticeDataRequest(string PracticeId, string Type, string Data) {
            this.PracticeId = PracticeId;
            this.Type = Type;
            this.Data = Data;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPracticeData", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class GetPracticeDataRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        public string PracticeId;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public string Type;
        
        public GetPracticeDataRequest() {
        }
        
        public GetPracticeDataRequest(string PracticeId, string Type) {
            this.PracticeId = PracticeId;
            this.Type = Type;
        }
    }
}
