/*
 * Runs a Windows service that hosts a ScanSpooler WCF endpoint and keeps a shared in-memory queue
 * of SpoolInfo work items. Convert requests from the spooler are copied into queueList. A
 * ConvertManager thread and a SharePointManager thread are given that same list and lock object,
 * so every access to the list here happens under locker. The spooler's status, waiting-count and
 * remove callbacks read or edit the list. Starting purges old files from a Temporary folder at
 * once and then on a timer; stopping closes the host and gives each worker thread up to ten
 * seconds to end.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using System.ServiceProcess;
using WcfScanSpooler;
using BaseOCRLib;

namespace LanreNex {
    public partial class PDFSpoolerService : ServiceBase {

        #region members
        /// <summary>
        /// Created in StartSpooler and closed in StopSpooler.
        /// </summary>
        private ServiceHost shost = null;
        private ScanSpooler spooler;

        private ConvertManager cManager;
        private SharePointManager spsManager;

        private Thread convertThread;
        private Thread spsThread;

        private System.Timers.Timer cleanTimer;

        /// <summary>
        /// Both managers receive this same object, so it must be the lock taken around every use of
        /// queueList.
        /// </summary>
        private object locker = new object();
        /// <summary>
        /// Lets only one WriteToLog call run at a time.
        /// </summary>
        private object loglocker = new object();

        /// <summary>
        /// Entries are matched by requestID, and their completed flag is read by the status and
        /// waiting-count callbacks.
        /// </summary>
        private List<SpoolInfo> queueList = new List<SpoolInfo>();

        /// <summary>
        /// True only when the LogLevel app setting is exactly "1"; otherwise spooler_OnLog passes
        /// on errors only.
        /// </summary>
        private bool mLogAllEvents = false;
        #endregion

        #region constructor
        public PDFSpoolerService() {
            InitializeComponent();
        }
        #endregion

        #region OnStart
        protected override void OnStart(string[] args) {
            mLogAllEvents = ConfigurationManager.AppSettings["LogLevel"] == "1";
            cleanTimer = new System.Timers.Timer();
            // 1000 ms × 60 × 60 × 3 = 10,800,000 ms.
            cleanTimer.Interval = (1000 * 60 * 60 * 3); // runs every three hours
            cleanTimer.Elapsed += new ElapsedEventHandler(cleanTimer_Elapsed);
            cleanTimer.Enabled = true;
            // Runs one pass at start, so the first cleanup does not wait for the first tick.
            ClearTemporaryFiles();
            this.StartSpooler();
        }
#endregion

        #region cleanTimer_Elapsed
        private void cleanTimer_Elapsed(object sender, ElapsedEventArgs e) {
            ClearTemporaryFiles();
        }
#endregion

        #region ClearTemporaryFiles
        private void ClearTemporaryFiles() {
            string sFile = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The Temporary folder sits beside the executing assembly.
            sFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(sFile), "Temporary");

            // If the folder is missing or cannot be listed, the whole pass is skipped without
            // error. A file that cannot be deleted is skipped and tried again on the next tick.
            try {
                string[] files = System.IO.Directory.GetFiles(sFile);
                for (int i = 0; i < files.Length; ++i) {
                    string temp = files[i];
                    DateTime dt = System.IO.File.GetLastWriteTime(temp);
                    // A file last written on day 1 is deleted from day 16 on.
                    if (dt.AddDays(15) <= DateTime.Now) {
                        try {
                            System.IO.File.Delete(temp);
                        } catch {
                        }
                    }
                }


            } catch {
            }
        }
        #endregion

        #region OnStop
        protected override void OnStop() {
            this.StopSpooler();
        }
#endregion

        #region StartSpooler
        private void StartSpooler() {

            // Drops any entries left in the list before the worker threads are given it.
            this.queueList.Clear();
            this.cManager = new WcfScanSpooler.ConvertManager();
            this.cManager.WorkQueue = this.queueList;
            this.cManager.lockObject = this.locker;
            // Only the conversion thread is set to lowest priority; the SharePoint thread keeps
            // the default.
            this.convertThread = new Thread(this.cManager.Run);
            this.convertThread.Priority = System.Threading.ThreadPriority.Lowest;
            this.convertThread.Start();

            this.spsManager = new WcfScanSpooler.SharePointManager();
            this.spsManager.WorkQueue = this.queueList;
            this.spsManager.lockObject = this.locker;
            this.spsThread = new Thread(this.spsManager.Run);
            this.spsThread.Start();

            this.spooler = new ScanSpooler();
            // All handlers are attached before the host opens, so they are in place before the
            // spooler can receive calls.
            this.spooler.OnConvertRequest += new BaseOCRLib.ConvertEvent(spooler_OnConvertRequest);
            this.spooler.OnStatusEvent += new StatusEvent(spooler_OnStatusEvent);
            this.spooler.OnRemoveEvent += new RemoveFromQueueEvent(spooler_OnRemoveEvent);
            this.spooler.OnLaguages += new LanguagesEvent(spooler_OnLaguages);
            this.spooler.OnLog += new LogEvent(spooler_OnLog);
            this.spooler.OnWaitingItems += new WaitingItemsEvent(spooler_OnWaitingItems);

            // Passing the instance sends every call to this one spooler object.
            this.shost = new ServiceHost(this.spooler);
            this.shost.Open();



        }
#endregion

        #region spooler_OnWaitingItems
        private void spooler_OnWaitingItems(SpoolCount info) {
            int waitings = 0;
            lock (this.locker) {
                // Counts entries whose completed flag is false.
                for (int i = this.queueList.Count - 1; i >= 0; i--) {
                    if (this.queueList[i].completed == false) {
                        waitings++;
                    }
                }
            }
            // The count is returned through the caller's SpoolCount object.
            info.WaitingItemsCount = waitings;
        }
        #endregion

        #region spooler_OnLog
        private void spooler_OnLog(string sInfo, wsLogLevel level) {
            if (mLogAllEvents == false && level != wsLogLevel.wsLogError) return;
            lock (this.loglocker) {
                globfuncs.WriteToLog(mLogAllEvents, sInfo, level);
            }
        }
        #endregion

        #region spooler_OnLaguages
        private void spooler_OnLaguages(SortedDictionary<string, string> langs) {
            // Fills the caller's dictionary through the convert manager.
            this.cManager.GetSupportedLanguages(langs);
        }
        #endregion

        #region spooler_OnRemoveEvent
        private void spooler_OnRemoveEvent(string requestID) {
            lock (this.locker) {
                // Going backwards keeps RemoveAt from skipping items, and it removes every entry
                // with this ID, including duplicates.
                for (int i = this.queueList.Count - 1; i >= 0; i--) {
                    if (this.queueList[i].requestID == requestID) this.queueList.RemoveAt(i);
                }
            }
        }
        #endregion

        #region StopSpooler
        private void StopSpooler() {
            this.cleanTimer.Enabled = false;
            try {
                // A failure to close is ignored, so the managers are still told to stop.
                this.shost.Close();
            } catch {
            }
            this.cManager.StopRequest = true;
            this.spsManager.StopRequest = true;
            // Polls every 10 ms for up to 10 s per thread, so stopping takes at most about 20 s. A
            // thread still alive after its wait is left running.
            DateTime WaitTime = DateTime.Now.AddSeconds(10);
            while (this.convertThread.IsAlive && DateTime.Now < WaitTime) {
                Thread.Sleep(10);
            }

            WaitTime = DateTime.Now.AddSeconds(10);
            while (this.spsThread.IsAlive && DateTime.Now < WaitTime) {
                Thread.Sleep(10);
            }

        }
#endregion

        #region spooler_OnStatusEvent
        void spooler_OnStatusEvent(SpoolStatus status) {
            lock (this.locker) {
                SpoolInfo info;
                // Stops at the first matching requestID.
                for (int i = 0; i < this.queueList.Count; ++i) {
                    info = this.queueList[i];
                    if (info.requestID == status.requestID) {
                        status.completed = info.completed;
                        status.exists = true;
                        // The result is copied only once the entry is completed.
                        if (info.completed) status.result = info.result;
                        return;
                    }
                }
            }
            // Reached only when no entry matches.
            status.exists = false;
        }
#endregion

        #region spooler_OnConvertRequest
        void spooler_OnConvertRequest(SpoolInfo info) {
            // A new object is queued rather than the caller's, with completed set to false and
            // result preset to "OK".
            SpoolInfo si = new SpoolInfo();

            si.WorkName = info.WorkName;
            si.completed = false;
            si.inputFile = info.inputFile;
            si.convertedFile = info.convertedFile;
            si.InputDir = info.InputDir;
            si.languages = info.languages;

            si.outputDocName = info.outputDocName;
            si.requestID = info.requestID;
            si.spsData = info.spsData;
            si.deleteSourceFile = info.deleteSourceFile;
            si.result = "OK";

            lock (this.locker) {
                this.queueList.Add(si);
            }
        }
#endregion
    }
}
