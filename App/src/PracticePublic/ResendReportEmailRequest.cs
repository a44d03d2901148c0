namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ResendReportEmail", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class ResendReportEmailRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string practiceId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string uploadToken;
        
        public ResendReportEmailRequest() {
        }
        
        public ResendReportEmailRequest(string practiceId, string uploadToken) {
            this.practiceId = practiceId;
            this.uploadToken = uploadToken;
        }
    }
}
