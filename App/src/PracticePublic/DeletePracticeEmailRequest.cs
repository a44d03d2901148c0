namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DeletePracticeEmail", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class DeletePracticeEmailRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public int EmailId;
        
        public DeletePracticeEmailRequest() {
        }
        
        public DeletePracticeEmailRequest(string PracticeId, int EmailId) {
            this.PracticeId = PracticeId;
            this.EmailId = EmailId;
        }
    }
}
