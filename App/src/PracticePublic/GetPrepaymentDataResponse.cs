namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPrepaymentDataResponse", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class GetPrepaymentDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        public System.IO.Stream GetPrepaymentDataResult;
        
        public GetPrepaymentDataResponse() {
        }
        
        public GetPrepaymentDataResponse(System.IO.Stream GetPrepaymentDataResult) {
            this.GetPrepaymentDataResult = GetPrepaymentDataResult;
        }
    }
}
