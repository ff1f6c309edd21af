/*
 * WCF contract for the spooler service: upload a local file into a SharePoint folder as a given
 * user, and add or remove a web application's timer job.
 */
using System.ServiceModel;
using Microsoft.SharePoint;
using System;

namespace ValroRen
{
    [ServiceContract]
    public interface ISPSSpooler
    {
        [OperationContract]
        string UploadFile(string filePath, string fileName, System.Guid siteID, System.Guid webID, System.Guid listID, System.Guid itemID, bool deleteSourceItem, string rootFolder, byte[] token);
        [OperationContract]
        bool InstallJob(System.Guid appID);
        [OperationContract]
        void UninstallJob(System.Guid appID);
    }
}
