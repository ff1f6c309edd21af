/*
 * Layouts page that deletes one row from the system configuration list. The query string parameter
 * ID selects the row. On the first load, the page stores the BACK URL in a hidden field and asks
 * for confirmation by naming the library whose GUID the row's Title holds. OK deletes the row and
 * sets the hidden action field to "CLOSE".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;


using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;



namespace TalvaVio.Layouts.LorlevoOCR
{
    public partial class ocrconfigdelete : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            //nothing to do
            if (String.IsNullOrEmpty(Request.QueryString["ID"]))
                return;


            if (!this.IsPostBack)
            { 

                tbBackURL.Value = Request.QueryString["BACK"];
                
                SPList listConfs = SPContext.Current.Web.Lists.TryGetList(converterdefs.SYS_LIST_NAME);
                SPListItem oitem = listConfs.GetItemById(Int32.Parse(Request.QueryString["ID"]));

                Guid gTitle = listConfs.Fields.GetFieldByInternalName("Title").Id;
                
                // The Title holds a list GUID as text. It is resolved to that list's title and
                // HTML-encoded before being added to the label.
                lblDel.Text = lblDel.Text + "\"" + SPHttpUtility.HtmlEncode(SPContext.Current.Web.Lists[new Guid(oitem[gTitle].ToString())].Title) + "\" ?";
            }
            return;
        }

        protected void bOk_Click(object sender, EventArgs e)
        {
            SPList listConfs = SPContext.Current.Web.Lists.TryGetList(converterdefs.SYS_LIST_NAME);
            SPListItem oitem = listConfs.GetItemById(Int32.Parse(Request.QueryString["ID"]));
            // This lets the delete proceed without SharePoint's form-digest check on
            // page-originated writes.
            SPContext.Current.Web.AllowUnsafeUpdates = true;
            oitem.Delete();

            tbAction.Value = "CLOSE";


        }
    }
}
