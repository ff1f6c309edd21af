namespace TalvaVio.wcfOCR {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="wcfOCR.IwcfOCRListener")]
    public interface IwcfOCRListener {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/SetTemporaryPath", ReplyAction="http://tempuri.org/IwcfOCRListener/SetTemporaryPathResponse")]
        void SetTemporaryPath(string temporaryPath);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/SetTemporaryPath", ReplyAction="http://tempuri.org/IwcfOCRListener/SetTemporaryPathResponse")]
        System.Threading.Tasks.Task SetTemporaryPathAsync(string temporaryPath);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/SetLogLevel", ReplyAction="http://tempuri.org/IwcfOCRListener/SetLogLevelResponse")]
        void SetLogLevel(bool detailedLog);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/SetLogLevel", ReplyAction="http://tempuri.org/IwcfOCRListener/SetLogLevelResponse")]
        System.Threading.Tasks.Task SetLogLevelAsync(bool detailedLog);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/ConvertFile", ReplyAction="http://tempuri.org/IwcfOCRListener/ConvertFileResponse")]
        void ConvertFile(string callerID, string inputFile, string outFile, string friendlyNameForLog, string ocrLanguage1, string ocrLanguage2, bool convertIfAlreadyContainsText, bool highPriority, string mergeID, int mergeTotal, int mergeOrder);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/ConvertFile", ReplyAction="http://tempuri.org/IwcfOCRListener/ConvertFileResponse")]
        System.Threading.Tasks.Task ConvertFileAsync(string callerID, string inputFile, string outFile, string friendlyNameForLog, string ocrLanguage1, string ocrLanguage2, bool convertIfAlreadyContainsText, bool highPriority, string mergeID, int mergeTotal, int mergeOrder);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/ConvertPages", ReplyAction="http://tempuri.org/IwcfOCRListener/ConvertPagesResponse")]
        void ConvertPages(string callerID, string[] inputPages, string outFile, string ocrLanguage1, string ocrLanguage2);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/ConvertPages", ReplyAction="http://tempuri.org/IwcfOCRListener/ConvertPagesResponse")]
        System.Threading.Tasks.Task ConvertPagesAsync(string callerID, string[] inputPages, string outFile, string ocrLanguage1, string ocrLanguage2);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/GetItemsInProgressCount", ReplyAction="http://tempuri.org/IwcfOCRListener/GetItemsInProgressCountResponse")]
        int GetItemsInProgressCount();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/GetItemsInProgressCount", ReplyAction="http://tempuri.org/IwcfOCRListener/GetItemsInProgressCountResponse")]
        System.Threading.Tasks.Task<int> GetItemsInProgressCountAsync();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/ReadyItems", ReplyAction="http://tempuri.org/IwcfOCRListener/ReadyItemsResponse")]
        ConvertedDocument[] ReadyItems(string callerID);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/ReadyItems", ReplyAction="http://tempuri.org/IwcfOCRListener/ReadyItemsResponse")]
        System.Threading.Tasks.Task<ConvertedDocument[]> ReadyItemsAsync(string callerID);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/NextReadyItem", ReplyAction="http://tempuri.org/IwcfOCRListener/NextReadyItemResponse")]
        ConvertedDocument NextReadyItem(string callerID);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/NextReadyItem", ReplyAction="http://tempuri.org/IwcfOCRListener/NextReadyItemResponse")]
        System.Threading.Tasks.Task<ConvertedDocument> NextReadyItemAsync(string callerID);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/GetInstalledLanguages", ReplyAction="http://tempuri.org/IwcfOCRListener/GetInstalledLanguagesResponse")]
        string[] GetInstalledLanguages();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/GetInstalledLanguages", ReplyAction="http://tempuri.org/IwcfOCRListener/GetInstalledLanguagesResponse")]
        System.Threading.Tasks.Task<string[]> GetInstalledLanguagesAsync();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/WriteToLog", ReplyAction="http://tempuri.org/IwcfOCRListener/WriteToLogResponse")]
        void WriteToLog(string sInfo, bool isError);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/WriteToLog", ReplyAction="http://tempuri.org/IwcfOCRListener/WriteToLogResponse")]
        System.Threading.Tasks.Task WriteToLogAsync(string sInfo, bool isError);
    }
}
