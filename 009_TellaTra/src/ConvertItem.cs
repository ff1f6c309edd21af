/*
 * Carries one document through OCR conversion: it copies a SharePoint file into an input directory
 * on disk, asks a WCF OCR listener to convert it, and later uploads the produced file back into
 * the source file's folder. SendToConverter must run before UploadResult, because it sets the
 * on-disk paths (innerSrcFileName, innerDestFileName) that UploadResult and the Completed setter
 * read. ErrorAction removes a pending row from the merge job list. All instances share one static
 * lock around their SharePoint work. Setting Completed to true also deletes the temporary input
 * copies, including those of the items in MergeItems.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using TellaTra.wcfOCR;
using Microsoft.SharePoint;
using System.IO;

namespace TellaTra
{
    public class ConvertItem
    {
        /// <summary>
        /// Raised only through WriteToLog; with no subscriber, log messages are dropped.
        /// </summary>
        public event LogEvent OnLog;
        /// <summary>
        /// Static, so it is shared by every ConvertItem: the SharePoint work in ErrorAction,
        /// SendToConverter and UploadResult runs one instance at a time.
        /// </summary>
        private static readonly object _splock = new object();
        /// <summary>
        /// Title of the root-web list whose rows track merge jobs; it is looked up with TryGetList,
        /// so a missing list is skipped rather than thrown.
        /// </summary>
        private const string mergeJob = "Lorlevo OCR Merge";

        /// <summary>
        /// Set by SendToConverter to the disk path of the copied source; read by SetCompleted and
        /// by a parent item's cleanup loops.
        /// </summary>
        public string innerSrcFileName = "";
        /// <summary>
        /// Set by SendToConverter to the path the converter is asked to write; UploadResult reads
        /// and then deletes it.
        /// </summary>
        public string innerDestFileName = "";

        public string RequestID { get; set; }
        public Guid SiteID { get; set; }
        public Guid WebID { get; set; }
        public string SourceFileRelativeURL { get; set; }
        public string OCRLanguage1 { get; set; }
        public string OCRLanguage2 { get; set; }
        public byte[] UserToken { get; set; }
        public string InputDirectory { get; set; }
        public string OutputDirectory { get; set; }
        public string DestinationFileName { get; set; }
        public string MergeID { get; set; }
        public int MergeOrderNumber { get; set; }
        public int MergeTotal { get; set; }
        /// <summary>
        /// Returns the live list rather than a copy, so callers add merge sub-items to it directly.
        /// </summary>
        public List<ConvertItem> MergeItems { get { return subItems; } }
        public bool ConvertIfContainsText { get; set; }
        public bool Overwrite { get; set; }
        public EndpointAddress Endpoint { get; set; }
        public System.ServiceModel.Channels.Binding Binding { get; set; }
        private DateTime mCreated;
        public DateTime Created { get { return mCreated; } }
        /// <summary>
        /// Last segment of the source URL, e.g. "Docs/a/scan.tif" gives "scan.tif".
        /// </summary>
        public string FriendlyNameForLog { get { return System.IO.Path.GetFileName(SourceFileRelativeURL); } }
        public string InnerDestName { get { return innerDestFileName; } }

        private ConvertItemType mItemType;
        private List<ConvertItem> subItems = new List<ConvertItem>();

        /// <summary>
        /// The item type chosen here decides how SendToConverter names the files on disk.
        /// </summary>
        public ConvertItem(ConvertItemType itemType)
        {
            mCreated = DateTime.Now;
            mItemType = itemType;
        }

        /// <summary>
        /// Only acts when MergeID is set. It deletes the first merge-list row that has this web, a
        /// FolderID equal to MergeID and a Status other than Completed. A missing list or no match
        /// does nothing, and delete failures are logged, not thrown.
        /// </summary>
        public void ErrorAction()
        {
            lock (_splock)
            {
                if (!string.IsNullOrEmpty(MergeID))
                {
                    using (SPSite site = new SPSite(this.SiteID))
                    {
                        SPList list = site.RootWeb.Lists.TryGetList(mergeJob);
                        if (list != null)
                        {
                            try
                            {
                                site.RootWeb.AllowUnsafeUpdates = true;
                                SPQuery q = new SPQuery();
                                // MergeID is XML-escaped because it is concatenated into the CAML
                                // text.
                                q.Query = "<Where><And><And><Eq><FieldRef Name=\"WebID\" /><Value Type=\"Text\">" + this.WebID + "</Value></Eq><Eq><FieldRef Name=\"FolderID\" /><Value Type=\"Text\">" + System.Security.SecurityElement.Escape(this.MergeID) + "</Value></Eq></And><Neq><FieldRef Name=\"Status\" /><Value Type=\"Text\">Completed</Value></Neq></And></Where>";
                                SPListItemCollection coll = list.GetItems(q);
                                if (coll.Count > 0)
                                {
                                    string strUrl = coll[0]["FolderURL"].ToString();
                                    // The row is fetched again by its UniqueId and deleted through
                                    // the list.
                                    SPListItem item = list.GetItemByUniqueId(coll[0].UniqueId);
                                    item.Delete();
                                }
                            }
                            catch (Exception fe)
                            {
                                this.WriteToLog("ErrorAction. Delete item failed. Error: " + fe.Message, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Under the lock, it reads the source file's bytes and writes them to InputDirectory, then
        /// calls the converter outside the lock. Any failure ends in SetErrorState, which marks the
        /// item completed and removes the input copy. A successful call leaves the item not
        /// completed; the converter's output is handled later by UploadResult.
        /// </summary>
        public void SendToConverter(string callerID)
        {
            this.WriteToLog("SendToConverter. Start  " + this.FriendlyNameForLog, false);
            // Passed to ConvertFile in the position of its highPriority parameter.
            bool isForceReplace = false;
            try
            {
                lock (_splock)
                {
                    using (SPSite site = new SPSite(this.SiteID))
                    {
                        using (SPWeb web = site.OpenWeb(this.WebID))
                        {
                            SPFile sourceFile = null;
                            try
                            {
                                // A bad URL can throw, and the as-cast gives null for a folder;
                                // both cases log and fail the item the same way.
                                sourceFile = web.GetFileOrFolderObject(this.SourceFileRelativeURL) as SPFile;
                            }
                            catch (System.Exception fe)
                            {
                                this.WriteToLog("SendToConverter. Item: " + this.FriendlyNameForLog + ". Source file " + this.SourceFileRelativeURL + " not found", false);
                                this.SetErrorState("Item: " + this.FriendlyNameForLog + ". Source file " + this.SourceFileRelativeURL + " not found");
                                return;
                            }
                            if (sourceFile == null || !sourceFile.Exists)
                            {
                                this.WriteToLog("SendToConverter. Item: " + this.FriendlyNameForLog + ". Source file " + this.SourceFileRelativeURL + " not found", false);
                                this.SetErrorState("Item: " + this.FriendlyNameForLog + ". Source file " + this.SourceFileRelativeURL + " not found");
                                return;
                            }
                            // The whole file is read into memory, skipping the virus scan.
                            byte[] data = sourceFile.OpenBinary(SPOpenBinaryOptions.SkipVirusScan);
                            WriteToLog("Before save item " + this.FriendlyNameForLog, false);
                            // Directories are concatenated without a separator, so they must end
                            // with one. Controlled item with UniqueId G and source "x/a.tif":
                            // input "<InputDirectory>G.tif", output "<OutputDirectory>G.pdf".
                            // Otherwise, with DestinationFileName "out.pdf": input
                            // "<InputDirectory>out.tif", output "<OutputDirectory>out.pdf".
                            if (this.mItemType == ConvertItemType.ciControlled)
                            {
                                this.innerDestFileName = this.OutputDirectory + sourceFile.UniqueId.ToString() + ".pdf";
                                this.innerSrcFileName = this.InputDirectory + sourceFile.UniqueId.ToString() + System.IO.Path.GetExtension(this.SourceFileRelativeURL);
                                isForceReplace = true;
                            }
                            else
                            {
                                this.innerSrcFileName = this.InputDirectory + System.IO.Path.GetFileNameWithoutExtension(this.DestinationFileName) + System.IO.Path.GetExtension(this.SourceFileRelativeURL);
                                this.innerDestFileName = this.OutputDirectory + System.IO.Path.GetFileName(this.DestinationFileName);
                                isForceReplace = false;
                            }
                            // FileMode.Create replaces any file already at that path.
                            using (System.IO.FileStream fs = new System.IO.FileStream(this.innerSrcFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                            {
                                try
                                {
                                    fs.Write(data, 0, data.Length);
                                }
                                finally
                                {
                                    fs.Flush();
                                    fs.Close();
                                }
                            }
                        }
                    }
                }
                // This runs after the lock is released, so other items can use SharePoint while
                // the remote call is in progress.
                TellaTra.wcfOCR.IwcfOCRListenerClient wcfS = new IwcfOCRListenerClient(Binding, Endpoint);
                try
                {
                    wcfS.ConvertFile(callerID, innerSrcFileName, innerDestFileName, FriendlyNameForLog, OCRLanguage1, OCRLanguage2, ConvertIfContainsText, isForceReplace, MergeID, MergeTotal, MergeOrderNumber);
                    try
                    {
                        // Close errors are ignored because the conversion request has already been
                        // sent.
                        wcfS.Close();
                    }
                    catch { }
                }
                catch (System.Exception ee)
                {
                    // Abort discards the failed channel without the graceful shutdown that Close
                    // attempts. The input copy written above is then removed before the item is
                    // failed.
                    wcfS.Abort();
                    WriteToLog("Cannot send item " + FriendlyNameForLog + " to OCR Converter", true);
                    if (System.IO.File.Exists(innerSrcFileName))
                    {
                        try
                        {
                            System.IO.File.Delete(innerSrcFileName);
                        }
                        catch { }
                    }
                    this.SetErrorState("Cannot send item " + this.FriendlyNameForLog + " to OCR Converter");
                }
            }
            catch (System.Exception se)
            {
                // Reached by SharePoint or disk errors from the locked section; the End message
                // below is still logged.
                this.WriteToLog("SendToConverter. Item: " + this.FriendlyNameForLog + ": " + se.Message, true);
                this.SetErrorState(se.Message);
            }
            this.WriteToLog("SendToConverter. End  " + this.FriendlyNameForLog, false);
        }

        /// <summary>
        /// Completed is set first, and its setter deletes the temporary input files.
        /// </summary>
        private void SetErrorState(string errorMessage)
        {
            this.Completed = true;
            this.ConvertStatus = false;
            this.ErrorMessage = errorMessage;
        }

        private bool mCompleted;
        /// <summary>
        /// Not a plain field: setting true deletes the input copies of this item and of its merge
        /// items.
        /// </summary>
        public bool Completed { get { return mCompleted; } set { SetCompleted(value); } }
        private void SetCompleted(bool value)
        {
            mCompleted = value;
            // Rebuilt from InputDirectory and the file name. If innerSrcFileName is empty, this is
            // just the directory, and File.Exists returns false for a directory, so nothing is
            // deleted.
            string innerSrcDelFile = InputDirectory + Path.GetFileName(innerSrcFileName);
            if (value)
            {
                try
                {
                    if (File.Exists(innerSrcDelFile))
                        File.Delete(innerSrcDelFile);
                }
                catch (Exception fe)
                {
                    WriteToLog("SetCompleted. Cannot delete file: " + innerSrcDelFile + ": " + fe.Message, true);
                }
                // Each merge item's input copy is removed too, and errors there are ignored.
                foreach (ConvertItem item in this.MergeItems)
                {
                    try
                    {
                        string innerSrcMergeDelFile = item.innerSrcFileName;
                        if (File.Exists(innerSrcMergeDelFile))
                            File.Delete(innerSrcMergeDelFile);
                    }
                    catch { }
                }
            }

        }

        private bool mConvertStatus;
        public bool ConvertStatus { get { return mConvertStatus; } set { mConvertStatus = value; } }

        private string mErrorMessage;
        public string ErrorMessage { get { return mErrorMessage; } set { mErrorMessage = value; } }


        /// <summary>
        /// Deletes the list item behind the source file, silently doing nothing if the file is
        /// missing or the delete fails. It takes no lock itself; the call in UploadResult runs
        /// while _splock is held.
        /// </summary>
        public void DeleteSourceItem()
        {
            using (SPSite site = new SPSite(this.SiteID))
            {
                using (SPWeb web = site.OpenWeb(this.WebID))
                {
                    SPFile sourceFile = null;
                    try
                    {
                        sourceFile = web.GetFileOrFolderObject(this.SourceFileRelativeURL) as SPFile;
                    }
                    catch { }
                    if (sourceFile == null || !sourceFile.Exists)
                    {
                        return;
                    }
                    try
                    {
                        sourceFile.Item.Delete();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Needs innerDestFileName set by SendToConverter and the converter's output present there.
        /// It adds that output to the source file's folder under DestinationFileName, updates the
        /// merge row and marks success. The finally block deletes the output copies whether the
        /// upload worked or not.
        /// </summary>
        public void UploadResult()
        {
            this.WriteToLog("Upload start. Item " + this.FriendlyNameForLog, false);

            if (!System.IO.File.Exists(this.innerDestFileName))
            {
                this.WriteToLog("Converted file " + this.innerDestFileName + " for item " + this.FriendlyNameForLog + " does not exist", true);
                this.SetErrorState("Converted file not found");
                return;
            }
            lock (_splock)
            {
                SPSite site = null;
                try
                {
                    // With a stored token, the site is opened as that user. If the token cannot be
                    // built, it silently falls back to the plain constructor below.
                    if (this.UserToken != null && this.UserToken.Length > 0)
                    {
                        try
                        {
                            Microsoft.SharePoint.SPUserToken userToken = new SPUserToken(this.UserToken);
                            site = new SPSite(this.SiteID, userToken);
                        }
                        catch { }
                    }
                    if (site == null)
                    {
                        site = new SPSite(this.SiteID);
                    }
                    using (SPWeb web = site.OpenWeb(this.WebID))
                    {
                        SPFile sourceFile = null;
                        try
                        {
                            sourceFile = web.GetFileOrFolderObject(this.SourceFileRelativeURL) as SPFile;
                        }
                        catch { }
                        // The source must still exist, because its parent folder is the upload
                        // target. This return still runs the finally block.
                        if (sourceFile == null || !sourceFile.Exists)
                        {
                            this.WriteToLog("UploadResult. Source item " + this.SourceFileRelativeURL + " does not exist", false);
                            this.SetErrorState("Source item does not exist");
                            return;
                        }
                        Guid fileUniqueID = sourceFile.UniqueId;
                        SPFolder parentFolder = sourceFile.ParentFolder;
                        web.AllowUnsafeUpdates = true;
                        // FileShare.None opens the file exclusively; if another process still
                        // holds it, the exception fails the item in the outer catch.
                        System.IO.FileStream fs = new System.IO.FileStream(this.innerDestFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
                        using (fs)
                        {
                            SPFile newFile = null;
                            bool checkoutNeeded = false;
                            // Used only to switch off item event firing, so the add and check-in
                            // below do not raise list item events. The finally block turns firing
                            // back on even when the upload throws.
                            TellaTra.EventFiringHandler receiver = new EventFiringHandler();
                            
                            try
                            {
                                receiver.DisableHandleEventFiring();
                                // In libraries that require checkout, the source is checked out
                                // before it can be renamed or replaced.
                                if (parentFolder.DocumentLibrary.ForceCheckout)
                                {
                                    checkoutNeeded = true;
                                    sourceFile.CheckOut();
                                }
                                // With Overwrite and a different name, the source is renamed to
                                // the destination name first, so the Add below replaces that same
                                // file. For example, "scan.tif" becomes "scan.pdf" before the
                                // upload. The merge items' sources are then deleted; rename
                                // failures are ignored.
                                if (this.Overwrite && sourceFile.Name.ToLower() != Path.GetFileName(this.DestinationFileName).ToLower())
                                {
                                    try
                                    {
                                        sourceFile.MoveTo(parentFolder.Url + "/" + Path.GetFileName(this.DestinationFileName), false);
                                        foreach (ConvertItem item in this.MergeItems)
                                        {
                                            item.DeleteSourceItem();
                                        }
                                    }
                                    catch { }
                                }

                                // The overwrite flag lets this replace any file of the same name
                                // in the folder.
                                newFile = parentFolder.Files.Add(this.DestinationFileName, fs, true);
                                // A source that the add did not replace keeps its old content,
                                // so its checkout is undone; a failed check-in fails the item.
                                if (checkoutNeeded && newFile.UniqueId != fileUniqueID) sourceFile.UndoCheckOut();
                                if (checkoutNeeded) newFile.CheckIn("OCR Conversion");
                            }
                            finally
                            {
                                receiver.EnableHandleEventFiring();
                            }
                            // Matches the merge row by the parent folder's UniqueId, sets Status
                            // to Completed and stamps EndTime. Failures are logged only and do not
                            // fail the upload.
                            if (!String.IsNullOrEmpty(this.MergeID))
                            {
                                site.RootWeb.AllowUnsafeUpdates = true;
                                SPList list = site.RootWeb.Lists.TryGetList(mergeJob);
                                if (list != null)
                                {
                                    try
                                    {
                                        site.RootWeb.AllowUnsafeUpdates = true;
                                        SPQuery q = new SPQuery();
                                        q.Query = "<Where><And><And><Eq><FieldRef Name=\"WebID\" /><Value Type=\"Text\">" + this.WebID + "</Value></Eq><Eq><FieldRef Name=\"FolderID\" /><Value Type=\"Text\">" + parentFolder.UniqueId.ToString() + "</Value></Eq></And><Neq><FieldRef Name=\"Status\" /><Value Type=\"Text\">Completed</Value></Neq></And></Where>";
                                        SPListItemCollection coll = list.GetItems(q);
                                        if (coll.Count > 0)
                                        {
                                            SPListItem item = list.GetItemByUniqueId(coll[0].UniqueId);
                                            item["Status"] = "Completed";
                                            item["EndTime"] = System.DateTime.Now;
                                            item.Update();
                                        }
                                    }
                                    catch (Exception fe)
                                    {
                                        this.WriteToLog("UploadResult. Update merge status failed. Error: " + fe.Message, true);
                                    }
                                }
                            }
                        }
                    }
                    // Reached only when nothing above threw and no early return happened.
                    this.Completed = true;
                    this.ErrorMessage = "";
                    this.ConvertStatus = true;
                }
                catch (System.Exception ee)
                {
                    this.WriteToLog("UploadResult: " + ee.Message, true);
                    this.SetErrorState(ee.Message);
                }
                finally
                {
                    // Disposed by hand because the site may come from either constructor above.
                    if (site != null)
                        site.Dispose();

                    // Output copies are removed on both success and failure.
                    if (System.IO.File.Exists(innerDestFileName))
                    {
                        try
                        {
                            System.IO.File.Delete(innerDestFileName);
                        }
                        catch { }
                    }
                    foreach (ConvertItem item in this.MergeItems)
                    {
                        if (System.IO.File.Exists(item.innerDestFileName))
                        {
                            try
                            {
                                System.IO.File.Delete(item.innerDestFileName);
                            }
                            catch { }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Forwards to OnLog when a handler is attached.
        /// </summary>
        private void WriteToLog(string sInfo, bool isError)
        {
            if (OnLog != null)
                OnLog(sInfo, isError);
        }
    }
}
