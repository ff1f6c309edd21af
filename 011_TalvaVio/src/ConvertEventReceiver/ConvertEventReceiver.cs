/*
 * Queues newly uploaded files for conversion from a SharePoint item-adding receiver. ItemAdding
 * checks the incoming file's extension against converterdefs.supported_formats. It then asks
 * IsDocLibConfigured whether the target library has a row in the system settings list. Only when
 * both checks pass does it build a server-relative file URL, hand it to globfunc.AddItemToQueue
 * and set the new item's Converted field to 0. WriteToLog writes only when the receiver was
 * registered with the data LOG, as recorded in mLog by ItemAdding.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace TalvaVio.ConvertEventReceiver
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class ConvertEventReceiver : SPItemEventReceiver
    {
        EndpointAddress endpoint = new EndpointAddress(new Uri(globfunc.SpoolerURL));
        Binding binding = new WSHttpBinding(SecurityMode.None);
        bool mLog = false;

        public override void ItemAdding(SPItemEventProperties properties)
        {
            base.ItemAdding(properties);

            WriteToLog("ItemAdding");
            base.ItemAdding(properties);


            // ReceiverData is the string attached when the receiver was registered; any value
            // other than exactly LOG, including null, turns file logging off for the rest of this
            // call.
            mLog = properties.ReceiverData =="LOG";

            try
            {

                // AfterUrl is the new item's URL relative to the web; with none there is no file
                // name to test, so nothing is queued.
                if (String.IsNullOrEmpty(properties.AfterUrl))
                    return;

                string sFileName = properties.AfterUrl;

                WriteToLog("File Name: " + sFileName);


                // GetExtension returns the last dot segment, so Docs/scan.TIF gives .tif after
                // lowering, and a name without a dot gives an empty string.
                string sExt = System.IO.Path.GetExtension(sFileName).ToLower();

                if (sExt == "")
                {
                    WriteToLog("Item has no extension");
                    return;
                }

                // Drops the leading dot so .tif becomes tif, the form held in the supported list;
                // the comparison below is exact and case-sensitive, which is why the extension was
                // lowered first.
                sExt = sExt.Substring(1);

                bool bIsSupported = false;
                foreach (string sFormat in converterdefs.supported_formats)
                {
                    if (sFormat == sExt)
                    {
                        bIsSupported = true;
                        WriteToLog("Support test: FileName: " + sFileName + "; Supported");
                        break;
                    }
                }

                if (!bIsSupported)
                {
                    WriteToLog("Support test: FileName: " + sFileName + "; Not supported");
                    return;
                }

                //Check if Doc Lib is configured
                string sSuffix = "";
                string sLang = "";

                // Only the true/false result decides here; a library without a row in the settings
                // list, or a failed lookup, leaves the file unqueued.
                if(!IsDocLibConfigured(properties.ListId.ToString(), properties.WebUrl, out sSuffix, out sLang))
                {
                    return;
                }


                //Send to SPOCREXE
                globfunc gf = new globfunc();

                string sWebURL = properties.Web.ServerRelativeUrl;

                // make sure correct path
                string newFileURL;
                // Joins with exactly one slash when neither side has one: /sites/a and
                // Docs/scan.tif give /sites/a/Docs/scan.tif, while a root web URL of / gives
                // /Docs/scan.tif.
                if (!sWebURL.EndsWith("/") && !properties.AfterUrl.StartsWith("/"))
                    newFileURL = sWebURL + "/" + properties.AfterUrl;
                else
                    newFileURL = sWebURL + properties.AfterUrl;


                // Event firing is switched off around the queue call so item changes made inside
                // it do not raise receivers again; the finally restores it even when the call
                // throws.
                base.EventFiringEnabled = false;
                try
                {
                    gf.AddItemToQueue(newFileURL, properties.SiteId, properties.Web.ID, properties.ListId, false);
                }
                finally
                {
                    base.EventFiringEnabled = true;
                }

                //Write tag for new file
                properties.AfterProperties["Converted"] = 0;
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so a failure here does not cancel the upload;
                // the item is then added without the Converted value.
                WriteToLog("ERROR: ItemAdded: " + e.Message);
            }        

        }

        /// <summary>
        /// Opens the web at wURL with elevated rights, finds the list named by
        /// converterdefs.SYS_LIST_NAME and queries items whose Title equals the library's list ID;
        /// only the first match is read. Returns false when the list or a matching row is missing
        /// or any step throws.
        /// </summary>
        private bool IsDocLibConfigured(string lstID, string wURL, out string suffix, out string lang)
        {
            bool bResult=false;
            string sSuffix="";
            string sLang="";
            // Default second language, kept when the settings row has no Language1 value.
            string sLang2 = "ENGLISH";
            try
            {

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {

                    using (SPSite site = new SPSite(wURL))
                    {
                        using (SPWeb rootweb=site.OpenWeb())
                        {

                            SPList lst = rootweb.Lists.TryGetList(converterdefs.SYS_LIST_NAME);
                            if (lst != null)
                            {

                                SPQuery qr = new SPQuery();

                                qr.Query = "<Where><Eq><FieldRef Name=\"Title\" /><Value Type=\"Text\">" + lstID + "</Value></Eq></Where>";

                                SPListItemCollection lic = lst.GetItems(qr);
                                if (lic.Count > 0)
                                {
                                    if (lic[0]["Suffix"] != null) sSuffix = lic[0]["Suffix"].ToString();
                                    sLang = Convert.ToString(lic[0]["Language"]);
                                    try
                                    {
                                        // A null Language1 value throws here and is ignored, so
                                        // sLang2 stays ENGLISH.
                                        sLang2 = lic[0]["Language1"].ToString();
                                    }
                                    catch
                                    {
                                    }
                                    bResult = true;
                                }
                            }
                        }
                    }
                });

            }
            catch (Exception ex)
            {
                WriteToLog("ERROR: IsDocLibConfigured: " + ex.Message);
            }

            suffix = sSuffix;
            // Combines both languages as first;second, for example GERMAN;ENGLISH when Language is
            // GERMAN and Language1 is empty; with no matching row this is ;ENGLISH.
            lang = sLang + ";" + sLang2;


            return bResult;
        }
        /// <summary>
        /// Appends one timestamped line to convertevent.log in a LorlevoLogs folder at the root of
        /// the temp path's drive, such as C:\LorlevoLogs\convertevent.log; FileShare.ReadWrite lets
        /// other writers hold the file open at the same time.
        /// </summary>
        private void WriteToLog(string sInfo)
        {
            if (!mLog) return;

            FileStream fs = new FileStream(Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "LorlevoLogs", "convertevent.log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            StreamWriter sw=new StreamWriter(fs);

            sw.WriteLine(System.DateTime.Now.ToString() + ":   " + sInfo);
            sw.Flush();
            sw.Close();
            fs.Close();

        }

    }
}
