/*
 * Provides the form for adding or editing a per-library OCR configuration record, kept in the list
 * named by converterdefs.SYS_LIST_NAME. On first load Page_Load fills the language and library
 * drop-downs, then either loads the record whose ID came in the query string through FillData or
 * presets the fields from the site defaults. The record ID is carried across postbacks in
 * ViewState, so bOk_Click knows whether to add a new item or update that one. bOk_Click rejects a
 * second record for the same library, then writes the item and can queue the library's existing
 * documents for conversion.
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

namespace TalvaVio.ControlTemplates.TalvaVio
{
    public class ucEditConfig : UserControl
    {
        protected DropDownList cbDocLibs;
        protected DropDownList cbLangs;
        protected DropDownList cbLangs1;
        protected RadioButton rbSuffix;
        protected TextBox tbSuffix;
        protected RadioButton rbOverwrite;
        protected CheckBox cbConvertExisting;
        protected Label lbError;
        protected Button bOk;
        protected HtmlInputHidden tbAction;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Filling only on the first request keeps the user's selections on postback, because
            // the controls restore their items and choices from view state.
            if (!IsPostBack)
            {
                string err = "";
                globfunc gf = new globfunc();
                gf.FillLangs(cbLangs, ref err);
                // A non-empty err means the language list could not be built, so the whole form is
                // replaced by a red message and nothing else is filled.
                if (err != "")
                {
                    this.Controls.Clear();
                    Label l = new Label();
                    l.ForeColor = System.Drawing.Color.Red;
                    l.Text = err;
                    this.Controls.Add(l);
                }
                else
                {
                    // merge langs and langs1
                    ListItem langItem;
                    foreach (ListItem lang in cbLangs.Items)
                    {
                        // Each entry gets its own ListItem, because Selected is a property of the
                        // item itself; sharing one object between both lists would make a choice
                        // in one list show up in the other.
                        langItem = new ListItem();
                        langItem.Text = lang.Text;
                        langItem.Value = lang.Value;
                        cbLangs1.Items.Add(langItem);
                    }

                    // Libraries are filled before FillData runs, so FillData can tell whether the
                    // stored library is still in the list.
                    FillDocLibs();

                    if (!string.IsNullOrEmpty(Page.Request.QueryString["ID"]))
                    {
                        FillData(int.Parse(Page.Request.QueryString["ID"]));
                        // Kept in ViewState because the query string value is only read on the
                        // first request; bOk_Click uses its presence to decide between edit and
                        // add.
                        ViewState["ITEM_ID"] = Page.Request.QueryString["ID"];
                    }
                    else
                    {
                        // With no ID this is a new record, so the fields start from the site-wide
                        // defaults.
                        OCRDefinition oDefinition = gf.GetDefaultSiteSettings(SPContext.Current.Site.ID);
                        cbLangs.SelectedValue = oDefinition.Lang_1;
                        cbLangs1.SelectedValue = oDefinition.Lang_2;
                        tbSuffix.Text = oDefinition.Suffix;
                        rbOverwrite.Checked = oDefinition.deleteSource;
                        rbSuffix.Checked = !oDefinition.deleteSource;
                    }
                }
            }
        }

        /// <summary>
        /// Loads one configuration record into the form; if the configuration list is missing, the
        /// form keeps whatever Page_Load has already set.
        /// </summary>
        private void FillData(int itemID)
        {
            SPList oList = SPContext.Current.Web.Lists.TryGetList(converterdefs.SYS_LIST_NAME);
            if (oList == null) return;
            SPListItem oItem = oList.GetItemById(itemID);

            // The Title field is addressed by its ID, looked up from its internal name; it holds
            // the library ID that FillDocLibs puts in the item values.
            Guid gTitle_FieldId = oList.Fields.GetFieldByInternalName("Title").Id;
            // A hidden or deleted library is not in the list; it is added so the record keeps it.
            if (cbDocLibs.Items.FindByValue(oItem[gTitle_FieldId].ToString()) == null) cbDocLibs.Items.Add(oItem[gTitle_FieldId].ToString());
            cbDocLibs.SelectedValue = oItem[gTitle_FieldId].ToString();
            cbLangs.SelectedValue = oItem["Language"].ToString();

            // Setting SelectedValue to a value that is not in the list throws, and so does a null
            // field, so the second language stays at its current choice in both cases.
            try
            { cbLangs1.SelectedValue = oItem["Language1"].ToString(); }
            catch { }

            bool bOverwrite = false;
            try
            {
                // Overwrite is stored as the text "TRUE" or "FALSE"; any other value, or a missing
                // field, counts as false, which selects suffix mode.
                bOverwrite = ((oItem["Overwrite"] != null) && (oItem["Overwrite"].ToString() == "TRUE"));
            }
            catch { }

            if (oItem["Suffix"] != null) tbSuffix.Text = oItem["Suffix"].ToString();
            rbOverwrite.Checked = bOverwrite;
            rbSuffix.Checked = !bOverwrite;
        }

        /// <summary>
        /// Lists every visible document library of the current web, with the title as the display
        /// text and the list ID as the value.
        /// </summary>
        private void FillDocLibs()
        {
            SPWeb oWeb = SPContext.Current.Web;

            for (int i = 0; i < oWeb.Lists.Count; i++)
            {
                SPList list = oWeb.Lists[i];
                if (list.Hidden == true) continue;
                if (list.BaseType == SPBaseType.DocumentLibrary)
                {
                    try
                    {
                        ListItem item = new ListItem(list.Title, list.ID.ToString());
                        cbDocLibs.Items.Add(item);
                    }
                    catch
                    {
                    }
                }
            }
        }

        protected void bOk_Click(object sender, EventArgs e)
        {
            lbError.Visible = false;

            // Either the suffix is empty while overwrite is off, or no library or first language
            // is selected; the second language is not required.
            if ((!rbOverwrite.Checked) && (tbSuffix.Text.Trim() == "") || (cbDocLibs.SelectedItem == null) || (cbLangs.SelectedItem == null))
            {
                lbError.Text = "All fields are requiered"; lbError.Visible = true;
            }
            else
            {
                string sLang = cbLangs.SelectedValue;
                string sLang1 = cbLangs1.SelectedValue;
                string sDocLib = cbDocLibs.SelectedValue;

                SPList oList = SPContext.Current.Web.Lists.TryGetList(converterdefs.SYS_LIST_NAME);
                SPQuery oQuery = new SPQuery();

                // When editing, the ID condition leaves the record being edited out, so saving it
                // again with the same library is not taken as a duplicate. Escape keeps a library
                // value containing XML characters from breaking the CAML query.
                if (ViewState["ITEM_ID"] != null)
                    oQuery.Query = "<Where><And><Eq><FieldRef Name=\"Title\" /><Value Type=\"Text\">" + System.Security.SecurityElement.Escape(sDocLib) + "</Value></Eq><Neq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">" + ViewState["ITEM_ID"].ToString() + "</Value></Neq></And></Where>";
                else
                    oQuery.Query = "<Where><Eq><FieldRef Name=\"Title\" /><Value Type=\"Text\">" + System.Security.SecurityElement.Escape(sDocLib) + "</Value></Eq></Where>";

                SPListItemCollection oColl = oList.GetItems(oQuery);

                if (oColl.Count>0)
                {
                    lbError.Text = "Configuration record for library " + cbDocLibs.SelectedItem.Text + " already exists"; lbError.Visible = true;
                }
                else
                {
                    SPContext.Current.Web.AllowUnsafeUpdates = true;

                    SPListItem oItem;

                    Guid gTitle_FieldId = oList.Fields.GetFieldByInternalName("Title").Id;

                    if (ViewState["ITEM_ID"] == null)
                    {
                        oItem = oList.Items.Add();
                    }
                    else
                    {
                        oItem = oList.GetItemById(int.Parse(ViewState["ITEM_ID"].ToString()));
                    }

                        // Title receives the library ID, which is the drop-down value and not the
                        // display title.
                        oItem[gTitle_FieldId] = sDocLib;
                    oItem["Language"] = sLang;
                    oItem["Language1"] = sLang1;
                    // In overwrite mode the suffix is cleared so a suffix left over from earlier
                    // is not stored with it.
                    if (rbOverwrite.Checked)
                    {
                        oItem["Overwrite"] = "TRUE";
                        oItem["Suffix"] = "";
                    }
                    else
                    {
                        oItem["Overwrite"] = "FALSE";
                        oItem["Suffix"] = tbSuffix.Text.Trim();
                    }
                    oItem.Update();

                    if (cbConvertExisting.Checked)
                    {
                        globfunc gf = new globfunc();
                        // Parses the stored library ID back into a Guid and queues that whole
                        // library as a "LIST" entry, so its existing documents get converted too.
                        gf.AddItemToQueue("LIST", SPContext.Current.Site.ID, SPContext.Current.Web.ID, new Guid(sDocLib), false);
                    }

                    // The hidden field tells the page that the save succeeded and the dialog can
                    // close; on any validation or duplicate error it keeps its value.
                    tbAction.Value = "CLOSE";
                }
            }
        }
    }
}
