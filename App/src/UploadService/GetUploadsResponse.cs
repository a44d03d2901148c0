namespace App.UploadService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUploadsResponse", WrapperNamespace="http://schemas.reportvendor.example/Upload", IsWrapped=true)]
    public class GetUploadsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.reportvendor.example/Upload", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public UploadsResponse GetUploadsResult;
        
        public GetUploadsResponse() {
        }
        
        public GetUploadsResponse(UploadsResponse GetUploadsResult) {
            this.GetUploadsResult = GetUploadsResult;
        }
    }
}
