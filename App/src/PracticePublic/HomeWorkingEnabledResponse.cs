namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="HomeWorkingEnabledResponse", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class HomeWorkingEnabledResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        public bool HomeWorkingEnabledResult;
        
        public HomeWorkingEnabledResponse() {
        }
        
        public HomeWorkingEnabledResponse(bool HomeWorkingEnabledResult) {
            this.HomeWorkingEnabledResult = HomeWorkingEnabledResult;
        }
    }
}
