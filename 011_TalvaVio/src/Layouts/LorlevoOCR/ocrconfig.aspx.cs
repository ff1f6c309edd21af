/*
 * SharePoint application page that hosts the configuration control; its load handler does no work
 * of its own.
 */
using System;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;

namespace TalvaVio.Layouts.LorlevoOCR
{
    public class ocrconfig : LayoutsPageBase
    {
        protected ocrconfigcontrol ocrconfigcontrol1;

        protected void Page_Load(object sender, EventArgs e)
        {
            

        }
    }
}
