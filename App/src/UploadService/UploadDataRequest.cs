namespace App.UploadService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UploadData", WrapperNamespace="http://schemas.reportvendor.example/Upload", IsWrapped=true)]
    public class UploadDataRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.reportvendor.example/Upload")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PracticeId;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.reportvendor.example/Upload")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Token;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://schemas.reportvendor.example/Upload")]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string UserData;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.reportvendor.example/Upload", Order=0)]
        public System.IO.Stream Data;
        
        public UploadDataRequest() {
        }
        
        public UploadDataRequest(string PracticeId, string Token, string UserData, System.IO.Stream Data) {
            this.PracticeId = PracticeId;
            this.Token = Token;
            this.UserData = UserData;
            this.Data = Data;
        }
    }
}
