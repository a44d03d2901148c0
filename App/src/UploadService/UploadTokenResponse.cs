namespace App.UploadService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/ReportService")]
    public class UploadTokenResponse : RequestResponse {
        
        private string encryptionKeyField;
        
        private string uploadTokenField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string EncryptionKey {
            get {
                return this.encryptionKeyField;
            }
            set {
                this.encryptionKeyField = value;
                this.RaisePropertyChanged("EncryptionKey");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string UploadToken {
            get {
                return this.uploadTokenField;
            }
            set {
                this.uploadTokenField = value;
                this.RaisePropertyChanged("UploadToken");
            }
        }
    }
}
