/*
 * Integration tests that start the spooler executable as a service, talk to it over a WCF channel,
 * and check the documents it writes back into SharePoint libraries made for each test. The class
 * fixture is built once per test class: it launches the process, builds one ChannelFactory and
 * blocks until a status query answers, so tests can open fresh channels through Spooler(). Each
 * test seeds a library, queues work with AddControlledItem or AddMergeFolder, then polls until the
 * request completes before checking files, authors, check-out state or merge rows. Each test
 * instance gets its own temp folder, deleted on disposal.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Microsoft.SharePoint;
using TellaTra;
using Xunit;

namespace Tests
{
    /// <summary>
    /// BelneLio (with its PDF renderer) and 009_TellaTra started from its build folder under mono-service, as
    /// the README does, on the collection's stand-in farm.
    /// </summary>
    public class TellaTraFixture : IDisposable
    {
        /// <summary>
        /// Every channel uses this endpoint. It has to match where the service listens, or the
        /// startup wait in the constructor never gets an answer.
        /// </summary>
        public const string Address = "http://localhost:9806/TellaTra/wcfSPOCR/";
        public readonly BelneLioService BelneLio = new BelneLioService();
        readonly MonoService service;
        readonly ChannelFactory<IwcfSPOCR> factory;

        public TellaTraFixture()
        {
            service = new MonoService("009_TellaTra", "TellaTra.exe");
            // Security is off and the receive limit is raised to int.MaxValue, so large replies
            // are not rejected by the binding.
            factory = new ChannelFactory<IwcfSPOCR>(new WSHttpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue }, new EndpointAddress(Address));
            // The lambda asks for the status of the request ID "start". What the answer says is
            // not examined here. The call only shows that the service is listening before any test
            // runs.
            service.WaitUntilAnswering(() => Spooler().ControlledItemReady("start"), 30);
        }

        public IwcfSPOCR Spooler()
        {
            // Each call yields a new channel proxy from the shared factory, so tests open channels
            // freely instead of holding one.
            return factory.CreateChannel();
        }

        public void Dispose()
        {
            // The service process is disposed before the factory is aborted. Abort drops open
            // channels without a closing exchange with a service that may already be gone.
            service.Dispose();
            factory.Abort();
            BelneLio.Dispose();
        }
    }

    [Collection("SharePoint farm")]
    public class TellaTraTests : IClassFixture<TellaTraFixture>, IDisposable
    {
        readonly SharePointFarmFixture farm;
        readonly TellaTraFixture fx;
        readonly string dir = Pages.TempDir();

        public TellaTraTests(SharePointFarmFixture farm, TellaTraFixture fx) { this.farm = farm; this.fx = fx; }

        /// <summary>
        /// Cleanup errors are swallowed, so a locked or already-deleted folder cannot fail a test
        /// that otherwise passed.
        /// </summary>
        public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

        static void WaitFor(Func<bool> done)
        {
            // Polls once a second for up to four minutes and returns silently on timeout. Callers
            // must assert on the state themselves, as each test does after waiting.
            DateTime until = DateTime.Now.AddMinutes(4);
            while (!done() && DateTime.Now < until) Thread.Sleep(1000);
        }

        ConvertStatus WaitReady(string requestID)
        {
            ConvertStatus status = null;
            // The assignment inside the lambda keeps the last status fetched, so on timeout the
            // caller still gets an incomplete status to assert on. Each poll opens a new channel.
            WaitFor(() => (status = fx.Spooler().ControlledItemReady(requestID)).Completed);
            return status;
        }

        [Fact]
        public void ControlledItemsBecomeSearchablePdfsInTheirLibrary()
        {
            SPSite site = farm.Site();
            SPList lib = farm.NewLibrary(site.RootWeb, "Controlled");
            // A serialized user token is passed so the converted file's Author can be compared
            // with it below. The checkout test passes null instead.
            byte[] user = new SPUserToken(System.Text.Encoding.UTF8.GetBytes("LORLEVO\\tester")).BinaryToken;
            SPFile png = SharePointFarmFixture.AddImage(lib, "invoice.png", "CONTROLLED INVOICE SCAN");
            SPFile pdf = SharePointFarmFixture.AddFile(lib, "report.pdf", File.ReadAllBytes(Pages.ImagePdf(dir, "report.pdf", "FIRST REPORT PAGE", "SECOND REPORT PAGE")));
            IwcfSPOCR spooler = fx.Spooler();
            spooler.AddControlledItem(png.UniqueId.ToString(), site.ID, site.RootWeb.ID, png.ServerRelativeUrl, "English", "English", true, false, "invoice_ocr.pdf", user);
            // Only the second boolean differs from the call above. The assertions below show that
            // this source item is replaced and renamed, not copied.
            spooler.AddControlledItem(pdf.UniqueId.ToString(), site.ID, site.RootWeb.ID, pdf.ServerRelativeUrl, "English", "English", true, true, "report_ocr.pdf", user);

            ConvertStatus status = WaitReady(png.UniqueId.ToString());
            Assert.True(status.Completed && status.Status, status.ErrorMessage);
            status = WaitReady(pdf.UniqueId.ToString());
            Assert.True(status.Completed && status.Status, status.ErrorMessage);

            SPWeb web = site.RootWeb;
            string root = lib.RootFolder.ServerRelativeUrl + "/";
            SPFile converted = (SPFile)web.GetFileOrFolderObject(root + "invoice_ocr.pdf");
            Assert.Contains("CONTROLLED INVOICE", Pages.PdfText(Pages.Local(converted)));
            Assert.Equal("LORLEVO\\tester", converted.Item["Author"]);
            Assert.True(((SPFile)web.GetFileOrFolderObject(root + "invoice.png")).Exists);

            // With overwrite the source item itself holds the PDF, under the new name.
            SPFile replaced = (SPFile)web.GetFileOrFolderObject(root + "report_ocr.pdf");
            Assert.Equal(pdf.UniqueId, replaced.UniqueId);
            string text = Pages.Local(replaced);
            Assert.Equal(2, Pages.PdfPages(text));
            Assert.Contains("SECOND REPORT PAGE", Pages.PdfText(text));
            // Exactly three items remain: the image, the PDF added beside it, and the renamed
            // report, so the report was not duplicated.
            Assert.Equal(new[] { "invoice.png", "invoice_ocr.pdf", "report_ocr.pdf" }, lib.Items.Cast<SPListItem>().Select(i => i.Name).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void ControlledItemsInALibraryThatForcesCheckoutAreLeftCheckedIn()
        {
            SPSite site = farm.Site();
            SPList lib = farm.NewLibrary(site.RootWeb, "Checkout");
            // Forcing checkout leaves newly added files checked out. The test therefore shows that
            // the spooler checks both files back in.
            lib.ForceCheckout = true;
            lib.Update();
            SPFile png = SharePointFarmFixture.AddImage(lib, "receipt.png", "CHECKOUT RECEIPT SCAN");
            fx.Spooler().AddControlledItem(png.UniqueId.ToString(), site.ID, site.RootWeb.ID, png.ServerRelativeUrl, "English", "English", true, false, "receipt_ocr.pdf", null);

            ConvertStatus status = WaitReady(png.UniqueId.ToString());
            Assert.True(status.Completed && status.Status, status.ErrorMessage);
            // Neither the source nor the PDF added beside it stays checked out.
            string root = lib.RootFolder.ServerRelativeUrl + "/";
            Assert.Equal(SPFile.SPCheckOutType.None, ((SPFile)site.RootWeb.GetFileOrFolderObject(root + "receipt.png")).CheckOutType);
            Assert.Equal(SPFile.SPCheckOutType.None, ((SPFile)site.RootWeb.GetFileOrFolderObject(root + "receipt_ocr.pdf")).CheckOutType);
        }

        [Fact]
        public void ControlledItemReadyReportsUnknownAndFailedRequests()
        {
            IwcfSPOCR spooler = fx.Spooler();
            // A random ID that was never queued reports Completed but not successful, with the
            // fixed message NOTEXISTS.
            ConvertStatus status = spooler.ControlledItemReady(Guid.NewGuid().ToString());
            Assert.True(status.Completed);
            Assert.False(status.Status);
            Assert.Equal("NOTEXISTS", status.ErrorMessage);

            // A source missing from the library completes with an error, which is reported once.
            SPSite site = farm.Site();
            string requestID = Guid.NewGuid().ToString();
            spooler.AddControlledItem(requestID, site.ID, site.RootWeb.ID, "/Documents/missing.png", "English", "English", true, false, "missing.pdf", null);
            status = WaitReady(requestID);
            Assert.False(status.Status);
            Assert.EndsWith("Source file /Documents/missing.png not found", status.ErrorMessage);
            // A second query for the failed request gets the same answer as an ID that was never
            // queued.
            Assert.Equal("NOTEXISTS", spooler.ControlledItemReady(requestID).ErrorMessage);
        }

        [Fact]
        public void MergeRequestsBecomeOnePdfPerFolder()
        {
            SPSite site = farm.Site();
            SPList lib = farm.NewLibrary(site.RootWeb, "Scans");
            SharePointFarmFixture.AddImage(lib, "page1.png", "MERGED PAGE ONE");
            SharePointFarmFixture.AddImage(lib, "page2.png", "MERGED PAGE TWO");
            // A text file sits among the images. The merged result has three pages, so this file
            // is left out of the merge.
            SharePointFarmFixture.AddFile(lib, "notes.txt", new byte[] { 65, 66 });
            SharePointFarmFixture.AddImage(lib, "page3.png", "MERGED PAGE THREE");
            SPFolder folder = lib.RootFolder;
            IwcfSPOCR spooler = fx.Spooler();

            spooler.AddMergeFolder(site.ID, site.RootWeb.ID, folder.ServerRelativeUrl, "English", "English", true, false, false, "merged.pdf", null);
            // Looks up the merge-tracking row by folder ID. It is re-run on every poll because the
            // row appears and changes while the service works.
            Func<SPListItem> row = () => farm.MergeRows().FirstOrDefault(r => (string)r["FolderID"] == folder.UniqueId.ToString());
            WaitFor(() => row() != null);
            // Queuing only records the folder as Waiting. The merge runs after
            // ServeSiteMergeRequests is called for the site.
            Assert.Equal("Waiting", row()["Status"]);

            spooler.ServeSiteMergeRequests(site.ID.ToString());
            WaitFor(() => (string)row()["Status"] == "Completed");
            Assert.Equal("Completed", row()["Status"]);
            string merged = Pages.Local((SPFile)site.RootWeb.GetFileOrFolderObject(folder.ServerRelativeUrl + "/merged.pdf"));
            // Three pages, one for each image, with the last image's text present in the merged
            // file.
            Assert.Equal(3, Pages.PdfPages(merged));
            Assert.Contains("MERGED PAGE THREE", Pages.PdfText(merged));
        }
    }
}
