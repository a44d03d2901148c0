namespace App.UploadService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RetractUpload", WrapperNamespace="http://schemas.reportvendor.example/Upload", IsWrapped=true)]
    public class RetractUploadRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.reportvendor.example/Upload", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public RetractionRequest param;
        
        public RetractUploadRequest() {
        }
        
        public RetractUploadRequest(RetractionRequest param) {
            this.param = param;
        }
    }
}
