/*
 * Tests the LanreNex scan spooler through its WCF interface. A class fixture seeds aged temp
 * files, starts the service under mono-service and keeps one channel factory for the whole class.
 * Each test takes a channel, writes an input image or image PDF into the spooler's own temporary
 * directory, queues it under a fresh request ID, and polls ConvertStatus until the status leaves
 * INPROGRESS. Results are checked by the status string and by the text extracted from the output
 * PDF. The output lands in the same directory under the requested name, or in a farm library for
 * the upload test.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Microsoft.SharePoint;
using WcfScanSpooler;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts 004_LanreNex from its own build folder under mono-service, as the README does, and
    /// stops it at the end.
    /// </summary>
    public class LanreNexFixture : IDisposable
    {
        public const string Address = "http://localhost:9804/LanreNex/ScanSpooler/";
        /// <summary>
        /// The path is resolved from the test output folder, so the fixture and the tests look at
        /// the folder the service runs from.
        /// </summary>
        public readonly string ProgramDir = MonoService.PartOutput("004_LanreNex");
        readonly MonoService service;
        readonly ChannelFactory<IScanSpooler> factory;

        public LanreNexFixture()
        {
            // Temporary files are cleared at start once fifteen days old.
            Directory.CreateDirectory(Path.Combine(ProgramDir, "Temporary"));
            // Ages 16 and 10 fall on either side of the limit. Both files must exist before the
            // service starts so that its start-up pass sees them.
            foreach (int age in new[] { 16, 10 })
            {
                string file = Path.Combine(ProgramDir, "Temporary", "aged" + age + ".tmp");
                File.WriteAllText(file, "");
                // The write time is set after writing, because writing resets it to now.
                File.SetLastWriteTime(file, DateTime.Now.AddDays(-age));
            }
            service = new MonoService("004_LanreNex", "LanreNex.exe");
            // A single factory hands out every channel, and Dispose aborts it after the service
            // has stopped.
            factory = new ChannelFactory<IScanSpooler>(new WSHttpBinding(SecurityMode.None), new EndpointAddress(Address));
            // WaitingItemsCount is the readiness probe, retried every half second for about thirty
            // seconds.
            service.WaitUntilAnswering(() => Spooler().WaitingItemsCount(), 30);
        }

        public IScanSpooler Spooler()
        {
            return factory.CreateChannel();
        }

        public void Dispose()
        {
            service.Dispose();
            factory.Abort();
        }
    }

    // ConvertToSPS uploads through 001_ValroRen into the stand-in farm, which the collection's fixture starts.
    [Collection("SharePoint farm")]
    public class LanreNexTests : IClassFixture<LanreNexFixture>
    {
        readonly LanreNexFixture fx;
        readonly SharePointFarmFixture farm;
        /// <summary>
        /// The spooler fixture comes from IClassFixture, so it starts once for this class. The farm
        /// comes from the collection fixture.
        /// </summary>
        public LanreNexTests(LanreNexFixture fx, SharePointFarmFixture farm) { this.fx = fx; this.farm = farm; }

        // Writes an input file into the spooler's temporary directory and returns its name.
        static string Input(IScanSpooler spooler, string ext)
        {
            string name = Guid.NewGuid().ToString("N") + "." + ext;
            // A "pdf" extension produces an image-only PDF, and every other extension goes through
            // Pages.Save. Both carry the same text, which the assertions look for.
            if (ext == "pdf") Pages.ImagePdf(spooler.GetTemporaryDirectory(), name, "SEARCHABLE SPOOLER REPORT");
            else Pages.Save(spooler.GetTemporaryDirectory(), name, "SEARCHABLE SPOOLER REPORT");
            return name;
        }

        static string Queue(IScanSpooler spooler, string ext, string outName, string languages)
        {
            string name = Input(spooler, ext);
            string requestID = Guid.NewGuid().ToString();
            // The request ID is the key that later status queries and queue removals use. The last
            // argument is a fixed label.
            spooler.Convert(name, outName, languages, requestID, "LanreNexTests");
            return requestID;
        }

        static string WaitResult(IScanSpooler spooler, string requestID)
        {
            // Polls every half second for up to three minutes. Any status other than INPROGRESS
            // ends the wait, and on timeout INPROGRESS itself is returned, which fails a
            // comparison with OK.
            DateTime until = DateTime.Now.AddMinutes(3);
            string status = spooler.ConvertStatus(requestID);
            while (status == "INPROGRESS" && DateTime.Now < until)
            {
                Thread.Sleep(500);
                status = spooler.ConvertStatus(requestID);
            }
            return status;
        }

        [Theory]
        [InlineData("png")]
        [InlineData("pdf")]
        public void ConvertGivesSearchablePdfNamedAsAsked(string ext)
        {
            IScanSpooler spooler = fx.Spooler();
            string outName = "out-" + Guid.NewGuid().ToString("N") + ".pdf";
            string requestID = Queue(spooler, ext, outName, "ENGLISH");

            Assert.Equal("OK", WaitResult(spooler, requestID));
            // The output is looked up by the requested name inside the spooler's temporary
            // directory.
            string outFile = Path.Combine(spooler.GetTemporaryDirectory(), outName);
            Assert.True(File.Exists(outFile));
            Assert.Contains("SEARCHABLE SPOOLER REPORT", Pages.PdfText(outFile));
        }

        [Fact]
        public void ConvertToSPSPutsTheSearchablePdfIntoTheLibrary()
        {
            SPSite site = farm.Site();
            SPWeb web = site.RootWeb;
            SPList lib = farm.NewLibrary(web, "Spooled");
            IScanSpooler spooler = fx.Spooler();
            string requestID = Guid.NewGuid().ToString();
            // Site, web and library IDs come from the farm, while Guid.Empty and null fill the two
            // arguments after the library ID. The site's user token is passed in binary form, and
            // the final flag is false.
            spooler.ConvertToSPS(Input(spooler, "png"), "scan.pdf", "ENGLISH", requestID, site.ID, web.ID, lib.ID, Guid.Empty, null,
                site.UserToken.BinaryToken, "LanreNexTests", false);

            Assert.Equal("OK", WaitResult(spooler, requestID));
            // The file must appear at the library's root as scan.pdf, and Pages.Local gives a
            // local path whose text can be extracted.
            Assert.Contains("SEARCHABLE SPOOLER REPORT", Pages.PdfText(Pages.Local((SPFile)web.GetFileOrFolderObject(lib.RootFolder.ServerRelativeUrl + "/scan.pdf"))));
        }

        [Fact]
        public void QueueCallsAnswer()
        {
            IScanSpooler spooler = fx.Spooler();
            string tempDir = spooler.GetTemporaryDirectory();
            // The reported directory must be the program's own Temporary folder, ending in a
            // separator.
            Assert.Equal(Path.Combine(fx.ProgramDir, "Temporary") + Path.DirectorySeparatorChar, tempDir);
            Assert.True(Directory.Exists(tempDir));
            Assert.Contains("ENGLISH", spooler.GetInstalledLanguages());

            int before = spooler.WaitingItemsCount();
            string first = Queue(spooler, "png", "q1.pdf", "ENGLISH");
            string second = Queue(spooler, "png", "q2.pdf", "ENGLISH");
            // Counting relative to the starting value keeps the check independent of anything
            // still queued.
            Assert.Equal(before + 2, spooler.WaitingItemsCount());
            spooler.RemoveFromQueue(first);
            spooler.RemoveFromQueue(second);
            Assert.Equal(before, spooler.WaitingItemsCount());
            // A removed request reports NOTFOUND, not a failure status.
            Assert.Equal("NOTFOUND", spooler.ConvertStatus(first));
        }

        [Fact]
        public void StartRemovesTemporaryFilesOlderThanFifteenDays()
        {
            Assert.False(File.Exists(Path.Combine(fx.ProgramDir, "Temporary", "aged16.tmp")));
            Assert.True(File.Exists(Path.Combine(fx.ProgramDir, "Temporary", "aged10.tmp")));
        }

        [Fact]
        public void LanguageNotInstalledEndsWithTalriRiosMessage()
        {
            IScanSpooler spooler = fx.Spooler();
            string name = Input(spooler, "png");
            string requestID = Guid.NewGuid().ToString();
            spooler.Convert(name, "maltese.pdf", "MALTESE", requestID, "LanreNexTests");
            // The error text comes back as the status itself, so StartsWith checks the message and
            // ignores whatever follows.
            Assert.StartsWith("wl_MALTESE Language Pack is not installed.", WaitResult(spooler, requestID));
            // Nothing was produced, so the input is kept.
            Assert.True(File.Exists(Path.Combine(spooler.GetTemporaryDirectory(), name)));
        }

        [Fact]
        public void OutputNameAlreadyTakenIsNotReportedOK()
        {
            IScanSpooler spooler = fx.Spooler();
            string outFile = Path.Combine(spooler.GetTemporaryDirectory(), "taken-" + Guid.NewGuid().ToString("N") + ".pdf");
            // A file already holds the requested output name. Any status other than OK passes, and
            // the test does not pin down which one.
            File.WriteAllText(outFile, "earlier");
            Assert.NotEqual("OK", WaitResult(spooler, Queue(spooler, "png", Path.GetFileName(outFile), "ENGLISH")));
        }
    }
}
