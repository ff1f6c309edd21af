/*
 * Edits the site-wide default OCR settings: two languages, an output suffix and whether the source
 * is overwritten. On first request, Page_Load fills both language lists from the installed
 * languages and preselects the stored defaults from GetDefaultSiteSettings. bOk_Click then
 * validates the entries, saves them through SetDefaultItemSettings and marks the dialog to close.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.Workflow;

namespace TalvaVio.Layouts
{
    public class ocrlangedit : LayoutsPageBase
    {
        protected DropDownList cbLang;
        protected DropDownList cbLang2;
        protected RadioButton rbSuffix;
        protected TextBox tbSuffix;
        protected RadioButton rbOverwrite;
        protected Button bOk;
        protected HtmlInputHidden tbBackURL;
        protected Label lbError;
        protected HtmlInputHidden tbAction;

        protected void Page_Load(object sender, EventArgs e)
        {

            // Hidden on every load; since Click handlers run after Page_Load, it is shown only by
            // a failed check in the current click.
            lbError.Visible = false;
            

            if (!IsPostBack)
            {
                // The BACK parameter is kept in a hidden field so it is still available after the
                // postback.
                tbBackURL.Value = Request.QueryString["BACK"];


                string sError = "";
                globfunc gf = new globfunc();
                gf.FillLangs(cbLang, ref sError);

                // If the languages cannot be loaded, the whole page is replaced by a red error
                // label.
                if (sError != "")
                {
                    this.Controls.Clear();
                    Label lbErr = new Label();
                    lbErr.ForeColor = System.Drawing.Color.Red;
                    lbErr.Text = sError;
                    this.Controls.Add(lbErr);
                    return;
                }
                else
                {
                    //Fill copy of cbox
                    foreach (ListItem li in cbLang.Items)
                    {
                        // Each entry is copied into a new ListItem because selection is stored on
                        // the ListItem itself; sharing instances would tie the two lists'
                        // selections together.
                        ListItem liTemp = new ListItem();
                        liTemp.Text = li.Text;
                        liTemp.Value = li.Value;
                        cbLang2.Items.Add(liTemp);
                    }


                    OCRDefinition od = gf.GetDefaultSiteSettings(SPContext.Current.Site.ID);
                    cbLang.SelectedValue = od.Lang_1;
                    cbLang2.SelectedValue = od.Lang_2;
                    tbSuffix.Text = od.Suffix;
                    rbOverwrite.Checked = od.deleteSource;
                    rbSuffix.Checked = !od.deleteSource;
                }
            }
        }

        protected void bOk_Click(object sender, EventArgs e)
        {
            // A suffix is required only when a new document is made; a suffix of only spaces
            // counts as empty because it is trimmed.
            if (!rbOverwrite.Checked && tbSuffix.Text.Trim() == "")
            {
                lbError.Visible = true;
                return;
            }

            globfunc gf = new globfunc();
            gf.SetDefaultItemSettings(SPContext.Current.Site.ID, cbLang.SelectedValue, cbLang2.SelectedValue, tbSuffix.Text.Trim(), rbOverwrite.Checked);
            // CLOSE is set only after the settings were saved.
            tbAction.Value = "CLOSE";
        }
    }
}
