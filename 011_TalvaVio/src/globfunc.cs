/*
 * Manages a hidden queue list on a site collection's root web and the conversion settings stored
 * there. Callers enqueue a document URL, or a whole list via the "LIST" marker, through
 * AddItemToQueue, which elevates privileges, gets or creates the queue list with GetJobList and
 * writes a row with RealAddItemToQueue. Site-wide defaults are kept as strings in the root web's
 * property bag under LORLEVO_OCR_* keys, written by the Set methods and read with fallbacks by the
 * Get methods. GetSettingsForItem prefers a per-list row in a settings list and falls back to
 * those defaults, while FillLangs asks a WCF service for installed languages to fill a dropdown.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Data.SqlClient;
using System.ServiceModel;
using System.ServiceModel.Channels;
using TalvaVio.wcfOCR;

namespace TalvaVio
{
    public class globfunc
    {
        /// <summary>
        /// Base address of the WCF listener that FillLangs calls to enumerate installed languages;
        /// it is plain HTTP, matching the unsecured binding built there.
        /// </summary>
        public static string SpoolerURL = "http://localhost:9805/BelneLio/wcfOCRListener/";
        
        public static string SPOCRURL = "http://localhost:9806/TellaTra/wcfSPOCR/";

        /// <summary>
        /// Title of the hidden queue list that GetJobList looks up and, if it is absent, creates on
        /// the given web.
        /// </summary>
        public static string ConverterQueueListName = "Lorlevo OCR Queue";
        public static string ConvertedNotUploadedListName = "Lorlevo OCR Converted";
        public static string OCRJobName = "wsOCRJob";

        public globfunc()
        {
        }

        /// <summary>
        /// Returns the queue list, creating it hidden with six text columns (ItemURL, WebID,
        /// ListID, ItemGUID, Attempts, Priority) on first use. On a list that already exists, it
        /// adds any of ItemGUID, Attempts or Priority that is missing. Every column is text, so
        /// priorities are stored as strings such as "0" and "1". AddItemToQueue sets
        /// AllowUnsafeUpdates on the web before calling this, because the call may create or alter
        /// the list.
        /// </summary>
        public static SPList GetJobList(SPWeb web)
        {
            SPList jobList = web.Lists.TryGetList(ConverterQueueListName);
            if (jobList == null)
            {
                Guid listGUID = web.Lists.Add(ConverterQueueListName, ConverterQueueListName, SPListTemplateType.GenericList);
                jobList = web.Lists[listGUID];
                jobList.Hidden = true;
                // Each new column is a plain text field, and these names are used later as item
                // indexers and as CAML FieldRef names.
                SPFieldText fieldUrl = new SPFieldText(jobList.Fields, SPFieldType.Text.ToString(), "ItemURL");
                jobList.Fields.Add(fieldUrl);

                SPFieldText fieldWebID = new SPFieldText(jobList.Fields, SPFieldType.Text.ToString(), "WebID");
                jobList.Fields.Add(fieldWebID);

                SPFieldText fielListID = new SPFieldText(jobList.Fields, SPFieldType.Text.ToString(), "ListID");
                jobList.Fields.Add(fielListID);

                SPFieldText fielItemGUID = new SPFieldText(jobList.Fields, SPFieldType.Text.ToString(), "ItemGUID");
                jobList.Fields.Add(fielItemGUID);

                SPFieldText fieldAttempts = new SPFieldText(jobList.Fields, SPFieldType.Text.ToString(), "Attempts");
                jobList.Fields.Add(fieldAttempts);

                SPFieldText fieldPriority = new SPFieldText(jobList.Fields, SPFieldType.Text.ToString(), "Priority");
                jobList.Fields.Add(fieldPriority);

                // Update commits the Hidden flag and the new fields, and the list is then fetched
                // again by its GUID so the view and field collections are read after the commit.
                jobList.Update();

                jobList = web.Lists[listGUID];

                SPView theView = jobList.DefaultView;

                SPViewFieldCollection vfc = theView.ViewFields;

                vfc.Add("ItemURL");
                vfc.Add("ItemGUID");
                vfc.Add("WebID");
                vfc.Add("ListID");
                vfc.Add("Attempts");
                vfc.Add("Priority");

                theView.Update();

                // The list is read again by title so the returned object carries the view change.
                // For a new list, the checks below then find every column present and do nothing.
                jobList = web.Lists.TryGetList(ConverterQueueListName);
            }
            else
            {
                // An existing list without an ItemGUID column has it added and shown in the
                // default view, so a list created with fewer columns gains it in place.
                if (!jobList.Fields.ContainsField("ItemGUID"))
                {
                    SPFieldText fielItemGUID = new SPFieldText(jobList.Fields, SPFieldType.Text.ToString(), "ItemGUID");
                    jobList.Fields.Add(fielItemGUID);

                    SPView theView = jobList.DefaultView;

                    SPViewFieldCollection vfc = theView.ViewFields;

                    vfc.Add("ItemGUID");

                    theView.Update();
                }
            }

            // Runs after both branches. Attempts and Priority are each added, to the list and to
            // its default view, only when missing.
            if (!jobList.Fields.ContainsField("Attempts"))
            {
                SPFieldText fieldAttempts = new SPFieldText(jobList.Fields, SPFieldType.Text.ToString(), "Attempts");
                jobList.Fields.Add(fieldAttempts);

                SPView theView = jobList.DefaultView;

                SPViewFieldCollection vfc = theView.ViewFields;

                vfc.Add("Attempts");

                theView.Update();
            }

            if (!jobList.Fields.ContainsField("Priority"))
            {
                SPFieldText fieldPriority = new SPFieldText(jobList.Fields, SPFieldType.Text.ToString(), "Priority");
                jobList.Fields.Add(fieldPriority);

                SPView theView = jobList.DefaultView;

                SPViewFieldCollection vfc = theView.ViewFields;

                vfc.Add("Priority");

                theView.Update();
            }

            return jobList;
        }

        /// <summary>
        /// Queues one document URL, or a whole list when sItemURL is the marker "LIST". For a
        /// document, the lowercased extension without its dot must appear in
        /// converterdefs.supported_formats, otherwise nothing is queued; for example,
        /// "Shared/Scan.PDF" gives "pdf". A document already queued under the same URL is not added
        /// again, while "LIST" requests skip that check and are always added.
        /// </summary>
        public void AddItemToQueue(string sItemURL, Guid siteID, Guid itemWebID, Guid itemListID, bool highPriority)
        {
            if (sItemURL != "LIST")
            {
                // A URL with no extension yields an empty string here.
                string ext = Path.GetExtension(sItemURL.ToLower()).TrimStart('.');
                bool supportedExt = false;

                foreach(string t in converterdefs.supported_formats)
                {
                    if (t == ext)
                    {
                        supportedExt = true;
                        break;
                    }
                }
                if (!supportedExt)
                    return;
            }

            // The queue lives on the root web, which the current user may not be able to write.
            // The work therefore runs elevated, with a new SPSite opened inside the delegate,
            // because objects taken from SPContext would keep the caller's rights.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(siteID))
                {
                    using (SPWeb web = site.RootWeb) // Need to use RootWeb object due to SPElevatedSite, otherwise
                    {// to be able to write to the parent/self-registered site
                        
                        // not we are running in console mode, we must set this option
                        web.AllowUnsafeUpdates = true;


                        SPList jobList = GetJobList(web);

                        // Priority is stored as text: "1" for high, "0" otherwise.
                        string sPriority = "0"; if (highPriority) sPriority = "1";

                        if (sItemURL == "LIST")
                        {
                            RealAddItemToQueue(jobList, sItemURL, itemWebID.ToString(), itemListID.ToString(), sPriority);
                            
                        }else
                        {
                            // CAML query for queue rows whose ItemURL equals the URL. The URL is
                            // XML-escaped before formatting so characters such as & or < keep the
                            // query well-formed.
                            string sQuery = @"<Where>
                                   <Eq>
                                      <FieldRef Name=""ItemURL"" />
                                      <Value Type=""Text"">{0}</Value>
                                   </Eq>
                           </Where>";
                            SPQuery q = new SPQuery();
                            q.Query = string.Format(sQuery, System.Security.SecurityElement.Escape(sItemURL));
                            SPListItemCollection items = jobList.GetItems(q);

                            if (items.Count == 0)
                            {
                                RealAddItemToQueue(jobList, sItemURL, itemWebID.ToString(), itemListID.ToString(), sPriority);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Writes one queue row. Title, a required column of the generic list, gets the fixed value
        /// "A" through the Title field's id. ItemGUID and Attempts are left empty here.
        /// </summary>
        private void RealAddItemToQueue(SPList jobList, string itemURL, string webID, string listID, string priority)
        {
            Guid titleGUID = jobList.Fields.GetFieldByInternalName("Title").Id;
            SPListItem item = jobList.Items.Add();
            item[titleGUID] = "A";
            item["ItemURL"] = itemURL;
            item["WebID"] = webID;
            item["ListID"] = listID;
            item["Priority"] = priority;
            item.Update();
        }

        /// <summary>
        /// Builds site-wide defaults from the root web's property bag: English for both languages,
        /// suffix "_converted" and no deletion, each replaced by a non-empty stored value.
        /// Languages joins both with a semicolon; for example, LANGUAGE "German" with no LANGUAGE_1
        /// gives "German;English". Deletion is on only for the exact string "TRUE", and in that
        /// case the suffix is cleared, so the stored suffix is ignored.
        /// </summary>
        public OCRDefinition GetDefaultSiteSettings(Guid siteID)
        {
            OCRDefinition def = new OCRDefinition();
            def.Suffix = "_converted";
            def.deleteSource = false;

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(siteID))
                {
                    using (SPWeb web = site.RootWeb)
                    {
                        string lang_1 = "English";
                        string lang_2 = "English";

                        if (!String.IsNullOrEmpty(web.Properties["LORLEVO_OCR_LANGUAGE"])) lang_1 = web.Properties["LORLEVO_OCR_LANGUAGE"];
                        if (!String.IsNullOrEmpty(web.Properties["LORLEVO_OCR_LANGUAGE_1"])) lang_2 = web.Properties["LORLEVO_OCR_LANGUAGE_1"];

                        def.Lang_1 = lang_1;
                        def.Lang_2 = lang_2;
                        def.Languages = lang_1 + ";" + lang_2;

                        if (!String.IsNullOrEmpty(web.Properties["LORLEVO_OCR_SUFFIX"])) def.Suffix = web.Properties["LORLEVO_OCR_SUFFIX"];
                        if (!String.IsNullOrEmpty(web.Properties["LORLEVO_OCR_DELETE"])) def.deleteSource = (web.Properties["LORLEVO_OCR_DELETE"] == "TRUE");
                        if (def.deleteSource) def.Suffix = "";
                    }
                }
            });

            return def;

        }

        /// <summary>
        /// Resolves settings for one list by looking in the given web's settings list for a row
        /// whose Title is the list GUID in its hyphenated string form; the first match is used.
        /// This runs with the caller's rights on the supplied site, not elevated. With no settings
        /// list or no matching row, it returns GetDefaultSiteSettings for the site collection,
        /// which reads from the root web.
        /// </summary>
        public OCRDefinition GetSettingsForItem(SPSite site, Guid webID, Guid listID)
        {
            OCRDefinition def = new OCRDefinition();
            bool foundList = false;
            // The web opened by id is disposed here, while the site stays with the caller.
            using (SPWeb web = site.OpenWeb(webID))
            {
                SPList settingsList = web.Lists.TryGetList(converterdefs.SYS_LIST_NAME);
                if (settingsList != null)
                {
                    SPQuery q = new SPQuery();
                    q.Query = "<Where><Eq><FieldRef Name=\"Title\" /><Value Type=\"Text\">" + listID.ToString() + "</Value></Eq></Where>";
                    SPListItemCollection items = settingsList.GetItems(q);
                    if (items.Count > 0)
                    {
                        foundList = true;
                        // A null Suffix keeps whatever value OCRDefinition starts with.
                        if (items[0]["Suffix"] != null) def.Suffix = items[0]["Suffix"].ToString();
                        string lang_1 = Convert.ToString(items[0]["Language"]);
                        def.Lang_1 = lang_1;
                        // Lang_2 falls back to the first language when Language1 is null or empty.
                        if ((items[0]["Language1"] != null)&&(!String.IsNullOrEmpty(items[0]["Language1"].ToString()))) def.Lang_2 = items[0]["Language1"].ToString(); else def.Lang_2 = lang_1;
                        
                        // Languages is built separately from Lang_2. When Language1 is null,
                        // ToString throws, the catch swallows it and Languages stays just the
                        // first language, for example "German". An empty Language1 gives
                        // "German;".
                        try
                        {
                            lang_1 = lang_1 + ";" + items[0]["Language1"].ToString();
                        } catch { }

                        // A missing Overwrite value throws here and leaves deleteSource as
                        // constructed. Only the exact text "TRUE" turns it on, which then clears
                        // the suffix.
                        try
                        {
                            def.deleteSource = (items[0]["Overwrite"].ToString() == "TRUE");
                        } catch { }

                        def.Languages = lang_1;
                        if (def.deleteSource) def.Suffix = "";

                    }

                }
            }

            if (!foundList)
            {
                def = GetDefaultSiteSettings(site.ID);
            }
            

            return def;
        }

        /// <summary>
        /// Stores all four site defaults as strings in the root web's property bag. deleteOrigin is
        /// written as "TRUE" or "FALSE" to match the readers' exact comparison with "TRUE".
        /// </summary>
        public void SetDefaultItemSettings(Guid siteID, string language, string language1, string suffix, bool deleteOrigin)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(siteID))
                {
                    using (SPWeb web = site.RootWeb) // Need to use RootWeb object due to SPElevatedSite, otherwise
                    {// to be able to write to the parent/self-registered site

                        // not we are running in console mode, we must set this option
                        web.AllowUnsafeUpdates = true;

                        // An existing key is overwritten through the indexer and a missing one is
                        // added, since adding a key that already exists throws. Properties.Update
                        // below persists the bag.
                        if (web.Properties["LORLEVO_OCR_LANGUAGE"] != null) web.Properties["LORLEVO_OCR_LANGUAGE"] = language;else web.Properties.Add("LORLEVO_OCR_LANGUAGE", language);
                        if (web.Properties["LORLEVO_OCR_LANGUAGE_1"] != null) web.Properties["LORLEVO_OCR_LANGUAGE_1"] = language1; else web.Properties.Add("LORLEVO_OCR_LANGUAGE_1", language1);
                        if (web.Properties["LORLEVO_OCR_SUFFIX"] != null) web.Properties["LORLEVO_OCR_SUFFIX"] = suffix;else web.Properties.Add("LORLEVO_OCR_SUFFIX", suffix);
                        string del = "FALSE"; if (deleteOrigin) del = "TRUE";
                        if (web.Properties["LORLEVO_OCR_DELETE"] != null) web.Properties["LORLEVO_OCR_DELETE"] = del; else web.Properties.Add("LORLEVO_OCR_DELETE", del);
                        

                        web.Properties.Update();
                    }
                }
            });
        }

        /// <summary>
        /// Reads the two default languages from the root web's property bag, using "ENGLISH" for
        /// each one that is missing or empty. The delegate writes to captured locals because ref
        /// parameters cannot be used inside an anonymous method, and the results are assigned to
        /// the ref arguments afterwards.
        /// </summary>
        public void GetDefaultLanguages(Guid siteID, ref string sLanguage, ref string sLanguage1)
        {
            string sLang = "ENGLISH";
            string sLang1 = "ENGLISH";

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(siteID))
                {
                    using (SPWeb web = site.RootWeb) // Need to use RootWeb object due to SPElevatedSite, otherwise
                    {// to be able to write to the parent/self-registered site
                        if (!String.IsNullOrEmpty(web.Properties["LORLEVO_OCR_LANGUAGE"]))
                            sLang = web.Properties["LORLEVO_OCR_LANGUAGE"];
                        if (!String.IsNullOrEmpty(web.Properties["LORLEVO_OCR_LANGUAGE_1"]))
                            sLang1 = web.Properties["LORLEVO_OCR_LANGUAGE_1"];
                    }
                }
            });

            sLanguage = sLang;
            sLanguage1 = sLang1;
        }

        /// <summary>
        /// Writes only the two language keys; the suffix and deletion keys keep their values.
        /// </summary>
        public void SetDefaultLanguage(Guid siteID, string language, string language1)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(siteID))
                {
                    using (SPWeb web = site.RootWeb) // Need to use RootWeb object due to SPElevatedSite, otherwise
                    {// to be able to write to the parent/self-registered site

                        // not we are running in console mode, we must set this option
                        web.AllowUnsafeUpdates = true;

                        if (web.Properties["LORLEVO_OCR_LANGUAGE"] != null) web.Properties["LORLEVO_OCR_LANGUAGE"] = language;else web.Properties.Add("LORLEVO_OCR_LANGUAGE", language);
                        if (web.Properties["LORLEVO_OCR_LANGUAGE_1"] != null) web.Properties["LORLEVO_OCR_LANGUAGE_1"] = language1;else web.Properties.Add("LORLEVO_OCR_LANGUAGE_1", language1);

                        web.Properties.Update();
                    }
                }
            });
        }

        /// <summary>
        /// Returns the stored suffix if it is non-empty, otherwise "_converted". It returns an
        /// empty string when the deletion flag is exactly "TRUE", the same rule
        /// GetDefaultSiteSettings applies.
        /// </summary>
        public string GetDefaultSuffix(Guid siteID)
        {
            string sSuffix = "_converted";

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(siteID))
                {
                    using (SPWeb web = site.RootWeb) // Need to use RootWeb object due to SPElevatedSite, otherwise
                    {// to be able to write to the parent/self-registered site
                        if (!String.IsNullOrEmpty(web.Properties["LORLEVO_OCR_SUFFIX"])) 
                            sSuffix = web.Properties["LORLEVO_OCR_SUFFIX"];

                        if (!String.IsNullOrEmpty(web.Properties["LORLEVO_OCR_DELETE"])) 
                            if (web.Properties["LORLEVO_OCR_DELETE"] == "TRUE") sSuffix = "";
                    }
                }
            });

            return sSuffix;
        }

        /// <summary>
        /// Writes only the suffix key. While the deletion flag is "TRUE", the readers still return
        /// an empty suffix.
        /// </summary>
        public void SetDefaultSuffix(Guid siteID, string suffix)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(siteID))
                {
                    using (SPWeb web = site.RootWeb) // Need to use RootWeb object due to SPElevatedSite, otherwise
                    {// to be able to write to the parent/self-registered site

                        // not we are running in console mode, we must set this option
                        web.AllowUnsafeUpdates = true;

                        if (web.Properties["LORLEVO_OCR_SUFFIX"] != null) web.Properties["LORLEVO_OCR_SUFFIX"] = suffix;else web.Properties.Add("LORLEVO_OCR_SUFFIX", suffix);

                        web.Properties.Update();
                    }
                }
            });
        }

        /// <summary>
        /// Appends the languages reported by the listener at SpoolerURL to the dropdown without
        /// clearing its existing items, and reports problems through error, which is empty on
        /// success. A null reply, an empty array or any exception, including one from connecting or
        /// closing, sets a message. Items are added only once a non-empty array has arrived.
        /// </summary>
        public void FillLangs(DropDownList combo, ref string error)
        {
            error = "";
            try
            {
                EndpointAddress _endPointAddr = new EndpointAddress(new Uri(SpoolerURL));
                // The binding uses no transport or message security, matching the plain HTTP
                // address. The receive limit is raised to Int32.MaxValue so a large reply is not
                // rejected by the default size cap.
                Binding _binding = new WSHttpBinding(SecurityMode.None);
                (_binding as WSHttpBinding).MaxReceivedMessageSize = Int32.MaxValue;
                IwcfOCRListenerClient _client = new IwcfOCRListenerClient(_binding, _endPointAddr);
                string[] langs = null;
                try
                {
                    langs = _client.GetInstalledLanguages();
                }
                finally
                {
                    // Close runs even when the call fails, and an exception from either one
                    // reaches the outer catch.
                    _client.Close();
                }

                if (langs == null)
                {
                    error = "Lorlevo OCR Service cannot enumerate installed language packs.";
                    return;
                }
                else
                {
                    if (langs.Length == 0)
                    {
                        error = "Mo language packs found";
                        return;
                    }
                    for (int i = 0; i < langs.Length; i++)
                        combo.Items.Add(langs[i]);
                }

            }
            catch (Exception ex)
            {
                error = "Cannot communicate with Lorlevo PDF Spooler service. Please check that the service is started. Details: " + ex.Message;
            }

        }
    }
}
