/*
 * An item event receiver that runs when a file is added to a library. It queues the file for
 * conversion only when two checks pass: its extension appears in converterdefs.supported_formats,
 * and the library has a row in the system configuration list. IsDocLibConfigured reads that
 * configuration row under elevated privileges. AddItemToQueue then receives the file's
 * server-relative path and the site, web and list IDs, and the new item's Converted field is set
 * to 0. WriteToLog appends timestamped lines to a disk log, but only while the per-call mLog
 * switch is on.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Utilities;
using TalvaVio;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.IO;


namespace TalvaVio.ConverterEventReceiver
{
    public class ConverterEventReceiver : SPItemEventReceiver
    {
        /// <summary>
        /// These fields are built each time the receiver is instantiated, so the Uri constructor
        /// runs on globfunc.SpoolerURL every time.
        /// </summary>
        EndpointAddress endpoint = new EndpointAddress(new Uri(globfunc.SpoolerURL), new AddressHeader[0]);
        Binding binding = new WSHttpBinding(SecurityMode.None);

        bool mLog = false;



        public override void ItemAdding(SPItemEventProperties properties)
        {
            base.ItemAdding(properties);
            WriteToLog("ItemAdding");
            base.ItemAdding(properties);
            // Logging is enabled only when the receiver data is exactly "LOG"; the comparison is
            // case-sensitive.
            mLog = (properties.ReceiverData == "LOG");
            try
            {
                if (String.IsNullOrEmpty(properties.AfterUrl)) return;
                //is file supported?
                String sFile = properties.AfterUrl;
                WriteToLog("File Name: " + sFile);

                // For example, "Docs/Scan.PDF" gives ".pdf", and Substring(1) turns it into "pdf",
                // which is then compared exactly against each supported format.
                String extension = System.IO.Path.GetExtension(sFile).ToLower();
                if (extension == "")
                {
                    WriteToLog("Item has no extension");
                    return;
                }
                extension = extension.Substring(1);
                bool fSupport = false;
                foreach (string SupportedFrmt in converterdefs.supported_formats)
                {
                    if (SupportedFrmt == extension)
                    {
                        fSupport = true;
                        WriteToLog("Support test: FileName: " + sFile + "; Supported");
                        break;
                    }
                    
                }
                if (!fSupport)
                {
                    WriteToLog("Support test: FileName: " + sFile + "; Not supported");
                    return;
                }
                //Is this lib configured for processing?
                string suffix = "";
                string lang = "";
                // The library's GUID string is the lookup key. A library with no configuration row
                // is left unqueued.
                if (!IsDocLibConfigured(properties.ListId.ToString(), properties.WebUrl, out suffix, out lang))
                {
                    return;
                }
                //mark, that we should process
                globfunc gb = new globfunc();
                String webURL = properties.Web.ServerRelativeUrl;
                String file;
                // Joins the two parts with exactly one slash. For example, "/sites/a" plus
                // "Docs/x.pdf" gives "/sites/a/Docs/x.pdf", while the root web "/" plus
                // "Docs/x.pdf" gives "/Docs/x.pdf".
                if (!webURL.EndsWith("/") && !properties.AfterUrl.StartsWith("/"))
                    file = webURL + "/" + properties.AfterUrl;
                else
                    file = webURL + properties.AfterUrl;

                // Event firing is suppressed during the queue call so that any list changes it
                // makes do not raise receiver events. The finally block restores it even if the
                // call throws.
                this.EventFiringEnabled = false;
                try
                {
                    gb.AddItemToQueue(file, properties.SiteId, properties.Web.ID, properties.ListId, false);
                }
                finally
                {
                    this.EventFiringEnabled = true;
                }
                // This line is reached only if queueing did not throw.
                properties.AfterProperties["Converted"] = 0;
            }
            catch (Exception exc)
            {
                // The add is never cancelled here, so on any error the item is still saved, just
                // without being queued.
                WriteToLog("ERROR: ItemAdded: " + exc.Message);
            }
        }

        /// <summary>
        /// Finds the configuration row whose Title equals the list ID and returns true if one
        /// exists. If there are duplicate rows, only the first is read. lang is built as
        /// "Language;Language1". For example, "GERMAN" with no Language1 value gives
        /// "GERMAN;ENGLISH", and an empty Language gives ";ENGLISH".
        /// </summary>
        private bool IsDocLibConfigured(String lstID, String wURL, out String suffix, out String lang)
        {
            bool bResult = false;
            String sSuffix = "", sLang = "";
            String sLang2 = "ENGLISH";
            try
            {
                // The SPSite is created inside the delegate, which is what makes the query run
                // with elevated rights.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(wURL))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            SPList list = web.Lists.TryGetList(converterdefs.SYS_LIST_NAME);
                            if (list != null)
                            {
                                SPQuery oQuery = new SPQuery();
                                oQuery.Query = "<Where><Eq><FieldRef Name=\"Title\" /><Value Type=\"Text\">" + lstID + "</Value></Eq></Where>";
                                SPListItemCollection collListItems = list.GetItems(oQuery);
                                if (collListItems.Count > 0)
                                {
                                    if (collListItems[0]["Suffix"] != null)
                                        sSuffix = collListItems[0]["Suffix"].ToString();
                                    sLang = Convert.ToString(collListItems[0]["Language"]);
                                    try
                                    {
                                        // If Language1 is null or absent, the exception is
                                        // swallowed and the "ENGLISH" default stays.
                                        sLang2 = collListItems[0]["Language1"].ToString();
                                    }
                                    catch
                                    {
                                        
                                    }
                                    bResult = true;
                                }
                            }
                        }
                    }
                }
                );
            }
            catch (Exception exc)
            {
                // After an error the method returns false, with the suffix and language parts left
                // at their defaults.
                WriteToLog("ERROR: IsDocLibConfigured: " + exc.Message);
            }
            suffix = sSuffix;
            lang = sLang+";"+sLang2;
            return bResult;
        }

        private void WriteToLog(String sInfo)
        {
            if (!mLog) return;
            // The log file sits on the root of the temp path's drive. For example, C:\Windows\Temp
            // maps to C:\LorlevoLogs\convertevent.log. FileShare.ReadWrite lets concurrent
            // receivers append at the same time.
            FileStream log = new FileStream(Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "LorlevoLogs", "convertevent.log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            StreamWriter stw = new StreamWriter(log);
            stw.WriteLine(System.DateTime.Now.ToString()+ ":   " + sInfo);
            
            stw.Flush();
            stw.Close();
            log.Close();

        }
    }
}
