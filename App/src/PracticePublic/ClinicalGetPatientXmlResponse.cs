namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ClinicalGetPatientXmlResponse", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class ClinicalGetPatientXmlResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ClinicalGetPatientXmlResult;
        
        public ClinicalGetPatientXmlResponse() {
        }
        
        public ClinicalGetPatientXmlResponse(string ClinicalGetPatientXmlResult) {
            this.ClinicalGetPatientXmlResult = ClinicalGetPatientXmlResult;
        }
    }
}
