/*
 * Carries out the spooler's WCF operations. UploadFile opens a site as the caller through a
 * serialized user token and takes an exclusive lock on a file from the upload folder. It adds that
 * file to a SharePoint folder with item event firing off, optionally checks it in and deletes a
 * source item, then deletes the local file, reporting each outcome as a string. InstallJob and
 * UninstallJob add or remove the named timer job on a web application.
 */
using System;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using TalvaVio;

namespace ValroRen
{
    [ServiceBehaviorAttribute(Namespace = "http://www.lorlevo.example/wcfservices/")]
    public class SPSSpooler : ISPSSpooler
    {
        /// <summary>
        /// Returns "OK" or an error message; the early returns leave the local file in place, since
        /// it is deleted only at the end.
        /// </summary>
        public string UploadFile(string filePath, string fileName, System.Guid siteID, System.Guid webID, System.Guid listID, System.Guid itemID, bool deleteSourceItem, string rootFolder, byte[] token)
        {
            string result = "OK";
            try
            {
                // Opening the site with the caller's token makes the reads and writes below run as
                // that user.
                SPUserToken usertoken = new SPUserToken(token);
                using (SPSite s = new SPSite(siteID, usertoken))
                {
                    using (SPWeb w = s.OpenWeb(webID))
                    {
                        SPFolder rfolder = null;
                        try
                        {
                            // An empty rootFolder means the list's root folder; otherwise it is a
                            // folder URL in this web.
                            if (string.IsNullOrEmpty(rootFolder))
                            {
                                SPList list = w.Lists[listID];
                                rfolder = list.RootFolder;
                            }
                            else
                                rfolder = w.GetFolder(rootFolder);
                        }
                        catch
                        {
                            return "Folder not found";
                        }
                        // Allows updates on this web without form-digest validation.
                        w.AllowUnsafeUpdates = true;

                        FileStream fs = null;

                        // Only files that the spoolers leave in the upload folder (AppSettings UploadFolder) are taken.
                        string uploadFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["UploadFolder"])) + Path.DirectorySeparatorChar;
                        // GetFullPath resolves .. segments before the ordinal, case-sensitive
                        // prefix test; the trailing separator stops a sibling folder that shares
                        // the name prefix from matching.
                        if (!Path.GetFullPath(filePath).StartsWith(uploadFolder, StringComparison.Ordinal))
                            return "File not in the upload folder: " + filePath;

                        if (!System.IO.File.Exists(filePath))
                            return "File not found: " + filePath;

                        
                        int cnt = 0;
                        bool fileready = false;
                        string error = "";
                        // Up to five tries, one second apart, to open the file with FileShare.None
                        // so that a file still being written is not taken; if all fail, the last
                        // error is returned.
                        while (cnt<5)
                        {
                            try
                            {
                                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                                fileready = true;
                                break;
                            }
                            catch (Exception ex)
                            {
                                error = ex.Message;
                                System.Threading.Thread.Sleep(1000);
                            }
                            cnt++;
                        }
                        if (!fileready)
                            return error;

                        SPFile newfile = null;

                        // Firing stays off until the finally block, so the add, check-in and
                        // delete raise no item receivers.
                        EventFiringHandler eh = new EventFiringHandler();// Disable event handlers
                        eh.DisableHandleEventFiring();

                        try
                        {

                            bool checkedout = false;
                            SPFile oldfile = null;
                            try
                            {
                                // An existing file in a library that forces check-out is checked
                                // out so it can be overwritten; any exception here just skips the
                                // check-out.
                                oldfile = rfolder.Files[fileName];
                                if (oldfile.Exists && rfolder.DocumentLibrary.ForceCheckout)
                                {
                                    checkedout = true;
                                    oldfile.CheckOut();
                                }
                            }
                            catch { };
                            try
                            {
                                
                                // Overwrites any file of the same name; closing the stream in all
                                // cases releases the lock.
                                newfile = rfolder.Files.Add(fileName, fs, true);
                            }
                            finally
                            {
                                fs.Close();
                            }

                            // A failed check-in only replaces the result; the local file is still
                            // deleted.
                            if (checkedout)
                            {
                                try
                                {
                                    newfile.CheckIn("OCR Conversion");
                                }
                                catch (Exception ex) { result = ex.Message; };
                            }

                            // Skips the delete when the source item is the file just written; the
                            // source is looked up in the new file's list and, if not found, is
                            // kept.
                            if (deleteSourceItem && newfile.Item.UniqueId != itemID)
                            {
                                SPListItem delitem = null;
                                try
                                {
                                    delitem = newfile.Item.ParentList.Items[itemID];
                                }
                                catch
                                {
                                };
                                if (delitem != null)
                                {
                                    try
                                    {
                                        delitem.Delete();
                                    }
                                    catch (Exception ex)
                                    {
                                        result = ex.Message;
                                    };
                                }
                            }
                        }
                        finally
                        {
                            // Restores firing even if the add throws.
                            eh.EnableHandleEventFiring(); // Enable event handlers                        
                        }

                    }
                }
            }
            catch (Exception ex1)
            {
                return ex1.Message;
            }
            try
            {
                // A failed delete is ignored and leaves the result unchanged.
                System.IO.File.Delete(filePath);
            }
            catch
            {
            }
            return result;
        }


        /// <summary>
        /// True when the job already exists or was created; false on any exception, such as an
        /// unknown appID.
        /// </summary>
        public bool InstallJob(System.Guid appID)
        {
            try
            {
                SPWebApplication app = SPWebService.ContentService.WebApplications[appID];
                foreach (SPJobDefinition js in app.JobDefinitions)
                {
                    if (js.Name == globfunc.OCRJobName)
                        return true;
                }
                wsOCRTimerJob job = new wsOCRTimerJob(globfunc.OCRJobName, app);
                // Runs every five minutes, starting at any second of the minute.
                SPMinuteSchedule schedule = new SPMinuteSchedule();
                schedule.BeginSecond = 0;
                schedule.EndSecond = 59;
                schedule.Interval = 5;
                job.Schedule = schedule;
                job.Update();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes each job with that name; errors are swallowed.
        /// </summary>
        public void UninstallJob(System.Guid appID)
        {
            try
            {
                SPWebApplication app = SPWebService.ContentService.WebApplications[appID];
                foreach (SPJobDefinition js in app.JobDefinitions)
                {
                    if (js.Name == globfunc.OCRJobName)
                    {
                        js.Delete();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
