namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ClinicalGetPatientXml", WrapperNamespace="http://schemas.talvevo.example/Practice", IsWrapped=true)]
    public class ClinicalGetPatientXmlRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PatientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=2)]
        public bool DemographicsOnly;
        
        public ClinicalGetPatientXmlRequest() {
        }
        
        public ClinicalGetPatientXmlRequest(string PracticeId, string PatientId, bool DemographicsOnly) {
            this.PracticeId = PracticeId;
            this.PatientId = PatientId;
            this.DemographicsOnly = DemographicsOnly;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ClinicalGetPatientList", WrapperNamespace="http://schemas.talvevo.example/Practice", IsWrapped=true)]
    public class ClinicalGetPatientListRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string SearchString;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> DateOfBirth;
        
        public ClinicalGetPatientListRequest() {
        }
        
        public ClinicalGetPatientListRequest(string PracticeId, string SearchString, System.Nullable<System.DateTime> DateOfBirth) {
            this.PracticeId = PracticeId;
            this.SearchString = SearchString;
            this.DateOfBirth = DateOfBirth;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ClinicalGetPatientListByDetails", WrapperNamespace="http://schemas.talvevo.example/Practice", IsWrapped=true)]
    public class ClinicalGetPatientListByDetailsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Forename;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Surname;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> DateOfBirth;
        
        public ClinicalGetPatientListByDetailsRequest() {
        }
        
        public ClinicalGetPatientListByDetailsRequest(string PracticeId, string Forename, string Surname, System.Nullable<System.DateTime> DateOfBirth) {
            this.PracticeId = PracticeId;
            this.Forename = Forename;
            this.Surname = Surname;
            this.DateOfBirth = DateOfBirth;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ClinicalWriteback", WrapperNamespace="http://schemas.talvevo.example/Practice", IsWrapped=true)]
    public class ClinicalWritebackRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PatientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string code;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string term;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string freetext;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=5)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string attachmentFreetext;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=6)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        public byte[] data;
        
        public ClinicalWritebackRequest() {
        }
        
        public ClinicalWritebackRequest(string PracticeId, string PatientId, string code, string term, string freetext, string attachmentFreetext, byte[] data) {
            this.PracticeId = PracticeId;
            this.PatientId = PatientId;
            this.code = code;
            this.term = term;
            this.freetext = freetext;
            this.attachmentFreetext = attachmentFreetext;
            this.data = data;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RegisterPracticeCustomer", WrapperNamespace="http://schemas.talvevo.example/Practice", IsWrapped=true)]
    public class RegisterPracticeCustomerRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Email;
        
        public RegisterPracticeCustomerRequest() {
        }
        
        public RegisterPracticeCustomerRequest(string PracticeId, string Email) {
            this.PracticeId = PracticeId;
            this.Email = Email;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SubscribePractice", WrapperNamespace="http://schemas.talvevo.example/Practice", IsWrapped=true)]
    public class SubscribePracticeRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PaymentMethodId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string CustomerId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PriceId;
        
        public SubscribePracticeRequest() {
        }
        
        public SubscribePracticeRequest(string PracticeId, string PaymentMethodId, string CustomerId, string PriceId) {
            this.PracticeId = PracticeId;
            this.PaymentMethodId = PaymentMethodId;
            this.CustomerId = CustomerId;
            this.PriceId = PriceId;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UpdatePracticeSubscription", WrapperNamespace="http://schemas.talvevo.example/Practice", IsWrapped=true)]
    public class UpdatePracticeSubscriptionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string SubscriptionId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PriceId;
        
        public UpdatePracticeSubscriptionRequest() {
        }
        
        public UpdatePracticeSubscriptionRequest(string PracticeId, string SubscriptionId, string PriceId) {
            this.PracticeId = PracticeId;
            this.SubscriptionId = SubscriptionId;
            this.PriceId = PriceId;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RetrySubscribePractice", WrapperNamespace="http://schemas.talvevo.example/Practice", IsWrapped=true)]
    public class RetrySubscribePracticeRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PaymentMethodId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string CustomerId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string InvoiceId;
        
        public RetrySubscribePracticeRequest() {
        }
        
        public RetrySubscribePracticeRequest(string PracticeId, string PaymentMethodId, string CustomerId, string InvoiceId) {
            this.PracticeId = PracticeId;
            this.PaymentMethodId = PaymentMethodId;
            this.CustomerId = CustomerId;
            this.InvoiceId = InvoiceId;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RetrieveUpgradeDetails", WrapperNamespace="http://schemas.talvevo.example/Practice", IsWrapped=true)]
    public class RetrieveUpgradeDetailsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string CustomerId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string SubscriptionId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.example/Practice", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PriceId;
        
        public RetrieveUpgradeDetailsRequest() {
        }
        
        public RetrieveUpgradeDetailsRequest(string PracticeId, string CustomerId, string SubscriptionId, string PriceId) {
            this.PracticeId = PracticeId;
            this.CustomerId = CustomerId;
            this.SubscriptionId = SubscriptionId;
            this.PriceId = PriceId;
        }
    }
}
