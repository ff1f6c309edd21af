/*
 * Polls the queue it shares with ConvertManager for items that carry spsData and whose conversion
 * has finished. ConvertManager completes items without spsData, and failed ones, itself, so only
 * successful SharePoint items reach this loop. Each item is picked under lockObject, uploaded
 * outside the lock, and its result is written back under the lock, one item per turn of the loop.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using BaseOCRLib;

namespace WcfScanSpooler
{
    /// <summary>
    /// Uploads the converted items that carry spsData through ISPSSpooler.UploadFile (the client
    /// endpoint in app.config) and completes them with its answer.
    /// </summary>
    public class SharePointManager
    {
        public List<SpoolInfo> WorkQueue;
        public object lockObject;
        public bool StopRequest = false;

        private bool mLogAllEvents = ConfigurationManager.AppSettings["LogLevel"] == "1";

        public void Run()
        {
            while (!StopRequest)
            {
                SpoolInfo item;
                lock (lockObject) item = WorkQueue.Find(si => si.spsData != null && si.ocrcompleted && !si.completed);
                if (item == null)
                {
                    Thread.Sleep(500);
                    continue;
                }

                string result;
                SPSSpoolerClient client = null;
                try
                {
                    // A new client is made for each upload. It is closed on success and aborted
                    // when anything threw, because a faulted WCF channel cannot be closed
                    // normally.
                    client = new SPSSpoolerClient();
                    SPSInfo sps = item.spsData;
                    result = client.UploadFile(item.convertedFile, item.outputDocName, sps.siteID, sps.webID, sps.listID, sps.itemID,
                        sps.deleteSourceItem, sps.rootFolder, sps.userToken);
                    client.Close();
                }
                catch (Exception ex)
                {
                    // Any exception text becomes the item's result, and the item is still
                    // completed below.
                    result = ex.Message;
                    if (client != null) client.Abort();
                }
                globfuncs.WriteToLog(mLogAllEvents, "SharePointManager. " + item.requestID + ": " + result, result == "OK" ? wsLogLevel.wsLogMessage : wsLogLevel.wsLogError);

                lock (lockObject)
                {
                    item.result = result;
                    item.completed = true;
                    item.dtCompleted = DateTime.Now;
                }
            }
        }
    }
}
