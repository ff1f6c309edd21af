namespace TalvaVio.wcfSPOCRHelper {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ConvertStatus", Namespace="http://schemas.datacontract.org/2004/07/TellaTra")]
    public class ConvertStatus : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool CompletedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ErrorMessageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool StatusField;
        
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
        public bool Completed {
            get {
                return this.CompletedField;
            }
            set {
                if ((this.CompletedField.Equals(value) != true)) {
                    this.CompletedField = value;
                    this.RaisePropertyChanged("Completed");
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
        public bool Status {
            get {
                return this.StatusField;
            }
            set {
                if ((this.StatusField.Equals(value) != true)) {
                    this.StatusField = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }

        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace TalvaVio.wcfSPOCRHelper {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class IwcfSPOCRClient : System.ServiceModel.ClientBase<IwcfSPOCR>, IwcfSPOCR {
        
        /// <remarks/>
        public IwcfSPOCRClient() {
        }
        
        /// <remarks/>
        public IwcfSPOCRClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public IwcfSPOCRClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public IwcfSPOCRClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public IwcfSPOCRClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        /// <remarks/>
        public void SetLogLevel(bool detailedLog) {
            base.Channel.SetLogLevel(detailedLog);
        }

        /// <remarks/>
        public System.Threading.Tasks.Task SetLogLevelAsync(bool detailedLog) {
            return base.Channel.SetLogLevelAsync(detailedLog);
        }

        /// <remarks/>
        public void AddControlledItem(string requestID, System.Guid siteID, System.Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, string convertedFileName, byte[] userToken) {
            base.Channel.AddControlledItem(requestID, siteID, webID, fileRelativeURL, ocrLang1, ocrLang2, convertIfContainsText, overwrite, convertedFileName, userToken);
        }

        /// <remarks/>
        public System.Threading.Tasks.Task AddControlledItemAsync(string requestID, System.Guid siteID, System.Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, string convertedFileName, byte[] userToken) {
            return base.Channel.AddControlledItemAsync(requestID, siteID, webID, fileRelativeURL, ocrLang1, ocrLang2, convertIfContainsText, overwrite, convertedFileName, userToken);
        }

        /// <remarks/>
        public void AddUnattendedItem(string requestID, System.Guid siteID, System.Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, string convertedFileName) {
            base.Channel.AddUnattendedItem(requestID, siteID, webID, fileRelativeURL, ocrLang1, ocrLang2, convertIfContainsText, convertedFileName);
        }

        /// <remarks/>
        public System.Threading.Tasks.Task AddUnattendedItemAsync(string requestID, System.Guid siteID, System.Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, string convertedFileName) {
            return base.Channel.AddUnattendedItemAsync(requestID, siteID, webID, fileRelativeURL, ocrLang1, ocrLang2, convertIfContainsText, convertedFileName);
        }

        /// <remarks/>
        public void AddMergeFolder(System.Guid siteID, System.Guid webID, string folderRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken) {
            base.Channel.AddMergeFolder(siteID, webID, folderRelativeURL, ocrLang1, ocrLang2, convertIfContainsText, overwrite, recursive, convertedFileName, userToken);
        }

        /// <remarks/>
        public System.Threading.Tasks.Task AddMergeFolderAsync(System.Guid siteID, System.Guid webID, string folderRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken) {
            return base.Channel.AddMergeFolderAsync(siteID, webID, folderRelativeURL, ocrLang1, ocrLang2, convertIfContainsText, overwrite, recursive, convertedFileName, userToken);
        }

        /// <remarks/>
        public void AddMergeSite(System.Guid siteID, System.Guid webID, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken) {
            base.Channel.AddMergeSite(siteID, webID, ocrLang1, ocrLang2, convertIfContainsText, overwrite, recursive, convertedFileName, userToken);
        }

        /// <remarks/>
        public System.Threading.Tasks.Task AddMergeSiteAsync(System.Guid siteID, System.Guid webID, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken) {
            return base.Channel.AddMergeSiteAsync(siteID, webID, ocrLang1, ocrLang2, convertIfContainsText, overwrite, recursive, convertedFileName, userToken);
        }

        /// <remarks/>
        public void ServeSiteMergeRequests(string siteID) {
            base.Channel.ServeSiteMergeRequests(siteID);
        }

        /// <remarks/>
        public System.Threading.Tasks.Task ServeSiteMergeRequestsAsync(string siteID) {
            return base.Channel.ServeSiteMergeRequestsAsync(siteID);
        }

        /// <remarks/>
        public ConvertStatus ControlledItemReady(string requestID) {
            return base.Channel.ControlledItemReady(requestID);
        }

        /// <remarks/>
        public System.Threading.Tasks.Task<ConvertStatus> ControlledItemReadyAsync(string requestID) {
            return base.Channel.ControlledItemReadyAsync(requestID);
        }
    }
}
