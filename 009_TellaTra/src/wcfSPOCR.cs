/*
 * Exposes a WCF service whose operations do no work themselves but pass each call on to an event
 * that the hosting code subscribes to. The queueing operations start their handler asynchronously
 * through the delegate's BeginInvoke and return to the client at once, with no callback, so the
 * client learns nothing of the outcome. Only ControlledItemReady runs its handler synchronously
 * and returns its result to the client. Handlers must be attached before clients call, because an
 * operation whose event has no handler is skipped without notice.
 */
using System;
using System.Linq;
using System.ServiceModel;

namespace TellaTra
{
    /// <summary>
    /// With a single service instance, every client call reaches this same object, so handlers
    /// attached once serve all requests.
    /// </summary>
    [ServiceBehavior(Namespace = "http://www.lorlevo.com/wcfservices/", InstanceContextMode = InstanceContextMode.Single)]
    public class wcfSPOCR:IwcfSPOCR
    {
        public event SetLogLevelEvent OnSetLogLevel;
        public event LogEvent OnLog;
        public event AddControlledItemEvent OnAddControlledItem;
        public event AddUnattendedItemEvent OnAddUnattendedItem;
        public event ConvertStatusEvent OnControlledItemReady;
        public event AddMergeFolderEvent OnAddMergeFolder;
        public event AddMergeSiteEvent OnAddMergeSite;
        public event SiteMergeRequestsEvent OnServeSiteMergeRequests;

        #region IwcfSPOCR Members

        public void SetLogLevel(bool detailedLog)
        {
            // Runs on the caller's thread, unlike the queueing operations below.
            if (OnSetLogLevel != null) OnSetLogLevel(detailedLog);
        }

        public void AddControlledItem(string requestID, Guid siteID, Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite,string newFileName, byte[] userToken)
        {
            if (OnAddControlledItem != null) OnAddControlledItem.BeginInvoke(requestID, siteID, webID, fileRelativeURL, ocrLang1, ocrLang2, convertIfContainsText, overwrite,newFileName, userToken, null, null);
        }
        public void ServeSiteMergeRequests(string siteID)
        {
            if (OnServeSiteMergeRequests != null) OnServeSiteMergeRequests.BeginInvoke(siteID, null, null);
        }
        /// <summary>
        /// Has no fallback status: without a handler, the thrown exception reaches the client
        /// instead of a default value.
        /// </summary>
        public ConvertStatus ControlledItemReady(string requestID)
        {
            if (OnControlledItemReady != null)
                return OnControlledItemReady(requestID);
            else
                throw new ApplicationException("OnControlledItemReady not assigned");
        }

        public void AddUnattendedItem(string requestID, Guid siteID, Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText,string convertedFileName)
        {
            if (OnAddUnattendedItem != null) OnAddUnattendedItem.BeginInvoke(requestID, siteID, webID, fileRelativeURL, ocrLang1, ocrLang2, convertIfContainsText,convertedFileName, null, null);
        }
        public void AddMergeFolder(Guid siteID, Guid webID, string folderRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken)
        {
            if (OnAddMergeFolder != null) OnAddMergeFolder.BeginInvoke(siteID, webID, folderRelativeURL, ocrLang1, ocrLang2, convertIfContainsText, overwrite, recursive,convertedFileName, userToken, null, null);
        }
        public void AddMergeSite(Guid siteID, Guid webID, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken)
        {
            if (OnAddMergeSite != null) OnAddMergeSite.BeginInvoke(siteID, webID, ocrLang1, ocrLang2, convertIfContainsText, overwrite, recursive,convertedFileName, userToken, null, null);
        }

        #endregion
        
        /// <summary>
        /// Passes a message to the host's log handler, if one is attached, on the current thread.
        /// </summary>
        private void WriteToLog(string sInfo,bool isError)
        {
            if (OnLog != null) OnLog(sInfo, isError);
        }    
    }
}
