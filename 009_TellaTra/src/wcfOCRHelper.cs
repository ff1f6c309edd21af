/*
 * Declares callback delegate signatures and a WCF service contract through which callers submit
 * conversion requests for a single file, a folder or a whole site, and then query request status.
 * Several delegates share parameter shapes with contract operations, so a handler can forward a
 * call unchanged.
 */
using System;
using System.ServiceModel;
using TellaTra.wcfOCR;

namespace TellaTra
{
    /// <summary>
    /// Same parameters as WriteToLog on IwcfOCRListener.
    /// </summary>
    public delegate void LogEvent(string sInfo, bool isError);
    public delegate void SetLogLevelEvent(bool detailedLog);
    public delegate void SiteMergeRequestsEvent(string siteID);
    public delegate ConvertStatus ConvertStatusEvent(string requestID);

    [ServiceContract]
    public interface IwcfSPOCR
    {
        [OperationContract]
        void SetLogLevel(bool detailedLog);

        /// <summary>
        /// Unlike AddUnattendedItem, this takes an overwrite flag and a userToken.
        /// </summary>
        [OperationContract]
        void AddControlledItem(string requestID, Guid siteID, Guid webID, string fileRelativeURL,
                                    string ocrLang1, string ocrLang2, bool convertIfContainsText,
                                    bool overwrite, string convertedFileName, byte[] userToken);
        [OperationContract]
        void AddUnattendedItem(string requestID, Guid siteID, Guid webID, string fileRelativeURL,
                                    string ocrLang1, string ocrLang2, bool convertIfContainsText,
                                    string convertedFileName);
        /// <summary>
        /// The folder variant takes a folderRelativeURL; AddMergeSite below has none.
        /// </summary>
        [OperationContract]
        void AddMergeFolder(Guid siteID, Guid webID, string folderRelativeURL,
                                    string ocrLang1, string ocrLang2,
                                    bool convertIfContainsText,
                                    bool overwrite, bool recursive,
                                    string convertedFileName, byte[] userToken);
        [OperationContract]
        void AddMergeSite(Guid siteID, Guid webID,
                                    string ocrLang1, string ocrLang2,
                                    bool convertIfContainsText,
                                    bool overwrite, bool recursive,
                                    string convertedFileName, byte[] userToken);
        /// <summary>
        /// siteID arrives as a string here, while the Add operations take a Guid.
        /// </summary>
        [OperationContract]
        void ServeSiteMergeRequests(string siteID);
        /// <summary>
        /// Matches ConvertStatusEvent, keyed by the requestID passed to AddControlledItem.
        /// </summary>
        [OperationContract]
        ConvertStatus ControlledItemReady(string requestID);
    }
}
