/*
 * Lets a user view and change the site's default OCR settings: two languages, and whether output
 * gets a suffix or overwrites the source. On first load, globfunc fills the first language list,
 * which is copied into the second, and the site's stored defaults preselect every control. If
 * filling the languages reports a message, the whole page is replaced by that message in red. On
 * OK, the input is validated and saved through globfunc, keyed by the current site's ID.
 */
namespace TalvaVio.Layouts.LorlevoOCR {
    using System;
    using System.Resources;

    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.WebPartPages;
    using Microsoft.SharePoint.Utilities;

    using Microsoft.Office.Word.Server;
    using Microsoft.Office.Word.Server.Conversions;
    using Microsoft.SharePoint;

    public class ocrlangedit : LayoutsPageBase {

        protected System.Web.UI.WebControls.DropDownList cbLang;
        protected System.Web.UI.WebControls.DropDownList cbLang2;

        protected System.Web.UI.WebControls.RadioButton rbSuffix;
        protected System.Web.UI.WebControls.TextBox tbSuffix;
        protected System.Web.UI.WebControls.RadioButton rbOverwrite;

        protected System.Web.UI.WebControls.Button bOk;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbBackURL;
        protected System.Web.UI.WebControls.Label lbError;

        protected System.Web.UI.HtmlControls.HtmlInputHidden tbAction;

        protected void Page_Load(object sender, EventArgs e) {
            // Hidden on every request, so the error shows only after a failed OK click.
            lbError.Visible = false;

            if(!IsPostBack) {
                // The BACK query value is kept in a hidden field so it survives postbacks.
                tbBackURL.Value = Request.QueryString["BACK"];

                String msg = "";

                globfunc gf = new globfunc();
                gf.FillLangs(cbLang, ref msg);

                if(msg != "") {
                    this.Controls.Clear();
                    Label lb = new Label();
                    lb.ForeColor = System.Drawing.Color.Red;
                    lb.Text = msg;
                    this.Controls.Add(lb);
                }
                else {
                    // fill second lang combo
                    ListItem li;
                    // Each item is copied into a new ListItem so the two lists do not share item
                    // instances and their selection state.
                    foreach(ListItem l in cbLang.Items) {
                        li = new ListItem();
                        li.Text = l.Text;
                        li.Value = l.Value;
                        cbLang2.Items.Add(li);
                    }

                    OCRDefinition def = gf.GetDefaultSiteSettings(SPContext.Current.Site.ID);
                    // Setting SelectedValue to a value missing from a populated list throws
                    // ArgumentOutOfRangeException.
                    cbLang.SelectedValue = def.Lang_1;
                    cbLang2.SelectedValue = def.Lang_2;

                    tbSuffix.Text = def.Suffix;
                    rbOverwrite.Checked = def.deleteSource;
                    rbSuffix.Checked = !def.deleteSource;
                }
            }
        }




        protected void bOk_Click(object sender, EventArgs e) {

            // A suffix is required only when not overwriting; whitespace alone counts as empty.
            if(!rbOverwrite.Checked && tbSuffix.Text.Trim() == "")
                lbError.Visible = true;
            else {
                globfunc gf = new globfunc();
                gf.SetDefaultItemSettings(SPContext.Current.Site.ID, cbLang.SelectedValue, cbLang2.SelectedValue, tbSuffix.Text.Trim(), rbOverwrite.Checked);
                // Marks the hidden action field only after a successful save.
                tbAction.Value = "CLOSE";
            }
        }
    }




}
