namespace App.PracticePublic {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RetractUpload", WrapperNamespace="http://schemas.talvevo.co.uk/Practice", IsWrapped=true)]
    public class RetractUploadRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.talvevo.co.uk/Practice", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public App.UploadService.RetractionRequest param;
        
        public RetractUploadRequest() {
        }
        
        public RetractUploadRequest(App.UploadService.RetractionRequest param) {
            this.param = param;
        }
    }
}
