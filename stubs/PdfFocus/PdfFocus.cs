// Stand-in for SautinSoft.PdfFocus (not served on NuGet): only what TalriRio's PDF fallback calls,
// OpenPdf, PageCount, ImageOptions.ImageFormat and ToImage, handing on to poppler-utils
// (pdfinfo counts the pages, pdftoppm renders them). Serial is stored; nothing reads it.
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;

namespace SautinSoft
{
    public class PdfFocus
    {
        public class PdfImageOptions
        {
            public ImageFormat ImageFormat = ImageFormat.Jpeg;
        }

        // Pages are rendered at 200 dpi, as TalriRio's Ghostscript step renders them.
        private const int Dpi = 200;
        private string mPdfPath;

        public string Serial { get; set; }
        public PdfImageOptions ImageOptions = new PdfImageOptions();
        public int PageCount { get; private set; }

        /// <summary>
        /// Returns 0 when the file was read; PageCount stays 0 otherwise.
        /// </summary>
        public int OpenPdf(string filePath)
        {
            mPdfPath = filePath;
            PageCount = 0;
            string output;
            if (Run("pdfinfo", "\"" + filePath + "\"", out output) != 0) return 1;
            Match m = Regex.Match(output, @"^Pages:\s+(\d+)", RegexOptions.Multiline);
            if (m.Success) PageCount = int.Parse(m.Groups[1].Value);
            return 0;
        }

        /// <summary>
        /// Writes every page as folder/prefix + page number (from 1, no separator) + extension.
        /// Returns 0 when all pages were written.
        /// </summary>
        public int ToImage(string folder, string prefix)
        {
            bool png = ImageOptions.ImageFormat.Equals(ImageFormat.Png);
            for (int p = 1; p <= PageCount; p++)
            {
                string output;
                string sArgs = (png ? "-png" : "-jpeg") + " -r " + Dpi + " -f " + p + " -l " + p + " -singlefile \"" +
                    mPdfPath + "\" \"" + Path.Combine(folder, prefix + p) + "\"";
                if (Run("pdftoppm", sArgs, out output) != 0) return 1;
            }
            return 0;
        }

        private static int Run(string command, string args, out string output)
        {
            ProcessStartInfo si = new ProcessStartInfo(command, args);
            si.UseShellExecute = false;
            si.RedirectStandardOutput = true;
            using (Process p = Process.Start(si))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
