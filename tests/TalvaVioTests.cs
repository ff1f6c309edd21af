using System;
using System.Collections.Generic;
using System.Diagnostics;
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

        List<SPJobDefinition> OcrJobs()
        {
            return fx.WebApplication.JobDefinitions.Where(j => j.Name == globfunc.OCRJobName).ToList();
        }

        void ActivateLibraryFeature(SPSite site)
        {
            if (site.Features[FeatureId("GarraLixLibrary")] == null) site.Features.Add(FeatureId("GarraLixLibrary"));
        }

        /// <summary>A library configured in "Lorlevo Converter Config" as ocrconfigcontrol and ucEditConfig write it.</summary>
        SPList ConfiguredLibrary(SPSite site, string suffix)
        {
            SPWeb web = site.RootWeb;
            SPList lib = fx.NewLibrary(web, "Scans");
            typeof(ocrconfigcontrol).GetMethod("CreateList", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new ocrconfigcontrol(), new object[] { site.ID, web.ID });
            SPList config = web.Lists.TryGetList(converterdefs.SYS_LIST_NAME);
            SPListItem item = config.Items.Add();
            item[config.Fields.GetFieldByInternalName("Title").Id] = lib.ID.ToString();
            item["Language"] = "English";
            item["Language1"] = "English";
            item["Overwrite"] = "FALSE";
            item["Suffix"] = suffix;
            item.Update();
            return lib;
        }

        static List<string> Queued(SPWeb web, SPList lib)
        {
            return globfunc.GetJobList(web).Items.Cast<SPListItem>().Where(i => i["ListID"] as string == lib.ID.ToString())
                .Select(i => (string)i["ItemURL"]).OrderBy(u => u).ToList();
        }

        [Fact]
        public void ActivatingTheFeatureInstallsTheTimerJobOnce()
        {
            SPSite site = fx.Site();
            if (site.Features[FeatureId("GarraLixLibrary")] != null) site.Features.Remove(FeatureId("GarraLixLibrary"));
            Assert.Empty(OcrJobs());

            site.Features.Add(FeatureId("GarraLixLibrary"));
            var spooler = fx.Spooler();
            Assert.True(spooler.InstallJob(site.WebApplication.Id));
            spooler.Close();
            SPJobDefinition job = Assert.Single(OcrJobs());
            Assert.IsType<wsOCRTimerJob>(job);
            Assert.Equal(5, job.Schedule.Interval);

            site.Features.Remove(FeatureId("GarraLixLibrary"));
            Assert.Empty(OcrJobs());
        }

        [Fact]
        public void SupportedFilesOfConfiguredLibrariesAreQueued()
        {
            SPSite site = fx.Site();
            ActivateLibraryFeature(site);
            SPList lib = ConfiguredLibrary(site, "_ocr");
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
            SPList lib = ConfiguredLibrary(site, "_ocr");

            string dir = Path.Combine(Path.GetTempPath(), "docx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "report.txt"), "Quarterly report");
            using (Process p = Process.Start(new ProcessStartInfo("soffice", "-env:UserInstallation=" + new Uri(Path.Combine(dir, "profile")).AbsoluteUri +
                " --headless --convert-to docx --outdir \"" + dir + "\" \"" + Path.Combine(dir, "report.txt") + "\"") { UseShellExecute = false }))
                p.WaitForExit();
            SharePointFarmFixture.AddFile(lib, "report.docx", File.ReadAllBytes(Path.Combine(dir, "report.docx")));
            Directory.Delete(dir, true);
            Assert.Equal(new[] { "/" + lib.Title + "/report.docx" }, Queued(site.RootWeb, lib));

            Assert.Single(OcrJobs()).RunNow();

            SPFile pdf = (SPFile)site.RootWeb.GetFileOrFolderObject("/" + lib.Title + "/report_ocr.pdf");
            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(pdf.OpenBinary(SPOpenBinaryOptions.None), 0, 4));
            Assert.DoesNotContain("/" + lib.Title + "/report.docx", Queued(site.RootWeb, lib));
        }
    }
}
