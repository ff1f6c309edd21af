/*
 * Runs a single-document OCR-to-PDF dialog that submits a request to a WCF service and polls it
 * until the result is known. On first load, Page_Load resolves the item from the item query
 * parameter, sends Word, RTF and MHT files to the multi-item page, and fills the form from the
 * list's OCR settings. It also keeps the list ID in ViewState for the language editor.
 * btnStart_Click validates the output name and sets the INPROGRESS flag, after which every
 * postback skips form setup and goes through Run to ConvertToPDF. ConvertToPDF first asks
 * GetStatus about the request, keyed by the item's UniqueId, and submits a new request only when
 * the service reports it unknown.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.Workflow;
using System.ServiceModel;
using System.ServiceModel.Channels;
using TalvaVio.wcfSPOCRHelper;

namespace TalvaVio.Layouts.LorlevoOCR
{
    public class wsConvert : Microsoft.SharePoint.WebControls.LayoutsPageBase
    {
        private Button btnOk;
        private Button btnChangeLang;
        protected HtmlTable tblControls;
        protected HtmlTableCell trDispLanguage;
        protected HtmlGenericControl tdLanguages;
        protected HtmlGenericControl tdChangeLang;
        protected HtmlTableRow trLanguages;
        protected DropDownList cbLang1;
        protected CheckBox cbUseSecond;
        protected DropDownList cbLang2;
        protected RadioButton rbNewDocument;
        protected HtmlTableCell lblNewDocName;
        protected TextBox textNewDocName;
        protected RadioButton rbOverwrie;
        protected HtmlGenericControl divBtnOk;
        protected HtmlTable tblProgress;
        protected Label lblInformation;
        protected HtmlImage imgWait;
        protected HtmlInputHidden tbLanguage;
        protected HtmlInputHidden tbAction;
        protected Label lblError;
        /// <summary>
        /// Both service members belong to the page instance and are shared by GetStatus and
        /// ConvertToPDF; each call builds its own client over them.
        /// </summary>
        EndpointAddress endpoint = new EndpointAddress(new Uri(globfunc.SPOCRURL));
        Binding binding = new WSHttpBinding(SecurityMode.None);
        protected void Page_Load(object sender, EventArgs e)
        {
            // Once a conversion has started, every postback only polls or submits; the form setup
            // below is skipped and the dynamic buttons are not recreated.
            if(ViewState["INPROGRESS"]!=null)
            {
                Run();
                return;
            }

            // The buttons are created on every load, postbacks included, because dynamically added
            // controls must exist again before ASP.NET can raise their Click events.
            btnChangeLang = new Button();

            btnChangeLang.ID = "btnChangeLang";
            btnChangeLang.Text = "Change Language";
            btnChangeLang.CssClass = "cs_translate";
            btnChangeLang.Click += new EventHandler(btnChange_Click);
            tdChangeLang.Controls.Add(btnChangeLang);

            btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.ID = "btnOK";
            btnOk.CssClass = "cs_translate";
            btnOk.Click += new EventHandler(btnStart_Click);
            divBtnOk.Controls.Add(btnOk);

            // iTestPos records the last step reached so the error text shows where lookup failed;
            // for example 5 means GetListItem returned but reading the file failed.
            int iTestPos = 1;


            if (!IsPostBack)
            {

                tbLanguage.Value = SPContext.Current.Web.Language.ToString();
                lblError.Visible = false;
                trLanguages.Visible = false;
                iTestPos = 2;
                
                //Get the item
                string sItem = Request.QueryString["item"];

                iTestPos = 3;

                
                Guid gID = Guid.Empty;

                try
                {
                    iTestPos = 4;
                    SPListItem item = SPContext.Current.Web.GetListItem(sItem);
                    iTestPos = 5;
                    SPFile file = item.File;

                    iTestPos = 6;
                    string sExt = System.IO.Path.GetExtension(file.Name).ToLower();

                    iTestPos = 7;
                    //Check document type
                    if (sExt.StartsWith(".doc") || sExt.StartsWith(".dot") || sExt.StartsWith(".mht") || sExt == ".rtf")
                    {
                        string sWebURL = SPContext.Current.Web.ServerRelativeUrl;
                        if (!sWebURL.EndsWith("/")) sWebURL += "/";

                        Response.Redirect(sWebURL + "_layouts/15/LorlevoOCR/wsConvertMultiple.aspx?items=" + item.ID.ToString() +
                            "&list={" + item.ParentList.ID.ToString() + "}&IsDlg=1");
                        return;
                    }

                    //Get ID
                    iTestPos = 8;
                    gID = item.ParentList.ID;
                    // Stored so btnChange_Click, which runs on a postback without this item
                    // lookup, can read the list's settings again.
                    ViewState.Add("LISTID", gID);

                }
                catch
                {
                    string sName = "";
                    try //User can be null with (INSERCUT somewhere in the URL
                    {
                        sName = User.Identity.Name;
                    }
                    catch
                    {
                    }

                    // The item URL comes straight from the query string and is shown on the page,
                    // so it is HTML-encoded.
                    ShowError("Cannot retrieve source document (" + iTestPos.ToString() + ") " + sName + " " + System.Web.HttpUtility.HtmlEncode(sItem));
                    return;

                }

                

                globfunc gf = new globfunc();
                OCRDefinition od = gf.GetSettingsForItem(SPContext.Current.Site,SPContext.Current.Web.ID, gID);

                // deleteSource preselects overwriting the source and hides the new-name cell;
                // otherwise creating a new document is preselected.
                if (od.deleteSource)
                {
                    rbOverwrie.Checked = true;
                    lblNewDocName.Style.Add("display", "none");
                }
                else
                {
                    rbNewDocument.Checked = true;
                }
                // Proposes a name from the source file and the configured suffix: scan.tif with
                // suffix _ocr gives scan_ocr.pdf.
                textNewDocName.Text = GetDocName(od.Suffix);

                // Each list holds only the configured language until Change Language fills them,
                // so pressing OK without changes submits exactly the saved settings.
                cbLang1.Items.Add(od.Lang_1);
                cbLang2.Items.Add(od.Lang_2);

                // Equal languages mean a single-language setting: the second box is unchecked and
                // hidden and the summary shows one name; otherwise it shows both, such as GERMAN,
                // ENGLISH.
                if (od.Lang_1 == od.Lang_2)
                {
                    cbUseSecond.Checked = false;
                    cbLang2.Style.Add(HtmlTextWriterStyle.Display, "none");
                    tdLanguages.InnerText = od.Lang_1;
                }
                else
                {
                    cbUseSecond.Checked = true;
                    tdLanguages.InnerText = od.Lang_1 + ", " + od.Lang_2;
                }

                tblControls.Visible = true;
                tblProgress.Visible = false;

            }

        }

        /// <summary>
        /// Rebuilds the output name from the item in the query string; on failure it shows the
        /// docnotfound message and returns an empty name.
        /// </summary>
        private string GetDocName(string suffix)
        {
            string sResult = "";
            try
            {
                SPWeb web = SPContext.Current.Web;

                SPListItem item = web.GetListItem(Request.QueryString["item"]);

                sResult = item.File.Name;

                sResult = System.IO.Path.GetFileNameWithoutExtension(sResult) + suffix + ".pdf";
            }
            catch
            {
                ShowError("docnotfound");
            }

            return sResult;

        }

        /// <summary>
        /// The name is checked only when a new document is requested, since overwriting derives the
        /// name from the source. Setting INPROGRESS before Run makes later postbacks go straight to
        /// Run from Page_Load.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            lblError.Visible = false;

            //Check filename
            if (rbNewDocument.Checked && !FileNameCheck.IsValidFileName(textNewDocName.Text,true))
            {
                ShowError("invalidchars");
                return;
            }

            ViewState["INPROGRESS"] = true;
            Run();

        }

        private void ShowError(string sError)
        {
            lblInformation.Text = "";
            lblError.Text = sError;
            lblError.Visible = true;

        }

        /// <summary>
        /// Replaces the one-entry language lists with every installed language and preselects the
        /// list's current pair, using the list ID saved in ViewState on first load; if loading
        /// languages fails, the error is shown and the second list keeps its old entry.
        /// </summary>
        private void btnChange_Click(object sender, EventArgs e)
        {
            trLanguages.Visible = true;
            trDispLanguage.Visible = false;

            globfunc gf = new globfunc();

            string sErr = "";

            cbLang1.Items.Clear();
            gf.FillLangs(cbLang1,ref sErr);

            if (!string.IsNullOrEmpty(sErr))
            {
                ShowError("Cannot retrieve installed languages: " + sErr);
                return;
            }

            cbLang2.Items.Clear();
            // cbLang2 gets the same entries by text, so both boxes offer identical choices.
            for (int i = 0; i < cbLang1.Items.Count; i++)
            {
                string sItemLang = cbLang1.Items[i].Text;
                cbLang2.Items.Add(sItemLang);
            }

            OCRDefinition od = gf.GetSettingsForItem(SPContext.Current.Site, 
                SPContext.Current.Web.ID, (Guid)ViewState["LISTID"]);
            cbLang1.SelectedValue = od.Lang_1;
            cbLang2.SelectedValue = od.Lang_2;

        }

        /// <summary>
        /// Hides the form and shows progress before each poll or submit; the item and folder are
        /// read from the query string each time.
        /// </summary>
        private void Run()
        {
            tblControls.Visible = false;
            tblProgress.Visible = true;
            string sURL = Request.QueryString["item"];
            string sFolder = Request.QueryString["folder"];

            ConvertToPDF(sURL, sFolder);
        }
       
        

        /// <summary>
        /// Asks the service whether the request is done, using a fresh client per call. Any
        /// failure, including connection errors, becomes a completed, failed status carrying the
        /// exception message, so ConvertToPDF shows it as an error instead of waiting again; a
        /// failed Close is ignored.
        /// </summary>
        private ConvertStatus GetStatus(string reqID)
        {
            ConvertStatus stat=null;
            IwcfSPOCRClient sp = null;
            try
            {
                ((WSHttpBinding)binding).MaxReceivedMessageSize = int.MaxValue;
                sp = new IwcfSPOCRClient(binding, endpoint);
                stat = sp.ControlledItemReady(reqID);
                try
                {
                    sp.Close();
                }
                catch
                {
                }
            }
            catch(Exception ex)
            {
                // Abort is used here because a channel that faulted cannot be closed cleanly.
                if (sp != null) sp.Abort();
                stat = new ConvertStatus();
                stat.Completed = true;
                stat.Status = false;
                stat.ErrorMessage=ex.Message;
            }
            return stat;
        }
        private void ConvertToPDF(string itemUrl, string folderURL)
        {
            try
            {
                // Cleared first, so the PROCESS marker remains only when a branch below sets it
                // again.
                tbAction.Value = "";

                string sRequestID="";

                SPListItem item = null;

                // The request ID is the item's UniqueId, saved on the first call so later polls
                // reuse it without reading the item.
                if (ViewState["REQUESTID"] != null)
                    sRequestID = ViewState["REQUESTID"].ToString();
                else
                {
                    SPWeb web = SPContext.Current.Web;

                    item = web.GetListItem(itemUrl);

                    sRequestID = item.UniqueId.ToString();

                    ViewState.Add("REQUESTID", sRequestID);
                }


                //Connect to service
                // Status is queried before any submit; only a completed result with the error
                // NOTEXISTS goes on to submit a new request.
                ConvertStatus stat = GetStatus(sRequestID);
               
                if (stat.Completed)
                {
                    if (stat.Status==true)
                    {
                        //Success
                        imgWait.Visible = false;
                        lblInformation.Text = "success";
                        return;
                    }
                    else
                    {
                        // Messages produced by GetStatus from a failed call, such as connection
                        // errors, also land here and end the run with the message shown.
                        if (stat.ErrorMessage != "NOTEXISTS")
                        {
                            //Error
                            imgWait.Visible = false;
                            ShowError(stat.ErrorMessage);
                            return;
                        }
                    }
                }
                else
                {
                    //Processing...
                    lblInformation.Text = "progressinfo";
                    tbAction.Value = "PROCESS";

                    return;
                }

                //Check document type

                // On a later poll the request id comes from ViewState, so the item is read here.
                if (item == null) item = SPContext.Current.Web.GetListItem(itemUrl);

                SPFile file = item.File;

                string sExt = System.IO.Path.GetExtension(file.Name).ToLower();

                bool bIsSupported = false;
                // Removes the leading dot; an extensionless name gives "", which is not supported.
                string sSupported = sExt.TrimStart('.');
                // Uses the same exact match against converterdefs.supported_formats as the upload
                // receiver.
                foreach (string sFormat in converterdefs.supported_formats)
                {
                    if (sFormat == sSupported)
                    {
                        bIsSupported = true;
                        break;
                    }
                }

                if (!bIsSupported)
                {
                    ShowError("notsupported");
                    imgWait.Visible = false;
                    return;
                }

                string sDocFile;
                // A new name gets .pdf appended unless it already ends with it in any case: report
                // becomes report.pdf, Report.PDF stays. Overwriting uses the source base name, so
                // scan.tif becomes scan.pdf.
                if (rbNewDocument.Checked)
                {
                    sDocFile = textNewDocName.Text;
                    if (!sDocFile.ToLower().EndsWith(".pdf")) sDocFile += ".pdf";
                }
                else
                    sDocFile = System.IO.Path.GetFileNameWithoutExtension(file.Name) + ".pdf";

                // The current user's binary SharePoint token is sent along with the request.
                byte[] bSPToken = SPContext.Current.Web.CurrentUser.UserToken.BinaryToken;

                //Send To WCF
                IwcfSPOCRClient sp = null;
                try
                {
                    ((WSHttpBinding)binding).MaxReceivedMessageSize = int.MaxValue;
                    sp = new IwcfSPOCRClient(binding, endpoint);

                    //Add request item
                    sp.AddControlledItem(sRequestID,
                        SPContext.Current.Site.ID, SPContext.Current.Web.ID, file.ServerRelativeUrl,
                        cbLang1.SelectedValue, cbLang2.SelectedValue,
                        true, rbOverwrie.Checked, sDocFile, bSPToken);

                    try
                    {
                        sp.Close();
                    }
                    catch
                    {
                    }
                }
                catch (Exception)
                {
                    // After a failed submit the channel is aborted, and the user sees only the
                    // ocrconnecterror key, not the exception text.
                    if (sp != null) sp.Abort();
                    //Error
                    ShowError("ocrconnecterror");
                    imgWait.Visible = false;
                    return;

                }

                //Show Info and Progress Elements

                lblInformation.Text = "progressinfo";
                // After a successful submit the page shows progress and sets PROCESS; the next
                // postback goes through GetStatus again with the same request ID.
                tbAction.Value = "PROCESS";

            }
            catch (Exception ex)
            {
                // Any other failure, such as a missing item, is shown with its message and ends
                // the wait.
                ShowError("ConvertToPDF Error: " + ex.Message);
                imgWait.Visible = false;
            }
        }        
    }
}
