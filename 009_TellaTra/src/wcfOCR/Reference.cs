namespace TellaTra.wcfOCR {
    using System.Runtime.Serialization;
    using System;
    
    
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


namespace TellaTra.wcfOCR {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class IwcfOCRListenerClient : System.ServiceModel.ClientBase<IwcfOCRListener>, IwcfOCRListener {
        
        public IwcfOCRListenerClient() {
        }
        
        public IwcfOCRListenerClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public IwcfOCRListenerClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IwcfOCRListenerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IwcfOCRListenerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void SetTemporaryPath(string temporaryPath) {
            base.Channel.SetTemporaryPath(temporaryPath);
        }
        
        public void SetLogLevel(bool detailedLog) {
            base.Channel.SetLogLevel(detailedLog);
        }
        
        public void ConvertFile(string callerID, string inputFile, string outFile, string friendlyNameForLog, string ocrLanguage1, string ocrLanguage2, bool convertIfAlreadyContainsText, bool highPriority, string mergeID, int mergeTotal, int mergeOrder) {
            base.Channel.ConvertFile(callerID, inputFile, outFile, friendlyNameForLog, ocrLanguage1, ocrLanguage2, convertIfAlreadyContainsText, highPriority, mergeID, mergeTotal, mergeOrder);
        }
        
        public void ConvertPages(string callerID, string[] inputPages, string outFile, string ocrLanguage1, string ocrLanguage2) {
            base.Channel.ConvertPages(callerID, inputPages, outFile, ocrLanguage1, ocrLanguage2);
        }
        
        public int GetItemsInProgressCount() {
            return base.Channel.GetItemsInProgressCount();
        }
        
        public TellaTra.wcfOCR.ConvertedDocument[] ReadyItems(string callerID) {
            return base.Channel.ReadyItems(callerID);
        }
        
        public TellaTra.wcfOCR.ConvertedDocument NextReadyItem(string callerID) {
            return base.Channel.NextReadyItem(callerID);
        }
        
        public string[] GetInstalledLanguages() {
            return base.Channel.GetInstalledLanguages();
        }
        
        public void WriteToLog(string sInfo, bool isError) {
            base.Channel.WriteToLog(sInfo, isError);
        }
    }
}
