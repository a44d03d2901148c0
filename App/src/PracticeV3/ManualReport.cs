namespace App.PracticeV3 {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ManualReport", Namespace="http://schemas.datacontract.org/2004/07/PracticeService.Models")]
    [System.SerializableAttribute()]
    public class ManualReport : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CreatedByField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.DateTime> DateCompletedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.DateTime> DateCreatedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.DateTime> DateUpdatedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ExpiryTimeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InternalMessageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PatientAddressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.DateTime> PatientDateOfBirthField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PatientForenameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PatientSurnameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid ReportIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ReportOptionsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ReportReferenceField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ReportTypeField;
        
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
        public string CreatedBy {
            get {
                return this.CreatedByField;
            }
            set {
                if ((object.ReferenceEquals(this.CreatedByField, value) != true)) {
                    this.CreatedByField = value;
                    this.RaisePropertyChanged("CreatedBy");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> DateCompleted {
            get {
                return this.DateCompletedField;
            }
            set {
                if ((this.DateCompletedField.Equals(value) != true)) {
                    this.DateCompletedField = value;
                    this.RaisePropertyChanged("DateCompleted");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> DateCreated {
            get {
                return this.DateCreatedField;
            }
            set {
                if ((this.DateCreatedField.Equals(value) != true)) {
                    this.DateCreatedField = value;
                    this.RaisePropertyChanged("DateCreated");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> DateUpdated {
            get {
                return this.DateUpdatedField;
            }
            set {
                if ((this.DateUpdatedField.Equals(value) != true)) {
                    this.DateUpdatedField = value;
                    this.RaisePropertyChanged("DateUpdated");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ExpiryTime {
            get {
                return this.ExpiryTimeField;
            }
            set {
                if ((this.ExpiryTimeField.Equals(value) != true)) {
                    this.ExpiryTimeField = value;
                    this.RaisePropertyChanged("ExpiryTime");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InternalMessage {
            get {
                return this.InternalMessageField;
            }
            set {
                if ((object.ReferenceEquals(this.InternalMessageField, value) != true)) {
                    this.InternalMessageField = value;
                    this.RaisePropertyChanged("InternalMessage");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PatientAddress {
            get {
                return this.PatientAddressField;
            }
            set {
                if ((object.ReferenceEquals(this.PatientAddressField, value) != true)) {
                    this.PatientAddressField = value;
                    this.RaisePropertyChanged("PatientAddress");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> PatientDateOfBirth {
            get {
                return this.PatientDateOfBirthField;
            }
            set {
                if ((this.PatientDateOfBirthField.Equals(value) != true)) {
                    this.PatientDateOfBirthField = value;
                    this.RaisePropertyChanged("PatientDateOfBirth");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PatientForename {
            get {
                return this.PatientForenameField;
            }
            set {
                if ((object.ReferenceEquals(this.PatientForenameField, value) != true)) {
                    this.PatientForenameField = value;
                    this.RaisePropertyChanged("PatientForename");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PatientSurname {
            get {
                return this.PatientSurnameField;
            }
            set {
                if ((object.ReferenceEquals(this.PatientSurnameField, value) != true)) {
                    this.PatientSurnameField = value;
                    this.RaisePropertyChanged("PatientSurname");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid ReportId {
            get {
                return this.ReportIdField;
            }
            set {
                if ((this.ReportIdField.Equals(value) != true)) {
                    this.ReportIdField = value;
                    this.RaisePropertyChanged("ReportId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ReportOptions {
            get {
                return this.ReportOptionsField;
            }
            set {
                if ((object.ReferenceEquals(this.ReportOptionsField, value) != true)) {
                    this.ReportOptionsField = value;
                    this.RaisePropertyChanged("ReportOptions");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ReportReference {
            get {
                return this.ReportReferenceField;
            }
            set {
                if ((object.ReferenceEquals(this.ReportReferenceField, value) != true)) {
                    this.ReportReferenceField = value;
                    this.RaisePropertyChanged("ReportReference");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ReportType {
            get {
                return this.ReportTypeField;
            }
            set {
                if ((object.ReferenceEquals(this.ReportTypeField, value) != true)) {
                    this.ReportTypeField = value;
                    this.RaisePropertyChanged("ReportType");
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
