/*
 * Starts an OCR-to-PDF conversion of one SharePoint list item through a WCF service, then polls
 * that service for the result. On first load it reads the item named by the "item" query string,
 * sends Word-type files to a separate layouts page, stores the list id in ViewState and fills the
 * form from that list's OCR settings. Clicking OK checks the target name, sets an INPROGRESS flag
 * in ViewState and calls Run. Every later postback sees that flag and calls Run again, which asks
 * the service for the status of a request id kept in ViewState. The item is queued only when the
 * service answers with the error message "NOTEXISTS"; while work is pending, the hidden tbAction
 * field holds "PROCESS".
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using System.ServiceModel;
using System.Security.Principal;
using Microsoft.SharePoint;
using Microsoft.Office.Word.Server.Conversions;
using System.Runtime.InteropServices;
using Microsoft.Office.Word.Server;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebControls;

namespace TalvaVio
{
    public class wsConvert : LayoutsPageBase
    {
        protected System.Web.UI.HtmlControls.HtmlTable tblControls;
        protected System.Web.UI.HtmlControls.HtmlTableCell trDispLanguage;
        protected System.Web.UI.HtmlControls.HtmlGenericControl tdLanguages;
        protected System.Web.UI.HtmlControls.HtmlGenericControl tdChangeLang;
        protected System.Web.UI.HtmlControls.HtmlTableRow trLanguages;
        protected System.Web.UI.WebControls.DropDownList cbLang1;
        protected System.Web.UI.WebControls.CheckBox cbUseSecond;
        protected System.Web.UI.WebControls.DropDownList cbLang2;
        protected System.Web.UI.WebControls.RadioButton rbNewDocument;
        protected System.Web.UI.HtmlControls.HtmlTableCell lblNewDocName;
        protected System.Web.UI.WebControls.TextBox textNewDocName;
        protected System.Web.UI.WebControls.RadioButton rbOverwrie;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divBtnOk;
        private System.Web.UI.WebControls.Button btnOk;
        private System.Web.UI.WebControls.Button btnChangeLang;
        protected System.Web.UI.HtmlControls.HtmlTable tblProgress;
        protected System.Web.UI.WebControls.Label lblInformation;
        protected System.Web.UI.HtmlControls.HtmlImage imgWait;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbLanguage;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbAction;
        protected System.Web.UI.WebControls.Label lblError;

        /// <summary>
        /// Endpoint and unsecured WSHttpBinding are built per page instance and shared by GetStatus
        /// and ConvertToPDF, each of which raises MaxReceivedMessageSize before creating its own
        /// client.
        /// </summary>
        EndpointAddress endpoint = new EndpointAddress(globfunc.SPOCRURL);
        System.ServiceModel.Channels.Binding binding = new WSHttpBinding(SecurityMode.None);

        protected void Page_Load(object sender, EventArgs e)
        {
            // Once a conversion has started, the buttons are not recreated, so btnOk and
            // btnChangeLang stay null on these postbacks and the page only polls.
            if (ViewState["INPROGRESS"] != null)
            {
                Run();
            }
            else
            {
                
                // The buttons are added in code on each load that is not in progress so their
                // Click handlers are wired before ASP.NET raises postback events; without them
                // btnStart_Click and btnChange_Click would never run.
                btnChangeLang = new System.Web.UI.WebControls.Button();
                btnChangeLang.ID = "btnChangeLang";
                btnChangeLang.Text = "Change Language";
                btnChangeLang.CssClass = "cs_translate";
                btnChangeLang.Click += new EventHandler(this.btnChange_Click);
                tdChangeLang.Controls.Add(btnChangeLang);

                btnOk = new System.Web.UI.WebControls.Button();
                btnOk.Text = "OK";
                btnOk.ID = "btnOK";
                btnOk.CssClass = "cs_translate";
                btnOk.Click += new EventHandler(this.btnStart_Click);
                divBtnOk.Controls.Add(btnOk);

                // A failure to read the user or web is ignored, leaving an empty string in the log
                // line.
                string strUser = "";
                string strWeb = "";
                try
                {
                    strUser = User.Identity.Name;
                }
                catch
                {

                }
                try
                {
                    strWeb = SPContext.Current.Web.Url;
                }
                catch
                {

                }
                WriteToLog("User: " + strUser + "; Web: " + strWeb);
                // The form is filled only on the first request; on postbacks the control values
                // come back from ViewState.
                if (!IsPostBack)
                {
                    WriteToLog("Get language");
                    // The web's Language is a numeric locale id, stored here as its decimal
                    // string.
                    tbLanguage.Value = SPContext.Current.Web.Language.ToString();
                    lblError.Visible = false;
                    trLanguages.Visible = false;
                    string itemUrl = Request.QueryString["item"];
                    WriteToLog("Item URL: " + itemUrl);
                    Guid listId = Guid.Empty;
                    try
                    {
                        WriteToLog("Item URL: " + itemUrl);
                        SPListItem selectedItem = SPContext.Current.Web.GetListItem(itemUrl);
                        WriteToLog("Retrieving Item");
                        SPFile fSource = selectedItem.File;
                        WriteToLog("Retrieving File");
                        string fileExtension = System.IO.Path.GetExtension(fSource.Name).ToLower();
                        // StartsWith also accepts longer extensions such as ".docx", ".dotm" or
                        // ".mhtml"; only ".rtf" must match exactly.
                        if (fileExtension.StartsWith(".doc") || fileExtension.StartsWith(".dot") || fileExtension.StartsWith(".mht") || fileExtension == ".rtf")
                        {
                            WriteToLog("Word doc detected. Redirecting");
                            string myurl = SPContext.Current.Web.ServerRelativeUrl;
                            if (!myurl.EndsWith("/")) myurl += "/";
                            // The target page receives the item id, the list id wrapped in braces
                            // and IsDlg=1.
                            Response.Redirect(myurl + "_layouts/15/LorlevoOCR/wsConvertMultiple.aspx?items=" + selectedItem.ID.ToString() + "&list={" + selectedItem.ParentList.ID.ToString() + "}&IsDlg=1", true);
                            return;
                        }
                        WriteToLog("Retrieving List ID. Redirecting");
                        listId = selectedItem.ParentList.ID;
                        // btnChange_Click later casts this entry back to a Guid, so it must be set
                        // before that button can be used.
                        ViewState.Add("LISTID", listId);
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("Error: " + ex.Message);
                        ShowError("Cannot retrieve source document");
                        return;
                    }
                    globfunc gl = new globfunc();
                    OCRDefinition ocrsettings = gl.GetSettingsForItem(SPContext.Current.Site, SPContext.Current.Web.ID, listId);
                    // When the settings delete the source, overwrite is preselected and the cell
                    // for a new name is hidden.
                    if (ocrsettings.deleteSource)
                    {
                        //Write to pdf - pdf delete original.
                        rbOverwrie.Checked = true;
                        lblNewDocName.Style.Add("display", "none");
                    }
                    else
                    {
                        rbNewDocument.Checked = true;
                    }
                    // For example, source "scan.tif" with suffix "_ocr" gives "scan_ocr.pdf"; on
                    // failure the box is left empty.
                    textNewDocName.Text = GetDocName(ocrsettings.Suffix);

                    //Add languages
                    cbLang1.Items.Add(ocrsettings.Lang_1);
                    cbLang2.Items.Add(ocrsettings.Lang_2);

                    // Two equal languages mean one-language mode: the second list is hidden and
                    // the language is shown once.
                    if (ocrsettings.Lang_1 == ocrsettings.Lang_2)
                    {
                        cbUseSecond.Checked = false;
                        cbLang2.Style.Add(HtmlTextWriterStyle.Display, "none");
                        tdLanguages.InnerText = ocrsettings.Lang_1;
                    }
                    else
                    {
                        cbUseSecond.Checked = true;
                        tdLanguages.InnerText = ocrsettings.Lang_1 + ", " + ocrsettings.Lang_2;
                    }
                    tblControls.Visible = true;
                    tblProgress.Visible = false;
                }
            }
        }
        /// <summary>
        /// Appends "HH:mm:ss  wsConvert " plus the text to convert.log, but only if the log folder
        /// already exists; any I/O error is ignored. FileShare.ReadWrite lets other requests open
        /// the same file while this one writes.
        /// </summary>
        private void WriteToLog(string sInfo)
        {
            string sPath = @"c:\websiolog";
            try
            {
                if (!Directory.Exists(sPath)) return;
                string path = System.IO.Path.Combine(sPath, "convert.log");

                FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                string line = DateTime.Now.ToString("HH:mm:ss  ") + "wsConvert ";
                line += sInfo;

                StreamWriter m_streamWriter = new StreamWriter(fs);
                m_streamWriter.WriteLine(line);
                m_streamWriter.Flush();
                m_streamWriter.Close();
                fs.Close();
            }
            catch
            {
            }

        }
        /// <summary>
        /// Re-reads the item from the query string and returns its base name plus suffix plus
        /// ".pdf"; if the item cannot be read it shows an error and returns "".
        /// </summary>
        private string GetDocName(string suffix)
        {
            string sLeftFileName = "";
            try
            {
                SPWeb spWeb = SPContext.Current.Web;
                SPListItem li = spWeb.GetListItem(Request.QueryString["item"]);
                sLeftFileName = li.File.Name;
                sLeftFileName = System.IO.Path.GetFileNameWithoutExtension(sLeftFileName) + suffix + ".pdf";
            }
            catch
            {
                ShowError("docnotfound");
            }
            return sLeftFileName;
        }
        /// <summary>
        /// The name is checked only for a new document, since overwrite derives the name from the
        /// source. INPROGRESS is set before Run so every later postback goes straight to polling.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            lblError.Visible = false;
            if (rbNewDocument.Checked && !FileNameCheck.IsValidFileName(textNewDocName.Text, true))
            {
                ShowError("invalidchars");
                return;
            }
            ViewState.Add("INPROGRESS", true);
            Run();
        }
        /// <summary>
        /// Clears the information text so a progress or success message is not shown next to the
        /// error.
        /// </summary>
        private void ShowError(string sError)
        {
            lblInformation.Text = "";
            lblError.Text = sError;
            lblError.Visible = true;
        }
        /// <summary>
        /// Swaps the read-only language display for the two lists. FillLangs fills cbLang1 and
        /// reports failure through sError; cbLang2 then gets the same texts, and Add(string) makes
        /// each value equal to its text, so the saved settings can be selected by value.
        /// </summary>
        private void btnChange_Click(object sender, EventArgs e)
        {
            trLanguages.Visible = true;
            trDispLanguage.Visible = false;
            globfunc gl = new globfunc();
            string sError = "";
            cbLang1.Items.Clear();
            gl.FillLangs(cbLang1, ref sError);
            if (!string.IsNullOrEmpty(sError))
            {
                ShowError("Cannot retrieve installed languages: " + sError);
                return;
            }
            cbLang2.Items.Clear();
            for (int i = 0; i < cbLang1.Items.Count; i++)
            {
                string item = cbLang1.Items[i].Text;
                cbLang2.Items.Add(item);
            }
            OCRDefinition settings = gl.GetSettingsForItem(SPContext.Current.Site, SPContext.Current.Web.ID, (Guid)ViewState["LISTID"]);
            cbLang1.SelectedValue = settings.Lang_1;
            cbLang2.SelectedValue = settings.Lang_2;
        }
        /// <summary>
        /// Hides the form, shows the progress table and hands the query-string item and folder to
        /// ConvertToPDF.
        /// </summary>
        private void Run()
        {

            tblControls.Visible = false;
            tblProgress.Visible = true;

            string itemUrl = Request.QueryString["item"];
            string folderURL = Request.QueryString["folder"];
            ConvertToPDF(itemUrl, folderURL);
        }
        /// <summary>
        /// Asks the service whether a request is ready. Any failure is turned into a completed,
        /// failed status carrying the exception message, so the caller shows it as an error rather
        /// than submitting again; a failing Close is ignored and a broken client is aborted.
        /// </summary>
        private wcfSPOCRHelper.ConvertStatus GetStatus(string reqID)
        {
            wcfSPOCRHelper.ConvertStatus status = null;
            wcfSPOCRHelper.IwcfSPOCRClient client = null;
            try
            {
                ((WSHttpBinding)binding).MaxReceivedMessageSize = int.MaxValue;
                client = new wcfSPOCRHelper.IwcfSPOCRClient(binding, endpoint);
                status = client.ControlledItemReady(reqID);
                try
                {
                    client.Close();
                } catch { }
            }
            catch (Exception ex)
            {
                if (client != null) client.Abort();
                status = new wcfSPOCRHelper.ConvertStatus();
                status.Completed = true;
                status.Status = false;
                status.ErrorMessage = ex.Message;
            }
            return status;
        }
        private void ConvertToPDF(string itemUrl, string folderURL)
        {
            try
            {
                // Cleared first so that "PROCESS" remains only when this pass leaves work pending.
                tbAction.Value = "";
                string requestId = "";
                SPListItem li = null;
                // The request id is the item's UniqueId, saved on the first pass so later polls
                // reuse it without reading the item.
                if (ViewState["REQUESTID"] != null) requestId = ViewState["REQUESTID"].ToString();
                else
                {
                    SPWeb spWeb = SPContext.Current.Web;
                    li = spWeb.GetListItem(itemUrl);
                    requestId = li.UniqueId.ToString();
                    ViewState.Add("REQUESTID", requestId);
                }
                // Completed with success shows "success"; completed with any other error than
                // "NOTEXISTS" shows that error; not completed shows progress; only completed,
                // failed and "NOTEXISTS" falls through to submitting the item.
                wcfSPOCRHelper.ConvertStatus conStatus = GetStatus(requestId);
                if (conStatus.Completed)
                {
                    if (conStatus.Status == true)
                    {
                        imgWait.Visible = false;
                        lblInformation.Text = "success";
                        return;
                    }
                    else if (conStatus.ErrorMessage != "NOTEXISTS")
                    {
                        imgWait.Visible = false;
                        ShowError(conStatus.ErrorMessage);
                        return;
                    }
                }
                else
                {
                    lblInformation.Text = "progressinfo";
                    tbAction.Value = "PROCESS";
                    return;
                }
                // On a later poll the request id comes from ViewState, so the item is read here.
                if (li == null) li = SPContext.Current.Web.GetListItem(itemUrl);
                SPFile fSource = li.File;
                string fileExtension = System.IO.Path.GetExtension(fSource.Name).ToLower();
                bool isSupportedFormat = false;
                // The extension without its dot, lower-cased, e.g. ".TIF" becomes "tif". A name
                // with no extension gives "", which is not supported.
                string formatItem = fileExtension.TrimStart('.');
                // Entries are compared exactly with the dot-less, lower-cased extension, for
                // example "tif".
                foreach (string format in converterdefs.supported_formats)
                {
                    if (format == formatItem)
                    {
                        isSupportedFormat = true;
                        break;
                    }
                }
                if (!isSupportedFormat)
                {
                    ShowError("notsupported");
                    imgWait.Visible = false;
                    return;
                }
                string leftFileName;
                // A new name gets ".pdf" unless it already ends with it in any case: "Report"
                // becomes "Report.pdf", "Report.PDF" stays. Overwrite uses the source base name,
                // "scan.tif" giving "scan.pdf".
                if (rbNewDocument.Checked)
                {
                    //Save PDF under new name
                    leftFileName = textNewDocName.Text;
                    if (!leftFileName.ToLower().EndsWith(".pdf")) leftFileName += ".pdf";
                }
                else leftFileName = System.IO.Path.GetFileNameWithoutExtension(fSource.Name) + ".pdf";
                // The current user's binary token is passed along with the request to the service.
                byte[] userToken = SPContext.Current.Web.CurrentUser.UserToken.BinaryToken;
                wcfSPOCRHelper.IwcfSPOCRClient client = null;
                try
                {
                    ((WSHttpBinding)binding).MaxReceivedMessageSize = int.MaxValue;
                    client = new wcfSPOCRHelper.IwcfSPOCRClient(binding, endpoint);
                    // Sends request id, site and web ids, source URL, both selected languages, a
                    // true flag, the overwrite choice, the target name and the token; the same
                    // request id is then polled by GetStatus.
                    client.AddControlledItem(requestId, SPContext.Current.Site.ID, SPContext.Current.Web.ID, fSource.ServerRelativeUrl, cbLang1.SelectedValue, cbLang2.SelectedValue, true, rbOverwrie.Checked, leftFileName, userToken);
                    try
                    {
                        client.Close();
                    } catch { }
                }
                catch (Exception)
                {
                    // A failed submit aborts the client and stops polling by leaving tbAction
                    // empty.
                    if (client != null) client.Abort();
                    ShowError("ocrconnecterror");
                    imgWait.Visible = false;
                    return;
                }
                // After a successful submit the page reports progress and marks work as pending
                // for the next poll.
                lblInformation.Text = "progressinfo";
                tbAction.Value = "PROCESS";
            }
            catch (Exception exc)
            {
                // Any other failure, such as the item not being found, is shown with its message
                // and the wait image is hidden.
                ShowError("ConvertToPDF Error: " + exc.Message);
                imgWait.Visible = false;
            }
        }
   }
}
