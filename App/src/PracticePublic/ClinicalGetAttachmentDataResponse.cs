namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ClinicalGetAttachmentDataResponse", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class ClinicalGetAttachmentDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ClinicalGetAttachmentDataResult;
        
        public ClinicalGetAttachmentDataResponse() {
        }
        
        public ClinicalGetAttachmentDataResponse(string ClinicalGetAttachmentDataResult) {
            this.ClinicalGetAttachmentDataResult = ClinicalGetAttachmentDataResult;
        }
    }
}
