namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddPracticeTemplate", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class AddPracticeTemplateRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Name;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TemplateData;
        
        public AddPracticeTemplateRequest() {
        }
        
        public AddPracticeTemplateRequest(string PracticeId, string Name, string TemplateData) {
            this.PracticeId = PracticeId;
            this.Name = Name;
            this.TemplateData = TemplateData;
        }
    }
}
