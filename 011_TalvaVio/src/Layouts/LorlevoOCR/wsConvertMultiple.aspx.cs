/*
 * Handles a multi-item convert request whose query string carries semicolon-separated item IDs and
 * a list GUID. When exactly one item is selected and it is not a Word-family file, the page
 * redirects to the single-item wsConvert.aspx page as a dialog. Otherwise it adds a "convert"
 * button whose click passes each item's file to globfunc.AddItemToQueue and then sets fldClose to
 * "CLOSE". Each step is logged to a local file.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;
using TalvaVio.wcfSPOCRHelper;

namespace TalvaVio.Layouts.LorlevoOCR
{
    public class wsConvertMultiple : LayoutsPageBase
    {
        /// <summary>
        /// Built anew in every Page_Load, including postbacks, so its Click handler is attached
        /// before ASP.NET raises postback events.
        /// </summary>
        Button btnOk;
        protected HtmlGenericControl divBtnOk;
        protected HtmlInputHidden fldClose;
        /// <summary>
        /// Holds the web's Language value, set only on the first load; on a postback the hidden
        /// input keeps the value that was posted back.
        /// </summary>
        protected HtmlInputHidden tbLanguage;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Any failure while loading is logged, and fldClose is set to "CLOSE".
            try
            {
                //write to log
                string sUser = "";
                string sWeb = "";
                // The user name and web URL are read in separate try blocks, so the log line is
                // still written if either lookup throws; a failed lookup leaves an empty string.
                try
                {
                    sUser = User.Identity.Name;

                }
                catch { }
                try
                {
                    sWeb = SPContext.Current.Web.Url;

                }
                catch { }
                WriteToLog("User: " + sUser + "; Web: " + sWeb);

                //read items
                WriteToLog("Reading items");
                // For example, "3;7;12" yields three IDs and "5" yields one.
                string[] aItems = Request.QueryString["items"].ToString().Split(';');
                //get list
                WriteToLog("Reading list ID");
                Guid gList = new Guid(Request.QueryString["list"]);
                WriteToLog("List ID: " + gList.ToString());
                WriteToLog("Requesting list");
                SPList list = SPContext.Current.Web.Lists[gList];
                WriteToLog("List retrieved");
                //if only 1 item was selected - redirect to the wsConvert.aspx page
                if (aItems.Length == 1)
                {
                    WriteToLog("Items count = 1. Requesting SPListItem");
                    SPListItem li = list.GetItemById(int.Parse(aItems[0]));
                    WriteToLog("Requesting SPFile");
                    SPFile file = li.File;
                    string ext = System.IO.Path.GetExtension(file.Name).ToLower();
                    WriteToLog("File extension: " + ext);
                    //if it's not a Word doc - redirect
                    if (!ext.StartsWith(".doc") && !ext.StartsWith(".dot") && !ext.StartsWith(".mht") && ext != ".rtf")
                    {
                        WriteToLog("Requesting parent folder");
                        SPFolder folder = file.ParentFolder;
                        string sSrvRelUrl = SPContext.Current.Web.ServerRelativeUrl;
                        WriteToLog("ServerRelativeUrl: " + sSrvRelUrl);
                        // Adds a trailing slash before "_layouts" is appended, so "/sites/a"
                        // becomes "/sites/a/", while "/" is left unchanged.
                        if (!sSrvRelUrl.EndsWith("/")) sSrvRelUrl += "/";
                        WriteToLog("Redirecting");
                        // The second argument, true, ends the response during the redirect, so the
                        // button is never built for this request.
                        Response.Redirect(sSrvRelUrl + "_layouts/15/LorlevoOCR/wsConvert.aspx?item=" + HttpUtility.UrlEncode(li.File.ServerRelativeUrl) + "&folder=" + HttpUtility.UrlEncode(folder.Url) + "&IsDlg=1", true);
                        return;
                    }
                }
                WriteToLog("Items count > 1");
                //add button
                btnOk = new Button();
                btnOk.Text = "convert";
                btnOk.ID = "btnOK";
                btnOk.CssClass = "cs_translate";
                btnOk.Click += new EventHandler(btnOk_Click);
                divBtnOk.Controls.Add(btnOk);

                if (!IsPostBack)
                {
                    //set language
                    tbLanguage.Value = SPContext.Current.Web.Language.ToString();
                }
            }
            catch (Exception ex)
            {
                WriteToLog("Error: " + ex.Message);
                fldClose.Value = "CLOSE";
            }
        }

        /// <summary>
        /// Logging is switched on only by the directory existing. Each call appends one line, and
        /// FileShare.ReadWrite lets concurrent requests open the file. All exceptions are
        /// swallowed, so logging cannot break the page.
        /// </summary>
        private void WriteToLog(string sInfo)
        {
            //no exceptions
            try
            {
                string fileLogPath = @"c:\websiolog";
                //if the directory exists
                if (!System.IO.Directory.Exists(fileLogPath)) return;
                string fileLogName = System.IO.Path.Combine(fileLogPath, "convert.log");
                //open a file
                System.IO.FileStream sFs = new System.IO.FileStream(fileLogName, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
                //prepare the text
                string sStr = System.DateTime.Now.ToString("HH:mm:ss  ") + "wsConvertMultiple ";
                sStr += sInfo;
                System.IO.StreamWriter writer = new System.IO.StreamWriter(sFs);
                writer.WriteLine(sStr);
                writer.Flush();
                writer.Close();
                sFs.Close();
            }
            catch { }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The query string is read again on postback. A bad or missing ID only skips that
            // item, and the loop continues with the rest.
            string[] aItems = Request.QueryString["items"].ToString().Split(';');

            SPList list = SPContext.Current.Web.Lists[new Guid(Page.Request.QueryString["list"])];
            globfunc gf = new globfunc();
            foreach (string itemID in aItems)
            {
                try
                {
                    SPListItem li = list.GetItemById(int.Parse(itemID));
                    //queue the item
                    gf.AddItemToQueue(li.File.ServerRelativeUrl, SPContext.Current.Site.ID, SPContext.Current.Web.ID, li.ParentList.ID, true);
                }
                catch { }
            }
            // Set after the loop whether or not individual items failed.
            fldClose.Value = "CLOSE";
        }
    }
}
