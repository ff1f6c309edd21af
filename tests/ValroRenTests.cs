using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using TalvaVio.wsSharePointSpooler;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A SharePoint stand-in farm of its own ($LORLEVO_SP_FARM) with 011's solution deployed as the README says
    /// (feature folders and TalvaVio.dll), and 001_ValroRen started from its build folder under mono-service.
    /// </summary>
    public class SharePointFarmFixture : IDisposable
    {
        /// <summary>
        /// The endpoint ValroRen's spooler listens on; Spooler() builds its clients for this
        /// address.
        /// </summary>
        public const string SpoolerAddress = "http://localhost:9803/WcfSPSSpooler/SPSSpooler/";
        public readonly string Farm = Path.Combine(Path.GetTempPath(), "farm-" + Guid.NewGuid().ToString("N"));
        public readonly string Root;
        readonly MonoService service;

        public SharePointFarmFixture()
        {
            // Four levels up from tests/bin/<config>/net48/ is the repository root, where the part
            // folders are found.
            Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
            Environment.SetEnvironmentVariable("LORLEVO_SP_FARM", Farm);
            DeployFeatures(Farm);
            Directory.CreateDirectory(Path.Combine(Farm, "bin"));
            // Copied into the farm's bin beside the deployed features.
            File.Copy(Path.Combine(MonoService.PartOutput("011_TalvaVio"), "TalvaVio.dll"), Path.Combine(Farm, "bin", "TalvaVio.dll"));

            service = new MonoService("001_ValroRen", "ValroRen.exe");
            // Retried every half second for up to 30 s (60 tries), or until the service exits. A
            // failed channel is aborted, since a faulted WCF client cannot be closed, and the
            // rethrow makes the wait go on trying.
            service.WaitUntilAnswering(() =>
            {
                SPSSpoolerClient client = Spooler();
                try { client.UninstallJob(Guid.Empty); client.Close(); }
                catch { client.Abort(); throw; }
            }, 30);
        }

        /// <summary>011's feature folders copied into a farm's FEATURES, as the README deploys them.</summary>
        public void DeployFeatures(string farm)
        {
            string features = Path.Combine(Root, "011_TalvaVio", "FEATURES");
            foreach (string f in Directory.GetFiles(features, "*", SearchOption.AllDirectories))
            {
                // The path relative to FEATURES; the +1 drops the separator, so
                // …/FEATURES/GarraLixLibrary/feature.xml becomes GarraLixLibrary/feature.xml.
                string to = Path.Combine(farm, "FEATURES", f.Substring(features.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                // Overwrites, so deploying again onto a farm that has the features works.
                File.Copy(f, to, true);
            }
        }

        public static Guid FeatureId(string name)
        {
            // Found by display name; First throws when the feature is not deployed in this farm.
            return SPFarm.Local.FeatureDefinitions.First(d => d.DisplayName == name).Id;
        }

        public List<SPJobDefinition> OcrJobs()
        {
            return WebApplication.JobDefinitions.Where(j => j.Name == TalvaVio.globfunc.OCRJobName).ToList();
        }

        /// <summary>The items of the root web's "Lorlevo OCR Queue" that belong to this library.</summary>
        public List<SPListItem> Queued(SPList lib)
        {
            // ListID holds the library's id as a string; "as string" turns any other value into
            // null, so such rows never match.
            return TalvaVio.globfunc.GetJobList(Site().RootWeb).Items.Cast<SPListItem>().Where(i => i["ListID"] as string == lib.ID.ToString()).ToList();
        }

        public List<SPListItem> MergeRows()
        {
            SPList list = Site().RootWeb.Lists.TryGetList("Lorlevo OCR Merge");
            // An empty list while no merge list has been created.
            return list == null ? new List<SPListItem>() : list.Items.Cast<SPListItem>().ToList();
        }

        public static SPFile AddImage(SPList lib, string name, string text)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The bitmap is disposed once it has been written, before the bytes are taken from
                // the stream.
                using (var bmp = Pages.Draw(text)) bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return AddFile(lib, name, ms.ToArray());
            }
        }

        public SPSSpoolerClient Spooler()
        {
            // No security, matching the service's plain HTTP endpoint, and no size cap, so large
            // replies are not rejected.
            return new SPSSpoolerClient(new WSHttpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue }, new EndpointAddress(SpoolerAddress));
        }

        public SPWebApplication WebApplication { get { return SPWebService.ContentService.WebApplications.First(); } }

        public SPSite Site() { return WebApplication.Sites[0]; }

        /// <summary>A new document library on the root web, so that each test sees only its own files.</summary>
        public SPList NewLibrary(SPWeb web, string prefix)
        {
            // Lists.Add returns the new list's id; an 8-hex-digit suffix keeps the libraries of
            // different tests apart.
            return web.Lists[web.Lists.Add(prefix + Guid.NewGuid().ToString("N").Substring(0, 8), "", SPListTemplateType.DocumentLibrary)];
        }

        public static SPFile AddFile(SPList list, string name, byte[] content)
        {
            using (MemoryStream ms = new MemoryStream(content)) return list.RootFolder.Files.Add(name, ms);
        }

        public void Dispose()
        {
            // The service is stopped before its farm folder is removed; a failed delete is
            // ignored.
            service.Dispose();
            try { Directory.Delete(Farm, true); }
            catch { }
        }
    }

    /// <summary>Every test that opens the stand-in farm: one farm, one ValroRen, one test at a time.</summary>
    [CollectionDefinition("SharePoint farm")]
    public class SharePointFarmCollection : ICollectionFixture<SharePointFarmFixture> { }

    /// <summary>
    /// Being in this collection means these tests never run in parallel with the other farm tests
    /// and share one ValroRen.
    /// </summary>
    [Collection("SharePoint farm")]
    public class ValroRenTests
    {
        readonly SharePointFarmFixture fx;
        public ValroRenTests(SharePointFarmFixture fx) { this.fx = fx; }

        // 004 and the converters hand finished files to SharePoint through UploadFile.
        [Fact]
        public void UploadFilePutsTheFileIntoTheLibrary()
        {
            SPSite site = fx.Site();
            SPWeb web = site.RootWeb;
            SPList lib = fx.NewLibrary(web, "Upload");
            // The caller's token, which UploadFile takes with every call.
            byte[] token = site.UserToken.BinaryToken;
            SPSSpoolerClient spooler = fx.Spooler();

            // The spoolers leave their files in 004's Temporary folder, ValroRen's UploadFolder.
            string upload = Path.Combine(MonoService.PartOutput("004_LanreNex"), "Temporary");
            // The folder may not exist yet in a fresh build output.
            Directory.CreateDirectory(upload);
            string path = Path.Combine(upload, Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllText(path, "%PDF-1.4 report");
            // No source item and no folder: the file lands at the library root under the name
            // given.
            Assert.Equal("OK", spooler.UploadFile(path, "report.pdf", site.ID, web.ID, lib.ID, Guid.Empty, false, null, token));
            Assert.Equal("%PDF-1.4 report", System.Text.Encoding.ASCII.GetString(((SPFile)web.GetFileOrFolderObject(lib.RootFolder.ServerRelativeUrl + "/report.pdf")).OpenBinary(SPOpenBinaryOptions.None)));
            // Once the upload succeeds, ValroRen removes the spooler's file from the upload
            // folder.
            Assert.False(File.Exists(path));

            // The converted file replaces its source item.
            SPFile source = SharePointFarmFixture.AddFile(lib, "scan.tif", new byte[] { 1, 2, 3 });
            path = Path.Combine(upload, Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllText(path, "%PDF-1.4 scan");
            // With replace set, the source's UniqueId and its folder, the PDF takes the place of
            // scan.tif.
            Assert.Equal("OK", spooler.UploadFile(path, "scan.pdf", site.ID, web.ID, lib.ID, source.UniqueId, true, lib.RootFolder.ServerRelativeUrl, token));
            Assert.Equal(new[] { "report.pdf", "scan.pdf" }, lib.Items.Cast<SPListItem>().Select(i => i.Name).OrderBy(n => n).ToArray());

            string missing = Path.Combine(upload, Guid.NewGuid().ToString("N") + ".pdf");
            // A missing file comes back as an error text that names the path, not as a fault.
            Assert.Equal("File not found: " + missing, spooler.UploadFile(missing, "missing.pdf", site.ID, web.ID, lib.ID, Guid.Empty, false, null, token));

            // A file outside that folder is neither read into the library nor deleted.
            string outside = Path.GetTempFileName();
            Assert.Equal("File not in the upload folder: " + outside, spooler.UploadFile(outside, "outside.pdf", site.ID, web.ID, lib.ID, Guid.Empty, false, null, token));
            Assert.True(File.Exists(outside));
            File.Delete(outside);
            spooler.Close();
        }
    }
}
