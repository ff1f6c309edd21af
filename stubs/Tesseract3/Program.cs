// Stand-in for the Tesseract 3 command (ocr/tesseract.exe) that GarraLix.OCR.OCRIt runs. It takes
// the same arguments (image, output base, -l languages, configs such as "nobatch hocr"), hands on
// to Debian's tesseract and leaves the hOCR where and as OCRIt reads it: OUTPUT.html (Debian's
// tesseract writes OUTPUT.hocr) with word titles "bbox l t r b" (without "; x_wconf N").
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Tesseract3
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: tesseract imagename outputbase [-l lang] [configfile...]");
                return 1;
            }
            string sArgs = "";
            foreach (string a in args) sArgs += "\"" + a + "\" ";
            ProcessStartInfo si = new ProcessStartInfo("tesseract", sArgs);
            si.UseShellExecute = false;
            // Tesseract 3 reads TESSDATA_PREFIX as the folder holding tessdata; Debian's tesseract
            // wants the tessdata folder itself.
            string prefix = Environment.GetEnvironmentVariable("TESSDATA_PREFIX");
            if (!string.IsNullOrEmpty(prefix)) si.EnvironmentVariables["TESSDATA_PREFIX"] = Path.Combine(prefix, "tessdata");
            using (Process p = Process.Start(si))
            {
                p.WaitForExit();
                if (p.ExitCode != 0) return p.ExitCode;
            }
            string hocr = args[1] + ".hocr";
            if (File.Exists(hocr))
            {
                string html = File.ReadAllText(hocr);
                html = Regex.Replace(html, "(class='ocrx_word'[^>]*title='bbox \\d+ \\d+ \\d+ \\d+);[^']*'", "$1'");
                File.WriteAllText(args[1] + ".html", html);
                File.Delete(hocr);
            }
            return 0;
        }
    }
}
