using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using TalvaVio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 011's feature, receivers and timer job as the SharePoint stand-in calls them: the feature is activated on
    /// the site collection, files are added to libraries, the stored timer job is run with RunNow.
    /// </summary>
    [Collection("SharePoint farm")]
    public class TalvaVioTests
    {
        readonly SharePointFarmFixture fx;
        public TalvaVioTests(SharePointFarmFixture fx) { this.fx = fx; }

        /// <summary>Activated afresh, so that the job is there whatever other tests did with the farm's jobs.</summary>
        internal static void ActivateLibraryFeature(SPSite site)
        {
            if (site.Features[SharePointFarmFixture.FeatureId("GarraLixLibrary")] != null) site.Features.Remove(SharePointFarmFixture.FeatureId("GarraLixLibrary"));
            site.Features.Add(SharePointFarmFixture.FeatureId("GarraLixLibrary"));
        }

        /// <summary>A library configured in "Lorlevo Converter Config" as ocrconfigcontrol and ucEditConfig write it.</summary>
        internal static SPList ConfiguredLibrary(SharePointFarmFixture fx, SPSite site, string suffix)
        {
            SPWeb web = site.RootWeb;
            SPList lib = fx.NewLibrary(web, "Scans");
            typeof(ocrconfigcontrol).GetMethod("CreateList", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new ocrconfigcontrol(), new object[] { site.ID, web.ID });
            AddConfigRow(web, lib, suffix);
            return lib;
        }

        /// <summary>The library's row in the web's "Lorlevo Converter Config", as ucEditConfig writes it.</summary>
        internal static SPListItem AddConfigRow(SPWeb web, SPList lib, string suffix)
        {
            SPList config = web.Lists.TryGetList(converterdefs.SYS_LIST_NAME);
            SPListItem item = config.Items.Add();
            item[config.Fields.GetFieldByInternalName("Title").Id] = lib.ID.ToString();
            item["Language"] = "English";
            item["Language1"] = "English";
            item["Overwrite"] = "FALSE";
            item["Suffix"] = suffix;
            item.Update();
            return item;
        }

        // Deactivating the feature on a site collection leaves the job; uninstalling it from the farm removes it.
        [Fact]
        public void ActivatingTheFeatureInstallsTheTimerJobOnceAndUninstallingRemovesIt()
        {
            SPSite site = fx.Site();
            Guid feature = SharePointFarmFixture.FeatureId("GarraLixLibrary");
            SPFarm.Local.FeatureDefinitions.Remove(feature);
            Assert.Empty(fx.OcrJobs());
            fx.DeployFeatures(fx.Farm);

            site.Features.Add(feature);
            var spooler = fx.Spooler();
            Assert.True(spooler.InstallJob(site.WebApplication.Id));
            spooler.Close();
            SPJobDefinition job = Assert.Single(fx.OcrJobs());
            Assert.IsType<wsOCRTimerJob>(job);
            Assert.Equal(5, job.Schedule.Interval);

            site.Features.Remove(feature);
            Assert.Single(fx.OcrJobs());
            SPFarm.Local.FeatureDefinitions.Remove(feature);
            Assert.Empty(fx.OcrJobs());
            Assert.DoesNotContain(SPFarm.Local.FeatureDefinitions, d => d.Id == feature);
            fx.DeployFeatures(fx.Farm);
        }

        [Fact]
        public void SupportedFilesOfConfiguredLibrariesAreQueued()
        {
            SPSite site = fx.Site();
            ActivateLibraryFeature(site);
            SPList lib = ConfiguredLibrary(fx, site, "_ocr");
            SPList other = fx.NewLibrary(site.RootWeb, "Plain");

            foreach (string name in new[] { "scan.png", "scan.pdf", "notes.txt" }) SharePointFarmFixture.AddFile(lib, name, new byte[] { 1 });
            SharePointFarmFixture.AddFile(other, "photo.png", new byte[] { 1 });

            Assert.Equal(new[] { "/" + lib.Title + "/scan.pdf", "/" + lib.Title + "/scan.png" }, fx.Queued(lib).Select(i => (string)i["ItemURL"]).OrderBy(u => u));
            Assert.Empty(fx.Queued(other));
        }

        // A library queued whole (convertlib): the timer job queues its files, passing over one without an extension.
        [Fact]
        public void QueuedLibraryIsExpandedIntoItsFiles()
        {
            SPSite site = fx.Site();
            ActivateLibraryFeature(site);
            SPList lib = fx.NewLibrary(site.RootWeb, "Whole");
            SharePointFarmFixture.AddFile(lib, "readme", new byte[] { 1 });
            SharePointFarmFixture.AddFile(lib, "scan.png", new byte[] { 1 });
            new globfunc().AddItemToQueue("LIST", site.ID, site.RootWeb.ID, lib.ID, true);

            Assert.Single(fx.OcrJobs()).RunNow();

            Assert.Equal(new[] { "/" + lib.Title + "/scan.png" }, fx.Queued(lib).Select(i => (string)i["ItemURL"]));
        }

        [Fact]
        public void WordDocumentsBecomePdfThroughWordAutomation()
        {
            SPSite site = fx.Site();
            ActivateLibraryFeature(site);
            SPList lib = ConfiguredLibrary(fx, site, "_ocr");

            string dir = Pages.TempDir();
            File.WriteAllText(Path.Combine(dir, "report.txt"), "Quarterly report");
            Pages.Run("soffice", "-env:UserInstallation=" + new Uri(Path.Combine(dir, "profile")).AbsoluteUri + " --headless --convert-to docx --outdir \"" + dir + "\" \"" + Path.Combine(dir, "report.txt") + "\"");
            SharePointFarmFixture.AddFile(lib, "report.docx", File.ReadAllBytes(Path.Combine(dir, "report.docx")));
            Assert.Equal("/" + lib.Title + "/report.docx", Assert.Single(fx.Queued(lib))["ItemURL"]);

            Assert.Single(fx.OcrJobs()).RunNow();

            Assert.Contains("QUARTERLY REPORT", Pages.PdfText(Pages.Local((SPFile)site.RootWeb.GetFileOrFolderObject("/" + lib.Title + "/report_ocr.pdf"))));
            Assert.DoesNotContain(fx.Queued(lib), i => (string)i["ItemURL"] == "/" + lib.Title + "/report.docx");
            Directory.Delete(dir, true);
        }
    }

    /// <summary>The timer job with the converters running: BelneLio and TellaTra as the README starts them.</summary>
    [Collection("SharePoint farm")]
    public class TalvaVioTimerJobTests : IClassFixture<TellaTraFixture>
    {
        readonly SharePointFarmFixture fx;
        public TalvaVioTimerJobTests(SharePointFarmFixture fx, TellaTraFixture services) { this.fx = fx; }

        [Fact]
        public void TimerJobSendsQueuedItemsToConversionAndUploadsTheirPdfs()
        {
            SPSite site = fx.Site();
            TalvaVioTests.ActivateLibraryFeature(site);
            SPList lib = TalvaVioTests.ConfiguredLibrary(fx, site, "_ocr");
            lib.ForceCheckout = true;
            lib.Update();
            string dir = Pages.TempDir();
            SharePointFarmFixture.AddImage(lib, "invoice.png", "TIMER JOB INVOICE");
            SharePointFarmFixture.AddFile(lib, "report.pdf", File.ReadAllBytes(Pages.ImagePdf(dir, "report.pdf", "TIMER JOB REPORT")));
            SPJobDefinition job = Assert.Single(fx.OcrJobs());
            SPListItem queuedEarlier = fx.Queued(lib).First();
            queuedEarlier["Created"] = DateTime.Now.AddHours(-3);
            queuedEarlier.Update();

            // The first run hands both items to TellaTra and marks them as sent, once each (also the one queued hours ago).
            job.RunNow();
            Assert.All(fx.Queued(lib), i => Assert.NotNull(i["ItemGUID"]));
            Assert.All(fx.Queued(lib), i => Assert.Equal("1", i["Attempts"]));

            DateTime until = DateTime.Now.AddMinutes(4);
            while (fx.Queued(lib).Count > 0 && DateTime.Now < until)
            {
                System.Threading.Thread.Sleep(3000);
                job.RunNow();
            }
            Assert.Empty(fx.Queued(lib));
            foreach (string name in new[] { "invoice", "report" })
                Assert.Contains("TIMER JOB " + name.ToUpper(), Pages.PdfText(Pages.Local((SPFile)site.RootWeb.GetFileOrFolderObject("/" + lib.Title + "/" + name + "_ocr.pdf"))));
            // The library forces checkout: the sources are checked in again beside their PDFs.
            foreach (string name in new[] { "invoice.png", "report.pdf" })
                Assert.Equal(SPFile.SPCheckOutType.None, ((SPFile)site.RootWeb.GetFileOrFolderObject("/" + lib.Title + "/" + name)).CheckOutType);
            Directory.Delete(dir, true);
        }
    }
}
