using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using eDocDefinitions;
using ZalleNo;
using Xunit;

namespace Tests
{
    // Pages of printed words and the poppler commands that read the PDFs back.
    internal static class Pages
    {
        public static Bitmap Draw(params string[] lines)
        {
            Bitmap bmp = new Bitmap(1240, 200 + 120 * lines.Length, PixelFormat.Format24bppRgb);
            bmp.SetResolution(150, 150);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font f = new Font("Liberation Sans", 60, FontStyle.Regular, GraphicsUnit.Pixel))
            {
                g.Clear(Color.White);
                for (int i = 0; i < lines.Length; i++)
                    g.DrawString(lines[i], f, Brushes.Black, 80, 100 + 120 * i);
            }
            return bmp;
        }

        public static string Save(string dir, string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            using (Bitmap bmp = Draw(lines))
                bmp.Save(path, path.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
            return path;
        }

        // A multi-page TIFF, one page per text (libgdiplus cannot write one: tiffcp joins the pages).
        public static string SaveTiff(string dir, string name, params string[] pageTexts)
        {
            string path = Path.Combine(dir, name);
            string args = "";
            for (int i = 0; i < pageTexts.Length; i++)
            {
                string page = Path.Combine(dir, "page" + i + "_" + name);
                using (Bitmap bmp = Draw(pageTexts[i]))
                    bmp.Save(page, ImageFormat.Tiff);
                // libgdiplus writes no resolution into a TIFF: 150 dpi, as a scanner would note.
                foreach (string tag in new[] { "282 150", "283 150", "296 2" })
                    Run("tiffset", "-s " + tag + " \"" + page + "\"");
                args += "\"" + page + "\" ";
            }
            Run("tiffcp", args + "\"" + path + "\"");
            return path;
        }

        // A PDF of image pages only, one page per text, written by ZalleNo's LorlevoPDF with no OCR data.
        public static string ImagePdf(string dir, string name, params string[] pageTexts)
        {
            string path = Path.Combine(dir, name);
            LorlevoPDF writer = new LorlevoPDF(path);
            writer.BeginWrite();
            foreach (string text in pageTexts)
                using (Bitmap page = Draw(text))
                    Assert.Equal("OK", writer.WritePage(page, null, ".png", null, "", ""));
            writer.EndWrite();
            return path;
        }

        // A PDF whose page holds the text as text.
        public static string TextPdf(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name);
            iTextSharp.text.Document doc = new iTextSharp.text.Document();
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                iTextSharp.text.pdf.PdfWriter.GetInstance(doc, fs);
                doc.Open();
                doc.Add(new iTextSharp.text.Paragraph(text));
                doc.Close();
            }
            return path;
        }

        public static string Run(string cmd, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(cmd, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        // The text layer in upper case, words one space apart, pages split by form feeds.
        public static string PdfText(string pdf)
        {
            return System.Text.RegularExpressions.Regex.Replace(Run("pdftotext", "\"" + pdf + "\" -"), "[ \t\r\n]+", " ").ToUpperInvariant();
        }

        public static int PdfPages(string pdf)
        {
            string info = Run("pdfinfo", "\"" + pdf + "\"");
            string line = info.Split('\n').First(l => l.StartsWith("Pages:"));
            return int.Parse(line.Substring(6).Trim());
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lorlevo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public class ZalleNoTests : IDisposable
    {
        private readonly string dir = Pages.TempDir();

        public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

        // The host prepares a page with ImageHelper.ImageForOCR and saves it, then LorlevoOCR reads it.
        [Fact]
        public void ProcessImageReturnsWordsAndBoxes()
        {
            string path = Path.Combine(dir, "page.png");
            ImageHelper helper = new ImageHelper();
            using (Bitmap page = Pages.Draw("INVOICE NUMBER 4711"))
            using (Bitmap ocr = helper.ImageForOCR(page, true))
                helper.SaveImage(ocr, path, ocr.PixelFormat, true);

            LorlevoOCR engine = new LorlevoOCR();
            engine.InitEngine(LorlevoLanguage.wl_ENGLISH, LorlevoLanguage.wl_ENGLISH);
            OCRResult result;
            try { result = engine.ProcessImage(path, OcrType.otBoth, true); }
            finally { engine.CloseEngine(); }

            Assert.Equal(new[] { "INVOICE", "NUMBER", "4711" }, result.words.Select(w => w.Text).ToArray());
            Assert.Contains("INVOICE NUMBER 4711", result.Text);
            Assert.True(result.Confidence > 0.5);
            // ImageForOCR brings the 150 dpi page to 300 dpi: boxes are in its pixels, left to right on one line.
            for (int i = 0; i < result.words.Count; i++)
            {
                OCRWord w = result.words[i];
                Assert.True(w.Left < w.Right && w.Top < w.Bottom && w.Right <= 2480);
                Assert.InRange(w.Top, 180, 260);
                if (i > 0) Assert.True(w.Left > result.words[i - 1].Right);
            }
        }

        // Each frame of a two-page TIFF is saved as an image set, recognised, and written as a PDF page.
        [Fact]
        public void WritesSearchablePdfOfTwoPageTiff()
        {
            string tif = Pages.SaveTiff(dir, "scan.tif", "FIRST PAGE HELLO", "SECOND PAGE WORLD");
            string pdf = Path.Combine(dir, "scan.pdf");
            ImageHelper helper = new ImageHelper();
            LorlevoOCR engine = new LorlevoOCR();
            engine.InitEngine(LorlevoLanguage.wl_ENGLISH, LorlevoLanguage.wl_ENGLISH);
            LorlevoPDF writer = new LorlevoPDF(pdf);
            Assert.Equal("OK", writer.BeginWrite());
            using (Image tiff = Image.FromFile(tif))
            {
                PixelFormat pf = helper.GetPixelFormat(tif);
                for (int i = 0; i < tiff.GetFrameCount(FrameDimension.Page); i++)
                {
                    tiff.SelectActiveFrame(FrameDimension.Page, i);
                    ImageSet set = new ImageSet
                    {
                        OriginalImage = Path.Combine(dir, "c_" + i + ".tif"),
                        OcrImage = Path.Combine(dir, "o_" + i + ".tif")
                    };
                    helper.SaveImageSet(set, tiff, tif, pf, false, false, false);
                    OCRResult ocr = engine.ProcessImage(set.OcrImage, OcrType.otHOCR, false);
                    Assert.Equal("OK", writer.WritePage(set, ocr));
                }
            }
            engine.CloseEngine();
            Assert.Equal("OK", writer.EndWrite());

            Assert.Equal(2, Pages.PdfPages(pdf));
            string text = Pages.PdfText(pdf);
            string[] pages = text.Split('\f');
            Assert.Contains("FIRST PAGE HELLO", pages[0]);
            Assert.Contains("SECOND PAGE WORLD", pages[1]);

            // The page shows the image: its rendering has the dark strokes of the words.
            Pages.Run("pdftoppm", "-r 30 -f 1 -l 1 -png \"" + pdf + "\" \"" + Path.Combine(dir, "shot") + "\"");
            string shot = Directory.GetFiles(dir, "shot*.png").Single();
            int dark = 0;
            using (Bitmap b = new Bitmap(shot))
                for (int y = 0; y < b.Height; y++)
                    for (int x = 0; x < b.Width; x++)
                        if (b.GetPixel(x, y).GetBrightness() < 0.5) dark++;
            Assert.True(dark > 20, "rendered page has " + dark + " dark pixels");
        }

        [Fact]
        public void ContainsTextTellsPdfWithTextFromImageOnlyPdf()
        {
            string withText = Pages.TextPdf(dir, "text.pdf", "This document already holds text.");
            string imageOnly = Pages.ImagePdf(dir, "image.pdf", "ONLY AN IMAGE");

            PDFParser parser = new PDFParser();
            Assert.True(parser.ContainsText(withText));
            Assert.False(parser.ContainsText(imageOnly));
        }

        [Fact]
        public void GetInstalledLanguagesListsTessdata()
        {
            Dictionary<string, LorlevoLanguage> langs = new LorlevoOCR().GetInstalledLanguages();
            // Debian's tessdata holds eng and osd; osd is no language.
            Assert.Equal(LorlevoLanguage.wl_ENGLISH, langs["English"]);
            int known = Directory.GetFiles("/usr/share/tesseract-ocr/5/tessdata", "*.traineddata")
                .Count(f => OCR.FileNameToLanguage(Path.GetFileName(f)) != "UNKNOWN");
            Assert.Equal(known, langs.Count);
        }
    }
}
