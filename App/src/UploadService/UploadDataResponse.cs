namespace App.UploadService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UploadDataResponse", WrapperNamespace="http://schemas.reportvendor.example/Upload", IsWrapped=true)]
    public class UploadDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.reportvendor.example/Upload", Order=0)]
        public ErrorCode ErrorCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.reportvendor.example/Upload", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ErrorMessage;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.reportvendor.example/Upload", Order=2)]
        public ErrorState ErrorState;
        
        public UploadDataResponse() {
        }
        
        public UploadDataResponse(ErrorCode ErrorCode, string ErrorMessage, ErrorState ErrorState) {
            this.ErrorCode = ErrorCode;
            this.ErrorMessage = ErrorMessage;
            this.ErrorState = ErrorState;
        }
    }
}
