namespace TalvaVio.wcfOCR {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ConvertedDocument", Namespace="http://schemas.datacontract.org/2004/07/BelneLio")]
    [System.SerializableAttribute()]
    public class ConvertedDocument : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CallerIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ConvertStatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ErrorMessageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FriendlyNameForLogField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OriginPathField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ResultPathField;
        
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
        public string CallerID {
            get {
                return this.CallerIDField;
            }
            set {
                if ((object.ReferenceEquals(this.CallerIDField, value) != true)) {
                    this.CallerIDField = value;
                    this.RaisePropertyChanged("CallerID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ConvertStatus {
            get {
                return this.ConvertStatusField;
            }
            set {
                if ((this.ConvertStatusField.Equals(value) != true)) {
                    this.ConvertStatusField = value;
                    this.RaisePropertyChanged("ConvertStatus");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage {
            get {
                return this.ErrorMessageField;
            }
            set {
                if ((object.ReferenceEquals(this.ErrorMessageField, value) != true)) {
                    this.ErrorMessageField = value;
                    this.RaisePropertyChanged("ErrorMessage");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FriendlyNameForLog {
            get {
                return this.FriendlyNameForLogField;
            }
            set {
                if ((object.ReferenceEquals(this.FriendlyNameForLogField, value) != true)) {
                    this.FriendlyNameForLogField = value;
                    this.RaisePropertyChanged("FriendlyNameForLog");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OriginPath {
            get {
                return this.OriginPathField;
            }
            set {
                if ((object.ReferenceEquals(this.OriginPathField, value) != true)) {
                    this.OriginPathField = value;
                    this.RaisePropertyChanged("OriginPath");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ResultPath {
            get {
                return this.ResultPathField;
            }
            set {
                if ((object.ReferenceEquals(this.ResultPathField, value) != true)) {
                    this.ResultPathField = value;
                    this.RaisePropertyChanged("ResultPath");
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
