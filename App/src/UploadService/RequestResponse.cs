namespace App.UploadService {
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UploadsResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RetractionResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UploadTokenResponse))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/ReportService")]
    public class RequestResponse : object, System.ComponentModel.INotifyPropertyChanged {
        
        private ErrorCode errorCodeField;
        
        private bool errorCodeFieldSpecified;
        
        private string errorMessageField;
        
        private ErrorState errorStateField;
        
        private bool errorStateFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ErrorCode ErrorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
                this.RaisePropertyChanged("ErrorCode");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ErrorCodeSpecified {
            get {
                return this.errorCodeFieldSpecified;
            }
            set {
                this.errorCodeFieldSpecified = value;
                this.RaisePropertyChanged("ErrorCodeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string ErrorMessage {
            get {
                return this.errorMessageField;
            }
            set {
                this.errorMessageField = value;
                this.RaisePropertyChanged("ErrorMessage");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public ErrorState ErrorState {
            get {
                return this.errorStateField;
            }
            set {
                this.errorStateField = value;
                this.RaisePropertyChanged("ErrorState");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ErrorStateSpecified {
            get {
                return this.errorStateFieldSpecified;
            }
            set {
                this.errorStateFieldSpecified = value;
                this.RaisePropertyChanged("ErrorStateSpecified");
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
