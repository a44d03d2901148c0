namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ClinicalWritebackResponse", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class ClinicalWritebackResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        public bool ClinicalWritebackResult;
        
        public ClinicalWritebackResponse() {
        }
        
        public ClinicalWritebackResponse(bool ClinicalWritebackResult) {
            this.ClinicalWritebackResult = ClinicalWritebackResult;
        }
    }
}
