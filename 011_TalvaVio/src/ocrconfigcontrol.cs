/*
 * Renders the OCR configuration screen for the current web. At the top it shows the default
 * languages and suffix, a link to edit those defaults, a link to the document merge page, and the
 * site-collection queue counts. Below that is a toolbar with a New command and a grid with one row
 * per configured document library. CreateChildControls builds the layout and then calls FillDS.
 * FillDS calls CreateList to find or create the hidden settings list, reads its items into a
 * DataTable and binds it to the grid. grid_RowDataBound then turns the first two cells of each row
 * into Edit and Delete links.
 */
using System.Diagnostics.CodeAnalysis;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Data;

namespace TalvaVio
{
    /// <summary>
    /// Web control for displaying the OCR configuration.
    /// </summary>  
    [ToolboxData("<{0}:ocrconfigcontrol runat=server></{0}:ocrconfigcontrol>")]
    public class ocrconfigcontrol : WebControl, INamingContainer
    {

        /// <summary>
        /// The main table.
        /// </summary>
        protected Table mainTable;

        /// <summary>
        /// Created in the constructor; CreateChildControls gives it its columns and FillDS binds it
        /// to data.
        /// </summary>
        protected SPGridView grid;

        /// <summary>
        /// Initializes a new instance of the <see cref="ocrconfigcontrol"/> class.
        /// </summary>
        public ocrconfigcontrol()
        {
            this.mainTable = new Table();
            this.mainTable.Width = Unit.Percentage(100);
            this.grid = new SPGridView();
        }

        /// <summary>
        /// Gets the wait queue status.
        /// </summary>
        /// <param name="sQuery">The query.</param>
        /// <returns></returns>
        private int GetQueueStatus(string sQuery)
        {
            // The result has three cases: -1 if anything throws, 0 if the queue list is absent,
            // otherwise the number of matching items.
            int iRes = -1;
            try
            {
                // The site ID is read from the current context before elevating, and a new SPSite
                // is opened from it inside the delegate, so the queries run under the elevated
                // identity.
                Guid siteID = SPContext.Current.Site.ID;
                SPSecurity.RunWithElevatedPrivileges(() =>
                {
                    using (SPSite cur = new SPSite(siteID))
                    {
                        using (SPWeb web = cur.RootWeb)
                        {
                            SPList lQueue = web.Lists.TryGetList(globfunc.ConverterQueueListName);
                            if (lQueue == null)
                                iRes = 0;
                            else
                            {
                                iRes = 0;
                                SPQuery oQuery = new SPQuery();
                                // The list is read in pages of 100 items and only the Id field is
                                // fetched. For example, 250 matching items come back as pages of
                                // 100, 100 and 50, giving 250, and after the last page
                                // ListItemCollectionPosition is null.
                                oQuery.RowLimit = 100;
                                oQuery.ViewFields = "<FieldRef Name='Id'/>";
                                oQuery.Query = sQuery;
                                do
                                {
                                    SPListItemCollection coll = lQueue.GetItems(oQuery);
                                    iRes = iRes + coll.Count;
                                    // Carrying the position forward is what moves the query to the
                                    // next page; the loop stops when no further page exists.
                                    oQuery.ListItemCollectionPosition = coll.ListItemCollectionPosition;
                                } while (oQuery.ListItemCollectionPosition != null);
                            }
                        }
                    }
                });
            }
            catch { iRes = -1; }

            return iRes;
        }

        /// <summary>
        /// Called by the ASP.NET page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering
        /// </summary>
        protected override void CreateChildControls()
        {
            // The main table gets five rows, one after another: the defaults bar, the queue
            // status, a rule, the New toolbar, and the grid.
            this.Controls.Add(this.mainTable);

            TableRow theRow = new TableRow();
            this.mainTable.Rows.Add(theRow);

            TableCell theCell = new TableCell();
            theRow.Cells.Add(theCell);

            globfunc GF = new globfunc();


            Table t = new Table();
            theCell.Controls.Add(t);

            TableRow tr = new TableRow();
            t.Rows.Add(tr);

            TableCell tc = new TableCell();
            tr.Cells.Add(tc);
            string sOCR1 = "";
            string sOCR2 = "";
            GF.GetDefaultLanguages(SPContext.Current.Site.ID, ref sOCR1, ref sOCR2);
            // When both default languages are equal only one is shown, so "ENGLISH" and "ENGLISH"
            // display as "Default OCR language: ENGLISH".
            string sLang = sOCR1 == sOCR2 ? "Default OCR language: " + sOCR1 : "Default OCR languages: " + sOCR1 + ", " + sOCR2;
            tc.Text = sLang + ". Default suffix: \"" + GF.GetDefaultSuffix(SPContext.Current.Site.ID) + "\"";
            tc.Style.Add(HtmlTextWriterStyle.Width, "560px");
            tc = new TableCell();
            tr.Cells.Add(tc);

            string sWebURL = SPContext.Current.Web.ServerRelativeUrl;
            // The root web's URL "/" becomes empty so the client script can append paths without a
            // doubled slash; "/sites/a" stays as it is.
            if (sWebURL == "/") sWebURL = "";
            // Only the top-level web (no parent) gets the clickable edit link; subsites get a note
            // pointing to the top-level site instead.
            if (SPContext.Current.Web.ParentWeb == null)
            {
                tc.CssClass = "ms-toolbar";
                tc.Text = "Edit default settings";
                tc.ForeColor = System.Drawing.Color.Blue;
                tc.Font.Underline = true;
                tc.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
                tc.Width = Unit.Pixel(150);
                tc.Attributes.Add("onclick", "ws_editdefaultlang('" + sWebURL + "')");
            }
            else
            {
                tc.Text = "You can edit default settings on the top-level site.";
            }

            tc = new TableCell();
            tr.Cells.Add(tc);
            HyperLink hl = new HyperLink();
            tc.Controls.Add(hl);
            hl.NavigateUrl = "ocrurlmerge.aspx";
            hl.Text = "Merge documents in library";

            theRow = new TableRow();
            this.mainTable.Rows.Add(theRow);

            theCell = new TableCell();
            theRow.Cells.Add(theCell);
            // Items with no ItemGUID are counted as waiting and items with one as in progress;
            // either count shows -1 if its query failed.
            int iWaitCount = this.GetQueueStatus("<Where><IsNull><FieldRef Name=\"ItemGUID\" /></IsNull></Where>");
            int iInProgCount = this.GetQueueStatus("<Where><IsNotNull><FieldRef Name=\"ItemGUID\" /></IsNotNull></Where>");
            theCell.Text="<div class='cs_queue_status_header'> Current site-collection queue status:</div><div class='cs_queue_details'>Waiting: " + iWaitCount.ToString() + "; In progress: " + iInProgCount.ToString()+"</div>";


            theRow = new TableRow();
            this.mainTable.Rows.Add(theRow);

            theCell = new TableCell();
            theRow.Cells.Add(theCell);
            theCell.Text = "<hr/>";

            theRow = new TableRow();
            this.mainTable.Rows.Add(theRow);

            theCell = new TableCell();
            theRow.Cells.Add(theCell);

            Table taMenu = new Table();
            taMenu.Width = Unit.Percentage(100);
            taMenu.CssClass = "ms-menutoolbar";
            TableRow trMenu = new TableRow();
            taMenu.Rows.Add(trMenu);
            TableCell tcMenu = new TableCell();
            tcMenu.CssClass = "ms-toolbar";
            tcMenu.ForeColor = System.Drawing.Color.Blue;
            tcMenu.Font.Underline = true;
            tcMenu.Text = "New";
            tcMenu.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
            tcMenu.Width = Unit.Pixel(50);
            tcMenu.Attributes.Add("onclick", "ws_addnewitem('" + sWebURL + "')");
            trMenu.Cells.Add(tcMenu);
            tcMenu = new TableCell();
            trMenu.Cells.Add(tcMenu);
            theCell.Controls.Add(taMenu);

            theRow = new TableRow();
            this.mainTable.Rows.Add(theRow);

            theCell = new TableCell();
            theRow.Cells.Add(theCell);

            // The column order matters: grid_RowDataBound addresses the ID and ID1 columns as
            // Cells[0] and Cells[1].
            this.grid.AutoGenerateColumns = false;
            BoundField bf1 = new BoundField();
            bf1.DataField = "ID";
            bf1.HeaderText = "";
            this.grid.Columns.Add(bf1);
            bf1 = new BoundField();
            bf1.DataField = "ID1";
            bf1.HeaderText = "";
            this.grid.Columns.Add(bf1);
            bf1 = new BoundField();
            bf1.DataField = "DocLib";
            bf1.HeaderText = "Document Library";
            this.grid.Columns.Add(bf1);
            bf1 = new BoundField();
            bf1.DataField = "Language";
            bf1.HeaderText = "OCR Language";
            this.grid.Columns.Add(bf1);
            bf1 = new BoundField();
            bf1.DataField = "Suffix";
            bf1.HeaderText = "Suffix";
            this.grid.Columns.Add(bf1);
            bf1 = new BoundField();
            bf1.DataField = "Overwrite";
            bf1.HeaderText = "Overwrite";
            this.grid.Columns.Add(bf1);
            this.grid.RowDataBound += new GridViewRowEventHandler(grid_RowDataBound);
            // Data is bound here, during child-control creation, so the grid is filled before it
            // is added to the cell below.
            this.FillDS();


            theCell.Controls.Add(this.grid);
        }

        /// <summary>
        /// Handles the RowDataBound event of the grid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.GridViewRowEventArgs"/> instance containing the event data.</param>
        void grid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Header, footer and other non-data rows are left unchanged.
            if (e.Row.RowType != DataControlRowType.DataRow)
                return;
            TableCell tc = e.Row.Cells[0];
            string sWebURL = SPContext.Current.Web.ServerRelativeUrl;
            if (sWebURL == "/") sWebURL = "";
            tc.Width = Unit.Pixel(20);
            // The cell still holds the item ID at this point, so the onclick must be built before
            // Text is replaced. For ID 7 on "/sites/a" this gives ws_edititem(7,'/sites/a').
            tc.Attributes.Add("onclick", "ws_edititem(" + tc.Text + ",'" + sWebURL + "')");
            tc.Text = "Edit";
            tc.Style.Add(HtmlTextWriterStyle.Color, "blue");
            tc.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");

            tc = e.Row.Cells[1];
            tc.Width = Unit.Pixel(20);
            // This uses the same pattern as the Edit cell, with the ID1 copy of the item ID
            // feeding ws_delitem.
            tc.Attributes.Add("onclick", "ws_delitem(" + tc.Text + ",'" + sWebURL + "')");
            tc.Text = "Delete";
            tc.Style.Add(HtmlTextWriterStyle.Color, "blue");
            tc.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
        }

        /// <summary>
        /// Fills the DS.
        /// </summary>
        /// <returns></returns>
        private bool FillDS()
        {
            Guid siteID = SPContext.Current.Site.ID;
            Guid webID = SPContext.Current.Web.ID;
            // Guid.Empty marks failure: CreateList returns it on any error, and this method then
            // returns false without binding the grid.
            Guid idList = Guid.Empty;

            try
            {
                idList = this.CreateList(siteID, webID);
            }
            catch
            {
            }

            if (idList == Guid.Empty)
                return false;

            DataTable dt = new DataTable();
            dt.Columns.Add("ID");
            dt.Columns.Add("ID1");
            dt.Columns.Add("DocLib");
            dt.Columns.Add("Language");
            dt.Columns.Add("Suffix");
            dt.Columns.Add("Overwrite");

            SPList list = SPContext.Current.Web.Lists[idList];
            // Each item's Title field holds the ID of a document library in the current web as a
            // GUID string.
            Guid gDocLibId = list.Fields.GetFieldByInternalName("Title").Id;
            List<int> arrBad = new List<int>();
            foreach (SPListItem item in list.Items)
            {
                 SPList docLib=null;
                try
                {
                docLib = SPContext.Current.Web.Lists[new Guid(item[gDocLibId].ToString())];
                }
                catch
                {
                    // An item whose Title is not a valid GUID, or names no list in this web, is
                    // remembered for deletion and left out of the grid.
                    arrBad.Add(item.ID);
                    continue;
                }
                 DataRow row=dt.NewRow();
                 row["ID"] = item.ID.ToString();
                 row["ID1"] = item.ID.ToString();
                 row["DocLib"] = docLib.Title;
                 // Language and Language1 are merged for display only when they differ, so
                 // "ENGLISH" and "GERMAN" show as "ENGLISH, GERMAN".
                 string sLangs=Convert.ToString(item["Language"]);
                 string sLang2 = sLangs; 
                 try{
                 // If Language1 is null or missing, the exception is swallowed and sLang2 keeps
                 // the Language value, so only one language is shown.
                 sLang2=item["Language1"].ToString();
                 }
                 catch{}
                if (sLang2 != sLangs)
                sLangs = sLangs + ", " + sLang2;
                 row["Language"] = sLangs;
                 // A null Suffix leaves the cell DBNull, which displays as blank.
                 if(item["Suffix"]!=null)
                 row["Suffix"] = item["Suffix"].ToString();
                 // Only the exact stored text "TRUE" counts as overwrite; any other value, or
                 // none, shows "false".
                 if (item["Overwrite"] != null && item["Overwrite"].ToString() == "TRUE")
                     row["Overwrite"] = "true";
                 else
                     row["Overwrite"] = "false";
                 dt.Rows.Add(row);
            }

            grid.DataSource = dt;
            grid.DataBind();
            // Invalid items are deleted only after the loop has finished enumerating list.Items
            // and the grid is bound, so they vanish from the list but were already excluded from
            // this display.
            foreach (int id in arrBad)
            {
                SPContext.Current.Web.AllowUnsafeUpdates = true;
                list.GetItemById(id).Delete();
            }

            return true;

        }

        /// <summary>
        /// Creates the list.
        /// </summary>
        /// <param name="siteID">The site ID.</param>
        /// <param name="webID">The web ID.</param>
        /// <returns></returns>
        private Guid CreateList(Guid siteID, Guid webID)
        {
            // Opens its own SPSite and SPWeb from the given IDs; any exception in the whole method
            // yields Guid.Empty.
            try
            {
                using (SPSite site = new SPSite(siteID))
                {
                    using (SPWeb web = site.OpenWeb(webID))
                    {



                        SPListCollection lists = web.Lists; // get a reference to lists collection
                        SPList lst = web.Lists.TryGetList(converterdefs.SYS_LIST_NAME);
                        // An existing list gets the Language1 and Overwrite text fields, and their
                        // default-view columns, if it lacks them. A failure in either step is
                        // ignored, and the existing list ID is still returned.
                        if (lst != null)
                        {
                            if (!lst.Fields.ContainsField("Language1"))
                            {
                                try
                                {
                                    web.AllowUnsafeUpdates = true;
                                    lst.Fields.Add("Language1", SPFieldType.Text, false);
                                    lst.Update();
                                    SPView view = lst.DefaultView;
                                    SPViewFieldCollection vfc = view.ViewFields;
                                    vfc.Add("Language1");
                                    view.Update();

                                }
                                catch
                                {
                                }
                            }
                            if (!lst.Fields.ContainsField("Overwrite"))
                            {
                                try
                                {
                                    web.AllowUnsafeUpdates = true;
                                    lst.Fields.Add("Overwrite", SPFieldType.Text, false);
                                    lst.Update();
                                    SPView view = lst.DefaultView;
                                    SPViewFieldCollection vfc = view.ViewFields;
                                    vfc.Add("Overwrite");
                                    view.Update();

                                }
                                catch
                                {
                                }
                            }

                            return lst.ID; // exit routine
                        }
                        web.AllowUnsafeUpdates = true;
                        Guid newId;
                        try
                        {
                            // The hidden settings list is created only when no list with this name
                            // exists yet. A creation error is rethrown as ApplicationException,
                            // which the outer catch turns into Guid.Empty.
                            newId = lists.Add(converterdefs.SYS_LIST_NAME, converterdefs.SYS_LIST_NAME, SPListTemplateType.GenericList);

                        }
                        catch (Exception ex)
                        {
                            throw new ApplicationException(ex.Message);
                        }

                        lst = web.Lists[newId];
                        lst.OnQuickLaunch = false;
                        lst.Hidden = true;
                        lst.Update();

                        // add fields
                        lst.Fields.Add("Suffix", SPFieldType.Text, false);
                        lst.Fields.Add("Language", SPFieldType.Text, false);
                        lst.Fields.Add("Language1", SPFieldType.Text, false);
                        lst.Fields.Add("Overwrite", SPFieldType.Text, false);
                        // Fields are added and the list is saved before the list is read again for
                        // its default view, so the view can take the four new fields.
                        lst.Update();

                        lst = lists[newId];
                        SPView view1 = lst.DefaultView;
                        SPViewFieldCollection vfc1 = view1.ViewFields;
                        vfc1.Add("Suffix");
                        vfc1.Add("Language");
                        vfc1.Add("Language1");
                        vfc1.Add("Overwrite");
                        view1.Update();
                        return lst.ID;
                    }
                }
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }
    }


}
