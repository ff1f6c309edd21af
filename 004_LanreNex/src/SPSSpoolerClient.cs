using System;
using System.ServiceModel;

namespace WcfScanSpooler
{
    /// <summary>
    /// Client copy of ValroRen's ISPSSpooler contract, with the one operation this service calls.
    /// </summary>
    [ServiceContract]
    public interface ISPSSpooler
    {
        [OperationContract]
        string UploadFile(string filePath, string fileName, Guid siteID, Guid webID, Guid listID, Guid itemID, bool deleteSourceItem, string rootFolder, byte[] token);
    }

    /// <summary>
    /// Takes its address and binding from the ISPSSpooler client endpoint in app.config.
    /// </summary>
    public class SPSSpoolerClient : ClientBase<ISPSSpooler>, ISPSSpooler
    {
        public string UploadFile(string filePath, string fileName, Guid siteID, Guid webID, Guid listID, Guid itemID, bool deleteSourceItem, string rootFolder, byte[] token)
        {
            return base.Channel.UploadFile(filePath, fileName, siteID, webID, listID, itemID, deleteSourceItem, rootFolder, token);
        }
    }
}
