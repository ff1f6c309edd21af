/*
 * SharePoint layout page that, on the first request only, copies the BACK query-string value into
 * a hidden field so it survives postbacks.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Security;

namespace TalvaVio.Layouts.LorlevoOCR
{
    public partial class ocrconfigedit : LayoutsPageBase
    {
        protected System.Web.UI.UserControl ucConfig1;
        protected HtmlInputHidden tbBackURL;
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // The value is null when the query string has no BACK parameter.
                tbBackURL.Value = Request.QueryString["BACK"];            
            }
        }
    }
}
