/*
 * Runs as a Windows service that hosts a WCF spooler object and turns its events into OCR
 * conversions of SharePoint files, sent to a remote OCR listener over an unsecured WSHttpBinding.
 * New items wait in incomeQueue, and one at a time passes through workQueue to a thread-pool
 * conversion. Controlled items are also tracked in controlledQueue, which a 10-second timer polls
 * on the listener; successful ones then pass through uploadQueue to a one-at-a-time upload worker.
 * Folder and site merge requests are first stored as rows of a SharePoint list on the root web,
 * then started in batches, and each supported file of a folder becomes an item grouped under the
 * folder ID. A slower timer expires old items and temporary files, and errors, plus progress when
 * detailed logging is on, go to a daily log file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Reflection;
using System.IO;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace TellaTra
{
    /// <summary>
    /// Signatures of the events the spooler raises; StartSpooler attaches a handler of this class
    /// to each. A controlled item carries a user token and an overwrite flag, and its outcome can
    /// later be asked for by request ID.
    /// </summary>
    public delegate void AddControlledItemEvent(string requestID, Guid siteID, Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, Boolean convertIfContainsText, Boolean overwrite, string newFileName, Byte[] userToken);
    public delegate void AddMergeFolderEvent(Guid siteID, Guid webID, string folderRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, Byte[] userToken);
    public delegate void AddMergeSiteEvent(Guid siteID, Guid webID, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, Byte[] userToken);
    /// <summary>
    /// Unattended items carry no overwrite flag or user token, and their handler never puts them in
    /// controlledQueue, so OnControlledItemReady answers NOTEXISTS for their request ID.
    /// </summary>
    public delegate void AddUnattendedItemEvent(string requestID, Guid siteID, Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, Boolean convertIfContainsText, string newFileName);

    public class svcSPOCRService : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Title of the SharePoint list, on a site collection's root web, that holds one row per
        /// folder queued for merging; AddMergeFolderToQueue creates it on first use.
        /// </summary>
        private const string mergeJob = "Lorlevo OCR Merge";
        /// <summary>
        /// Request ID passed to the converter by StartConversion for any item whose own RequestID
        /// is null or empty.
        /// </summary>
        private const string myCallerID = "F1D7F81F-C1D4-47A2-B9FE-1538798121E3";
        /// <summary>
        /// Working directories built in OnStart under the directory holding this assembly:
        /// Temporary, Log, and the in and out folders inside Temporary. Each ends with a directory
        /// separator so file names can be appended directly.
        /// </summary>
        private string mTemporaryPath;
        private string mLogPath;
        private string mInPath;
        private string mOutPath;

        /// <summary>
        /// Serializes appends to the daily log file, since WriteToLog is called from timer and
        /// thread-pool callbacks as well as from spooler events.
        /// </summary>
        private static readonly object _loglocker = new object();

        /// <summary>
        /// ocrTimer is off until a controlled or merge item is added, and re-arms itself after each
        /// pass only while an open tracked item remains; clearTimer drives the periodic cleanup.
        /// </summary>
        private System.Timers.Timer ocrTimer;
        private System.Timers.Timer clearTimer;
        /// <summary>
        /// Hosts the spooler instance so its operations can be called; closed in OnStop.
        /// </summary>
        private ServiceHost shost;
        private wcfSPOCR spooler;
        /// <summary>
        /// incomeQueue holds items waiting for conversion, newest at index 0; workQueue holds the
        /// item being converted; controlledQueue holds items whose outcome is tracked, with later
        /// merge files attached under the first item of their group. All three are guarded by
        /// _queuelocker.
        /// </summary>
        private List<ConvertItem> incomeQueue;
        private List<ConvertItem> controlledQueue;
        private List<ConvertItem> workQueue;
        /// <summary>
        /// uploadQueue and uploadWorkQueue mirror incomeQueue and workQueue for uploading converted
        /// results, and are guarded by _uploadqueuelocker.
        /// </summary>
        private List<ConvertItem> uploadQueue;
        private List<ConvertItem> uploadWorkQueue;

        /// <summary>
        /// Set from the LogLevel setting in OnStart and changeable by the spooler at runtime; when
        /// false, WriteToLog writes errors only.
        /// </summary>
        bool logAllEvents = false;
        /// <summary>
        /// ocrTimer_Elapsed takes _queuelocker and then _uploadqueuelocker inside it; no code here
        /// takes them in the opposite order.
        /// </summary>
        private static readonly object _queuelocker = new object();
        private static readonly object _uploadqueuelocker = new object();

        /// <summary>
        /// Shared by every proxy and every ConvertItem; both are set in OnStart before the spooler
        /// host opens.
        /// </summary>
        private EndpointAddress endpoint = null;
        private Binding binding = null;
        /// <summary>
        /// Set when the service object is created, so ClearItems does no expiry work until at least
        /// an hour after that.
        /// </summary>
        private DateTime lastClearTime = System.DateTime.Now;
        /// <summary>
        /// Only sets the service name; all runtime state is built in OnStart.
        /// </summary>
        public svcSPOCRService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Detailed logging is on only when LogLevel is exactly "1"; a missing or different
            // value leaves only errors logged.
            logAllEvents = (System.Configuration.ConfigurationManager.AppSettings["LogLevel"] == "1");
            
            // The OCRService setting holds the listener address; a missing value makes new Uri
            // throw, which aborts OnStart.
            string sPath = System.Configuration.ConfigurationManager.AppSettings["OCRService"];

            this.endpoint = new EndpointAddress(new Uri(sPath));

            // No transport or message security is used, and replies up to int.MaxValue bytes are
            // accepted.
            this.binding = new WSHttpBinding(SecurityMode.None);
            (this.binding as WSHttpBinding).MaxReceivedMessageSize = int.MaxValue;

            // Cuts the path at its last separator, keeping only the directory that holds the
            // assembly; Temporary and Log are created beneath it.
            sPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            sPath = sPath.Substring(0, sPath.LastIndexOf(Path.DirectorySeparatorChar));
            mTemporaryPath = Path.Combine(sPath, "Temporary") + Path.DirectorySeparatorChar;
            if (!System.IO.Directory.Exists(mTemporaryPath)) System.IO.Directory.CreateDirectory(mTemporaryPath);

            mLogPath = Path.Combine(sPath, "Log") + Path.DirectorySeparatorChar;
            if (!System.IO.Directory.Exists(mLogPath)) System.IO.Directory.CreateDirectory(mLogPath);

            mInPath =  mTemporaryPath + "in" + Path.DirectorySeparatorChar;
            if (!System.IO.Directory.Exists(mInPath)) System.IO.Directory.CreateDirectory(mInPath);

            mOutPath =  mTemporaryPath + "out" + Path.DirectorySeparatorChar;
            if (!System.IO.Directory.Exists(mOutPath)) System.IO.Directory.CreateDirectory(mOutPath);

            // Created disabled; the add handlers enable it, and ocrTimer_Elapsed turns it off
            // while it runs and re-arms it only while work remains.
            ocrTimer = new System.Timers.Timer();
            ocrTimer.Interval = 10 * 1000; // 10 seconds
            ocrTimer.Enabled = false;
            ocrTimer.Elapsed += new System.Timers.ElapsedEventHandler(ocrTimer_Elapsed);

            clearTimer = new System.Timers.Timer();
            clearTimer.Interval = 360 * 1000; // 6 minutes
            clearTimer.Elapsed += new System.Timers.ElapsedEventHandler(clearTimer_Elapsed);
            clearTimer.Enabled = true;
            
            // The queues must exist before StartSpooler opens the host, because every handler
            // locks and reads them.
            incomeQueue = new List<ConvertItem>();
            controlledQueue = new List<ConvertItem>();
            workQueue = new List<ConvertItem>();
            uploadQueue = new List<ConvertItem>();
            uploadWorkQueue = new List<ConvertItem>();

            // Files left in the in and out folders by an earlier run are deleted regardless of
            // age.
            ClearDirectory(mInPath, true);
            ClearDirectory(mOutPath, true);

            StartSpooler();
        }

        /// <summary>
        /// Fires every 6 minutes, but ClearItems itself limits the real work to once an hour.
        /// </summary>
        void clearTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ClearItems();
        }

        /// <summary>
        /// Deletes the files directly in dirPath, not in subfolders: all of them when
        /// unconditional, otherwise only those created more than 3 days ago. A file that cannot be
        /// read or deleted is skipped; a missing dirPath makes GetFiles throw to the caller.
        /// </summary>
        private void ClearDirectory(string dirPath, bool unconditional)
        {
            string[] files = System.IO.Directory.GetFiles(dirPath);
            foreach (string filePath in files)
            {
                try
                {
                    TimeSpan ts = new TimeSpan();
                    ts = System.DateTime.Now - System.IO.File.GetCreationTime(filePath);
                    if (unconditional || ts.TotalDays > 3) System.IO.File.Delete(filePath);
                }
                catch { }// can happen sometimes. don't care
            }
        }

        /// <summary>
        /// At most once an hour, expires controlled items older than 2 hours together with their
        /// local result files, then deletes temporary files older than 3 days. With lastClearTime
        /// at minute 0 and calls every 6 minutes, calls at minutes 6 through 54 return at once and
        /// the first call an hour or more later does the work.
        /// </summary>
        private void ClearItems()
        {
            if ((System.DateTime.Now - lastClearTime).TotalHours < 1) return;

            lock (_queuelocker)
            {
                lastClearTime = System.DateTime.Now;

                // delete old items in controlled queue
                for (int i = controlledQueue.Count - 1; i >= 0; i--)
                {
                    try
                    {
                        ConvertItem cvtItem = controlledQueue[i];
                        TimeSpan ts = new TimeSpan();
                        ts = System.DateTime.Now - cvtItem.Created;
                        // An expired item is marked Completed and dropped, so a later
                        // OnControlledItemReady for its request ID gets NOTEXISTS.
                        if (ts.TotalHours > 2)
                        {
                            cvtItem.Completed = true;
                            // The merge members' result files are deleted only when the group
                            // item's own result file still exists.
                            if (!string.IsNullOrEmpty(cvtItem.InnerDestName) && File.Exists(cvtItem.InnerDestName))
                            {
                                try { File.Delete(cvtItem.InnerDestName); }
                                catch { }
                                foreach (ConvertItem subCvtItem in cvtItem.MergeItems)
                                {
                                    try { File.Delete(subCvtItem.InnerDestName); }
                                    catch { }
                                }
                            }
                            controlledQueue.Remove(cvtItem);

                        }
                    }
                    catch
                    { 
                        // ignore
                    }
                }
            }
            // The directory sweeps run outside _queuelocker, so only the queue work blocks the
            // other handlers.
            ClearDirectory(mInPath, false);
            ClearDirectory(mOutPath, false);
        }

        /// <summary>
        /// Polls the listener once for every open controlled item. A failed conversion marks the
        /// item completed with the listener's error; a successful one goes to the upload worker, or
        /// to the front of uploadQueue if an upload is running. Merge group items leave
        /// controlledQueue once the listener answers, while plain controlled items stay until
        /// OnControlledItemReady collects them.
        /// </summary>
        private void ocrTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            int nOperations = 0;
            // Switched off for the whole pass, so timer ticks do not overlap while the listener is
            // being called.
            ocrTimer.Enabled = false;

            try
            {
                // A new proxy is created for each pass and closed in the finally block; a failure
                // while closing is ignored.
                wcfOCR.IwcfOCRListenerClient proxy = new TellaTra.wcfOCR.IwcfOCRListenerClient(this.binding, this.endpoint);
                try
                {
                    lock (_queuelocker)
                    {
                        for (int i = controlledQueue.Count - 1; i >= 0; i--)
                        {
                            try
                            {
                                ConvertItem cvtItem = controlledQueue[i];
                                if (cvtItem.Completed) continue;
                                nOperations++;
                                // On a null reply nothing changes, and since nOperations was
                                // counted, the timer re-arms and asks again in 10 seconds.
                                wcfOCR.ConvertedDocument status = proxy.NextReadyItem(cvtItem.RequestID);
                                if (status != null)
                                {
                                    if (!status.ConvertStatus) 
                                    {
                                        cvtItem.ErrorAction();
                                        cvtItem.Completed = true;
                                        cvtItem.ConvertStatus = false;
                                        cvtItem.ErrorMessage = status.ErrorMessage;
                                    }
                                    else
                                    {
                                        // Same one-at-a-time scheme as conversion: start directly
                                        // when no upload runs, otherwise insert at index 0, which
                                        // StartUpload takes next.
                                        lock (_uploadqueuelocker)
                                        {
                                            if (uploadWorkQueue.Count < 1)
                                                AddItemToUploadWorkQueue(cvtItem);
                                            else
                                                uploadQueue.Insert(0, cvtItem);
                                        }
                                    }
                                    // Only merge group items are removed here; an item with an
                                    // empty MergeID, from spooler_OnAddControlledItem, stays so
                                    // that OnControlledItemReady can report it.
                                    if (!string.IsNullOrEmpty(cvtItem.MergeID)) controlledQueue.RemoveAt(i);
                                }
                            }
                            catch (System.Exception ex2)
                            {
                                // An error on one item is logged and the loop goes on with the
                                // rest.
                                WriteToLog("OCRTimer. Local Error: " + ex2.Message, true);
                            }
                        }
                    }
                }
                finally
                {
                    try { proxy.Close(); }
                    catch { }
                }
                // E.g. three tracked items that are all completed give nOperations 0, so the timer
                // stays off until another controlled or merge item is added.
                if (nOperations > 0) ocrTimer.Enabled = true;
            }
            catch (System.Exception ex)
            {
                WriteToLog("OCRTimer. Global Error: " + ex.Message, true);
                // After a failure outside the per-item handling, such as the proxy not being
                // created, the timer is re-armed so that polling is tried again.
                ocrTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Attaches this class's handlers to every spooler event before the host opens, then hosts
        /// that single spooler instance; with no base addresses passed, the endpoints it listens on
        /// come from configuration. A failure is logged and the service keeps running without a
        /// listening host.
        /// </summary>
        private void StartSpooler()
        {
            try
            {
                this.spooler = new wcfSPOCR();
                this.spooler.OnLog += new LogEvent(this.WriteToLog);
                this.spooler.OnSetLogLevel += new SetLogLevelEvent(spooler_OnSetLogLevel);
                this.spooler.OnAddControlledItem += new AddControlledItemEvent(spooler_OnAddControlledItem);
                this.spooler.OnControlledItemReady += new ConvertStatusEvent(spooler_OnControlledItemReady);
                this.spooler.OnAddUnattendedItem += new AddUnattendedItemEvent(spooler_OnAddUnattendedItem);
                this.spooler.OnAddMergeFolder += new AddMergeFolderEvent(spooler_OnAddMergeFolder);
                this.spooler.OnAddMergeSite += new AddMergeSiteEvent(spooler_OnAddMergeSite);
                this.spooler.OnServeSiteMergeRequests += new SiteMergeRequestsEvent(spooler_OnServeSiteMergeRequests);
                this.shost = new ServiceHost(this.spooler,new Uri[] { });
                this.shost.Open();
            }
            catch (Exception e)
            {
                WriteToLog("Start Spooler error: " + e.Message, true);
            }
        }

        /// <summary>
        /// Unattended items are converted but never tracked: they skip controlledQueue and do not
        /// start ocrTimer.
        /// </summary>
        void spooler_OnAddUnattendedItem(string requestID, Guid siteID, Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, string newFileName)
        {
            ConvertItem item = new ConvertItem(ConvertItemType.ciUnattended);
            item.RequestID = requestID;
            item.SiteID = siteID;
            item.WebID = webID;
            item.SourceFileRelativeURL = fileRelativeURL;
            item.DestinationFileName = newFileName;
            item.InputDirectory = mInPath;
            item.OutputDirectory = mOutPath;
            item.ConvertIfContainsText = convertIfContainsText;
            item.Binding = binding;
            item.Endpoint = endpoint;
            item.OCRLanguage1 = ocrLang1;
            item.OCRLanguage2 = ocrLang2;
            item.OnLog += new LogEvent(WriteToLog);
            WriteToLog("OnAddUnattendedItem. Input: " + item.FriendlyNameForLog + "; output: " + newFileName, false);
            // Starts conversion at once when nothing is converting; otherwise inserts at index 0,
            // and StartConversion always takes index 0 next, so the most recently queued item is
            // served first.
            lock (_queuelocker)
            {
                if (workQueue.Count < 1) AddItemToWorkQueue(item); 
                    else incomeQueue.Insert(0,item);
            }
        }

        /// <summary>
        /// Reports a controlled item's outcome by request ID. If the item is found and completed,
        /// it returns the item's status and error and removes it. If the item is found but still
        /// open, it returns Completed false. If the item is not found, it returns Completed true,
        /// Status false and NOTEXISTS; this also covers a second call for an item already collected
        /// or expired.
        /// </summary>
        ConvertStatus spooler_OnControlledItemReady(string requestID)
        {
            ConvertStatus status = new ConvertStatus();
            status.Completed = false;

            try
            {
                bool found = false;
                lock (_queuelocker)
                {
                    // Scans from the end and stops at the first match, so a duplicated request ID
                    // is answered from the most recently added entry.
                    for (int i = controlledQueue.Count - 1; i >= 0; i--)
                    {
                        try
                        {
                            ConvertItem cvtItem = controlledQueue[i];
                            if (cvtItem.RequestID == requestID)
                            {
                                found = true;
                                if (cvtItem.Completed)
                                {
                                    // signal the return
                                    status.Completed = cvtItem.Completed;
                                    status.Status = cvtItem.ConvertStatus;
                                    status.ErrorMessage = cvtItem.ErrorMessage;
                                    // delete item from collection here
                                    controlledQueue.Remove(cvtItem);
                                }
                                break;
                            }
                        }
                        catch (System.Exception ex2)
                        {
                            WriteToLog("OnControlledItemReady local error: " + ex2.Message, true);
                        }
                    }
                }
                if (!found)
                {
                    status.Status = false;
                    status.Completed = true;
                    status.ErrorMessage = "NOTEXISTS";
                }
            }
            catch (System.Exception ex)
            {
                // Any unexpected failure is reported as a completed, failed conversion carrying
                // the exception message.
                WriteToLog("OnControlledItemReady global error: " + ex.Message,true);
                status.Completed = true;
                status.Status = false;
                status.ErrorMessage = ex.Message;
            }
            return status;
        }


        /// <summary>
        /// Tracks the item in controlledQueue with an empty MergeID, so ocrTimer_Elapsed never
        /// removes it; it leaves only through OnControlledItemReady or the 2-hour expiry in
        /// ClearItems. The timer is enabled before the item is queued, so polling starts within 10
        /// seconds.
        /// </summary>
        void spooler_OnAddControlledItem(string requestID, Guid siteID, Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, string convertedFileName, byte[] userToken)
        {
            ConvertItem item = new ConvertItem(ConvertItemType.ciControlled);
            item.RequestID = requestID;
            item.SiteID = siteID;
            item.WebID = webID;
            item.SourceFileRelativeURL = fileRelativeURL;
            item.DestinationFileName = convertedFileName;
            item.UserToken = userToken;
            item.InputDirectory = mInPath;
            item.OutputDirectory = mOutPath;
            item.ConvertIfContainsText = convertIfContainsText;
            item.Overwrite = overwrite;
            item.Binding = binding;
            item.Endpoint = endpoint;
            item.MergeID = "";
            item.OCRLanguage1 = ocrLang1;
            item.OCRLanguage2 = ocrLang2;
            item.OnLog += new LogEvent(WriteToLog);
            WriteToLog("OnAddControlledItem. Input: " + item.FriendlyNameForLog + "; output: " + convertedFileName, false);
            ocrTimer.Enabled = true;
            lock (_queuelocker)
            {
                controlledQueue.Add(item);
                if (workQueue.Count < 1) AddItemToWorkQueue(item);
                    else incomeQueue.Insert(0, item);
            }
        }

        /// <summary>
        /// Opens the web by its IDs and records the folder, and with recursive its subfolders, as
        /// merge rows; no conversion starts here.
        /// </summary>
        void spooler_OnAddMergeFolder(Guid siteID, Guid webID, string folderRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken)
        {
            using (SPSite site = new SPSite(siteID))
            {
                using (SPWeb web = site.OpenWeb(webID))
                {
                    AddMergeFolderToQueue(web, folderRelativeURL, ocrLang1, ocrLang2, convertIfContainsText, overwrite, recursive, convertedFileName, userToken);
                }
            }
        }

        /// <summary>
        /// Queues each existing document-library folder in web.Folders for merging with recursive
        /// forced to true, so their subfolders are queued as well; then, when recursive is set,
        /// repeats for each child web. A failure on one folder is logged and the others continue; a
        /// failure listing folders or child webs ends only that part for this web.
        /// </summary>
        void RealMergeWeb(SPWeb web, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken)
        {
            string webUrl = "";
            try { webUrl = web.ServerRelativeUrl; }
            catch { }
            try
            {
                foreach(SPFolder myFolder in web.Folders)
                {
                    string folderUrl = "";
                    try { folderUrl = myFolder.ServerRelativeUrl; }
                    catch
                    {
                        WriteToLog("RealMergeWeb. Web: " + webUrl + " cannot read folder url", false);
                        continue;
                    }
                    // Folders that do not exist or do not belong to a document library are logged
                    // and skipped.
                    if ((!myFolder.Exists) || (myFolder.DocumentLibrary == null))
                    {
                        WriteToLog("RealMergeWeb. Web: " + webUrl + " cannot read folder url", false);
                    }
                    else
                    {
                        try
                        {
                            AddMergeFolderToQueue(web, folderUrl, ocrLang1, ocrLang2, convertIfContainsText, overwrite, true, convertedFileName, userToken);
                        }
                        catch (System.Exception ex)
                        {
                            WriteToLog("RealMergeWeb. Web: " + webUrl + " RealAddMergeFolder call failed. Folder: " + folderUrl + ": error: "+ex.Message, false);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                WriteToLog("RealMergeWeb. Web: " + webUrl + " error: " + ex.Message, true);
            }
            if (recursive)
            {
                try
                {
                    foreach (SPWeb childWeb in web.Webs)
                    {
                        RealMergeWeb(childWeb,ocrLang1, ocrLang2, convertIfContainsText, overwrite, recursive, convertedFileName, userToken);
                        // Child webs obtained by enumerating web.Webs are disposed here once their
                        // whole subtree has been handled.
                        childWeb.Dispose();
                    }
                }
                catch (System.Exception ex)
                {
                    WriteToLog("RealMergeWeb. Web: " + webUrl + " Prepare sub webs error: " + ex.Message, true);
                }
            }

        }

        /// <summary>
        /// Merges one web, and with recursive its child webs; errors opening or walking the web are
        /// logged with the site URL.
        /// </summary>
        void spooler_OnAddMergeSite(Guid siteID, Guid webID, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken)
        {
            using (SPSite site = new SPSite(siteID))
            {
                try
                {
                    using (SPWeb web = site.OpenWeb(webID))
                    {
                        RealMergeWeb(web, ocrLang1, ocrLang2, convertIfContainsText, overwrite, recursive,convertedFileName,userToken);
                    }
                }
                catch (System.Exception ex)
                {
                    string siteUrl = "";
                    try { siteUrl = site.Url; }
                    catch {  }
                    WriteToLog("OnAddMergeSite. Site: "+siteUrl+" error: "+ex.Message, true);
                }
            }
        }

        /// <summary>
        /// Decides by file extension alone, ignoring case: scan.TIF passes, while scan.docx or a
        /// name without an extension does not. A null file is rejected.
        /// </summary>
        private bool SupportedByMerge(SPFile fl)
        {
            if (fl == null) return false;
            switch (System.IO.Path.GetExtension(fl.ServerRelativeUrl).ToLower())
            {
                case ".pdf":
                case ".jpg":
                case ".jpeg":
                case ".tif":
                case ".tiff":
                case ".png":
                case ".bmp":
                case ".gif": return true;
            }
            return false;

        }

        /// <summary>
        /// Starts one merge row by queueing each supported file directly in its folder as a merge
        /// item; the folder ID serves as both request ID and merge ID. Returns true after marking
        /// the row InProgress with an incremented Attempt and a new StartTime. Returns false after
        /// deleting the row when the folder is gone or holds no supported file.
        /// </summary>
        private bool AddMergeItemsFromFolder(SPSite site, SPListItem itm)
        {
            string webID = itm["WebID"].ToString();
            string folderID = itm["FolderID"].ToString();
            string folderURL = itm["FolderURL"].ToString();

            using (SPWeb web = site.OpenWeb(new Guid(webID)))
            {
                SPFolder folder = null;
                try
                {
                    folder = web.GetFileOrFolderObject(folderURL) as SPFolder;
                }
                catch { }
                if ((folder == null) || (!folder.Exists))
                {
                    WriteToLog("AddMergeItemsFromQuery. Folder: "+folderURL+"not found",false);
                    try
                    {
                        itm.Delete();
                    }
                    catch (System.Exception ex2)
                    {
                        WriteToLog("AddMergeItemsFromQuery. Folder not found, deleting item failed. Folder " + folderURL + " error: " + ex2.Message,true);
                    }
                    return false;
                }
                SPList doclib = web.Lists[folder.ParentListId];
                SPQuery query = new SPQuery();
                query.Folder = folder;
                // FilesOnly with Folder set limits the results to files directly in this folder;
                // subfolders have rows of their own.
                query.ViewAttributes = "Scope=\"FilesOnly\"";
                query.Query = "<OrderBy><FieldRef Name='ID'/></OrderBy>";
                SPListItemCollection files = doclib.GetItems(query);
                // A first pass counts supported files so every item knows the group size. E.g.
                // a.pdf, b.docx, c.jpg in ID order give nCount 2, with a.pdf as order 0 and c.jpg
                // as order 1.
                int nCount = 0;
                foreach (SPListItem li in files)
                {
                    if ((li.File != null) && (this.SupportedByMerge(li.File))) nCount++;
                }
                int nOrder = 0;
                // Merge items carry no user token.
                byte[] nullToken = null; 
                for (int i = 0; i < files.Count; i++)
                {
                    SPFile fl = files[i].File;
                    if (!SupportedByMerge(fl)) continue;
                    // Items are queued while the loop runs, before the row is marked InProgress
                    // below.
                    this.AddMergeItem(folderID,site.ID, web.ID,fl.ServerRelativeUrl,    
                        itm["Lang1"].ToString(),itm["Lang2"].ToString(),
                           (bool)itm["ConvertText"],(bool)itm["Overwrite"],
                            itm["FileName"].ToString(), 
                                nullToken,folderID,nCount,nOrder);
                                nOrder++;
                }
                if (nCount == 0)
                {
                    WriteToLog("AddMergeItemsFromQuery. Folder: " + folderURL + " does not contain supported files. Deleting.",false);
                    itm.Delete();
                    return false;
                }
                itm["Status"] = "InProgress";
                // Attempt counts starts: an empty value gives 1 and a stored 2 gives 3.
                // OnServeSiteMergeRequests deletes a stale row whose Attempt is above 2.
                int nAttempt = 1;
                if ((itm["Attempt"] != null) && (!string.IsNullOrEmpty(itm["Attempt"].ToString())))
                {
                    nAttempt = Convert.ToInt32(itm["Attempt"].ToString()) + 1;
                }
                itm["Attempt"] = nAttempt;
                itm["StartTime"] = System.DateTime.Now;
                itm.Update();
                return true;
            }
        }

        /// <summary>
        /// Serves the merge rows of one site collection in three passes over the list on its root
        /// web. First it starts waiting rows while fewer than 10 rows started in the last 3 hours
        /// are in progress. Then it restarts or drops rows in progress for 3 hours or more. Finally
        /// it deletes completed rows whose start is 23 or more hours old.
        /// </summary>
        void spooler_OnServeSiteMergeRequests(string siteID)
        {
            using (SPSite site = new SPSite(new Guid(siteID)))
            {
                SPWeb web = site.RootWeb;
                SPList lst = web.Lists.TryGetList(mergeJob);
                if (lst == null)
                {
                    WriteToLog("spooler_ServeSiteMergeRequests. List Lorlevo OCR Merge does not exist on site " + web.ServerRelativeUrl, false);
                    return;
                }
                // Allows the list item updates and deletions below without a request form digest.
                site.AllowUnsafeUpdates = true;
                System.DateTime staleTime = System.DateTime.Now.AddHours(-3);

                SPQuery q = new SPQuery();

                q.Query = "<Where><And><Eq><FieldRef Name=\"Status\" /><Value Type=\"Text\">InProgress</Value></Eq>" +
                "<Geq><FieldRef Name=\"StartTime\" /><Value Type=\"DateTime\" IncludeTimeValue=\"TRUE\">" + SPUtility.CreateISO8601DateTimeFromSystemDateTime(staleTime) + "</Value></Geq></And></Where>";

                // Free slots are 10 minus the InProgress rows started within the last 3 hours.
                // E.g. 7 such rows leave 3, so at most three waiting rows start; 12 leave -2 and
                // none start.
                int nTotal = 10 - lst.GetItems(q).Count;
                q = new SPQuery();
                // At most 300 waiting rows are read and walked from the last one returned; only
                // rows that actually start use up a slot, since rows that get deleted return
                // false.
                q.RowLimit = 300;
                q.Query = "<Where><Eq><FieldRef Name=\"Status\" /><Value Type=\"Text\">Waiting</Value></Eq></Where>";

                SPListItemCollection itms = lst.GetItems(q);
                for (int i = itms.Count - 1; i >= 0; i--)
                {
                    if (nTotal <= 0) break;
                    SPListItem li = itms[i];
                    if (this.AddMergeItemsFromFolder(site, li)) nTotal--;
                }
                // Rows in progress since staleTime or earlier are retried through
                // AddMergeItemsFromFolder, which adds one to Attempt; a row whose Attempt is
                // already above 2 is deleted instead. A row therefore gets at most three starts
                // before deletion at its next stale check.
                lst = web.Lists.TryGetList(mergeJob);
                q = new SPQuery();
                q.Query = "<Where><And><Eq><FieldRef Name=\"Status\" /><Value Type=\"Text\">InProgress</Value></Eq>" +
                "<Leq><FieldRef Name=\"StartTime\" /><Value Type=\"DateTime\" IncludeTimeValue=\"TRUE\">" + SPUtility.CreateISO8601DateTimeFromSystemDateTime(staleTime) + "</Value></Leq></And></Where>";

                itms = lst.GetItems(q);
                for (int i = itms.Count - 1; i >= 0; i--)
                {
                    SPListItem li = itms[i];
                    int nAttempt = Convert.ToInt32(li["Attempt"].ToString());
                    if (nAttempt > 2)
                    {
                        try
                        {
                            li.Delete();
                            WriteToLog("Folder " + li["FolderURL"].ToString() + " was not merged for a long time. Check your server and product configuartion. Deleted form queue",true);
                        }
                        catch { }                        
                    }
                    else AddMergeItemsFromFolder(site, li);
                }


                // Completed rows are kept for 23 hours after their StartTime and then removed; a
                // failed delete is ignored and tried again on a later call.
                staleTime = System.DateTime.Now.AddHours(-23);

                q = new SPQuery();

                q.Query = "<Where><And><Eq><FieldRef Name=\"Status\" /><Value Type=\"Text\">Completed</Value></Eq>" +
                "<Leq><FieldRef Name=\"StartTime\" /><Value Type=\"DateTime\" IncludeTimeValue=\"TRUE\" >" + SPUtility.CreateISO8601DateTimeFromSystemDateTime(staleTime) + "</Value></Leq></And></Where>";
                itms = lst.GetItems(q);
                for (int i = itms.Count - 1; i >= 0; i--)
                {
                    SPListItem li = itms[i];
                    try
                    {
                        li.Delete();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Records one folder, and with recursive each subfolder, as a Waiting row in the merge
        /// list on the root web, creating the list and its columns on first use. A folder that
        /// already has a row not yet Completed for the same web and folder ID is not added again.
        /// Completed rows for it are deleted. Any failure is logged and the method returns without
        /// throwing.
        /// </summary>
        private void AddMergeFolderToQueue(SPWeb web, string folderRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, byte[] userToken)
        {
            try
            {
                SPFolder folder = null;
                try
                {
                    folder = web.GetFileOrFolderObject(folderRelativeURL) as SPFolder;
                }
                catch (System.Exception ex)
                {
                    WriteToLog("AddMergeFolder. Folder: "+folderRelativeURL + " not found",false);
                    return;
                }
                if ((folder == null) || (!folder.Exists))
                {
                    WriteToLog("AddMergeFolder. Folder: " + folderRelativeURL + " not found", false);
                    return;
                }
                try
                {
                    // Hidden libraries and libraries whose title starts with "lorlevo" are never
                    // merged. Any failure while reading the library also skips the folder.
                    if ((folder.DocumentLibrary.Hidden) || (folder.DocumentLibrary.Title.ToLower().StartsWith("lorlevo"))) // do not merge hidden and system document libraries
                    {
                        return;
                    }
                }
                catch {
                    return;
                }

                // The stored name is prefixed with the folder's name when it has a parent folder:
                // folder Scans with convertedFileName merged.pdf stores Scans_merged.pdf. If
                // reading the parent fails, the name stays as given.
                string topFile = convertedFileName;
                try {
                    if (folder.ParentFolder != null)
                        topFile = folder.Name + "_" + topFile;
                }
                catch { }
                Guid siteID = web.Site.ID;
                SPList doclib = web.Site.RootWeb.Lists.TryGetList(mergeJob);
                // Lets the list, columns and rows below be created on the root web without a
                // request form digest.
                web.Site.RootWeb.AllowUnsafeUpdates = true;
                if (doclib == null)
                {
                    try
                    {
                        // Builds the merge list as a generic list whose text, boolean and
                        // date-time columns match the names read and written by
                        // AddMergeItemsFromFolder and OnServeSiteMergeRequests; Attempt is a text
                        // column, parsed with Convert.ToInt32 when read.
                        Guid myGuid = web.Site.RootWeb.Lists.Add(mergeJob,mergeJob,SPListTemplateType.GenericList);
                        doclib = web.Site.RootWeb.Lists[myGuid];
                        var fld = new SPFieldText(doclib.Fields, SPFieldType.Text.ToString(), "FolderURL");
                        doclib.Fields.Add(fld);
                        fld = new SPFieldText(doclib.Fields, SPFieldType.Text.ToString(), "WebID");
                        doclib.Fields.Add(fld);
                        fld = new SPFieldText(doclib.Fields, SPFieldType.Text.ToString(), "WebName");
                        doclib.Fields.Add(fld);
                        fld = new SPFieldText(doclib.Fields, SPFieldType.Text.ToString(), "FolderID");
                        doclib.Fields.Add(fld);
                        fld = new SPFieldText(doclib.Fields, SPFieldType.Text.ToString(), "Lang1");
                        doclib.Fields.Add(fld);
                        fld = new SPFieldText(doclib.Fields, SPFieldType.Text.ToString(), "Lang2");
                        doclib.Fields.Add(fld);
                        var boolField = new SPFieldBoolean(doclib.Fields, SPFieldType.Boolean.ToString(), "ConvertText");
                        doclib.Fields.Add(boolField);
                        boolField = new SPFieldBoolean(doclib.Fields, SPFieldType.Boolean.ToString(), "Overwrite");
                        doclib.Fields.Add(boolField);
                        boolField = new SPFieldBoolean(doclib.Fields, SPFieldType.Boolean.ToString(), "Recursive");
                        doclib.Fields.Add(boolField);
                        fld = new SPFieldText(doclib.Fields, SPFieldType.Text.ToString(), "FileName");
                        doclib.Fields.Add(fld);
                        fld = new SPFieldText(doclib.Fields, SPFieldType.Text.ToString(), "Status");
                        doclib.Fields.Add(fld);
                        var dateField = new SPFieldDateTime(doclib.Fields, SPFieldType.DateTime.ToString(), "StartTime");
                        dateField.DisplayFormat = SPDateTimeFieldFormatType.DateTime;
                        doclib.Fields.Add(dateField);
                        dateField = new SPFieldDateTime(doclib.Fields, SPFieldType.DateTime.ToString(), "EndTime");
                        dateField.DisplayFormat = SPDateTimeFieldFormatType.DateTime;
                        doclib.Fields.Add(dateField);
                        fld = new SPFieldText(doclib.Fields, SPFieldType.Text.ToString(), "Attempt");
                        doclib.Fields.Add(fld);
                        doclib.Update();
                        // Reads the list again after Update, then shows six of the new columns in
                        // its default view.
                        doclib = web.Site.RootWeb.Lists[myGuid];
                        SPView view = doclib.DefaultView;
                        SPViewFieldCollection viewFields = view.ViewFields;
                        viewFields.Add("WebName");
                        viewFields.Add("FolderURL");
                        viewFields.Add("Status");
                        viewFields.Add("StartTime");
                        viewFields.Add("EndTime");
                        viewFields.Add("FileName");
                        view.Update();
                        doclib = web.Site.RootWeb.Lists.TryGetList(mergeJob);
                    }
                    catch (System.Exception ex)
                    {
                        WriteToLog("Cannot create list Lorlevo OCR Merge. Error:" + ex.Message, true);
                        return;
                    }

                }
                SPQuery q = new SPQuery();
                // Matches rows by WebID and the folder's UniqueId, both stored as text, so the
                // same folder queued again from a folder or site request finds the same row.
                q.Query = "<Where><And><Eq><FieldRef Name=\"WebID\" /><Value Type=\"Text\">" + web.ID.ToString() +
                    "</Value></Eq><Eq><FieldRef Name=\"FolderID\" /><Value Type=\"Text\">"+folder.UniqueId+"</Value></Eq></And></Where>"; 
                SPListItemCollection itms = doclib.GetItems(q);
                bool addItem = true;
                for (int i = itms.Count - 1; i >= 0; i--)
                {
                    // A row in any state other than Completed blocks a new row. Completed rows are
                    // deleted; if both kinds exist, the completed ones are deleted but no new row
                    // is added.
                    if (itms[i]["Status"].ToString() != "Completed")
                    {
                        WriteToLog("Folder already exists in the queue " + folder.ServerRelativeUrl,false);
                        addItem = false;
                    }
                    else
                    {
                        try
                        {
                            SPListItem li = doclib.GetItemByUniqueId(itms[i].UniqueId);
                            li.Delete();
                        }
                        catch (System.Exception ex)
                        {
                            WriteToLog("Cannot delete item from Lorlevo OCR Merge : " + ex.Message,true);
                        }
                    }
                }
                if (addItem)
                {
                    // New rows start as Waiting with no Attempt or StartTime;
                    // AddMergeItemsFromFolder fills those in when it starts the row.
                    SPListItem newItem = doclib.Items.Add();
                    newItem["FolderURL"] = folder.ServerRelativeUrl;
                    newItem["WebID"] = web.ID.ToString();
                        try {newItem["WebName"] = web.Title;}
                        catch{ }
                    newItem["FolderID"] = folder.UniqueId.ToString();
                    newItem["Status"] =  "Waiting";
                    newItem["FileName"] = topFile;
                    newItem["Lang1"] = ocrLang1;
                    newItem["Lang2"] = ocrLang2;
                    newItem["ConvertText"] = convertIfContainsText;
                    newItem["Overwrite"] = overwrite;
                    newItem["Recursive"] = recursive;

                    newItem.Update();
                }
                // Subfolders receive the original convertedFileName, so each builds its own
                // prefix; Scans/Batch would store Batch_merged.pdf. An error on one subfolder is
                // ignored and the others continue.
                if (recursive)
                {
                    foreach (SPFolder myFolder in folder.SubFolders)
                    {
                        try
                        {
                            AddMergeFolderToQueue(web, myFolder.ServerRelativeUrl, ocrLang1, ocrLang2, convertIfContainsText, overwrite, recursive, convertedFileName, userToken);
                        }
                        catch { }
                    }
                }
            }
            catch (System.Exception ex)
            {
                WriteToLog("AddMergeFolderToQueue error" + ex.Message,true);
            }
        }

        /// <summary>
        /// Builds one controlled item for a file of a merge group and queues it for conversion; it
        /// returns false without queuing for an extension outside the list SupportedByMerge also
        /// accepts. The first item of a MergeID is tracked in controlledQueue, and later items are
        /// attached to its MergeItems, so the group is polled and expired as one entry.
        /// </summary>
        private bool AddMergeItem(string requestID, Guid siteID, Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, string convertedFileName, byte[] userToken, string mergeID, int mergeTotal, int mergeOrderID)
        {
            switch (System.IO.Path.GetExtension(fileRelativeURL).ToLower())
            {
                case ".pdf":
                case ".jpg":
                case ".jpeg":
                case ".tif":
                case ".tiff":
                case ".png":
                case ".bmp":
                case ".gif": break;
                default: return false;
            }
            ConvertItem item = new ConvertItem(ConvertItemType.ciControlled);
            item.RequestID = requestID;
            item.SiteID = siteID;
            item.WebID = webID;
            item.SourceFileRelativeURL = fileRelativeURL;
            item.DestinationFileName = convertedFileName;
            item.UserToken = userToken;
            item.InputDirectory = mInPath;
            item.OutputDirectory = mOutPath;
            item.ConvertIfContainsText = convertIfContainsText;
            item.Overwrite = overwrite;
            item.Binding = binding;
            item.Endpoint = endpoint;
            item.MergeID = mergeID;
            item.MergeOrderNumber = mergeOrderID;
            item.MergeTotal = mergeTotal;
            item.OCRLanguage1 = ocrLang1;
            item.OCRLanguage2 = ocrLang2;
            item.OnLog += new LogEvent(WriteToLog);
            WriteToLog("OnAddControlledItem. Input: " + item.FriendlyNameForLog + "; output: " + convertedFileName, false);
            ocrTimer.Enabled = true;
            lock (_queuelocker)
            {
                bool bAssigned = false;
                for (int i = controlledQueue.Count - 1; i >= 0; i--)
                {
                    try
                    {
                        ConvertItem cvtItem = controlledQueue[i];
                        if ((!string.IsNullOrEmpty(cvtItem.MergeID)) && (mergeID == cvtItem.MergeID))
                        {
                            bAssigned = true;
                            cvtItem.MergeItems.Add(item);
                            break;
                        }
                    }
                    catch { }
                }
                if (!bAssigned) controlledQueue.Add(item);
                // Every member, whether attached or not, still passes through the single
                // conversion worker on its own.
                if (workQueue.Count < 1) AddItemToWorkQueue(item);
                    else incomeQueue.Insert(0, item);
            }
            return true;
        }

        /// <summary>
        /// Callers hold _queuelocker. The item is added to workQueue before StartConversion is
        /// scheduled, so other callers see the worker as busy and queue behind it.
        /// </summary>
        private void AddItemToWorkQueue(ConvertItem item)
        {
            workQueue.Add(item);
            ThreadPool.QueueUserWorkItem(new WaitCallback(StartConversion), item);
        }

        /// <summary>
        /// Callers hold _uploadqueuelocker; follows the same pattern as AddItemToWorkQueue, but
        /// schedules StartUpload.
        /// </summary>
        private void AddItemToUploadWorkQueue(ConvertItem item)
        {
            uploadWorkQueue.Add(item);
            ThreadPool.QueueUserWorkItem(new WaitCallback(StartUpload), item);
        }

        /// <summary>
        /// Runs on a thread-pool thread: sends the item to the converter, waits 2 seconds, then
        /// removes it from workQueue and starts the item at index 0 of incomeQueue. The loop body
        /// runs at most once, because AddItemToWorkQueue makes workQueue non-empty again, so at
        /// most one conversion is ever in flight.
        /// </summary>
        private void StartConversion(object o)
        {
            if (o == null) return;
            ConvertItem item = o as ConvertItem;
            if (!string.IsNullOrEmpty(item.RequestID)) item.SendToConverter(item.RequestID);
                else item.SendToConverter(myCallerID);
            // The pause happens outside the lock, so new items can still be queued during it.
            Thread.Sleep(2000);
            lock (_queuelocker)
            {
                workQueue.Remove(item);
                while ((incomeQueue.Count > 0)&&(workQueue.Count<1))
                {
                    item = incomeQueue[0];
                    incomeQueue.Remove(item);
                    AddItemToWorkQueue(item);
                }
            }
        }
        /// <summary>
        /// Same scheme as StartConversion, applied to uploads and without the pause; each finished
        /// upload starts the item at index 0 of uploadQueue.
        /// </summary>
        private void StartUpload(object o)
        {
            if (o == null) return;
            ConvertItem item = o as ConvertItem;
            item.UploadResult();
            lock (_uploadqueuelocker)
            {
                uploadWorkQueue.Remove(item);
                while ((uploadQueue.Count > 0) && (uploadWorkQueue.Count < 1))
                {
                    item = uploadQueue[0];
                    uploadQueue.Remove(item);
                    AddItemToUploadWorkQueue(item);
                }
            }
        }


        /// <summary>
        /// Lets the spooler switch detailed logging at runtime, overriding the LogLevel setting
        /// until the next start.
        /// </summary>
        void spooler_OnSetLogLevel(bool detailedLog)
        {
            logAllEvents = detailedLog;
        }


        /// <summary>
        /// Deletes all temporary in and out files, then stops both timers and closes the host. Each
        /// block swallows its errors; in the second block the timers are disabled before Close, so
        /// they are stopped even if the host never opened.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                ClearDirectory(mInPath, true);
                ClearDirectory(mOutPath, true);
            }
            catch { }
            try
            {
                this.clearTimer.Enabled = false;
                this.ocrTimer.Enabled = false;
                this.shost.Close();
            }
            catch { }
        }

        /// <summary>
        /// Appends one line to a per-day file, writing errors only unless detailed logging is on.
        /// The name uses unpadded numbers, so month 3 day 2 gives a name ending in _3_2.log. Each
        /// line starts with HH:mm:ss and, for errors, an ERROR marker. Any failure, such as a
        /// locked file, is swallowed, so logging never throws into the caller.
        /// </summary>
        private void WriteToLog(string sInfo, bool isError)
        {
            if (logAllEvents || isError)
            {
                try
                {
                    lock (_loglocker)
                    {
                        // Recreates the Log directory if it was removed while the service was
                        // running.
                        if (!System.IO.Directory.Exists(mLogPath)) System.IO.Directory.CreateDirectory(mLogPath);
                        string logPath = mLogPath + System.DateTime.Today.Year.ToString() + "_" + System.DateTime.Today.Month.ToString() + "_" +
                            System.DateTime.Today.Day.ToString() + ".log";
                        // Append mode creates the file on the day's first write, and ReadWrite
                        // sharing lets other readers or writers keep it open meanwhile.
                        System.IO.FileStream fs = new System.IO.FileStream(logPath, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);

                        string timeStamp = System.DateTime.Now.ToString("HH:mm:ss  ");
                        if (isError) timeStamp += "ERROR:  ";
                        timeStamp += sInfo;
                        System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);
                        sw.WriteLine(timeStamp);
                        sw.Flush();
                        sw.Close();
                        fs.Close();
                    }
                }
                catch
                {

                }
            }
        }


        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer components, then lets ServiceBase release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // svcSPOCRService
            // 
            this.ServiceName = "Lorlevo SharePoint OCR Helper";
        }

        #endregion

    }
}
