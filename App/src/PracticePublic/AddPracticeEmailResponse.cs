namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddPracticeEmailResponse", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class AddPracticeEmailResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        public bool AddPracticeEmailResult;
        
        public AddPracticeEmailResponse() {
        }
        
        public AddPracticeEmailResponse(bool AddPracticeEmailResult) {
            this.AddPracticeEmailResult = AddPracticeEmailResult;
        }
    }
}
