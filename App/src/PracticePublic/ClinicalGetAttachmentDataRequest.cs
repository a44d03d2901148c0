namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ClinicalGetAttachmentData", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class ClinicalGetAttachmentDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PatientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string DocumentId;
        
        public ClinicalGetAttachmentDataRequest() {
        }
        
        public ClinicalGetAttachmentDataRequest(string PracticeId, string PatientId, string DocumentId) {
            this.PracticeId = PracticeId;
            this.PatientId = PatientId;
            this.DocumentId = DocumentId;
        }
    }
}
