/*
 * Takes conversion requests through the listener's events and turns each into an OCRPreparator. A
 * missing file, an unsupported extension, or a PDF that already has text (unless the caller asks
 * to convert it anyway) is finished at once with an error. Other PDFs go to the PDF converter
 * service under a new GUID, and an image becomes a one-page item. A one-second timer first
 * collects rendered PDF pages, then runs either one merge whose parts are all in or the head of
 * workQueue. Results wait in readyItems until their caller fetches them, and all queues and
 * itemsInProgress are guarded by LockObject._queulocker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using eDocDefinitions;
using ZalleNo;
using BelneLio.svcPDFConverter;

namespace BelneLio
{
    /// <summary>
    /// Windows service "LorlevoOCRConverterService": hosts the wcfOCRListener and converts the files it receives into
    /// searchable PDFs, one at a time. PDF input is first rendered into page images by the PDF converter service.
    /// </summary>
    public class OCRService : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Kept with a trailing gslash by listener_OnSetTempPath; each new preparator and each PDF
        /// converter request receives it.
        /// </summary>
        private string mTemporaryPath;
        private string mLogPath;
        /// <summary>
        /// Read from LogLevel at start; the listener can switch it later through
        /// listener_OnSetLogLevel.
        /// </summary>
        bool logAllEvents = false;

        private ServiceHost shost;
        private wcfOCRListener listener;
        private System.Timers.Timer workTimer;

        // Items waiting to be converted (high priority first), items waiting for the PDF converter (by the ID sent to it),
        // merges collecting their parts, and the finished documents until their caller takes them.
        private List<OCRPreparator> workQueue = new List<OCRPreparator>();
        /// <summary>
        /// Keyed by the GUID string sent with ConvertItem, which is also the ID later polled with
        /// NextReadyItem.
        /// </summary>
        private Dictionary<string, OCRPreparator> pdfQueue = new Dictionary<string, OCRPreparator>();
        /// <summary>
        /// A merge part stays listed here from its arrival until ItemReady either hands it to its
        /// merge or counts it as failed.
        /// </summary>
        private Dictionary<OCRPreparator, MergeItem> mergeParts = new Dictionary<OCRPreparator, MergeItem>();
        private List<MergeItem> mergeQueue = new List<MergeItem>();
        /// <summary>
        /// Counts the parts actually added to each merge; when the merge finishes, this many items
        /// are subtracted from itemsInProgress.
        /// </summary>
        private Dictionary<MergeItem, int> mergeCounts = new Dictionary<MergeItem, int>();
        private List<ConvertedDocument> readyItems = new List<ConvertedDocument>();
        /// <summary>
        /// Raised once per arriving request and lowered when its document is ready. Example: a
        /// merge of three parts adds 3, one failing part subtracts 1 in ItemReady, and the finished
        /// merge subtracts its count of 2, leaving 0.
        /// </summary>
        private int itemsInProgress = 0;

        private static readonly string[] imageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };

        public OCRService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            logAllEvents = (System.Configuration.ConfigurationManager.AppSettings["LogLevel"] == "1");

            string sPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The trailing gslash lets WriteToLog append the file name to mLogPath directly.
            mLogPath = Path.Combine(sPath, "Log") + Fix64Redirection.gslash;
            if (!Directory.Exists(mLogPath)) Directory.CreateDirectory(mLogPath);
            // Runs after mLogPath is set, so a failure to create the Temporary folder can still be
            // logged.
            listener_OnSetTempPath(Path.Combine(sPath, "Temporary"));

            workTimer = new System.Timers.Timer();
            workTimer.Interval = 1000;
            workTimer.Elapsed += new System.Timers.ElapsedEventHandler(workTimer_Elapsed);

            try
            {
                listener = new wcfOCRListener();
                listener.OnLog += new LogEvent(WriteToLog);
                listener.OnSetTempPath += new TempPathEvent(listener_OnSetTempPath);
                listener.OnSetLogLevel += new SetLogLevelEvent(listener_OnSetLogLevel);
                listener.OnIncomeItem += new IncomeEvent(listener_OnIncomeItem);
                listener.OnIncomePages += new IncomePagesEvent(listener_OnIncomePages);
                listener.OnActiveItemsCount += new ActiveCountEvent(listener_OnActiveItemsCount);
                listener.OnInstalledLanguages += new InstalledLanguagesEvent(listener_OnInstalledLanguages);
                listener.OnGetReadyItems += new ReadyItemsEvent(listener_OnGetReadyItems);
                listener.OnNextReadyItem += new NextReadyItemEvent(listener_OnNextReadyItem);
                // One listener instance serves every call; its endpoint comes from the configuration file.
                shost = new ServiceHost(listener, new Uri[] { });
                shost.Open();
                WriteToLog("Service started", false);
            }
            catch (Exception e)
            {
                WriteToLog("Start listener error: " + e.Message, true);
            }
            // The timer starts even when the listener failed to open.
            workTimer.Enabled = true;
        }

        protected override void OnStop()
        {
            try
            {
                // The timer is disabled first, then the host is closed; any error here is ignored
                // so that the stop is still logged.
                workTimer.Enabled = false;
                if (shost != null) shost.Close();
            }
            catch { }
            WriteToLog("Service stopped", false);
        }

        void listener_OnSetTempPath(string tempPath)
        {
            try
            {
                if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);
                // mTemporaryPath changes only after the folder exists; on failure the previous
                // path stays.
                mTemporaryPath = tempPath;
                if (!mTemporaryPath.EndsWith(Fix64Redirection.gslash)) mTemporaryPath += Fix64Redirection.gslash;
            }
            catch (Exception e)
            {
                WriteToLog("SetTemporaryPath " + tempPath + ": " + e.Message, true);
            }
        }

        void listener_OnSetLogLevel(bool detailedLog)
        {
            logAllEvents = detailedLog;
        }

        // Callers send friendly names ("Chinese simplified", from GetInstalledLanguages) or upper-case names.
        private static LorlevoLanguage ToLanguage(string language)
        {
            // Example: " Chinese simplified " is trimmed and becomes "Chinese_simplified" before
            // OCR.StringToLanguage.
            return OCR.StringToLanguage(language.Trim().Replace(" ", "_"));
        }

        private OCRPreparator NewPreparator(string callerID, string inputFile, string outputFile, string friendlyNameForLog, string ocrLanguage1, string ocrLanguage2)
        {
            OCRPreparator item = new OCRPreparator();
            item.OnLog += new LogEvent(WriteToLog);
            item.CallerID = callerID;
            item.InputFileName = inputFile;
            item.OutputFileName = outputFile;
            item.FriendlyNameForLog = friendlyNameForLog;
            // A null first language is passed as an empty string; a missing second language
            // repeats the first.
            item.OCRLanguage1 = ToLanguage(ocrLanguage1 ?? "");
            item.OCRLanguage2 = string.IsNullOrEmpty(ocrLanguage2) ? item.OCRLanguage1 : ToLanguage(ocrLanguage2);
            // The current temporary path is copied into the item, so a later
            // listener_OnSetTempPath does not change it.
            item.TemporaryPath = mTemporaryPath;
            return item;
        }

        // Called through BeginInvoke: nothing may escape.
        void listener_OnIncomeItem(string callerID, string inputFile, string outputFile, string friendlyNameForLog, string ocrLanguage1,
                                   string ocrLanguage2, bool convertIfAlreadyContainsText, bool highPriority, string mergeID, int mergeTotal, int mergeOrder)
        {
            try
            {
                WriteToLog("OnIncomeItem. Input: " + inputFile + "; output: " + outputFile + (string.IsNullOrEmpty(mergeID) ? "" : "; merge " + mergeID + " part " + mergeOrder + " of " + mergeTotal), false);
                OCRPreparator item = NewPreparator(callerID, inputFile, outputFile, friendlyNameForLog, ocrLanguage1, ocrLanguage2);
                item.MergeOrderNumber = mergeOrder;
                // Lower-cased so that ".PDF" and ".pdf" take the same branch.
                string extension = Path.GetExtension(inputFile).ToLower();

                lock (LockObject._queulocker)
                {
                    // Counted before any routing, so an item that fails below is still counted
                    // once and is subtracted when ItemReady finishes it.
                    itemsInProgress++;
                    if (!string.IsNullOrEmpty(mergeID))
                    {
                        // The first part to arrive creates the merge with its mergeTotal; the
                        // totals sent with later parts are not read.
                        MergeItem merge = mergeQueue.FirstOrDefault(m => m.MergeID == mergeID);
                        if (merge == null)
                        {
                            merge = new MergeItem(mergeID, mergeTotal);
                            merge.CallerID = callerID;
                            merge.OnLog += new LogEvent(WriteToLog);
                            mergeQueue.Add(merge);
                            mergeCounts[merge] = 0;
                        }
                        // Registered before the file checks below, so a failing part is counted
                        // against the merge instead of being reported on its own.
                        mergeParts[item] = merge;
                    }
                }

                if (!File.Exists(inputFile))
                    ItemReady(item, "File " + inputFile + " does not exist");
                else if (extension == ".pdf")
                {
                    // ContainsText is consulted only when the caller did not ask to convert PDFs
                    // that already have text.
                    if (!convertIfAlreadyContainsText && new PDFParser().ContainsText(inputFile))
                        ItemReady(item, "The document already contains text");
                    else
                        SendToPDFConverter(item, highPriority);
                }
                else if (imageExtensions.Contains(extension))
                {
                    // An image file is its own single page and goes straight to the queue;
                    // highPriority puts it at the front.
                    item.AddPage(inputFile);
                    ItemReady(item, null, highPriority);
                }
                else
                    ItemReady(item, "Unsupported file type " + extension);
            }
            catch (Exception e)
            {
                WriteToLog("OnIncomeItem. Input: " + inputFile + ": " + e.Message, true);
            }
        }

        /// <summary>
        /// Takes the pages as given, with no existence or type check, no merge and normal priority.
        /// The first page stands as the input name, or an empty string when the list is empty.
        /// </summary>
        void listener_OnIncomePages(string callerID, List<string> inputPages, string outputFile, string ocrLanguage1, string ocrLanguage2)
        {
            WriteToLog("OnIncomePages. Pages: " + inputPages.Count + "; output: " + outputFile, false);
            OCRPreparator item = NewPreparator(callerID, inputPages.Count > 0 ? inputPages[0] : "", outputFile, null, ocrLanguage1, ocrLanguage2);
            foreach (string page in inputPages) item.AddPage(page);
            lock (LockObject._queulocker) itemsInProgress++;
            ItemReady(item, null);
        }

        /// <summary>
        /// An item whose pages are ready goes to its merge or to the work queue; with an error it is finished: a merge
        /// counts it as failed, any other item becomes a failed ConvertedDocument.
        /// </summary>
        private void ItemReady(OCRPreparator item, string error, bool highPriority = false)
        {
            lock (LockObject._queulocker)
            {
                MergeItem merge;
                if (mergeParts.TryGetValue(item, out merge))
                {
                    // Removed first, so each part reaches its merge at most once.
                    mergeParts.Remove(item);
                    if (error != null)
                    {
                        WriteToLog("Merge " + merge.MergeID + ". Part " + item.FriendlyNameForLog + " excluded: " + error, true);
                        merge.errorDocsCount++;
                        // A failed part is subtracted at once; added parts are subtracted
                        // together, through mergeCounts, when the merge finishes.
                        itemsInProgress--;
                    }
                    else
                    {
                        merge.AddPreparator(item);
                        mergeCounts[merge]++;
                    }
                }
                else if (error != null)
                {
                    item.ConvertStatus = false;
                    item.ErrorMessage = error;
                    WriteToLog("Item " + item.FriendlyNameForLog + " not converted: " + error, true);
                    // A failure outside a merge is reported to its caller as a finished document,
                    // and AddReadyItem subtracts it from itemsInProgress.
                    AddReadyItem(item, item.CallerID, 1);
                }
                else if (highPriority)
                    workQueue.Insert(0, item);
                else
                    workQueue.Add(item);
            }
        }

        /// <summary>
        /// itemsDone is 1 for a single item and the number of merged parts for a merge.
        /// </summary>
        private void AddReadyItem(OCRPreparator item, string callerID, int itemsDone)
        {
            ConvertedDocument doc = new ConvertedDocument();
            doc.CallerID = callerID;
            doc.FriendlyNameForLog = item.FriendlyNameForLog;
            doc.OriginPath = item.InputFileName;
            doc.ResultPath = item.OutputFileName;
            doc.ConvertStatus = item.ConvertStatus;
            doc.ErrorMessage = item.ErrorMessage;
            // ItemReady and the timer call this while already holding the lock; C# locks are
            // re-entrant on the same thread, so the nested lock does not block.
            lock (LockObject._queulocker)
            {
                readyItems.Add(doc);
                itemsInProgress -= itemsDone;
            }
            WriteToLog("Item ready: " + doc.FriendlyNameForLog + "; status " + doc.ConvertStatus, false);
        }

        private void SendToPDFConverter(OCRPreparator item, bool highPriority)
        {
            string converterID = Guid.NewGuid().ToString();
            // The new GUID is registered before the call. If sending throws, the entry is taken
            // out again and the item is finished with an error through ItemReady.
            lock (LockObject._queulocker) pdfQueue.Add(converterID, item);
            try
            {
                IwcfConverterListenerClient client = new IwcfConverterListenerClient();
                try
                {
                    client.ConvertItem(converterID, item.InputFileName, item.FriendlyNameForLog, mTemporaryPath, highPriority);
                }
                finally
                {
                    // Close is attempted even after a failed call; if Close itself throws, Abort
                    // releases the channel.
                    try { client.Close(); }
                    catch { client.Abort(); }
                }
            }
            catch (Exception e)
            {
                lock (LockObject._queulocker) pdfQueue.Remove(converterID);
                ItemReady(item, "Cannot send the document to the PDF converter: " + e.Message);
            }
        }

        // The PDF converter's rendered pages become the item's pages.
        private void CollectFromPDFConverter()
        {
            List<string> waiting;
            // A snapshot of the IDs is taken under the lock, and the converter is then queried
            // outside it so that listener calls are not held up.
            lock (LockObject._queulocker) waiting = pdfQueue.Keys.ToList();
            if (waiting.Count == 0) return;

            IwcfConverterListenerClient client = new IwcfConverterListenerClient();
            try
            {
                foreach (string converterID in waiting)
                {
                    CompletedItem done = client.NextReadyItem(converterID);
                    // Null means the converter has not finished this ID; it stays in pdfQueue and
                    // is asked about again on the next tick.
                    if (done == null) continue;
                    OCRPreparator item;
                    lock (LockObject._queulocker)
                    {
                        item = pdfQueue[converterID];
                        pdfQueue.Remove(converterID);
                    }
                    // Success needs both a true ConvertStatus and at least one generated image.
                    if (done.ConvertStatus && done.GeneratedImages != null && done.GeneratedImages.Length > 0)
                    {
                        // Marks the pages as the converter's files, which the timer deletes after
                        // the item has executed.
                        item.SourceWasPDF = true;
                        foreach (string page in done.GeneratedImages) item.AddPage(page);
                        ItemReady(item, null);
                    }
                    else
                        ItemReady(item, "The PDF converter could not render the document");
                }
            }
            catch (Exception e)
            {
                // An error ends this round; IDs not yet asked about stay in pdfQueue for the next
                // tick.
                WriteToLog("PDF converter: " + e.Message, true);
            }
            finally
            {
                try { client.Close(); }
                catch { client.Abort(); }
            }
        }

        // One unit of work per tick: a merge whose parts are all in, else the next queued item.
        void workTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed runs on a pool thread and the timer repeats, so it is switched off during
            // the work to keep ticks from overlapping. It is switched on again at the end, even
            // after an error.
            workTimer.Enabled = false;
            try
            {
                CollectFromPDFConverter();

                MergeItem merge = null;
                OCRPreparator item = null;
                lock (LockObject._queulocker)
                {
                    // Merges come before single items. MergeInProgress is set under the lock, so a
                    // merge already being executed is not picked again.
                    merge = mergeQueue.FirstOrDefault(m => m.ReadyToMerge && !m.MergeInProgress);
                    if (merge != null) merge.MergeInProgress = true;
                    else if (workQueue.Count > 0) item = workQueue[0];
                }

                if (merge != null)
                {
                    OCRPreparator first = null;
                    try
                    {
                        first = merge.Execute();
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("Merge " + merge.MergeID + " failed: " + ex.Message, true);
                    }
                    // When Execute threw or returned null, a new preparator carrying the merge's
                    // file names and an error message is reported instead, so the caller still
                    // receives a document.
                    if (first == null)
                    {
                        first = new OCRPreparator();
                        first.InputFileName = merge.InputFileName;
                        first.OutputFileName = merge.OutputFileName;
                        first.ErrorMessage = "Merge " + merge.MergeID + " failed";
                    }
                    lock (LockObject._queulocker)
                    {
                        mergeQueue.Remove(merge);
                        // mergeCounts holds the parts that were added, so itemsInProgress drops by
                        // that many; failed parts were already subtracted.
                        AddReadyItem(first, merge.CallerID, mergeCounts[merge]);
                        mergeCounts.Remove(merge);
                    }
                }
                else if (item != null)
                {
                    item.Execute();
                    // Only pages rendered by the PDF converter are deleted; an image input is the
                    // caller's own file and stays.
                    if (item.SourceWasPDF) item.DeletePages();
                    lock (LockObject._queulocker)
                    {
                        // Removed by reference, so a high-priority item inserted in front of it
                        // while it ran does not matter.
                        workQueue.Remove(item);
                        AddReadyItem(item, item.CallerID, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToLog("Work timer: " + ex.Message, true);
            }
            workTimer.Enabled = true;
        }

        int listener_OnActiveItemsCount()
        {
            // Counts requests that have arrived and whose documents are not yet in readyItems,
            // including PDFs still at the converter and merge parts.
            lock (LockObject._queulocker) return itemsInProgress;
        }

        string[] listener_OnInstalledLanguages()
        {
            try
            {
                // Only the language names are returned; on failure the listener receives null.
                return new LorlevoOCR().GetInstalledLanguages().Keys.ToArray();
            }
            catch (Exception e)
            {
                WriteToLog("GetInstalledLanguages: " + e.Message, true);
                return null;
            }
        }

        void listener_OnGetReadyItems(string callerID, List<ConvertedDocument> listItems)
        {
            lock (LockObject._queulocker)
            {
                // Hands over and removes every document of this caller, so each document is
                // delivered once.
                listItems.AddRange(readyItems.Where(d => d.CallerID == callerID));
                readyItems.RemoveAll(d => d.CallerID == callerID);
            }
        }

        ConvertedDocument listener_OnNextReadyItem(string callerID)
        {
            lock (LockObject._queulocker)
            {
                // readyItems keeps arrival order, so this is the caller's oldest finished
                // document.
                ConvertedDocument doc = readyItems.FirstOrDefault(d => d.CallerID == callerID);
                if (doc != null) readyItems.Remove(doc);
                return doc;
            }
        }

        private void WriteToLog(string sInfo, bool isError)
        {
            if (logAllEvents || isError)
            {
                try
                {
                    // _loglocker serializes writers from listener calls and the timer. The file is
                    // opened for append with FileShare.ReadWrite so it can be read while the
                    // service writes, and any failure to write is dropped.
                    lock (LockObject._loglocker)
                    {
                        // The folder is recreated if it was removed while the service runs; the
                        // file name uses month and day numbers without zero padding.
                        if (!Directory.Exists(mLogPath)) Directory.CreateDirectory(mLogPath);
                        // One log file per day, named year_month_day.
                        string logPath = mLogPath + DateTime.Today.Year.ToString() + "_" + DateTime.Today.Month.ToString() + "_" +
                            DateTime.Today.Day.ToString() + ".log";
                        using (FileStream fs = new FileStream(logPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            string timeStamp = DateTime.Now.ToString("HH:mm:ss  ");
                            if (isError) timeStamp += "ERROR:  ";
                            sw.WriteLine(timeStamp + sInfo);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        private void InitializeComponent()
        {
            this.ServiceName = "LorlevoOCRConverterService";
        }
    }
}
