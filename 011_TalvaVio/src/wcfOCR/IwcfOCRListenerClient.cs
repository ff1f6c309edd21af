namespace TalvaVio.wcfOCR {
    
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class IwcfOCRListenerClient : System.ServiceModel.ClientBase<TalvaVio.wcfOCR.IwcfOCRListener>, TalvaVio.wcfOCR.IwcfOCRListener {
        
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
        
        public System.Threading.Tasks.Task SetTemporaryPathAsync(string temporaryPath) {
            return base.Channel.SetTemporaryPathAsync(temporaryPath);
        }
        
        public void SetLogLevel(bool detailedLog) {
            base.Channel.SetLogLevel(detailedLog);
        }
        
        public System.Threading.Tasks.Task SetLogLevelAsync(bool detailedLog) {
            return base.Channel.SetLogLevelAsync(detailedLog);
        }
        
        public void ConvertFile(string callerID, string inputFile, string outFile, string friendlyNameForLog, string ocrLanguage1, string ocrLanguage2, bool convertIfAlreadyContainsText, bool highPriority, string mergeID, int mergeTotal, int mergeOrder) {
            base.Channel.ConvertFile(callerID, inputFile, outFile, friendlyNameForLog, ocrLanguage1, ocrLanguage2, convertIfAlreadyContainsText, highPriority, mergeID, mergeTotal, mergeOrder);
        }
        
        public System.Threading.Tasks.Task ConvertFileAsync(string callerID, string inputFile, string outFile, string friendlyNameForLog, string ocrLanguage1, string ocrLanguage2, bool convertIfAlreadyContainsText, bool highPriority, string mergeID, int mergeTotal, int mergeOrder) {
            return base.Channel.ConvertFileAsync(callerID, inputFile, outFile, friendlyNameForLog, ocrLanguage1, ocrLanguage2, convertIfAlreadyContainsText, highPriority, mergeID, mergeTotal, mergeOrder);
        }
        
        public void ConvertPages(string callerID, string[] inputPages, string outFile, string ocrLanguage1, string ocrLanguage2) {
            base.Channel.ConvertPages(callerID, inputPages, outFile, ocrLanguage1, ocrLanguage2);
        }
        
        public System.Threading.Tasks.Task ConvertPagesAsync(string callerID, string[] inputPages, string outFile, string ocrLanguage1, string ocrLanguage2) {
            return base.Channel.ConvertPagesAsync(callerID, inputPages, outFile, ocrLanguage1, ocrLanguage2);
        }
        
        public int GetItemsInProgressCount() {
            return base.Channel.GetItemsInProgressCount();
        }
        
        public System.Threading.Tasks.Task<int> GetItemsInProgressCountAsync() {
            return base.Channel.GetItemsInProgressCountAsync();
        }
        
        public TalvaVio.wcfOCR.ConvertedDocument[] ReadyItems(string callerID) {
            return base.Channel.ReadyItems(callerID);
        }
        
        public System.Threading.Tasks.Task<TalvaVio.wcfOCR.ConvertedDocument[]> ReadyItemsAsync(string callerID) {
            return base.Channel.ReadyItemsAsync(callerID);
        }
        
        public TalvaVio.wcfOCR.ConvertedDocument NextReadyItem(string callerID) {
            return base.Channel.NextReadyItem(callerID);
        }
        
        public System.Threading.Tasks.Task<TalvaVio.wcfOCR.ConvertedDocument> NextReadyItemAsync(string callerID) {
            return base.Channel.NextReadyItemAsync(callerID);
        }
        
        public string[] GetInstalledLanguages() {
            return base.Channel.GetInstalledLanguages();
        }
        
        public System.Threading.Tasks.Task<string[]> GetInstalledLanguagesAsync() {
            return base.Channel.GetInstalledLanguagesAsync();
        }
        
        public void WriteToLog(string sInfo, bool isError) {
            base.Channel.WriteToLog(sInfo, isError);
        }
        
        public System.Threading.Tasks.Task WriteToLogAsync(string sInfo, bool isError) {
            return base.Channel.WriteToLogAsync(sInfo, isError);
        }
    }
}
