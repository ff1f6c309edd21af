/*
 * Lets an administrator, working against the local SharePoint farm from a desktop form, install or
 * remove a timer job in a web application, activate or deactivate two site-collection features,
 * and run a round-trip Word Automation Services conversion test. Startup work is deferred to a
 * one-shot timer so the form paints first; that work fills the web application list and resolves
 * the two feature IDs by display name. Choosing a web application reloads the server list and,
 * when the job already exists there, the site collection list, whose selection then decides which
 * of Activate or Deactivate is enabled. All SharePoint calls run on the UI thread, with
 * Application.DoEvents calls between steps so the wait label can repaint.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.Office.Word.Server.Service;
using Microsoft.Office.Word.Server.Conversions;
using TalvaVio;

namespace ConverterConfigurator
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Resolved once in timer1_Tick and read by IsFeatureActive; Guid.Empty means no matching
        /// feature definition was found in the farm, and then both panels are disabled.
        /// </summary>
        private Guid libraryFeatureId = Guid.Empty;
        private Guid menuFeatureId = Guid.Empty;

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The timer is switched off first, so this runs once, 500 ms after Form1_Load starts it;
        /// DoEvents lets lblWait paint before the blocking farm enumeration.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            lblWait.Visible = true;
            Application.DoEvents();
            FillWebApplications();           
            // GetFeatureID matches by substring of the display name and returns the first hit in
            // enumeration order.
            libraryFeatureId = GetFeatureID("GarraLixLibrary");
            menuFeatureId = GetFeatureID("GarraLixMenu");
            // If either feature is missing, the whole form is disabled and only the warning
            // remains useful.
            if (libraryFeatureId == Guid.Empty || menuFeatureId == Guid.Empty)
            {
                panelJob.Enabled = false;
                panelFeatures.Enabled = false;
                MessageBox.Show("Please, check solution deployment status", "Converter Configurator", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            lblWait.Visible = false;
        }

        /// <summary>
        /// Starting the timer here instead of loading directly lets the form appear before the slow
        /// farm queries run.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            timer1.Enabled = true;
        }

        /// <summary>
        /// The outer catch reports failure to enumerate the collection at all; the inner catch
        /// skips one application whose name cannot be read, so the loop carries on with the rest.
        /// </summary>
        private void FillWebApplications()
        {
            try
            {
                foreach (SPWebApplication wa in SPWebService.ContentService.WebApplications)
                {
                    try
                    {
                        cbApplications.Items.Add(wa.Name);
                    }
                    catch
                    {                    
                    }
                }
            }
            catch (Exception e1)
            {
                MessageBox.Show("Cannot enumerate Web Applications. Possible reason: you have not enough permissions. Original error: " + e1.Message, "Converter Configurator", MessageBoxButtons.OK, MessageBoxIcon.Warning);                
            }
        }

        /// <summary>
        /// Servers are reloaded on every change; the job check then decides whether the features
        /// panel is usable, since FillSiteCollections (which enables it) runs only when the job is
        /// present in the chosen application.
        /// </summary>
        private void cbApplications_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillServers();

            // The application is looked up by the text shown in the combo box, so the item must be
            // the exact SPWebApplication name added by FillWebApplications.
            SPWebApplication wa = SPWebService.ContentService.WebApplications[cbApplications.SelectedItem.ToString()];
            if (JobExists(wa))
            {
                btnEnable.Enabled = false;
                btnDisable.Enabled = true;
                FillSiteCollections();
            }
            else
            {
                btnEnable.Enabled = true;
                btnDisable.Enabled = false;
                panelFeatures.Enabled = false;
            }

            btnWord.Enabled = cbApplications.SelectedItem != null;
        }

        /// <summary>
        /// Builds a display-name to server-ID map of servers whose role is not Invalid; a second
        /// server with the same display name makes Add throw, the catch swallows it, and only the
        /// first one is listed.
        /// </summary>
        private void FillServers()
        {
            SortedDictionary<string, Guid> servers = new SortedDictionary<string, Guid>();
            SPServerCollection scoll = SPWebService.ContentService.Farm.Servers;
           
            foreach (SPServer elem in scoll)
            {

                try
                {
                    if (elem.Role != SPServerRole.Invalid)
                        servers.Add(elem.DisplayName, elem.Id);
                }
                catch
                {
                }
            }

            // Binding a dictionary through BindingSource makes each item a KeyValuePair<string,
            // Guid>, which btnEnable_Click casts back from SelectedItem; Key is shown and Value is
            // the server Id.
            cbServer.DataSource = new BindingSource(servers, null);
            cbServer.DisplayMember = "Key";
            cbServer.ValueMember = "Value";

            if (servers.Count > 0)
                cbServer.SelectedIndex = 0;

            // With zero or one server there is nothing to choose, so the box stays disabled; a
            // single server is still preselected at index 0.
            if (servers.Count <= 1)
                cbServer.Enabled = false;
            else
                cbServer.Enabled = true;
        }

        /// <summary>
        /// Enables the features panel but resets both action buttons, since no real site collection
        /// is chosen until the user picks one.
        /// </summary>
        private void FillSiteCollections()
        {
            lblWait.Visible = true;
            panelFeatures.Enabled = true;
            btnAdd.Enabled = false;
            btnRemove.Enabled = false;
            Application.DoEvents();
            SortedDictionary<string, Guid> siteCollections = new SortedDictionary<string, Guid>();
			// Guid.Empty marks the placeholder entry; the selection handler and both action
			// handlers return early on it.
			siteCollections.Add("<Select Site Collection>", Guid.Empty);
            SPWebApplication wa = SPWebService.ContentService.WebApplications[cbApplications.SelectedItem.ToString()];
            foreach (SPSite elem in wa.Sites)
            {
                // Each SPSite handed out by wa.Sites is disposed after its URL and ID are copied,
                // as only those values are kept.
                using (elem)
                {
                    try
                    {
						siteCollections.Add(elem.Url, elem.ID);                    
                    }
                    catch
                    {
                    }
                
                }
            }

            cbSiteCollections.DataSource = new BindingSource(siteCollections, null);
            cbSiteCollections.DisplayMember = "Key";
            cbSiteCollections.ValueMember = "Value";
			cbSiteCollections.SelectedIndex = 0;
            lblWait.Visible = false;
        }

        /// <summary>
        /// Linear scan over every feature definition in the farm; the add, remove and disable
        /// handlers call it again each time rather than reusing the fields.
        /// </summary>
        private Guid GetFeatureID(string featureName)
        {
            foreach (SPFeatureDefinition fd in SPFarm.Local.FeatureDefinitions)
            {
                if (fd.DisplayName.Contains(featureName))
                {
                    return fd.Id;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// True only when both features are active on the site; a site with just one of them counts
        /// as inactive, so Activate is offered and btnAdd_Click adds only the missing one. Any
        /// exception also yields false.
        /// </summary>
        private bool IsFeatureActive(SPSite site)
        {

            try
            {
                return (site.Features[libraryFeatureId] != null && site.Features[menuFeatureId] != null);
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Both buttons are cleared first so that the null, placeholder and early-return paths
        /// never leave an action enabled from the previous selection.
        /// </summary>
        private void cbSiteCollections_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnAdd.Enabled = false;
            btnRemove.Enabled = false;
			if (cbSiteCollections.SelectedItem == null) return;
			
            // The cast holds because FillSiteCollections binds KeyValuePair items through a
            // BindingSource.
            KeyValuePair<string, Guid> siteCollection = (KeyValuePair<string, Guid>)cbSiteCollections.SelectedItem;
			 
            Guid siteID = siteCollection.Value;
			if (siteID == Guid.Empty) return;
			lblWait.Visible = true;
			Application.DoEvents();
            // A fresh SPSite is opened by ID for this check and disposed by the using block.
            SPSite site = new SPSite(siteID);
            using (site)
            {
                
                if (IsFeatureActive(site))
                {
                    btnAdd.Enabled = false;
                    btnRemove.Enabled = true;
                }
                else
                {                    
                    btnAdd.Enabled = true;
                    btnRemove.Enabled = false;
                }
            }
			lblWait.Visible = false;
        }

        /// <summary>
        /// True on the first job whose name equals globfunc.OCRJobName exactly; false when the
        /// application has none.
        /// </summary>
        private bool JobExists(SPWebApplication wa)
        {
            foreach (SPJobDefinition job in wa.JobDefinitions)
            {
                if (job.Name == globfunc.OCRJobName)
                {
                    return true;                    
                }
            }

            return false;

        }
        
        /// <summary>
        /// Each feature is added only when not yet active at site scope, so a site with one of the
        /// two ends up with both.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
			if (cbSiteCollections.SelectedItem == null) return;
			
            KeyValuePair<string, Guid> siteCollection = (KeyValuePair<string, Guid>)cbSiteCollections.SelectedItem;
            Guid siteID = siteCollection.Value;
			if (siteID == Guid.Empty) return;
			lblWait.Visible = true;
			Application.DoEvents();
            SPSite site = new SPSite(siteID);
            Guid libraryId;            
            using (site)
            {
                // IDs are looked up again here rather than read from the fields set at startup.
                libraryId = GetFeatureID("GarraLixLibrary");
                if (site.Features[libraryId] == null)
                    site.Features.Add(libraryId);
                Guid menuId = GetFeatureID("GarraLixMenu");
                if (site.Features[menuId] == null)
                    site.Features.Add(menuId);                
            }

            btnRemove.Enabled = true;
            btnAdd.Enabled = false;
			lblWait.Visible = false;
            MessageBox.Show("Operation completed successfully", "Converter Configurator", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Mirror of btnAdd_Click: each feature is removed only if currently active, so a site with
        /// just one of them ends with none.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
			if (cbSiteCollections.SelectedItem == null) return;
			
            KeyValuePair<string, Guid> siteCollection = (KeyValuePair<string, Guid>)cbSiteCollections.SelectedItem;
            Guid siteID = siteCollection.Value;
			if (siteID == Guid.Empty) return;
			lblWait.Visible = true;
			Application.DoEvents();
            SPSite site = new SPSite(siteID);
            Guid libraryId;            
            using (site)
            {
                libraryId = GetFeatureID("GarraLixLibrary");
                if (site.Features[libraryId] != null)
                    site.Features.Remove(libraryId);
                Guid menuId = GetFeatureID("GarraLixMenu");
                if (site.Features[menuId] != null)
                    site.Features.Remove(menuId);                
            }

            btnRemove.Enabled = false;
            btnAdd.Enabled = true;
			lblWait.Visible = false;
            MessageBox.Show("Operation completed successfully", "Converter Configurator", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Creates the job only when absent, bound to the selected web application and the server
        /// chosen in cbServer, then fills and enables the site collection panel.
        /// </summary>
        private void btnEnable_Click(object sender, EventArgs e)
        {
            if (cbServer.Items.Count == 0) return;
            // The bound item is a KeyValuePair from FillServers; its Value is the server Id used
            // below to index Farm.Servers.
            KeyValuePair<string, Guid> server = (KeyValuePair<string, Guid>)cbServer.SelectedItem;
            lblWait.Visible = true;
			Application.DoEvents();
            SPWebApplication wa = SPWebService.ContentService.WebApplications[cbApplications.SelectedItem.ToString()];
            
            if (!JobExists(wa))
            {
                SPServer srv = SPWebService.ContentService.Farm.Servers[server.Value];
                wsOCRTimerJob ocrJob = new wsOCRTimerJob(globfunc.OCRJobName, wa, srv);
                // A minute schedule with Interval 5 runs the job every 5 minutes, letting the
                // timer service start it at any second from 0 to 59 of the chosen minute.
                SPMinuteSchedule schedule = new SPMinuteSchedule();
                schedule.BeginSecond = 0;
                schedule.EndSecond = 59;
                schedule.Interval = 5;
                ocrJob.Schedule = schedule;
                // Update saves the job definition to the farm configuration; until then nothing is
                // registered.
                ocrJob.Update();
            }

            FillSiteCollections();
            MessageBox.Show("Operation completed successfully", "Converter Configurator", MessageBoxButtons.OK, MessageBoxIcon.Information);
            btnEnable.Enabled = false;
            btnDisable.Enabled = true;
        }

        /// <summary>
        /// Deletes the first job matching the name, then deactivates both features on every site
        /// collection in the application; per-site failures are swallowed so one site cannot stop
        /// the rest.
        /// </summary>
        private void btnDisable_Click(object sender, EventArgs e)
        {
            lblWait.Visible = true;
			Application.DoEvents();
            SPWebApplication wa = SPWebService.ContentService.WebApplications[cbApplications.SelectedItem.ToString()];
            foreach (SPJobDefinition job in wa.JobDefinitions)
            {
                if (job.Name == globfunc.OCRJobName)
                {
                    job.Delete();
                    break;
                }
            }
			
			Application.DoEvents();
			// These locals, not the fields, supply the IDs used in the loop below.
			Guid libraryFeatureId = GetFeatureID("GarraLixLibrary");
			Guid menuFeatureId = GetFeatureID("GarraLixMenu");
            
            foreach (SPSite site in wa.Sites)
            {
				Application.DoEvents();
                try
                {
                    if (site.Features[libraryFeatureId] != null)
                        site.Features.Remove(libraryFeatureId);
                    if (site.Features[menuFeatureId] != null)
                        site.Features.Remove(menuFeatureId);
                }
                catch
                {
                }
                // Each SPSite from wa.Sites is disposed once its features are handled.
                site.Dispose();
            }

            lblWait.Visible = false;
            btnEnable.Enabled = true;
            btnDisable.Enabled = false;
            panelFeatures.Enabled = false;
            MessageBox.Show("Operation completed successfully", "Converter Configurator", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Sums, over every active conversion job for the subscription, the items still in progress
        /// plus those not yet started; e.g. jobs with (1 in progress, 2 not started) and (0, 1)
        /// give 4. Zero means no queued work remains for this test.
        /// </summary>
        private int GetActiveWordConversionJobsCount(string wordAppName, Guid subscribtionID)
        {
            int ret = 0;
            ReadOnlyCollection<ConversionJobInfo> jobs = ConversionJobStatus.GetAllActiveJobs(wordAppName, subscribtionID);
            foreach (ConversionJobInfo job in jobs)
            {
                ConversionJobStatus status = new ConversionJobStatus(wordAppName, job.JobId, null);
                ret = ret + status.InProgress + status.NotStarted;
            }

            return ret;


        }

        /// <summary>
        /// After confirmation, finds the Word Automation service application, uploads test.docx to
        /// a document library in the first site collection's root web, queues a PDF conversion,
        /// triggers the service's timer jobs, polls for completion, looks for a .pdf item and
        /// finally deletes the library.
        /// </summary>
        private void btnWord_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("This operation may take up to 5 minutes. Do you want to continue?", "Converter Configurator", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) != DialogResult.OK)
                return;
            lblWait.Visible = true;			
            Application.DoEvents();
            if (cbApplications.SelectedItem == null)
            {
                MessageBox.Show("Please select Web Application for test", "Converter Configurator");
                return;
            }

            // This subscription ID tags the test's conversion job so
            // GetActiveWordConversionJobsCount polls only jobs submitted under it.
            Guid subscribtionID = new Guid("93ABD19F-CC1B-4124-8E9F-9EFE7EAA5C71");
            SPFarm farm = SPFarm.Local;
            string wordAppName = "";            
            WordService ws = null;
            try
            {
                // The first WordService found wins; if it has no applications, FirstOrDefault
                // gives null, sa.Name throws and the catch reports the service as missing.
                foreach (SPService svc in farm.Services)
                {
                    if (svc is WordService)
                    {
                        ws = (WordService)svc;
                        SPServiceApplication sa = ws.Applications.FirstOrDefault();
                        wordAppName = sa.Name;
                        break;
                    }
                }
            }
            catch (Exception e1)
            {
                lblWait.Visible = false;
                MessageBox.Show("Cannot find Word Automation Service", "Converter Configurator");
                return;
            }

            Application.DoEvents();

            // Still empty here means the loop found no WordService in the farm.
            if (wordAppName == "")
            {
                lblWait.Visible = false;
                MessageBox.Show("Cannot find Word Automation Service", "Converter Configurator");
                return;
            }

            Guid listGuid = Guid.Empty;
            Guid siteGUID = Guid.Empty;

            try
            {
                SPWebApplication wa = SPWebService.ContentService.WebApplications[cbApplications.SelectedItem.ToString()];
                // Uses the first site collection by index; an application with none throws into
                // the outer catch.
                SPSite site = wa.Sites[0];
                using (site)
                using (SPWeb web = site.RootWeb)
                {
                    siteGUID = site.ID;
                    web.AllowUnsafeUpdates = true;
                    SPList lst = null;
                    // An existing library of this name is reused; either way listGuid becomes set,
                    // and the finally block deletes that library.
                    lst = web.Lists.TryGetList("LorlevoConverterTest");
                    if (lst == null)
                    {
                        listGuid = web.Lists.Add("LorlevoConverterTest", "LorlevoConverterTest", SPListTemplateType.DocumentLibrary);
                        lst = web.Lists[listGuid];
                    }
                    else
                        listGuid = lst.ID;

					Application.DoEvents();

                    string source = Assembly.GetExecutingAssembly().Location;
                    // Builds the path of test.docx beside the running assembly, e.g.
                    // C:\Tools\ConverterConfigurator.exe gives C:\Tools\test.docx.
                    source = source.Substring(0, source.LastIndexOf(Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar + "test.docx";
                    if (!File.Exists(source))
                    {
                        lblWait.Visible = false;
                        MessageBox.Show("Test File  " + source + " not found!", "Converter Configurator");
                        return;
                    }

                    SPFolder folder = lst.RootFolder;
                    SPFile file;
                    using (FileStream fStream = new FileStream(source, FileMode.Open, FileAccess.Read))
                        file = folder.Files.Add("test.docx", fStream);

                    ConversionJob job = new ConversionJob(wordAppName);
                    // The conversion runs under the site's user token and writes its result as
                    // PDF.
                    job.UserToken = site.UserToken;
                    job.SubscriptionId = subscribtionID;
                    job.Settings.UpdateFields = true;
                    job.Settings.OutputFormat = SaveFormat.PDF;                    
                    // Source is the web URL plus the file URL relative to that web; the target
                    // puts test.pdf in the same library, whose URL segment is the name it was
                    // created with.
                    string from = web.Url + "/" + file.Url;
                    string to = web.Url + "/LorlevoConverterTest/test.pdf";
                    job.AddFile(from, to);
                    job.Start();

                }

				Application.DoEvents();
                if (ws != null)
                {
                    // RunNow asks each timer job of the Word service to run at once instead of
                    // waiting for its schedule; a failure on one job is ignored so the others
                    // still get triggered.
                    foreach (SPJobDefinition jd in ws.JobDefinitions)
                    {
                        try
                        {
                            jd.RunNow();
                        }
                        catch (Exception e1)
                        {
                        }
					}
                }

				Application.DoEvents();
                // Polls every 5 seconds for up to 3 minutes, about 36 checks; cnt keeps the last
                // count, so a nonzero value after the loop means the deadline passed with work
                // still queued.
                DateTime timeout = DateTime.Now.AddMinutes(3);
                int cnt = 0;
                while (DateTime.Now < timeout)
                {
                    cnt = GetActiveWordConversionJobsCount(wordAppName, subscribtionID);
                    if (cnt == 0) break;
					Application.DoEvents();
                    Thread.Sleep(5000);
                }

                if (cnt != 0)
                {
                    MessageBox.Show("Timeout error. Possible reason: Word Automation Services are not configured properly. Please configure Word Automation Services as shown in the Appendix A of the Document Preview User Guide and run this test again.", "Converter Configurator");
                }
                else
                {
                    // The test passes if any item in the library has a name containing ".pdf",
                    // compared in lower case.
                    bool isExist = false;
                    using (SPSite site2 = new SPSite(siteGUID))
                    using (SPWeb web = site2.RootWeb)
                    {
                        try
                        {
                            SPList lst = web.Lists[listGuid];
                            foreach (SPListItem item in lst.Items)
                            {
                                if (item.Name.ToLower().Contains(".pdf"))
                                {
                                    isExist = true;
                                    break;
                                }
                            }

                            if (isExist)
                            {
                                MessageBox.Show("Word Automation Services test completed successfully", "Converter Configurator");
                            }
                            else
                            {
                                MessageBox.Show("Word Automation Services test failed. Possible reason: Word Automation Services are not configured properly. Please configure Word Automation Services as shown in the SharePoint documentation and run this test again.", "Converter Configurator");
                            }
                        }
                        catch (Exception e2)
                        {
                            MessageBox.Show("Word Automation Services test failed. Original error: " + e2.Message, "Converter Configurator");
                        }
                    }

                }
            }
            catch (Exception e1)
            {
                MessageBox.Show("Can't create test data", "Converter Configurator");                
            }
            finally
            {
                // Runs on success and failure alike whenever listGuid was set, opening a new
                // SPSite because the earlier one has been disposed; cleanup errors are ignored.
                if (listGuid != Guid.Empty)
                {
                    using (SPSite site2 = new SPSite(siteGUID))
                    using (SPWeb web = site2.RootWeb)
                    {
                        try
                        {
                            SPList lst = web.Lists[listGuid];
                            lst.Delete();
                        }
                        catch
                        {
                        }

                    }

                }
            }
            // Clears the wait label after the success, timeout and failure paths that fall through
            // to here.
            lblWait.Visible = false;
        }

    }
}
