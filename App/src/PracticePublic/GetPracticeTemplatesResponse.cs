namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPracticeTemplatesResponse", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class GetPracticeTemplatesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/PracticeService.Models")]
        public PracticeTemplate[] GetPracticeTemplatesResult;
        
        public GetPracticeTemplatesResponse() {
        }
        
        public GetPracticeTemplatesResponse(PracticeTemplate[] GetPracticeTemplatesResult) {
            this.GetPracticeTemplatesResult = GetPracticeTemplatesResult;
        }
    }
}
