/*
 * Starts a merge of documents into one PDF by sending the request to the OCR service over WCF.
 * Page_Load can preset the folder URL from a ListID query parameter. btnMerge_Click then resolves
 * the folder and the user's site, web and token while running elevated. After that it calls
 * AddMergeFolder, or AddMergeSite when the whole site is merged, using the site's default
 * languages. On success it either closes the dialog or redirects to ocrconfig.aspx.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using System.ServiceModel;
using TalvaVio.wcfSPOCRHelper;

namespace TalvaVio.Layouts.LorlevoOCR
{
    public class ocrurlmerge : LayoutsPageBase
    {
        protected TextBox tbURL;
        protected CheckBox cbDelete;
        protected TextBox tbMergedName;
        protected CheckBox cbMergeSite;
        protected CheckBox cbRecursive;
        protected Button btnMerge;
        protected HtmlInputHidden tbBackURL;
        protected Label lbError;
        protected HtmlInputHidden tbAction;
        protected HtmlInputHidden tbListId;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only when opened for a given library: the URL field starts at that library's root
            // folder.
            if (!IsPostBack && !string.IsNullOrEmpty(Request.QueryString["ListID"]))
            {
                tbListId.Value = Request.QueryString["ListID"];
                SPList oList = SPContext.Current.Web.Lists[new Guid(Request.QueryString["ListID"])];
                tbURL.Text = SPUtility.GetFullUrl(SPContext.Current.Site, oList.RootFolder.ServerRelativeUrl);
                // Marks that the page was opened from a list, so a successful merge closes the
                // dialog instead of redirecting.
                tbBackURL.Value = "CLOSE";
            }
        }

        protected void btnMerge_Click(object sender, EventArgs e)
        {
            lbError.Visible = false;

            if (tbMergedName.Text.Trim() == "")
            {
                lbError.Text = "Merged document name cannot be empty"; lbError.Visible = true;
            }
            else
            {
                Guid siteID = Guid.Empty;
                Guid webID = Guid.Empty;
                string folderURL = "";
                byte[] userToken = null;
                string sStep = "";
                // The current user's token is taken before elevation, because inside
                // RunWithElevatedPrivileges the context would no longer be the calling user.
                SPUserToken currentUserToken = SPContext.Current.Web.CurrentUser.UserToken;

                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    try
                    {
                        // sStep names the current step so the catch can report where it failed.
                        sStep = "Open site";
                        // Opening the site with the user's token makes the lookups run with that
                        // user's rights and not with the elevated account.
                        using (SPSite oSite = new SPSite(tbURL.Text, currentUserToken))
                        {
                            sStep = "Open web";
                            using (SPWeb oWeb = oSite.OpenWeb())
                            {
                                if (cbMergeSite.Checked == false)
                                {
                                    string url = tbURL.Text;
                                    int pos = url.IndexOf('/', 9);
                                    url = url.Substring(pos);
                                    sStep = "Get folder";
                                    SPFolder oFolder = null;
                                    try
                                    {
                                        // The URL may point to a file instead of a folder; the
                                        // cast then throws, the exception is swallowed, and
                                        // oFolder stays null.
                                        oFolder = (SPFolder)oWeb.GetFileOrFolderObject(url);
                                    }
                                    catch { }

                                    sStep = "Check folder status";
                                    if (oFolder == null || oFolder.Exists == false || oFolder.DocumentLibrary == null)
                                    {
                                        // This return only leaves the delegate; folderURL is still
                                        // empty, so the check after the delegate ends the click
                                        // handler.
                                        lbError.Text = "Folder does not exist or it does not belong to document library "; lbError.Visible = true; return;
                                    }

                                    sStep = "Get parameters";
                                    folderURL = oFolder.ServerRelativeUrl;
                                }
                                else
                                    folderURL = "NOT ACTUAL";

                                siteID = oSite.ID;
                                webID = oWeb.ID;
                                sStep = "Get token";
                                // The binary token is passed to the service, so it can work in
                                // SharePoint as the requesting user.
                                userToken = oWeb.CurrentUser.UserToken.BinaryToken;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        lbError.Text = sStep + " : " + ex.Message;
                        lbError.Visible = true;
                    }
                }
                );

                // An empty value means the folder step failed and the error label is already set.
                if (folderURL == "") return;

                globfunc gf = new globfunc();
                OCRDefinition oDefinition = gf.GetDefaultSiteSettings(siteID);

                EndpointAddress endpoint = new EndpointAddress(new Uri(globfunc.SPOCRURL));

                // Security is turned off and the size limit raised to int.MaxValue so large
                // replies are not rejected.
                System.ServiceModel.Channels.Binding binding = new WSHttpBinding(SecurityMode.None);
                ((WSHttpBinding)binding).MaxReceivedMessageSize = int.MaxValue;

                // The result is always a PDF; "scan.tiff" becomes "scan.pdf" and "report" becomes
                // "report.pdf".
                string sMergedDocName = System.IO.Path.GetFileNameWithoutExtension(tbMergedName.Text) + ".pdf";

                IwcfSPOCRClient oSPOCRListener = null;
                try
                {
                    oSPOCRListener = new IwcfSPOCRClient(binding, endpoint);

                    if (cbMergeSite.Checked)
                        oSPOCRListener.AddMergeSite(siteID, webID, oDefinition.Lang_1, oDefinition.Lang_2, true, cbDelete.Checked, cbRecursive.Checked, sMergedDocName, userToken);
                    else
                        oSPOCRListener.AddMergeFolder(siteID, webID, folderURL, oDefinition.Lang_1, oDefinition.Lang_2, true, cbDelete.Checked, cbRecursive.Checked, sMergedDocName, userToken);

                    oSPOCRListener.Close();
                }
                catch (Exception)
                {
                    // Abort is used instead of Close, because closing a faulted channel throws
                    // again.
                    if (oSPOCRListener != null) oSPOCRListener.Abort();
                    lbError.Text = "Cannot communicate with SPOCR Service";
                    lbError.Visible = true;
                    return;
                }

                // The value set in Page_Load decides how the page ends: a dialog opened from a
                // list closes, otherwise the user goes back to the configuration page.
                if (tbBackURL.Value == "CLOSE")
                    tbAction.Value = "CLOSE";
                else
                    Response.Redirect("ocrconfig.aspx");
            }
        }

    }
}
