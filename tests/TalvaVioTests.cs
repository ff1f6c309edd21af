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

        static Guid FeatureId(string name)
        {
            return SPFarm.Local.FeatureDefinitions.First(d => d.DisplayName == name).Id;
        }

        internal static List<SPJobDefinition> OcrJobs(SharePointFarmFixture fx)
        {
            return fx.WebApplication.JobDefinitions.Where(j => j.Name == globfunc.OCRJobName).ToList();
        }

        /// <summary>Activated afresh, so that the job is there whatever other tests did with the farm's jobs.</summary>
        internal static void ActivateLibraryFeature(SPSite site)
        {
            if (site.Features[FeatureId("GarraLixLibrary")] != null) site.Features.Remove(FeatureId("GarraLixLibrary"));
            site.Features.Add(FeatureId("GarraLixLibrary"));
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

        internal static List<string> Queued(SPWeb web, SPList lib)
        {
            return globfunc.GetJobList(web).Items.Cast<SPListItem>().Where(i => i["ListID"] as string == lib.ID.ToString())
                .Select(i => (string)i["ItemURL"]).OrderBy(u => u).ToList();
        }

        [Fact]
        public void ActivatingTheFeatureInstallsTheTimerJobOnce()
        {
            SPSite site = fx.Site();
            if (site.Features[FeatureId("GarraLixLibrary")] != null) site.Features.Remove(FeatureId("GarraLixLibrary"));
            Assert.Empty(OcrJobs(fx));

            site.Features.Add(FeatureId("GarraLixLibrary"));
            var spooler = fx.Spooler();
            Assert.True(spooler.InstallJob(site.WebApplication.Id));
            spooler.Close();
            SPJobDefinition job = Assert.Single(OcrJobs(fx));
            Assert.IsType<wsOCRTimerJob>(job);
            Assert.Equal(5, job.Schedule.Interval);

            site.Features.Remove(FeatureId("GarraLixLibrary"));
            Assert.Empty(OcrJobs(fx));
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

            Assert.Equal(new[] { "/" + lib.Title + "/scan.pdf", "/" + lib.Title + "/scan.png" }, Queued(site.RootWeb, lib));
            Assert.Empty(Queued(site.RootWeb, other));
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
            Assert.Equal(new[] { "/" + lib.Title + "/report.docx" }, Queued(site.RootWeb, lib));

            Assert.Single(OcrJobs(fx)).RunNow();

            string pdf = Path.Combine(dir, "report_ocr.pdf");
            File.WriteAllBytes(pdf, ((SPFile)site.RootWeb.GetFileOrFolderObject("/" + lib.Title + "/report_ocr.pdf")).OpenBinary(SPOpenBinaryOptions.None));
            Assert.Contains("QUARTERLY REPORT", Pages.PdfText(pdf));
            Assert.DoesNotContain("/" + lib.Title + "/report.docx", Queued(site.RootWeb, lib));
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
            string dir = Pages.TempDir();
            SharePointFarmFixture.AddFile(lib, "invoice.png", File.ReadAllBytes(Pages.Save(dir, "invoice.png", "TIMER JOB INVOICE")));
            SharePointFarmFixture.AddFile(lib, "report.pdf", File.ReadAllBytes(Pages.ImagePdf(dir, "report.pdf", "TIMER JOB REPORT")));
            SPJobDefinition job = Assert.Single(TalvaVioTests.OcrJobs(fx));

            // The first run hands both items to TellaTra and marks them as sent.
            job.RunNow();
            SPList queue = globfunc.GetJobList(site.RootWeb);
            Assert.All(queue.Items.Cast<SPListItem>().Where(i => i["ListID"] as string == lib.ID.ToString()), i => Assert.NotNull(i["ItemGUID"]));

            DateTime until = DateTime.Now.AddMinutes(4);
            while (TalvaVioTests.Queued(site.RootWeb, lib).Count > 0 && DateTime.Now < until)
            {
                System.Threading.Thread.Sleep(3000);
                job.RunNow();
            }
            Assert.Empty(TalvaVioTests.Queued(site.RootWeb, lib));
            foreach (string name in new[] { "invoice", "report" })
            {
                string pdf = Path.Combine(dir, name + "_ocr.pdf");
                File.WriteAllBytes(pdf, ((SPFile)site.RootWeb.GetFileOrFolderObject("/" + lib.Title + "/" + name + "_ocr.pdf")).OpenBinary(SPOpenBinaryOptions.None));
                Assert.Contains("TIMER JOB " + name.ToUpper(), Pages.PdfText(pdf));
            }
            Directory.Delete(dir, true);
        }
    }
}
