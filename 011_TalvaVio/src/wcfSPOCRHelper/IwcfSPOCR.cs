namespace TalvaVio.wcfSPOCRHelper {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="wcfSPOCRHelper.IwcfSPOCR")]
    public interface IwcfSPOCR {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/SetLogLevel", ReplyAction="http://tempuri.org/IwcfSPOCR/SetLogLevelResponse")]
        void SetLogLevel(bool detailedLog);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/SetLogLevel", ReplyAction="http://tempuri.org/IwcfSPOCR/SetLogLevelResponse")]
        System.Threading.Tasks.Task SetLogLevelAsync(bool detailedLog);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/AddControlledItem", ReplyAction="http://tempuri.org/IwcfSPOCR/AddControlledItemResponse")]
        void AddControlledItem(string requestID, System.Guid siteID, System.Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, string convertedFileName, byte[] userToken);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/AddControlledItem", ReplyAction="http://tempuri.org/IwcfSPOCR/AddControlledItemResponse")]
        System.Threading.Tasks.Task AddControlledItemAsync(string requestID, System.Guid siteID, System.Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, string convertedFileName, byte[] userToken);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/AddUnattendedItem", ReplyAction="http://tempuri.org/IwcfSPOCR/AddUnattendedItemResponse")]
        void AddUnattendedItem(string requestID, System.Guid siteID, System.Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, string convertedFileName);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/AddUnattendedItem", ReplyAction="http://tempuri.org/IwcfSPOCR/AddUnattendedItemResponse")]
        System.Threading.Tasks.Task AddUnattendedItemAsync(string requestID, System.Guid siteID, System.Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, string convertedFileName);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/AddMergeFolder", ReplyAction="http://tempuri.org/IwcfSPOCR/AddMergeFolderResponse")]
        void AddMergeFolder(System.Guid siteID, System.Guid webID, string folderRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/AddMergeFolder", ReplyAction="http://tempuri.org/IwcfSPOCR/AddMergeFolderResponse")]
        System.Threading.Tasks.Task AddMergeFolderAsync(System.Guid siteID, System.Guid webID, string folderRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/AddMergeSite", ReplyAction="http://tempuri.org/IwcfSPOCR/AddMergeSiteResponse")]
        void AddMergeSite(System.Guid siteID, System.Guid webID, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/AddMergeSite", ReplyAction="http://tempuri.org/IwcfSPOCR/AddMergeSiteResponse")]
        System.Threading.Tasks.Task AddMergeSiteAsync(System.Guid siteID, System.Guid webID, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/ServeSiteMergeRequests", ReplyAction="http://tempuri.org/IwcfSPOCR/ServeSiteMergeRequestsResponse")]
        void ServeSiteMergeRequests(string siteID);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/ServeSiteMergeRequests", ReplyAction="http://tempuri.org/IwcfSPOCR/ServeSiteMergeRequestsResponse")]
        System.Threading.Tasks.Task ServeSiteMergeRequestsAsync(string siteID);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/ControlledItemReady", ReplyAction="http://tempuri.org/IwcfSPOCR/ControlledItemReadyResponse")]
        ConvertStatus ControlledItemReady(string requestID);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfSPOCR/ControlledItemReady", ReplyAction="http://tempuri.org/IwcfSPOCR/ControlledItemReadyResponse")]
        System.Threading.Tasks.Task<ConvertStatus> ControlledItemReadyAsync(string requestID);
    }
}
