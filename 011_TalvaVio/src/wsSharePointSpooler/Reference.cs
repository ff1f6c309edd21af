namespace TalvaVio.wsSharePointSpooler {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="wsSharePointSpooler.ISPSSpooler")]
    public interface ISPSSpooler {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISPSSpooler/UploadFile", ReplyAction="http://tempuri.org/ISPSSpooler/UploadFileResponse")]
        string UploadFile(string filePath, string fileName, System.Guid siteID, System.Guid webID, System.Guid listID, System.Guid itemID, bool deleteSourceItem, string rootFolder, byte[] token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISPSSpooler/InstallJob", ReplyAction="http://tempuri.org/ISPSSpooler/InstallJobResponse")]
        bool InstallJob(System.Guid appID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISPSSpooler/UninstallJob", ReplyAction="http://tempuri.org/ISPSSpooler/UninstallJobResponse")]
        void UninstallJob(System.Guid appID);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class SPSSpoolerClient : System.ServiceModel.ClientBase<TalvaVio.wsSharePointSpooler.ISPSSpooler>, TalvaVio.wsSharePointSpooler.ISPSSpooler {
        
        public SPSSpoolerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string UploadFile(string filePath, string fileName, System.Guid siteID, System.Guid webID, System.Guid listID, System.Guid itemID, bool deleteSourceItem, string rootFolder, byte[] token) {
            return base.Channel.UploadFile(filePath, fileName, siteID, webID, listID, itemID, deleteSourceItem, rootFolder, token);
        }
        
        public bool InstallJob(System.Guid appID) {
            return base.Channel.InstallJob(appID);
        }
        
        public void UninstallJob(System.Guid appID) {
            base.Channel.UninstallJob(appID);
        }
    }
}
