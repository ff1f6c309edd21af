/*
 * Exposes the OCR service operations and passes each call to an event that the host subscribes to.
 * With no handler attached, the void operations do nothing. ReadyItems returns an empty list,
 * NextReadyItem and GetInstalledLanguages return null, and GetItemsInProgressCount returns -1.
 * ConvertFile runs its handler asynchronously, while every other operation waits for its handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using BelneLio;

namespace BelneLio
{
    #region WCF Service Code

    /// <summary>
    /// Single instance mode means one object serves every call, so the host's event subscriptions
    /// apply to all clients.
    /// </summary>
    [ServiceBehavior(Namespace = "http://www.lorlevo.example/wcfservices/",
            InstanceContextMode = InstanceContextMode.Single)]
    public class wcfOCRListener : IwcfOCRListener
    {
        public event IncomeEvent OnIncomeItem;
        public event IncomePagesEvent OnIncomePages;
        public event ActiveCountEvent OnActiveItemsCount;
        public event InstalledLanguagesEvent OnInstalledLanguages;
        public event ReadyItemsEvent OnGetReadyItems;
        public event NextReadyItemEvent OnNextReadyItem;
        public event TempPathEvent OnSetTempPath;
        public event SetLogLevelEvent OnSetLogLevel;
        public event LogEvent OnLog;


        public void SetTemporaryPath(string temporaryPath)
        {
            if (OnSetTempPath != null) OnSetTempPath(temporaryPath);
        }

        public void SetLogLevel(bool detailedLog)
        {
            if (OnSetLogLevel != null) OnSetLogLevel(detailedLog);
        }


        public void ConvertFile(string callerID, string inputFile, string outFile, string friendlyNameForLog, string ocrLanguage1, string ocrLanguage2, bool convertIfAlreadyContainsText, bool highPriority, string mergeID, int mergeTotal, int mergeOrder)
        {
            // BeginInvoke needs exactly one subscriber and returns at once. With no callback and
            // no EndInvoke, exceptions thrown by the handler never reach the client.
            if (OnIncomeItem != null) OnIncomeItem.BeginInvoke(callerID, inputFile, outFile, friendlyNameForLog, ocrLanguage1, ocrLanguage2, convertIfAlreadyContainsText, highPriority, mergeID, mergeTotal, mergeOrder, null, null);
        }

        public void ConvertPages(string callerID, List<string> inputPages, string outFile, string ocrLanguage1, string ocrLanguage2)
        {
            if (OnIncomePages != null) OnIncomePages(callerID, inputPages, outFile, ocrLanguage1, ocrLanguage2);
        }

        public List<ConvertedDocument> ReadyItems(string callerID)
        {
            if (OnLog != null) OnLog("Request for ready items", false);
            List<ConvertedDocument> result = new List<ConvertedDocument>();

            if (OnGetReadyItems != null)
            {
                // The handler fills the list it is given. The result stays empty when nothing is
                // ready.
                OnGetReadyItems(callerID, result);
            }
            else if (OnLog != null) OnLog("OnGetReadyItems is not assigned", true);

            return result;
        }

        public ConvertedDocument NextReadyItem(string callerID)
        {
            if (OnNextReadyItem != null) return OnNextReadyItem(callerID);
            else if (OnLog != null) OnLog("OnGetReadyItems is not assigned", true);

            return null;
        }

        public int GetItemsInProgressCount()
        {
            if (OnActiveItemsCount != null) return OnActiveItemsCount();

            // -1 tells the client that no count is available.
            return -1;
        }

        public string[] GetInstalledLanguages()
        {
            if (OnInstalledLanguages != null) return OnInstalledLanguages();
            
            return null;
        }

        public void WriteToLog(String sInfo, bool isError)
        {
            if (OnLog != null) OnLog(sInfo, isError);
        }

    }

    #endregion
}
