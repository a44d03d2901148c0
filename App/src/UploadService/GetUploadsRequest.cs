namespace App.UploadService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUploads", WrapperNamespace="http://schemas.reportvendor.example/Upload", IsWrapped=true)]
    public class GetUploadsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.reportvendor.example/Upload", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public PracticeRequest param;
        
        public GetUploadsRequest() {
        }
        
        public GetUploadsRequest(PracticeRequest param) {
            this.param = param;
        }
    }
}
