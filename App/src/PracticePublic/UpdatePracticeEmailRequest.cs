namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UpdatePracticeEmail", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class UpdatePracticeEmailRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Practiceid;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        public int EmailId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        public bool Enabled;
        
        public UpdatePracticeEmailRequest() {
        }
        
        public UpdatePracticeEmailRequest(string Practiceid, int EmailId, bool Enabled) {
            this.Practiceid = Practiceid;
            this.EmailId = EmailId;
            this.Enabled = Enabled;
        }
    }
}
