using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using BaseOCRLib;

namespace WcfScanSpooler
{
    [ServiceContract]
    public interface IScanSpooler
    {
        [OperationContract]
        void Convert(string inputFile, string outputFileName, string languages, string requestID, string callerID);
        [OperationContract]
        void ConvertToSPS(string inputFile, string outputFileName, string languages, string requestID, Guid site, Guid web, Guid list, Guid item, string rootFolder, byte[] userToken, string callerID, bool deleteSource);
        [OperationContract]
        string ConvertStatus(string requestID);
        [OperationContract]
        int WaitingItemsCount();
        [OperationContract]
        string GetTemporaryDirectory();
        [OperationContract]
        void RemoveFromQueue(string requestID);
        [OperationContract]
        string[] GetInstalledLanguages();
        [OperationContract]
        void WriteToLog(string sMessage, bool bError);
    }

    /// <summary>
    /// One instance serves every call; the hosting service attaches the events and keeps the
    /// queue. An event left unattached makes its call do nothing.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ScanSpooler : IScanSpooler
    {
        public event ConvertEvent OnConvertRequest;
        public event StatusEvent OnStatusEvent;
        public event RemoveFromQueueEvent OnRemoveEvent;
        public event LanguagesEvent OnLaguages;
        public event LogEvent OnLog;
        public event WaitingItemsEvent OnWaitingItems;

        /// <summary>
        /// Queues inputFile for conversion; the searchable PDF is written beside it as
        /// outputFileName. A bare file name is looked up in GetTemporaryDirectory.
        /// </summary>
        public void Convert(string inputFile, string outputFileName, string languages, string requestID, string callerID)
        {
            AddItem(inputFile, outputFileName, languages, requestID, callerID, null);
        }

        /// <summary>
        /// Queues inputFile for conversion; the PDF is then uploaded as outputFileName into the
        /// given SharePoint list (or rootFolder) through ISPSSpooler.UploadFile.
        /// </summary>
        public void ConvertToSPS(string inputFile, string outputFileName, string languages, string requestID, Guid site, Guid web, Guid list, Guid item, string rootFolder, byte[] userToken, string callerID, bool deleteSource)
        {
            SPSInfo sps = new SPSInfo();
            sps.siteID = site;
            sps.webID = web;
            sps.listID = list;
            sps.itemID = item;
            sps.rootFolder = rootFolder;
            sps.userToken = userToken;
            sps.deleteSourceItem = deleteSource;
            AddItem(inputFile, outputFileName, languages, requestID, callerID, sps);
        }

        private void AddItem(string inputFile, string outputFileName, string languages, string requestID, string callerID, SPSInfo sps)
        {
            SpoolInfo info = new SpoolInfo();
            info.InputDir = Path.IsPathRooted(inputFile) ? Path.GetDirectoryName(inputFile) : GetTemporaryDirectory();
            info.inputFile = Path.GetFileName(inputFile);
            info.convertedFile = info.InputDir + info.WorkName + ".pdf";
            info.outputDocName = outputFileName;
            info.languages = languages;
            info.requestID = requestID;
            info.spsData = sps;
            WriteToLog("Convert request " + requestID + " from " + callerID + ": " + inputFile + " -> " + outputFileName, false);
            if (OnConvertRequest != null) OnConvertRequest(info);
        }

        /// <summary>
        /// "NOTFOUND" for an unknown request, "INPROGRESS" until it is done, then the result: "OK"
        /// or the error text.
        /// </summary>
        public string ConvertStatus(string requestID)
        {
            SpoolStatus status = new SpoolStatus();
            status.requestID = requestID;
            status.result = "INPROGRESS";
            if (OnStatusEvent != null) OnStatusEvent(status);
            if (!status.exists) return "NOTFOUND";
            return status.result;
        }

        public int WaitingItemsCount()
        {
            SpoolCount count = new SpoolCount();
            if (OnWaitingItems != null) OnWaitingItems(count);
            return count.WaitingItemsCount;
        }

        /// <summary>
        /// The Temporary folder beside the service, with a trailing separator; created when missing.
        /// </summary>
        public string GetTemporaryDirectory()
        {
            string sPath = Path.Combine(globfuncs.AppFolder, "Temporary") + Path.DirectorySeparatorChar;
            if (!Directory.Exists(sPath)) Directory.CreateDirectory(sPath);
            return sPath;
        }

        public void RemoveFromQueue(string requestID)
        {
            if (OnRemoveEvent != null) OnRemoveEvent(requestID);
        }

        /// <summary>
        /// The names of the installed language packs, as Convert takes them (e.g. "ENGLISH").
        /// </summary>
        public string[] GetInstalledLanguages()
        {
            SortedDictionary<string, string> langs = new SortedDictionary<string, string>();
            if (OnLaguages != null) OnLaguages(langs);
            string[] result = new string[langs.Count];
            langs.Keys.CopyTo(result, 0);
            return result;
        }

        public void WriteToLog(string sMessage, bool bError)
        {
            if (OnLog != null) OnLog(sMessage, bError ? wsLogLevel.wsLogError : wsLogLevel.wsLogMessage);
        }
    }
}
