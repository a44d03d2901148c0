namespace App.UploadService {
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RetractionRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UploadTokenRequest))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/ReportService")]
    public class PracticeRequest : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string practiceIdField;
        
        private string userDataField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string PracticeId {
            get {
                return this.practiceIdField;
            }
            set {
                this.practiceIdField = value;
                this.RaisePropertyChanged("PracticeId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string UserData {
            get {
                return this.userDataField;
            }
            set {
                this.userDataField = value;
                this.RaisePropertyChanged("UserData");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
