namespace App.PracticeV3 {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UpdateRequestData", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class UpdateRequestData {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Message;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int NewState;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string PracticeId;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string RequestId;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool UpdateData;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public bool UpdateState;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream Data;
        
        public UpdateRequestData() {
        }
        
        public UpdateRequestData(string Message, int NewState, string PracticeId, string RequestId, bool UpdateData, bool UpdateState, System.IO.Stream Data) {
            this.Message = Message;
            this.NewState = NewState;
            this.PracticeId = PracticeId;
            this.RequestId = RequestId;
            this.UpdateData = UpdateData;
            this.UpdateState = UpdateState;
            this.Data = Data;
        }
    }
}
