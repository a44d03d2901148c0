namespace App.PracticeV3 {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SSOLoginDetails", Namespace="http://schemas.datacontract.org/2004/07/PracticeService.Models")]
    [System.SerializableAttribute()]
    public class SSOLoginDetails : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CDBField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TempTokenField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TokenField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CDB {
            get {
                return this.CDBField;
            }
            set {
                if ((object.ReferenceEquals(this.CDBField, value) != true)) {
                    this.CDBField = value;
                    this.RaisePropertyChanged("CDB");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TempToken {
            get {
                return this.TempTokenField;
            }
            set {
                if ((object.ReferenceEquals(this.TempTokenField, value) != true)) {
                    this.TempTokenField = value;
                    this.RaisePropertyChanged("TempToken");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Token {
            get {
                return this.TokenField;
            }
            set {
                if ((object.ReferenceEquals(this.TokenField, value) != true)) {
                    this.TokenField = value;
                    this.RaisePropertyChanged("Token");
                }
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
