/*
 * Runs as a SharePoint timer job that drives OCR and PDF conversion for every site collection in
 * its web application. The run first reads the working folders and log settings, then finds the
 * Word Automation Services application and passes the log level to the OCR listener service. It
 * then walks each site collection in a fixed order: it forwards merge requests to the helper
 * service, retries uploads that failed earlier, and pulls finished OCR results one at a time from
 * the listener, uploading each PDF beside its source document. If the converter is below its
 * capacity, it then sends waiting queue entries from the job list to the OCR spooler, or collects
 * them for a Word conversion job. Once all sites are done, the Word service job definitions are
 * run at once if any Word job was started. GetTemporaryDir must run before anything else because
 * it sets mLogPath, which WriteToLog depends on.
 */
namespace TalvaVio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Web.UI;

    using Microsoft.Office.Word.Server.Conversions;
    using Microsoft.Office.Word.Server.Service;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.Workflow;

    using TalvaVio.wcfOCR;
    using TalvaVio.wcfSPOCRHelper;

    /// <summary>  
    /// The OCRTimerJob is the SharePoint Job or Worker which performs all the OCR conversions
    /// </summary>  
    public class wsOCRTimerJob : SPJobDefinition
    {
        // Finds the queue item by its web ID and item GUID
        private const string cn_query_itembyguid = @"<Where>
                                     <And>
                                         <Eq>
                                          <FieldRef Name=""WebID"" />
                                          <Value Type=""Text"">{0}</Value>
                                         </Eq>
                                         <Eq>
                                          <FieldRef Name=""ItemGUID"" />
                                          <Value Type=""Text"">{1}</Value>
                                         </Eq>
                                     </And>
                                    </Where>
                                    <OrderBy>
                                        <FieldRef Name='Created' />
                                    </OrderBy>";

        // List of items that do not have a crossreference so we can locate the folder/library etc that has changed, so we can perform the OCR conversion
        private const string cn_query_newitems =
            @"<Where><IsNull><FieldRef Name=""ItemGUID"" /></IsNull></Where>";

        // List of lists that we are storing
        private const string cn_query_lists =
            @"<Where><Eq><FieldRef Name=""ItemURL"" /><Value Type=""Text"">LIST</Value></Eq></Where>";

        // We take items from the queue and process them.  
        // For one to be eligible for processing, one must meet a few criteria.
        // 1: It must have a Crossreference/ItemGUID entry.  
        // 2: It must have been last sent (modified) before the given date.
        private const string cn_query_frozen_items =
            @"
                       <Where>
                        <And>
                          <IsNotNull>
                           <FieldRef Name=""ItemGUID"" />
                          </IsNotNull>
                          <Leq>
                            <FieldRef Name='Modified' />
                            <Value Type='DateTime' IncludeTimeValue='TRUE' StorageTZ='TRUE'>
                              {0}
                            </Value>
                          </Leq>
                        </And>
                       </Where>
                       <OrderBy>
                         <FieldRef Name='Created' />
                       </OrderBy>";

        // Maximum number of items in progress at the converter; above it no new items are added.
        private const int maxItemsInProgress = 100;

        /// <summary>
        /// OutPath contains the path where all the converted files are landed.  
        /// </summary>
        private string mOutPath;

        /// <summary>
        /// InPath contains the path where all the original files coming from the folders are stored before they are submitted for conversion.
        /// </summary>
        private string mInPath;

        /// <summary>
        /// LogPath contains the path/folder where we will be writting our log files.
        /// </summary>
        private string mLogPath;

        /// <summary>
        /// The "converter" subfolder of mTempPath, rebuilt by GetTemporaryDir on each run and sent
        /// to the OCR listener through SetTemporaryPath.
        /// </summary>
        private string mConverterTempDir;

        /// <summary>
        /// A human friendly name regarding the job.
        /// </summary>
        public override string Description
        {
            get
            {
                return "The job performs OCR - converts documents to searchable format ";
            }
        }

        /// <summary>
        /// The OCR listener endpoint, built once per job instance from globfunc.SpoolerURL. Every
        /// listener client in this class is created against it: in Execute, ConverterItemsCount,
        /// GetCompletedDocument and GetTemporaryDir.
        /// </summary>
        EndpointAddress endpoint = new EndpointAddress(new Uri(globfunc.SpoolerURL));
        /// <summary>
        /// A shared binding that is used without transport or message security. Each time a client
        /// is created, its MaxReceivedMessageSize is raised to int.MaxValue first, so large
        /// converted documents can come back in one reply.
        /// </summary>
        System.ServiceModel.Channels.Binding binding = new WSHttpBinding(SecurityMode.None);  // this binding is to the OCR Converter

        /// <summary>
        /// The endpoint of the SharePoint-side helper service. It is used for
        /// ServeSiteMergeRequests in Execute and for AddUnattendedItem in AddItemsToConverterQueue.
        /// </summary>
        EndpointAddress endpointsp = new EndpointAddress(new Uri(globfunc.SPOCRURL));
        System.ServiceModel.Channels.Binding bindingsp = new WSHttpBinding(SecurityMode.None);  // this binding is to the SP DLL that sits in SharePoint

        /// <summary>
        /// Execute overwrites this with the name of the first Word service application it finds, or
        /// leaves it empty. When it is empty, AddItemsToConverterQueue sends Word-type files to the
        /// OCR spooler instead of to Word conversion.
        /// </summary>
        string wordAppName = "Word Automation Services";
        /// <summary>
        /// This subscription ID is assigned to every ConversionJob that Execute starts.
        /// </summary>
        Guid subscribtionID = new Guid("E62506ED-D227-4328-80C1-30AA77B7BFAC"); 

        /// <summary>
        /// Replaced by GetTemporaryDir on every Execute; always ends with a directory separator.
        /// </summary>
        string mTempPath = "";  // C:\websiocloud\temporary\

        /// <summary>
        /// Recomputed at the start of each Execute from whether an allevents.txt file exists in the
        /// log folder. While it is false, WriteToLog writes only entries flagged as errors.
        /// </summary>
        bool bLogAllEvents = false;

        /// <summary>
        /// Empty Constructor.  
        /// This is required by the SharePoint infrastructure.
        /// </summary>
        public wsOCRTimerJob()
        {
        }

        /// <summary>
        /// DelegateControl_for File Conversion Constructor.  This is required by the SharePoint infrastructure.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="service">Reference to the Service.</param>
        /// <param name="server">Reference to the Server.</param>
        /// <param name="targetType">The Target Type.</param>
        public wsOCRTimerJob(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
        }

        /// <summary>
        /// DelegateControl_for File Conversion Constructor.  This is required by the SharePoint infrastructure.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="webApplication">Reference to the Web Application or Site.</param>
        public wsOCRTimerJob(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.Job)
        {
            // The title shown for this job in Central Administration.
            this.Title = "OCR Timer Job";
        }

        /// <summary>
        /// DelegateControl_for File Conversion Constructor.  This is required by the SharePoint infrastructure.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="webApplication">Reference to the Web Application or Site.</param>
        /// <param name="server">Reference to the server.</param>
        public wsOCRTimerJob(string jobName, SPWebApplication webApplication, SPServer server)
            : base(jobName, webApplication, server, SPJobLockType.Job)
        {
            this.Title = "OCR Timer Job";
        }



        /// <summary>
        /// Removes both the file sent for conversion and the converted result from disk. Errors are
        /// swallowed, so a locked or missing file does not stop the loop that is processing the
        /// remaining documents.
        /// </summary>
        private void DeleteDocFiles(wcfOCR.ConvertedDocument doc)
        {
            try
            {
                // Each path is checked before deletion, so a file that is already gone is skipped
                // rather than raising an exception.
                if (File.Exists(doc.OriginPath)) File.Delete(doc.OriginPath);
                if (File.Exists(doc.ResultPath)) File.Delete(doc.ResultPath);
            }
            catch
            {
            }

        }

        /// <summary>
        /// DelegateControl_for File Conversion Job Control from Central Administration
        /// </summary>
        /// <param name="contentDbId">Reserved for future use.  Do Not Use.</param>
        public override void Execute(Guid contentDbId)
        {
            // The job is expected to belong to a web application. If the parent is anything else,
            // webApp is null, the site loop below throws, and only the outermost catch logs it.
            SPWebApplication webApp = this.Parent as SPWebApplication;

            WordService service = null;
            SPFarm farm = SPFarm.Local;

            // Set when any site collection starts a Word ConversionJob. After all sites are
            // processed, it triggers an immediate run of the Word service job definitions.
            bool bWordConversionInProcess = false;

            // This must come first: it sets mLogPath and mTempPath, and it tells the OCR listener
            // which temporary folder to use. Errors are still logged here even though
            // bLogAllEvents is not yet read.
            GetTemporaryDir();

            // Reset on every run, so it stays empty if no Word service or application is found
            // below.
            wordAppName = "";
            try
            {
                // Takes the first WordService in the farm and its first application. If the
                // service has no application, app is null and app.Name throws. That leaves
                // wordAppName empty while service stays assigned.
                foreach (SPService s in farm.Services)
                    if (s is WordService)
                    {
                        service = (WordService)s;
                        SPServiceApplication app = service.Applications.FirstOrDefault();
                        wordAppName = app.Name;
                        break;
                    }
            }
            catch (Exception e)
            {
                WriteToLog("Word Service not found. " + e.Message, true);
            }

            // This file is only checked for existence; its contents are never read.
            bLogAllEvents = File.Exists(mLogPath + "allevents.txt");
            try
            {
                (binding as WSHttpBinding).MaxReceivedMessageSize = int.MaxValue;
                // A short-lived listener client, used only to pass the current logging choice to
                // the OCR service.
                wcfOCR.IwcfOCRListenerClient lstnr = new IwcfOCRListenerClient(binding, endpoint);
                lstnr.SetLogLevel(bLogAllEvents);
                lstnr.Close();
            }
            catch (Exception e)
            {
                WriteToLog("Cannot set log level for Lorlevo OCR Service: " + e.Message, true);
            }

            WriteToLog("Execute Start", false);

            try
            {
                // Each site collection is disposed either in the finally block below or just
                // before the early return when the spooler cannot be created.
                foreach (SPSite site in webApp.Sites)
                {
                    WriteToLog("Site: " + site.Url, false);
                    wcfSPOCRHelper.IwcfSPOCRClient spSpooler = null;
                    try
                    {
                        (bindingsp as WSHttpBinding).MaxReceivedMessageSize = int.MaxValue;
                        // A fresh helper client is created for each site collection, because the
                        // previous one was closed or aborted.
                        spSpooler = new IwcfSPOCRClient(bindingsp, endpointsp);
                    }
                    catch (Exception e)
                    {
                        WriteToLog("Cannot create spooler: " + e.Message, true);
                        site.Dispose();
                        // Returning here ends the whole run. Later site collections, the Word job
                        // run and the "Execute End" log entry are all skipped.
                        return;
                    }

                    try
                    {
                        // The site collection ID is passed as a string. If the call fails, the
                        // client is aborted rather than closed, because Close on a faulted WCF
                        // channel throws.
                        spSpooler.ServeSiteMergeRequests(site.ID.ToString());
                        spSpooler.Close();
                    }
                    catch (Exception e1)
                    {
                        spSpooler.Abort();
                        WriteToLog("spSpooler.ServeSiteMergeRequests error: " + e1.Message, true);
                    }

                    SPWeb rootWeb = site.RootWeb;

                    try
                    {
                        WriteToLog("Web: " + rootWeb.Url, false);

                        // Lets the job update and delete items in the root web's lists outside a
                        // browser request that carries a form digest.
                        rootWeb.AllowUnsafeUpdates = true;
                        // Without a job list there is nothing to process for this site. The
                        // continue still passes through the finally block, which disposes the web
                        // and the site.
                        SPList jobList = globfunc.GetJobList(rootWeb);
                        if (jobList == null)
                        {
                            WriteToLog("Job List does not exist", false);
                            continue;
                        }
                        // The job list is made visible whenever it is found hidden.
                        if (jobList.Hidden)
                        {
                            jobList.Hidden = false;
                            jobList.Update();
                        }

                        // checking items not uploaded
                        try
                        {
                            // Retry pass for results that converted but failed to upload. In each
                            // entry, Title holds the original file path, ConvertedPath holds the
                            // result path, and DefinitionItemID holds the job list item's unique
                            // ID, as written by AddItemToConvertedNotUploaded.
                            SPList notUploadedList = rootWeb.Lists.TryGetList(globfunc.ConvertedNotUploadedListName);
                            if (notUploadedList != null)
                            {
                                List<Guid> toDelete = new List<Guid>();
                                List<Guid> notuploadedDelete = new List<Guid>();
                                SPField titleField = notUploadedList.Fields.GetFieldByInternalName("Title");
                                SPQuery q = new SPQuery();
                                // The list is read in pages of 50 rows. ListItemCollectionPosition
                                // carries the cursor from one page to the next.
                                q.RowLimit = 50;
                                do
                                {
                                    SPListItemCollection itms = notUploadedList.GetItems(q);
                                    // Items are walked from last to first, and each is wrapped in
                                    // its own try, so one bad entry is logged and the rest still
                                    // run.
                                    for (int i = itms.Count - 1; i >= 0; i--)
                                    {
                                        try
                                        {
                                            SPListItem notUploadedItem = itms[i];
                                            string orig = titleField.GetFieldValueAsText(notUploadedItem[titleField.Id]);
                                            string conv = notUploadedItem["ConvertedPath"].ToString();
                                            SPListItem defItem = null;
                                            try
                                            {
                                                // If the job list item can no longer be found, or
                                                // its ID is missing or malformed, there is nothing
                                                // to upload against. Both files are deleted and the
                                                // entry is scheduled for removal.
                                                defItem = jobList.GetItemByUniqueId(new Guid(notUploadedItem["DefinitionItemID"].ToString()));
                                            }
                                            catch
                                            {
                                                if (File.Exists(orig)) System.IO.File.Delete(orig);
                                                if (File.Exists(conv)) System.IO.File.Delete(conv);
                                                notuploadedDelete.Add(notUploadedItem.UniqueId);
                                                continue;
                                            }

                                            // Temporary files are named webID_itemUniqueId, as
                                            // built in AddItemsToConverterQueue. For a file named
                                            // A_B.pdf, nameParts[0] is A, which is used as the web
                                            // ID, and nameParts[1] is B.
                                            string fname = Path.GetFileNameWithoutExtension(orig);
                                            WriteToLog("Found not uploaded item: " + Path.GetFileName(orig), false);
                                            string[] nameParts = fname.Split('_');
                                            string wID = nameParts[0];
                                            string itemID = nameParts[1];
                                            globfunc gf = new globfunc();
                                            // Conversion settings, such as the suffix and whether
                                            // to delete the source, are looked up by the web from
                                            // the file name and the list recorded on the job item.
                                            OCRDefinition def = gf.GetSettingsForItem(site, new Guid(wID), new Guid(defItem["ListID"].ToString()));

                                            SPField createdField = notUploadedList.Fields.GetFieldByInternalName("Created");
                                            // The age of this retry entry, measured from its
                                            // Created time, decides when a repeatedly failing
                                            // upload is given up.
                                            TimeSpan span = DateTime.Now - (DateTime)notUploadedItem[createdField.Id];
                                            // urOK and urSourceNotFound both end the job: the
                                            // files, the job item and the retry entry all go. For
                                            // urException the entry is kept and retried on later
                                            // runs until it is more than one day old. For example,
                                            // an entry created 30 hours ago has TotalDays of 1.25
                                            // and is dropped.
                                            switch (UploadConvertedFile(site, defItem, def, conv))
                                            {
                                                case UploadResult.urOK:
                                                case UploadResult.urSourceNotFound:
                                                    if(File.Exists(orig))System.IO.File.Delete(orig);
                                                    if(File.Exists(conv))System.IO.File.Delete(conv);
                                                    toDelete.Add(defItem.UniqueId);
                                                    notuploadedDelete.Add(notUploadedItem.UniqueId);
                                                    break;
                                                default:
                                                    if (span.TotalDays > 1)
                                                    {
                                                        if (File.Exists(orig)) File.Delete(orig);
                                                        if (File.Exists(conv)) File.Delete(conv);
                                                        toDelete.Add(defItem.UniqueId);
                                                        notuploadedDelete.Add(notUploadedItem.UniqueId);
                                                    }
                                                    break;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            WriteToLog("Execute error (1): " + e.Message, true);
                                        }
                                    }
                                    // A null position after the last page ends the do-while loop.
                                    q.ListItemCollectionPosition = itms.ListItemCollectionPosition;
                                } while (q.ListItemCollectionPosition != null);

                                // Deletions are collected while paging and applied afterwards, so
                                // the list does not change while its pages are still being read.
                                // Each delete swallows its own failure, for example when the item
                                // is already gone.
                                foreach (Guid id in toDelete)
                                {
                                    try
                                    {
                                        jobList.GetItemByUniqueId(id).Delete();
                                    }
                                    catch
                                    {
                                    }
                                }
                                foreach (Guid id in notuploadedDelete)
                                {
                                    try
                                    {
                                        notUploadedList.GetItemByUniqueId(id).Delete();
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            WriteToLog("Execute error (2): " + e.Message, true);
                        }

                        // Deal with any completed documents / OCR results that came in from the OCR spoolers
                        try
                        {
                            // Process all the completed documents one by one
                            wcfOCR.ConvertedDocument doc;
                            // Pulls completed documents for this root web one at a time until the
                            // listener returns null. A continue inside this do-while jumps to the
                            // condition, and because doc is non-null there, the next document is
                            // fetched.
                            do
                            {
                                // GetCompletedDocument also returns null when the listener call
                                // fails, so an error ends this loop instead of spinning.
                                doc = GetCompletedDocument(rootWeb.ID);
                                if (doc != null)
                                {
                                    try
                                    {
                                        WriteToLog("Received converted item: " + doc.FriendlyNameForLog, false);

                                        // Get Document Name
                                        string sDocName = Path.GetFileNameWithoutExtension(doc.OriginPath);  // C:\websiocloud\temporary\out\wID_ItemGuid.pdf 

                                        // The file name has the form webID_itemUniqueId. After the
                                        // split, sParts[0] is the web GUID and sParts[1] is the
                                        // item GUID stored in the job item's ItemGUID field.
                                        string[] sParts = sDocName.Split("_".ToCharArray());

                                        string sWebGuid = sParts[0];  // Web ID 
                                        string sItemGuid = sParts[1];  // Item Unique ID

                                        // Find Queue Item in the List
                                        SPQuery qc = new SPQuery();
                                        // Only job items that were actually sent to the spooler
                                        // carry an ItemGUID, so only they can match. The query
                                        // orders by Created, and the first match is used.
                                        qc.Query = string.Format(cn_query_itembyguid, sWebGuid, sItemGuid);
                                        SPListItemCollection items = jobList.GetItems(qc);

                                        if (items.Count == 0)
                                        {
                                            // Item not found in the queue.  A number of things could have happened. 
                                            // Item exists, but there was an error writing the Item ID back to the file, and the item has since expired or been deleted.  
                                            // As such it should be deleted.
                                            WriteToLog("Converted item: " + doc.FriendlyNameForLog + "; source queue record not found, deleting files", false);
                                            DeleteDocFiles(doc);
                                            continue;
                                        }

                                        // If several job items match, the earliest created one is
                                        // taken.
                                        SPListItem qItem = items[0];


                                        // A failed conversion is not retried from here. Its files
                                        // and its job item are removed together.
                                        if (doc.ConvertStatus == false)
                                        {
                                            // in case of error deleting documents
                                            WriteToLog("Converted item: " + doc.FriendlyNameForLog + "; converted status false, reason: " + doc.ErrorMessage + "; upload not required, deleting data", false);
                                            DeleteDocFiles(doc);
                                            qItem.Delete();
                                            continue;
                                        }
                                        string sOriginalURL = qItem["ItemURL"].ToString();
                                        Guid listID = new Guid(qItem["ListID"].ToString());
                                        Guid webID = new Guid(sWebGuid);

                                        globfunc gf = new globfunc();
                                        // Settings are resolved for the web and list recorded on
                                        // the job item; they supply the suffix and the
                                        // delete-source flag used by the upload.
                                        OCRDefinition def = gf.GetSettingsForItem(site, webID, listID);

                                        WriteToLog("Converted item: " + doc.FriendlyNameForLog + "; uploading", false);
                                        // On urException, both files are kept and recorded in the
                                        // not-uploaded list, so the retry pass above can try again
                                        // on later runs. On urOK or urSourceNotFound, the files
                                        // and the job item are removed.
                                        UploadResult ur = UploadConvertedFile(site, qItem, def, doc.ResultPath);
                                        if (ur == UploadResult.urException)
                                        {
                                            AddItemToConvertedNotUploaded(rootWeb, qItem.UniqueId, doc.OriginPath, doc.ResultPath);
                                        }
                                        else
                                        {
                                            DeleteDocFiles(doc);
                                            qItem.Delete();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // The files are deleted but the job item is kept. Because
                                        // it still has an ItemGUID, the frozen-items query can
                                        // pick it up again once its Modified time is more than two
                                        // hours old.
                                        DeleteDocFiles(doc);
                                        WriteToLog("Execute error (3): " + e.Message, true);
                                    }
                                }

                            }
                            while (doc != null);
                        }
                        catch (Exception e)
                        {
                            WriteToLog(" (4): " + e.Message, true);
                        }

                        // When the converter already holds at least 100 items, queuing is skipped
                        // for this site. ConverterItemsCount returns 0 when the listener cannot be
                        // reached, so an unreachable listener does not block queuing.
                        if (ConverterItemsCount() >= maxItemsInProgress)
                        {
                            WriteToLog("Converter Items Count greater than " + maxItemsInProgress.ToString() + ". New items will not be added", false);
                            continue;
                        }

                        List<WordConversionItem> wordItems = new List<WordConversionItem>();
                        // Three passes run in order over the same wordItems list. The first
                        // handles LIST entries, which are expanded into per-file entries. The
                        // second handles entries never sent (no ItemGUID). The third handles
                        // entries that were sent but are stalled.
                        AddItemsToConverterQueue(rootWeb, jobList, cn_query_lists, wordItems); 
                        AddItemsToConverterQueue(rootWeb, jobList, cn_query_newitems, wordItems);
                        DateTime currDate = DateTime.Now.ToUniversalTime();
                        // The cutoff is two hours before the current UTC time, written in ISO 8601
                        // for CAML. For example, a run at 14:00 UTC resends sent entries last
                        // modified at or before 12:00 UTC.
                        string dt = (SPUtility.CreateISO8601DateTimeFromSystemDateTime(currDate.AddHours(-2)));  // create a datetime two hours ago
                        AddItemsToConverterQueue(rootWeb, jobList, string.Format(cn_query_frozen_items, dt), wordItems);

                        // All Word-type files found for this site collection go into one
                        // ConversionJob. It runs under the site's user token and writes PDFs with
                        // fields updated.
                        if (wordItems.Count > 0)
                        {
                            bWordConversionInProcess = true;
                            // deal with the word conversion items
                            ConversionJob job = new ConversionJob(wordAppName);
                            job.UserToken = site.UserToken;
                            job.SubscriptionId = subscribtionID;
                            job.Settings.UpdateFields = true;
                            job.Settings.OutputFormat = SaveFormat.PDF;
                            foreach (WordConversionItem item in wordItems)
                            {
                                job.AddFile(item.source, item.destination);
                            }
                            // Start only queues the job with the Word service. The conversion
                            // itself runs when that service's timer jobs execute, which is why
                            // they are run at once after the site loop.
                            job.Start();
                        }
                    }
                    finally
                    {
                        // Runs even after a continue, so the root web and the site collection are
                        // disposed for every site handled in the loop.
                        if (rootWeb != null)
                            rootWeb.Dispose();
                        site.Dispose();
                    }
                }
                try
                {
                    // Every job definition of the Word service is started, not just one. A failure
                    // in one is logged and the rest still run.
                    if (bWordConversionInProcess && service != null)
                    {
                        IEnumerator<SPJobDefinition> jd = service.JobDefinitions.GetEnumerator();
                        while (jd.MoveNext())
                        {
                            var j = jd.Current;
                            try
                            {
                                j.RunNow();
                            }
                            catch (Exception e)
                            {
                                WriteToLog("JobDefinition " + j.TypeName + " Execution failed: " + e.Message, true);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteToLog("Word Service Jobs cannot be executed. Service not found. " + e.Message, true);
                }
            }
            catch (Exception e)
            {
                // A last-resort catch for anything not handled per site, such as a null web
                // application.
                WriteToLog(": " + e.Message, true);
            }
            WriteToLog("Execute End", false);
        }

        // completes reading of the job queue and sending the items to OCR spooler
        private void AddItemsToConverterQueue(SPWeb rootWeb, SPList jobList, string sQuery, List<WordConversionItem> wordItems)
        {

            // Counts only items accepted by the OCR spooler. Word items and LIST expansions do not
            // add to it.
            int sentCount = 0;
            DateTime startTime = DateTime.Now;
            TimeSpan tsp = new TimeSpan();
            // Job items to remove are collected here and deleted only after paging finishes.
            List<Guid> toDelete = new List<Guid>();

            wcfSPOCRHelper.IwcfSPOCRClient spSpooler = null;
            try
            {
                (bindingsp as WSHttpBinding).MaxReceivedMessageSize = int.MaxValue;
                spSpooler = new IwcfSPOCRClient(bindingsp, endpointsp);
            }
            catch (Exception e)
            {
                WriteToLog("Cannot create spooler: " + e.Message, true);
                // Without a spooler client, this pass queues nothing and the job list is left
                // unchanged.
                return;
            }

            try
            {
                SPQuery jobQuery = new SPQuery();
                jobQuery.Query = sQuery;
                // Job entries are read in pages of 50 rows, within the limits checked at the end
                // of each item.
                jobQuery.RowLimit = 50;
                do
                {
                    SPListItemCollection collection = jobList.GetItems(jobQuery);
                    // Items on each page are walked from last to first.
                    for (int i = collection.Count - 1; i >= 0; i--)
                    {

                        SPListItem jobItem = collection[i];
                        // The Attempts field counts how many times an entry has been handled. The
                        // first time it is set to 1; after that it is incremented. A stored value
                        // above 3 drops the entry. Traced: 1, 2, 3 and 4 are each processed, and a
                        // stored 4 is removed on the next run.
                        int iAttempts = 1;

                        // check attempts
                        if (string.IsNullOrEmpty((string)jobItem["Attempts"]))
                        {
                            jobItem["Attempts"] = iAttempts.ToString();
                            jobItem.Update();
                        }
                        else
                        {
                            iAttempts = int.Parse(jobItem["Attempts"].ToString());
                            if (iAttempts > 3)
                            {
                                WriteToLog("Three conversion attempts of the item '" + jobItem["ItemURL"].ToString() + "' failed. Removing item from the queue", false);
                                toDelete.Add(jobItem.UniqueId);
                                continue;
                            }
                            iAttempts++;
                            jobItem["Attempts"] = iAttempts.ToString();
                            jobItem.Update();
                        }


                        string sItemURL = "";
                        try
                        {
                            sItemURL = jobItem["ItemURL"].ToString();
                            string sLogName = "";
                            // LIST entries have no file to name, so the log shows LIST instead.
                            if (sItemURL != "LIST") sLogName = Path.GetFileName(sItemURL); else sLogName = "LIST";
                            WriteToLog("AddItemsToConverter. Item: " + sLogName, false);

                            Guid webID = new Guid(jobItem["WebID"].ToString());
                            Guid listID = new Guid(jobItem["ListID"].ToString());

                            // A LIST entry stands for a whole list. Every item with a file is
                            // passed to globfunc.AddItemToQueue, reading 100 rows per page, and
                            // the LIST entry is then removed. If the list cannot be opened, the
                            // entry is simply removed.
                            if (sItemURL == "LIST")  // this is where we store lists in the queue once ew have noticed that there was a change to them.
                            {
                                using (SPWeb spw = rootWeb.Site.OpenWeb(webID))
                                {
                                    SPQuery queryList = new SPQuery();
                                    queryList.RowLimit = 100;
                                    SPList lst = null;
                                    try
                                    {
                                        lst = spw.Lists[listID];
                                    }
                                    catch
                                    {
                                    }

                                    if (lst == null)
                                    {
                                        toDelete.Add(jobItem.UniqueId);
                                        continue;
                                    }

                                    globfunc gf = new globfunc();

                                    do
                                    {
                                        SPListItemCollection listItems = lst.GetItems(queryList);
                                        foreach (SPListItem listItem in listItems)
                                        {
                                            SPFile file = listItem.File;
                                            if (file == null) continue;

                                            bool bHigherPriority = false;
                                            // A Priority value of "1" on the LIST entry is passed
                                            // on to every file queued from it.
                                            if (jobItem["Priority"] != null && jobItem["Priority"].ToString() == "1") bHigherPriority = true;

                                            gf.AddItemToQueue(file.ServerRelativeUrl, rootWeb.Site.ID, spw.ID, lst.ID, bHigherPriority);
                                        }
                                        queryList.ListItemCollectionPosition = listItems.ListItemCollectionPosition;
                                    } while (queryList.ListItemCollectionPosition != null);

                                    // The continue leaves the using block, so spw is disposed
                                    // before the next job item is read.
                                    toDelete.Add(jobItem.UniqueId);
                                    continue;
                                }
                            }

                            // according to the webId get the appropriate web.
                            using (SPWeb web = rootWeb.Site.OpenWeb(webID))
                            {
                                // Deal with the item
                                SPFile itemFile = null;
                                try
                                {
                                    // If the URL does not resolve to a file, the lookup or the
                                    // cast throws. The entry is then kept for a later run, unless
                                    // it is more than one day old, in which case it is removed.
                                    itemFile = (SPFile)web.GetFileOrFolderObject(sItemURL);
                                }
                                catch
                                {
                                    SPField cField = jobList.Fields.GetFieldByInternalName("Created");
                                    TimeSpan span = DateTime.Now - (DateTime)jobItem[cField.Id];
                                    if (span.TotalDays > 1)
                                    {
                                        rootWeb.AllowUnsafeUpdates = true;
                                        toDelete.Add(jobItem.UniqueId);
                                    }
                                    continue;
                                        
                                }
                                globfunc gf = new globfunc();
                                OCRDefinition def = gf.GetSettingsForItem(rootWeb.Site, webID, listID);

                                string sExt = Path.GetExtension(itemFile.Name).ToLower();
                                // Extensions starting with .doc, .dot or .mht, and exactly .rtf,
                                // go to Word conversion when a Word application was found.
                                // Otherwise they fall through to the OCR spooler like any other
                                // file.
                                if (sExt.StartsWith(".doc") || sExt.StartsWith(".dot") || sExt.StartsWith(".mht") || sExt == ".rtf")
                                {
                                    // send file for word conversion
                                    if (wordAppName != "")
                                    {
                                        // The destination replaces the extension with the settings
                                        // suffix plus .pdf. For example, a file url Docs/plan.docx
                                        // with suffix _ocr becomes web.Url + "/Docs/plan_ocr.pdf".
                                        // A null suffix adds nothing.
                                        string sdest = web.Url + "/" + itemFile.Url.Substring(0, itemFile.Url.Length - sExt.Length) + def.Suffix + ".pdf";

                                        WordConversionItem wci = new WordConversionItem();
                                        wci.source = web.Url + "/" + itemFile.Url;
                                        wci.destination = sdest;

                                        wordItems.Add(wci);
                                        // Word items leave the queue at once, since no result
                                        // returns to this job for them. They are not counted in sentCount.
                                        toDelete.Add(jobItem.UniqueId);
                                        continue;
                                    }
                                }

                                // This name is how the result is matched back to its source later.
                                // Execute splits the returned OriginPath at '_' to get the web ID
                                // and the item's unique ID.
                                string orFile = webID.ToString() + "_" + itemFile.Item.UniqueId.ToString();
                                string resFile = orFile + ".pdf";

                                bool bHigherPriority = false;
                                if (jobItem.Fields.ContainsField("Priority") && jobItem["Priority"] != null && jobItem["Priority"].ToString() == "1") bHigherPriority = true;
                                try
                                {
                                    // After the spooler accepts the file, ItemGUID is written.
                                    // That removes the entry from the new-items query and lets
                                    // Execute find it when the result arrives. The Update also
                                    // sets Modified to now, which restarts the two-hour frozen
                                    // window.
                                    spSpooler.AddUnattendedItem(rootWeb.ID.ToString(), web.Site.ID, web.ID, itemFile.ServerRelativeUrl, def.Lang_1, def.Lang_2, false, resFile);

                                    jobItem["ItemGUID"] = itemFile.Item.UniqueId.ToString();
                                    jobItem.Update();
                                    sentCount++;
                                }
                                catch (Exception e)
                                {
                                    // The entry keeps no ItemGUID, so a later run tries it again
                                    // through the new-items query, and Attempts keeps counting.
                                    WriteToLog("AddItemToConverterQueue: error sending item " + sLogName + " to spooler: " + e.Message, true);
                                }
                            }
                        }
                        catch (Exception et)
                        {
                            WriteToLog("AddItemToConverterQueue:  " + sItemURL + "; Error: " + et.Message, true);
                        }

                        // Elapsed time is checked after every item. More than 100 items sent, or
                        // more than 20 minutes spent, ends this pass.
                        tsp = DateTime.Now - startTime;
                        if (sentCount > maxItemsInProgress || tsp.TotalMinutes > 20)
                        {
                            WriteToLog("AddItemToConverterQueue: Max items or max time per cycle exceeded. ", false);
                            break;
                        }
                    }
                    // Repeats the same limit test so that the inner break also stops the paging
                    // loop.
                    if (sentCount > maxItemsInProgress || tsp.TotalMinutes > 20) break;
                    jobQuery.ListItemCollectionPosition = collection.ListItemCollectionPosition;
                } while (jobQuery.ListItemCollectionPosition != null);
                // Deletions are applied only after all reading is done. Each failure is swallowed.
                foreach (Guid id in toDelete)
                {
                    try
                    {
                        jobList.GetItemByUniqueId(id).Delete();
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception e)
            {
                WriteToLog("AddItemToConverterQueue:  General error: " + e.Message, true);
            }
            finally
            {
                try
                {
                    // The client is closed in every case. A failed close is ignored.
                    spSpooler.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Writes a converted PDF into the source document's folder and copies the source's author
        /// and editor onto it. Returns urSourceNotFound when the source item or the converted file
        /// is missing. Returns urOK once the file has been added, even if later steps fail. Returns
        /// urException on any earlier failure.
        /// </summary>
        private UploadResult UploadConvertedFile(SPSite site, SPListItem defItem, OCRDefinition def, string filePath)
        {
            UploadResult res = UploadResult.urException;

            try
            {
                // WebID and ItemURL come from the job list item, not from the document library
                // item.
                string sweb = defItem["WebID"].ToString();
                string sitemURL = defItem["ItemURL"].ToString();

                using (SPWeb web = site.OpenWeb(new Guid(sweb)))
                {

                    SPFile itemFile = null;
                    try
                    {
                        itemFile = (SPFile)web.GetFileOrFolderObject(sitemURL);
                    }
                    catch
                    {
                    }
                    // A missing source means the result can never be placed, so callers treat this
                    // outcome as final and clean up.
                    if (itemFile == null || !itemFile.Exists)
                    {
                        WriteToLog("UploadConvertedFile. Original file " + sitemURL + " not found", false);
                        return UploadResult.urSourceNotFound;  // can't find the file removing from the job list entry.
                    }

                    Guid itemGuid = itemFile.Item.UniqueId;
                    FileStream convertedStream = null;
                    // The converted file must still exist on disk; this is checked before trying
                    // to open it.
                    if (!File.Exists(filePath))
                    {
                        WriteToLog("UploadConvertedFile. Converted file for item " + sitemURL + " not found", false);
                        return UploadResult.urSourceNotFound;  // can't find the file removing from the job list entry.
                    }

                    try
                    {
                        // The file is opened exclusively. If another process holds it, opening
                        // fails and urException is returned, so the caller keeps the files for a
                        // later retry.
                        convertedStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                    }
                    catch (Exception e)
                    {
                        WriteToLog("UploadConvertedFile: " + e.Message, true);
                        return res;
                    }
                    SPListItem itemToUpdate = itemFile.Item;
                    // Author and Editor are read from the source now, so they can be written onto
                    // the new PDF item. Otherwise the uploaded file would show the account running
                    // the job.
                    Guid authorFieldId = itemToUpdate.ParentList.Fields.GetFieldByInternalName("Author").Id;
                    Guid editorFieldId = itemToUpdate.ParentList.Fields.GetFieldByInternalName("Editor").Id;
                    object Author = itemToUpdate[authorFieldId];
                    object Editor = itemToUpdate[editorFieldId];

                    SPFile uploaded = null;
                    SPFolder folder = itemFile.ParentFolder;
                    string fname = itemFile.Name;
                    string newSuffix = "";
                    if (!string.IsNullOrEmpty(def.Suffix))
                    {
                        newSuffix = def.Suffix;
                    }
                    // For example, source scan.tif with suffix _ocr gives scan_ocr.pdf, and with
                    // no suffix gives scan.pdf.
                    fname = Path.GetFileNameWithoutExtension(fname) + newSuffix + ".pdf";

                    WriteToLog("UploadConvertedFile. definition suffix: " + newSuffix + "; overwrite: " + def.deleteSource.ToString(), false);
                    WriteToLog("UploadConvertedFile. uploading converted file " + fname + " for item " + itemFile.Name, false);


                    // The handler's event firing is disabled for all the writes below and restored
                    // in the finally block, even when an exception is raised.
                    EventFiringHandler handler = new EventFiringHandler();
                    handler.DisableHandleEventFiring();
                    try
                    {
                        bool needCheckIn = false;
                        try
                        {
                            // In libraries that require checkout, the source is checked out first.
                            // A failed checkout is only logged, and the upload still goes ahead.
                            if (folder.DocumentLibrary.ForceCheckout)
                            {
                                needCheckIn = true;
                                itemFile.CheckOut();
                            }
                        }
                        catch (Exception e)
                        {
                            WriteToLog("UploadConvertedFile. Cannot checkout source item " + itemFile.Name + ": " + e.Message, false);
                        }

                        bool bMoved = false;

                        // When the source is to be replaced and only the extension differs, the
                        // source is renamed to the PDF name so that the same item gets the PDF
                        // content. For example, scan.tif with no suffix is moved to scan.pdf and
                        // then overwritten.
                        if (def.deleteSource)
                        {
                            if (Path.GetFileNameWithoutExtension(itemFile.Name).ToLower() == Path.GetFileNameWithoutExtension(fname).ToLower())
                            {
                                if (Path.GetExtension(itemFile.Name).ToLower() != Path.GetExtension(fname).ToLower())
                                {
                                    try
                                    {
                                        // The move does not overwrite. If a file with that name
                                        // already exists, the move fails silently, bMoved stays
                                        // false, and the add below overwrites that existing file.
                                        itemFile.MoveTo(folder.Url + "/" + Path.GetFileName(fname), false);
                                        bMoved = true;
                                    }
                                    catch
                                    { }
                                }
                            }
                        }

                        try
                        {
                            // Overwrites any file with the same name. The stream is closed whether
                            // or not the add succeeds.
                            uploaded = folder.Files.Add(fname, convertedStream, true);
                        }
                        finally
                        {
                            convertedStream.Close();
                        }
                        // From this point the upload counts as successful, so later failures are
                        // only logged.
                        res = UploadResult.urOK;

                        try
                        {
                            SPListItem newItem = uploaded.Item;
                            newItem[authorFieldId] = Author;
                            newItem[editorFieldId] = Editor;
                            // Saves the restored Author and Editor without creating a new version.
                            newItem.UpdateOverwriteVersion();
                        }
                        catch (Exception e)
                        {
                            WriteToLog("UploadConvertedFile. Cannot set uploaded file " + fname + " properties: " + e.Message, true);
                        }

                        WriteToLog("UploadConvertedFile. upload of file " + fname + " completed successfully", false);

                        if (needCheckIn)
                        {
                            try
                            {
                                // When the upload landed on a different item than the source, the
                                // source stays checked out after this check-in, so its checkout is
                                // undone.
                                uploaded.CheckIn("OCR Conversion");
                                // A differently named upload leaves the source checked out.
                                if (uploaded.Item.UniqueId != itemGuid) itemFile.UndoCheckOut();
                            }
                            catch (Exception e)
                            {
                                WriteToLog("UploadConvertedFile. Cannot checkin item " + fname + ": " + e.Message, false);
                            }
                        }

                        // Deletes the source only when it was not moved and the PDF is a separate
                        // item. For example, scan_ocr.pdf beside scan.tif causes scan.tif to be
                        // deleted. A PDF written over its own source is kept.
                        if (def.deleteSource && !bMoved && uploaded.Item.UniqueId != itemGuid)
                        {
                            SPListItem oldItem = null;
                            try
                            {
                                // A failed lookup leaves oldItem null, and the delete is then
                                // skipped.
                                oldItem = uploaded.Item.ParentList.Items[itemGuid];
                            }
                            catch
                            {
                            }
                            if (oldItem != null)
                            {
                                try
                                {
                                    oldItem.Delete();
                                }
                                catch (Exception e)
                                {
                                    WriteToLog("UploadConvertedFile. Cannot delete item " + fname + ": " + e.Message, false);
                                }
                            }
                        }
                    }
                    finally
                    {
                        handler.EnableHandleEventFiring();
                    }
                }
            }
            catch (Exception e)
            {
                WriteToLog("OCRTimerJob UploadConvertedFile: " + e.Message, true);
            }
            return res;
        }

        /// <summary>
        /// Records a converted result whose upload failed, so that Execute can retry it on later
        /// runs. The hidden list is created on first use, with ConvertedPath and DefinitionItemID
        /// text fields that are also added to the default view.
        /// </summary>
        private void AddItemToConvertedNotUploaded(SPWeb rootWeb, Guid defItemID, string originPath, string convertedPath)
        {
            SPList notUploadedList = rootWeb.Lists.TryGetList(globfunc.ConvertedNotUploadedListName);
            if (notUploadedList == null)
            {
                Guid newListID = rootWeb.Lists.Add(globfunc.ConvertedNotUploadedListName, globfunc.ConvertedNotUploadedListName, SPListTemplateType.GenericList);
                notUploadedList = rootWeb.Lists[newListID];
                notUploadedList.Hidden = true;
                SPFieldText fieldN = new SPFieldText(notUploadedList.Fields, SPFieldType.Text.ToString(), "ConvertedPath");
                notUploadedList.Fields.Add(fieldN);
                fieldN = new SPFieldText(notUploadedList.Fields, SPFieldType.Text.ToString(), "DefinitionItemID");
                notUploadedList.Fields.Add(fieldN);
                notUploadedList.Update();
                // The list is fetched again after Update before its default view is edited.
                notUploadedList = rootWeb.Lists[newListID];
                SPView view = notUploadedList.DefaultView;
                SPViewFieldCollection coll = view.ViewFields;
                coll.Add("ConvertedPath");
                coll.Add("DefinitionItemID");
                view.Update();
            }
            WriteToLog("AddItemToConvertedNotUploaded. added item " + originPath, false);
            SPListItem newItem = notUploadedList.Items.Add();
            SPField fTitle = notUploadedList.Fields.GetFieldByInternalName("Title");
            // The original file path goes into Title, which the retry pass in Execute reads back
            // as the path to delete or parse.
            fTitle.ParseAndSetValue(newItem, originPath);
            newItem["ConvertedPath"] = convertedPath;
            newItem["DefinitionItemID"] = defItemID.ToString();
            newItem.Update();
        }


        /// <summary>
        /// Asks the OCR listener how many items are in progress. Any failure returns 0, so an
        /// unreachable listener never stops new items from being queued.
        /// </summary>
        private int ConverterItemsCount()
        {
            int count = 0;
            try
            {
                (binding as WSHttpBinding).MaxReceivedMessageSize = int.MaxValue;
                wcfOCR.IwcfOCRListenerClient lstnr = new IwcfOCRListenerClient(binding, endpoint);
                try
                {
                    count = lstnr.GetItemsInProgressCount();
                }
                finally
                {
                    lstnr.Close();
                }
            }
            catch
            {
            }

            return count;
        }

        /// <summary>
        /// Fetches the next finished document for one root web, or null if none is ready or the
        /// call fails. Execute loops on this until it returns null.
        /// </summary>
        private wcfOCR.ConvertedDocument GetCompletedDocument(Guid rootWebID)
        {
            wcfOCR.ConvertedDocument res = null;
            try
            {
                (binding as WSHttpBinding).MaxReceivedMessageSize = int.MaxValue;
                wcfOCR.IwcfOCRListenerClient lstnr = new IwcfOCRListenerClient(binding, endpoint);
                try
                {
                    res = lstnr.NextReadyItem(rootWebID.ToString());
                }
                finally
                {
                    lstnr.Close();
                }
            }
            catch (Exception e)
            {
                WriteToLog("OCTTimerJob. GetCompletedDocument : " + e.Message, true);
            }

            return res;
        }

        

        /// <summary>
        /// CreateDirectory_for Temporary Folder
        /// </summary>
        /// <returns>Returns the Temporary Folder Path.</returns>
        private string GetTemporaryDir()
        {
            // Program Files is the base folder, with LocalApplicationData used only if the first
            // lookup returns an empty string.
            string pathTemporary = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (pathTemporary == "") pathTemporary = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Log files and the default temporary folder are both placed under this fixed product
            // folder, and both paths end with a directory separator.
            pathTemporary = Path.Combine(pathTemporary, "Lorlevo Information Solutions", "Lorlevo PDF and OCR Converter for SharePoint 2013") + Path.DirectorySeparatorChar;
            mLogPath = pathTemporary + "Log" + Path.DirectorySeparatorChar;
            mTempPath = pathTemporary + "temporary" + Path.DirectorySeparatorChar;
            // settings.dat holds key=value lines. A PATH key, matched in any case, that names an
            // existing directory replaces the temporary path, and a later valid line wins. Only
            // the text between the first and second '=' is used.
            if (File.Exists(pathTemporary + "settings.dat"))
            {
                StreamReader r = new StreamReader(pathTemporary + "settings.dat");
                try
                {
                    while (!r.EndOfStream)
                    {
                        string line = r.ReadLine();
                        string[] arr = line.Split("=".ToCharArray());
                        if (arr.Length > 1 && arr[0].ToUpper() == "PATH")
                        {
                            if (!string.IsNullOrEmpty(arr[1]))
                            {
                                string path = arr[1].Trim();
                                if (Directory.Exists(path))
                                {
                                    // A trailing separator is added when missing, so the subfolder
                                    // names below can be appended directly.
                                    if (path.EndsWith(Path.DirectorySeparatorChar.ToString())) mTempPath = path; else mTempPath = path + Path.DirectorySeparatorChar;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    r.Close();
                }
            }
            mOutPath = mTempPath + "out" + Path.DirectorySeparatorChar;
            mInPath = mTempPath + "in" + Path.DirectorySeparatorChar;
            mConverterTempDir = mTempPath + "converter" + Path.DirectorySeparatorChar;
            try
            {
                (binding as WSHttpBinding).MaxReceivedMessageSize = int.MaxValue;
                wcfOCR.IwcfOCRListenerClient lstnr = new IwcfOCRListenerClient(binding, endpoint);
                // The OCR listener is told where its converter working folder is on every run. A
                // failure is only logged.
                lstnr.SetTemporaryPath(mConverterTempDir);
                lstnr.Close();
            }
            catch (Exception e)
            {
                WriteToLog("Cannot set temporary path for Lorlevo OCR Service: " + e.Message, true);
            }
            return mTempPath;
        }

        /// <summary>
        /// Appends one timestamped line to a daily log file. Only error entries are written unless
        /// bLogAllEvents is set. Any failure is swallowed, so logging can never break the job.
        /// </summary>
        private void WriteToLog(string sInfo, bool isError)
        {
            if (bLogAllEvents || isError)
            {
                try
                {
                    // The log folder is created on first use.
                    if (!Directory.Exists(mLogPath)) Directory.CreateDirectory(mLogPath);

                    // create new log file each day
                    string sPath = mLogPath + DateTime.Today.Year.ToString() + "_" + DateTime.Today.Month.ToString() + "_" + DateTime.Today.Day.ToString() + ".log";
                    // Opened in append mode with shared read and write access, so other processes
                    // can read or append to the same log at the same time.
                    FileStream fs = new FileStream(sPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);

                    string sHeader = DateTime.Now.ToString("HH:mm:ss  ");
                    // Error entries are marked after the time, which makes them easy to spot among
                    // ordinary entries.
                    if (isError) sHeader += "ERROR:  ";
                    sHeader += sInfo;

                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine(sHeader);
                    sw.Flush();
                    sw.Close();
                    fs.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The three outcomes of UploadConvertedFile. Execute deletes the files and queue entries
        /// on urOK and urSourceNotFound, and keeps them for retry on urException.
        /// </summary>
        private enum UploadResult
        {
            urOK,
            urSourceNotFound,
            urException
        }
        /// <summary>
        /// One Word conversion request. Both the source and destination are absolute URLs made from
        /// web.Url, as ConversionJob.AddFile receives them.
        /// </summary>
        private struct WordConversionItem
        {
            public string source;
            public string destination;
        }

    }
}
