namespace App.PracticeV2 {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="PrepaymentUpdate", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class PrepaymentUpdate {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string PracticeId;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string RequestId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream Data;
        
        public PrepaymentUpdate() {
        }
        
        public PrepaymentUpdate(string PracticeId, string RequestId, System.IO.Stream Data) {
            this.PracticeId = PracticeId;
            this.RequestId = RequestId;
            this.Data = Data;
        }
    }
}
