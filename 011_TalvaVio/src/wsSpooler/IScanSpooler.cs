namespace TalvaVio.wsSpooler {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="wsSpooler.IScanSpooler")]
    public interface IScanSpooler {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IScanSpooler/Convert", ReplyAction="http://tempuri.org/IScanSpooler/ConvertResponse")]
        void Convert(string inputFile, string outputFileName, string languages, string requestID, string callerID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IScanSpooler/ConvertToSPS", ReplyAction="http://tempuri.org/IScanSpooler/ConvertToSPSResponse")]
        void ConvertToSPS(string inputFile, string outputFileName, string languages, string requestID, System.Guid site, System.Guid web, System.Guid list, System.Guid item, string rootFolder, byte[] userToken, string callerID, bool deleteSource);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IScanSpooler/ConvertStatus", ReplyAction="http://tempuri.org/IScanSpooler/ConvertStatusResponse")]
        string ConvertStatus(string requestID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IScanSpooler/WaitingItemsCount", ReplyAction="http://tempuri.org/IScanSpooler/WaitingItemsCountResponse")]
        int WaitingItemsCount();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IScanSpooler/GetTemporaryDirectory", ReplyAction="http://tempuri.org/IScanSpooler/GetTemporaryDirectoryResponse")]
        string GetTemporaryDirectory();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IScanSpooler/RemoveFromQueue", ReplyAction="http://tempuri.org/IScanSpooler/RemoveFromQueueResponse")]
        void RemoveFromQueue(string requestID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IScanSpooler/GetInstalledLanguages", ReplyAction="http://tempuri.org/IScanSpooler/GetInstalledLanguagesResponse")]
        string[] GetInstalledLanguages();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IScanSpooler/WriteToLog", ReplyAction="http://tempuri.org/IScanSpooler/WriteToLogResponse")]
        void WriteToLog(string sMessage, bool bError);
    }
}
