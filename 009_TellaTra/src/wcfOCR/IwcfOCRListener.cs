namespace TellaTra.wcfOCR {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="wcfOCR.IwcfOCRListener")]
    public interface IwcfOCRListener {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/SetTemporaryPath", ReplyAction="http://tempuri.org/IwcfOCRListener/SetTemporaryPathResponse")]
        void SetTemporaryPath(string temporaryPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/SetLogLevel", ReplyAction="http://tempuri.org/IwcfOCRListener/SetLogLevelResponse")]
        void SetLogLevel(bool detailedLog);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/ConvertFile", ReplyAction="http://tempuri.org/IwcfOCRListener/ConvertFileResponse")]
        void ConvertFile(string callerID, string inputFile, string outFile, string friendlyNameForLog, string ocrLanguage1, string ocrLanguage2, bool convertIfAlreadyContainsText, bool highPriority, string mergeID, int mergeTotal, int mergeOrder);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/ConvertPages", ReplyAction="http://tempuri.org/IwcfOCRListener/ConvertPagesResponse")]
        void ConvertPages(string callerID, string[] inputPages, string outFile, string ocrLanguage1, string ocrLanguage2);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/GetItemsInProgressCount", ReplyAction="http://tempuri.org/IwcfOCRListener/GetItemsInProgressCountResponse")]
        int GetItemsInProgressCount();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/ReadyItems", ReplyAction="http://tempuri.org/IwcfOCRListener/ReadyItemsResponse")]
        TellaTra.wcfOCR.ConvertedDocument[] ReadyItems(string callerID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/NextReadyItem", ReplyAction="http://tempuri.org/IwcfOCRListener/NextReadyItemResponse")]
        TellaTra.wcfOCR.ConvertedDocument NextReadyItem(string callerID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/GetInstalledLanguages", ReplyAction="http://tempuri.org/IwcfOCRListener/GetInstalledLanguagesResponse")]
        string[] GetInstalledLanguages();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IwcfOCRListener/WriteToLog", ReplyAction="http://tempuri.org/IwcfOCRListener/WriteToLogResponse")]
        void WriteToLog(string sInfo, bool isError);
    }
}
