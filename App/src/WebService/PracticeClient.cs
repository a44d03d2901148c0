namespace App.WebService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class PracticeClient : System.ServiceModel.ClientBase<IPractice>, IPractice {
        
        public PracticeClient() {
        }
        
        public PracticeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PracticeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PracticeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PracticeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Request[] GetRequestList(string PracticeId, int LowestState, int HighestState, System.DateTime StartDate) {
            return base.Channel.GetRequestList(PracticeId, LowestState, HighestState, StartDate);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateRequestResponse IPractice.UpdateRequest(RequestUpdate request) {
            return base.Channel.UpdateRequest(request);
        }
        
        public void UpdateRequest(string InternalMessage, string NewState, string PracticeId, string RequestId, bool UpdateData, bool UpdateInternalMessage, System.IO.Stream Data) {
            RequestUpdate inValue = new RequestUpdate();
            inValue.InternalMessage = InternalMessage;
            inValue.NewState = NewState;
            inValue.PracticeId = PracticeId;
            inValue.RequestId = RequestId;
            inValue.UpdateData = UpdateData;
            inValue.UpdateInternalMessage = UpdateInternalMessage;
            inValue.Data = Data;
            UpdateRequestResponse retVal = ((IPractice)(this)).UpdateRequest(inValue);
        }
        
        public System.IO.Stream GetRequestData(string PracticeId, string RequestId, string DataType) {
            return base.Channel.GetRequestData(PracticeId, RequestId, DataType);
        }
        
        public void UpdatePracticeData(string PracticeId, string Type, string Data) {
            base.Channel.UpdatePracticeData(PracticeId, Type, Data);
        }
        
        public string GetPracticeData(string PracticeId, string Type) {
            return base.Channel.GetPracticeData(PracticeId, Type);
        }
        
        public void LogEvent(string PracticeId, string ClientName, string ClientVersion, string Type, string SubType, string Text1, string Text2, System.DateTime TimeStamp1, System.DateTime TimeStamp2, int Integer1, int Integer2, byte[] Binary1, byte[] Binary2) {
            base.Channel.LogEvent(PracticeId, ClientName, ClientVersion, Type, SubType, Text1, Text2, TimeStamp1, TimeStamp2, Integer1, Integer2, Binary1, Binary2);
        }
    }
}
