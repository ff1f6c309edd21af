using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using BelneLio;
using Xunit;

namespace Tests
{
    // Starts the PDF renderer stand-in and BelneLio under mono-service as the README says, and stops them.
    public class BelneLioService : IDisposable
    {
        /// <summary>
        /// The port and path must match what the service listens on. If they don't, the readiness
        /// probe keeps failing until its retry limit runs out, and the last exception escapes the
        /// constructor.
        /// </summary>
        public const string Address = "http://localhost:9805/BelneLio/wcfOCRListener/";
        private readonly Process converter;
        private readonly MonoService service;
        public string ServiceDir { get { return service.ProgramDir; } }
        /// <summary>
        /// The file name is built as year_month_day.log with the month and day not zero-padded, so
        /// single-digit values appear as one digit. The whole file is read on each access, so a
        /// test sees every line written before that moment.
        /// </summary>
        public string TodaysLog { get { return File.ReadAllText(Path.Combine(ServiceDir, "Log", DateTime.Today.Year + "_" + DateTime.Today.Month + "_" + DateTime.Today.Day + ".log")); } }

        public BelneLioService()
        {
            // The stub is resolved the same way as the service parts, so it runs from
            // stubs/PdfConverter/bin/<configuration>/net48 beside them.
            string converterDir = MonoService.PartOutput(Path.Combine("stubs", "PdfConverter"));
            // The Process handle is kept so that Dispose can kill the converter, which
            // mono-service does not manage.
            converter = Process.Start(new ProcessStartInfo("mono", "PdfConverter.exe") { WorkingDirectory = converterDir, UseShellExecute = false });
            service = new MonoService("008_BelneLio", "BelneLio.exe");
            // GetItemsInProgressCount has no side effects, so it serves as the probe. It is
            // retried every half second for about sixty seconds, and the wait stops at once if the
            // mono-service process exits.
            service.WaitUntilAnswering(() => Call(c => c.GetItemsInProgressCount()), 60);
        }

        /// <summary>
        /// A fresh ChannelFactory is built for every call and aborted in finally, so no channel
        /// state carries from one call to the next. MaxReceivedMessageSize is raised to
        /// int.MaxValue so that large replies, such as lists of ConvertedDocument, are not rejected
        /// by the binding's default size limit.
        /// </summary>
        public T Call<T>(Func<IwcfOCRListener, T> call)
        {
            ChannelFactory<IwcfOCRListener> factory = new ChannelFactory<IwcfOCRListener>(
                new WSHttpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue }, new EndpointAddress(Address));
            try { return call(factory.CreateChannel()); }
            finally { factory.Abort(); }
        }

        /// <summary>
        /// The void overload wraps the action in a lambda that returns 0, so both overloads share
        /// one factory lifecycle.
        /// </summary>
        public void Call(Action<IwcfOCRListener> call) { Call(c => { call(c); return 0; }); }

        // Polls NextReadyItem until the caller has `count` documents.
        public List<ConvertedDocument> WaitForDocuments(string callerID, int count)
        {
            List<ConvertedDocument> docs = new List<ConvertedDocument>();
            // Polling stops after at most 240 attempts. The loop sleeps a second only when nothing
            // is ready, so documents that are already finished are fetched back to back. For
            // example, four ready documents with count 4 take four quick calls and no sleep.
            for (int i = 0; i < 240 && docs.Count < count; i++)
            {
                ConvertedDocument doc = Call(c => c.NextReadyItem(callerID));
                if (doc != null) docs.Add(doc); else Thread.Sleep(1000);
            }
            // When the attempts run out, this fails the test with the number actually collected
            // rather than returning a short list.
            Assert.Equal(count, docs.Count);
            return docs;
        }

        public void Dispose()
        {
            // The service is stopped before the converter is killed, and the five-second wait
            // bounds how long teardown can hang on the converter.
            service.Dispose();
            converter.Kill();
            converter.WaitForExit(5000);
        }
    }

    /// <summary>
    /// xUnit builds a single BelneLioService for all classes tagged with this name and runs those
    /// classes one after another, so their queue activity never overlaps.
    /// </summary>
    [CollectionDefinition("BelneLio service")]
    public class BelneLioCollection : ICollectionFixture<BelneLioService> { }

    [Collection("BelneLio service")]
    public class BelneLioTests : IDisposable
    {
        private readonly BelneLioService svc;
        /// <summary>
        /// xUnit makes a new test-class instance per test, so every test gets its own folder and
        /// caller ID.
        /// </summary>
        private readonly string dir = Pages.TempDir();
        /// <summary>
        /// The caller ID is what keeps one test's finished documents out of another test's
        /// NextReadyItem and ReadyItems results.
        /// </summary>
        private readonly string caller = Guid.NewGuid().ToString();

        public BelneLioTests(BelneLioService svc) { this.svc = svc; }

        /// <summary>
        /// Errors are swallowed so that a leftover file handle cannot fail a test that already
        /// passed.
        /// </summary>
        public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

        /// <summary>
        /// The input's file name is passed as the document name and English as both language
        /// arguments. The merge defaults (empty ID, total 0, order 0) are what every non-merge test
        /// uses.
        /// </summary>
        private void ConvertFile(string input, string output, bool convertIfAlreadyContainsText = true, string mergeID = "", int mergeTotal = 0, int mergeOrder = 0)
        {
            svc.Call(c => c.ConvertFile(caller, input, output, Path.GetFileName(input), "English", "ENGLISH",
                convertIfAlreadyContainsText, false, mergeID, mergeTotal, mergeOrder));
        }

        /// <summary>
        /// The page count must equal the number of expected texts. The extracted text is split on
        /// form feeds as page breaks, so pageTexts[i] is checked only against page i. For example,
        /// for the TIFF, pages[1] must contain SECOND PAGE WORLD. ErrorMessage serves as the
        /// failure text when ConvertStatus is false.
        /// </summary>
        private static void AssertConverted(ConvertedDocument doc, string input, string output, params string[] pageTexts)
        {
            Assert.True(doc.ConvertStatus, doc.ErrorMessage);
            Assert.Equal(input, doc.OriginPath);
            Assert.Equal(output, doc.ResultPath);
            Assert.Equal(pageTexts.Length, Pages.PdfPages(output));
            string[] pages = Pages.PdfText(output).Split('\f');
            for (int i = 0; i < pageTexts.Length; i++)
                Assert.Contains(pageTexts[i], pages[i]);
        }

        // A JPEG carries no resolution that Mono reads: it is converted as 96 dpi. A GIF loads as an indexed image.
        [Fact]
        public void ConvertFileOfPngJpegGifAndTwoPageTiff()
        {
            string png = Pages.Save(dir, "letter.png", "PAYMENT RECEIVED TODAY");
            string jpg = Pages.Save(dir, "photo.jpg", "INVOICE PAID IN FULL");
            string gif = Pages.Save(dir, "notice.gif", "SHIPPING NOTICE");
            // The TIFF holds two frames, and these must become two PDF pages in order.
            string tif = Pages.SaveTiff(dir, "scan.tif", "FIRST PAGE HELLO", "SECOND PAGE WORLD");
            // Each output keeps the input's base name with a .pdf extension in the same folder,
            // which the later assertions rely on.
            foreach (string input in new[] { png, jpg, gif, tif })
                ConvertFile(input, Path.ChangeExtension(input, ".pdf"));

            // Results can arrive in any order, so each one is matched by OriginPath. Single also
            // fails if a path appears twice.
            List<ConvertedDocument> docs = svc.WaitForDocuments(caller, 4);
            AssertConverted(docs.Single(d => d.OriginPath == png), png, Path.Combine(dir, "letter.pdf"), "PAYMENT RECEIVED TODAY");
            AssertConverted(docs.Single(d => d.OriginPath == jpg), jpg, Path.Combine(dir, "photo.pdf"), "INVOICE PAID IN FULL");
            AssertConverted(docs.Single(d => d.OriginPath == gif), gif, Path.Combine(dir, "notice.pdf"), "SHIPPING NOTICE");
            AssertConverted(docs.Single(d => d.OriginPath == tif), tif, Path.Combine(dir, "scan.pdf"), "FIRST PAGE HELLO", "SECOND PAGE WORLD");
            // This checks that the four documents were the caller's whole result and that none is
            // handed out a second time.
            Assert.Null(svc.Call(c => c.NextReadyItem(caller)));

            // The page shows the image: its rendering has the dark strokes of the words.
            Pages.Run("pdftoppm", "-r 30 -f 1 -l 1 -png \"" + Path.Combine(dir, "scan.pdf") + "\" \"" + Path.Combine(dir, "shot") + "\"");
            // Only page 1 is rendered, at 30 dpi, so the GetPixel scan stays small and GetFiles
            // finds exactly one shot*.png. A threshold of 20 pixels below brightness 0.5 separates
            // a blank page from one with strokes.
            int dark = 0;
            using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(Directory.GetFiles(dir, "shot*.png").Single()))
                for (int y = 0; y < b.Height; y++)
                    for (int x = 0; x < b.Width; x++)
                        if (b.GetPixel(x, y).GetBrightness() < 0.5) dark++;
            Assert.True(dark > 20, "rendered page has " + dark + " dark pixels");
        }

        // PDF input goes through the renderer; one that holds text is left alone when the caller says so.
        [Fact]
        public void ConvertFileOfPdf()
        {
            // The scanned input must come back as a two-page PDF whose page texts match the given
            // ones, in order.
            string scanned = Pages.ImagePdf(dir, "scanned.pdf", "ORDER NUMBER SEVEN", "DELIVERY ADDRESS");
            // Its text ends in a quote before the string closes, as the ' operator sits between whitespace.
            string withText = Pages.TextPdf(dir, "typed.pdf", "This document already holds text, don't");
            // Both inputs pass false for convertIfAlreadyContainsText. The typed PDF should be
            // turned away, while the scanned one, having no text, is still converted.
            ConvertFile(scanned, Path.Combine(dir, "scanned-ocr.pdf"), false);
            ConvertFile(withText, Path.Combine(dir, "typed-ocr.pdf"), false);

            List<ConvertedDocument> docs = svc.WaitForDocuments(caller, 2);
            AssertConverted(docs.Single(d => d.OriginPath == scanned), scanned, Path.Combine(dir, "scanned-ocr.pdf"), "ORDER NUMBER SEVEN", "DELIVERY ADDRESS");
            ConvertedDocument skipped = docs.Single(d => d.OriginPath == withText);
            // A skipped file is reported as a failed document with the reason in ErrorMessage. No
            // output is written and neither input is removed.
            Assert.False(skipped.ConvertStatus);
            Assert.Contains("already contains text", skipped.ErrorMessage);
            Assert.False(File.Exists(Path.Combine(dir, "typed-ocr.pdf")));
            Assert.True(File.Exists(scanned) && File.Exists(withText));
        }

        [Fact]
        public void MergePartsIntoOnePdf()
        {
            // Three page texts, indexed by merge order.
            string[] parts = { "PART ZERO ALPHA", "PART ONE BRAVO", "PART TWO CHARLIE" };
            string mergeID = Guid.NewGuid().ToString();
            string output = Path.Combine(dir, "merged0.pdf");
            // Parts are queued in the order 2, 0, 1 with a total of 3. The single result must list
            // the pages by mergeOrder, not by arrival.
            foreach (int order in new[] { 2, 0, 1 })
                ConvertFile(Pages.Save(dir, "part" + order + ".png", parts[order]), Path.Combine(dir, "merged" + order + ".pdf"), true, mergeID, 3, order);

            // The three parts must yield exactly one document. It takes the order-0 part's input
            // as OriginPath and that part's output path as its result.
            ConvertedDocument doc = svc.WaitForDocuments(caller, 1).Single();
            AssertConverted(doc, Path.Combine(dir, "part0.png"), output, parts);
            // The two-second pause gives any stray per-part result time to show up. The test then
            // checks that none did and that the outputs of parts 1 and 2 were never written.
            Thread.Sleep(2000);
            Assert.Null(svc.Call(c => c.NextReadyItem(caller)));
            Assert.False(File.Exists(Path.Combine(dir, "merged1.pdf")) || File.Exists(Path.Combine(dir, "merged2.pdf")));
        }

        [Fact]
        public void ConvertPagesAndReadyItems()
        {
            List<string> pages = new List<string> { Pages.Save(dir, "p1.png", "INVOICE PAGE ONE"), Pages.Save(dir, "p2.png", "INVOICE PAGE TWO") };
            string single = Pages.Save(dir, "single.png", "SEPARATE NOTE");
            // ConvertPages takes a list of image paths and a single output path. Its result
            // reports the first page's path as OriginPath.
            svc.Call(c => c.ConvertPages(caller, pages, Path.Combine(dir, "pages.pdf"), "English", "English"));
            ConvertFile(single, Path.Combine(dir, "single.pdf"));

            // GetItemsInProgressCount takes no caller, so this waits, for up to about four
            // minutes, until the whole service is idle, not just this test's work.
            for (int i = 0; i < 240 && svc.Call(c => c.GetItemsInProgressCount()) > 0; i++) Thread.Sleep(1000);
            // ReadyItems hands back all of the caller's finished documents at once. The final
            // assertion checks that a second call returns none.
            List<ConvertedDocument> docs = svc.Call(c => c.ReadyItems(caller));
            Assert.Equal(2, docs.Count);
            // The pages document is found by ResultPath, because its OriginPath names only the
            // first page.
            AssertConverted(docs.Single(d => d.ResultPath.EndsWith("pages.pdf")), pages[0], Path.Combine(dir, "pages.pdf"), "INVOICE PAGE ONE", "INVOICE PAGE TWO");
            AssertConverted(docs.Single(d => d.OriginPath == single), single, Path.Combine(dir, "single.pdf"), "SEPARATE NOTE");
            Assert.Empty(svc.Call(c => c.ReadyItems(caller)));
        }

        [Fact]
        public void InstalledLanguagesAndItemsInProgress()
        {
            string[] langs = svc.Call(c => c.GetInstalledLanguages());
            // The listener's list must match, in any order, the keys that ZalleNo.LorlevoOCR
            // reports inside the test process.
            Assert.Equal(new ZalleNo.LorlevoOCR().GetInstalledLanguages().Keys.OrderBy(l => l), langs.OrderBy(l => l));
            Assert.Contains("English", langs);
            // Debian's tessdata holds eng and osd; osd is no language.
            Assert.Equal(Directory.GetFiles("/usr/share/tesseract-ocr/5/tessdata", "*.traineddata")
                .Count(f => eDocDefinitions.OCR.FileNameToLanguage(Path.GetFileName(f)) != "UNKNOWN"), langs.Length);

            ConvertFile(Pages.Save(dir, "a.png", "FIRST LETTER"), Path.Combine(dir, "a.pdf"));
            ConvertFile(Pages.Save(dir, "b.png", "SECOND LETTER"), Path.Combine(dir, "b.pdf"));
            // ConvertFile reaches the service asynchronously: counting starts once something is queued.
            for (int i = 0; i < 60 && svc.Call(c => c.GetItemsInProgressCount()) == 0; i++) Thread.Sleep(100);
            List<int> counts = new List<int>();
            // Samples the count every half second until a zero follows at least one sample, capped
            // at 240 samples, about two minutes.
            for (int i = 0; i < 240 && (counts.Count == 0 || counts.Last() > 0); i++)
            {
                counts.Add(svc.Call(c => c.GetItemsInProgressCount()));
                Thread.Sleep(500);
            }
            // Both queued, then one running, then none.
            Assert.Contains(2, counts);
            Assert.Contains(1, counts);
            Assert.Equal(0, counts.Last());
            // Both documents still wait to be collected after the counter reaches zero.
            Assert.Equal(2, svc.Call(c => c.ReadyItems(caller)).Count);
        }

        [Fact]
        public void MissingInputEndsAsFailedDocument()
        {
            string missing = Path.Combine(dir, "missing.png");
            // A path that never existed is queued like any other input.
            ConvertFile(missing, Path.Combine(dir, "missing.pdf"));

            ConvertedDocument doc = svc.WaitForDocuments(caller, 1).Single();
            Assert.False(doc.ConvertStatus);
            Assert.Equal(missing, doc.OriginPath);
            // The failure message must name the missing path, and nothing may be left counted as
            // in progress.
            Assert.Contains(missing, doc.ErrorMessage);
            Assert.Equal(0, svc.Call(c => c.GetItemsInProgressCount()));

            // A merge whose parts are all missing ends as one failed document, and writing it raises no error.
            string mergeID = Guid.NewGuid().ToString();
            // Two-part merge in which no part exists.
            for (int order = 0; order < 2; order++)
                ConvertFile(Path.Combine(dir, "gone" + order + ".png"), Path.Combine(dir, "gone" + order + ".pdf"), true, mergeID, 2, order);
            Assert.False(svc.WaitForDocuments(caller, 1).Single().ConvertStatus);
            // A missing "Merge <id> failed:" line in today's log is how the test detects an
            // exception while the failed merge result is written.
            Assert.DoesNotContain("Merge " + mergeID + " failed:", svc.TodaysLog);
            Assert.Equal(0, svc.Call(c => c.GetItemsInProgressCount()));
        }

        // Without detailed logging only errors reach the day's log file.
        [Fact]
        public void WriteToLogFollowsTheLogLevel()
        {
            // Every message carries the caller GUID, so lines left by earlier runs cannot satisfy
            // the assertions.
            string info = "info " + caller, error = "error " + caller, detailed = "detailed " + caller;
            // Detailed logging is off for the first two writes and on for the third; the second
            // WriteToLog argument marks an error. The level is left on afterwards for the shared
            // service.
            svc.Call(c => c.SetLogLevel(false));
            svc.Call(c => c.WriteToLog(info, false));
            svc.Call(c => c.WriteToLog(error, true));
            svc.Call(c => c.SetLogLevel(true));
            svc.Call(c => c.WriteToLog(detailed, false));

            string log = svc.TodaysLog;
            Assert.DoesNotContain(info, log);
            // Error lines are prefixed with "ERROR:" followed by two spaces.
            Assert.Contains("ERROR:  " + error, log);
            Assert.Contains(detailed, log);
        }
    }
}
