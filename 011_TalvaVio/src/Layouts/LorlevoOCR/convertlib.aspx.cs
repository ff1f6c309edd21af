/*
 * Layouts page that shows a "convert" button and, when it is clicked, queues the whole list named
 * by the ListID query string at high priority through globfunc using the "LIST" marker. It then
 * sets a hidden field to "CLOSE" for the page's client side.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using System.Web.UI.HtmlControls;

namespace TalvaVio.Layouts.LorlevoOCR
{
    public class convertlib : LayoutsPageBase
    {
        protected HtmlGenericControl divBtnOk;
        protected HtmlInputHidden fldClose;
        protected HtmlInputHidden tbLanguage;

        private Button btnOk;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The button is rebuilt on every request, postbacks included, because a dynamically
            // added control must exist again before postback events are raised, or its Click
            // handler never runs.
            btnOk = new Button();
            btnOk.Text = "convert";
            btnOk.ID = "btnOK";
            btnOk.CssClass = "cs_translate";
            btnOk.Click += new System.EventHandler(this.btnOk_Click);
            divBtnOk.Controls.Add(btnOk);

            if (!IsPostBack)
            {
                tbLanguage.Value = Microsoft.SharePoint.SPContext.Current.Web.Language.ToString();
            }
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            globfunc gf = new globfunc();
            gf.AddItemToQueue("LIST", SPContext.Current.Site.ID, SPContext.Current.Web.ID, new Guid(Request.QueryString["ListID"]), true);
            fldClose.Value = "CLOSE";
        }
    }
}
