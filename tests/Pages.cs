using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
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
                bmp.Save(path, path.EndsWith(".png") ? ImageFormat.Png : path.EndsWith(".gif") ? ImageFormat.Gif : ImageFormat.Jpeg);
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

        /// <summary>A library's PDF copied into a temporary file, for the commands above.</summary>
        public static string Local(Microsoft.SharePoint.SPFile file)
        {
            string path = Path.Combine(Path.GetTempPath(), "lorlevo-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(path, file.OpenBinary(Microsoft.SharePoint.SPOpenBinaryOptions.None));
            return path;
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lorlevo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
