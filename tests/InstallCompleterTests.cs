/*
 * Runs InstallCompleter.exe as a child mono process against a throwaway folder tree, then checks
 * its exit code, console output and the files it leaves behind. Those files are the licence record
 * in the data folder, the products.xml entry and copied logo under the licence manager folder, and
 * the program folders that uninstall clears. Each test instance builds a fresh root and copies the
 * program, its helper library and two logo files into prog. Tests that need the licence manager
 * present call PlaceLicenceManager before running. The cases here expect exit code 0 on success
 * and 2 when a run is rejected.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;

namespace Tests
{
    // Runs InstallCompleter.exe with mono as the setup does. Its folder is a temp copy; Program Files and System
    // (empty under Mono) resolve to LocalApplicationData, which XDG_DATA_HOME points at a temp folder.
    public class InstallCompleterTests : IDisposable
    {
        /// <summary>
        /// The GUID in N format gives each test instance a hyphen-free root of its own.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "ic-" + Guid.NewGuid().ToString("N"));
        readonly string prog, data, manager;

        public InstallCompleterTests()
        {
            prog = Directory.CreateDirectory(Path.Combine(root, "prog")).FullName;
            data = Directory.CreateDirectory(Path.Combine(root, "data")).FullName;
            // The manager folder lies under data, where XDG_DATA_HOME sends the program, so
            // products.xml and the images land inside the temp root.
            manager = Path.Combine(data, "Lorlevo Information Solutions", "Lorlevo License Manager 2013");
            // The executable and its helper library are copied out of the test output folder, so
            // the program runs with prog as its own folder.
            foreach (string f in new[] { "InstallCompleter.exe", "LorlevoHelper.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f), Path.Combine(prog, f));
            // The two logos have different contents, so the install test can tell from the text
            // which file was copied.
            File.WriteAllText(Path.Combine(prog, "xxocr.png"), "product logo");
            File.WriteAllText(Path.Combine(prog, "lgocr.png"), "setup logo");
        }

        public void Dispose()
        {
            try { Directory.Delete(root, true); } catch { }
        }

        void PlaceLicenceManager()
        {
            Directory.CreateDirectory(manager);
            // An empty file is placed, so what the program can find is only its presence at that
            // path.
            File.WriteAllText(Path.Combine(manager, "LorlevoLicenseManager2013.exe"), "");
        }

        int Run(out string output, params string[] args)
        {
            // Arguments are joined with spaces exactly as given, so a value containing a space
            // must arrive already quoted, as Install does for the product name.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(prog, "InstallCompleter.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                RedirectStandardError = true, WorkingDirectory = root
            };
            psi.EnvironmentVariables["XDG_DATA_HOME"] = data;
            using (Process p = Process.Start(psi))
            {
                // Closing standard input at once means the program reads end of input instead of
                // waiting if it ever prompts.
                p.StandardInput.Close();
                // Standard error is read asynchronously while standard output is read to the end,
                // so neither pipe fills up and stalls the child. The error text is appended last.
                var err = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd();
                // A 60-second limit turns a hung run into a test failure.
                Assert.True(p.WaitForExit(60000), "InstallCompleter did not finish");
                output += err.Result;
                return p.ExitCode;
            }
        }

        int Install(out string output, string ver = "1.0.0")
        {
            return Run(out output, "operation=install", "\"product=Lorlevo OCR\"", "id=OCR2013", "lic=xxocr.png", "ver=" + ver);
        }

        XmlNodeList Entries()
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(manager, "products.xml"));
            // This selects every PRODUCT whose ID child is OCR2013, so duplicate entries show up
            // in the count.
            return doc.SelectNodes("PRODUCTS/PRODUCT[ID='OCR2013']");
        }

        [Fact]
        public void InstallWritesLicenceRecordProductEntryAndLogo()
        {
            PlaceLicenceManager();
            string output;
            Assert.Equal(0, Install(out output));

            // The program's output is the failure message, so a failed check shows what it
            // printed.
            Assert.True(File.Exists(Path.Combine(data, "syswcr.tsp")), output);
            XmlNode entry = Entries()[0];
            Assert.Equal("Lorlevo OCR", entry.SelectSingleNode("NAME").InnerText);
            Assert.Equal("xxocr.png", entry.SelectSingleNode("LOGO").InnerText);
            Assert.Equal("1.0.0", entry.SelectSingleNode("VERSION").InnerText);
            Assert.Equal("product logo", File.ReadAllText(Path.Combine(manager, "images", "xxocr.png")));
            // No service is running here, so the program reports that it cannot start it, yet
            // still exits with 0.
            Assert.Contains("Cannot start Lorlevo OCR Service", output);
            Assert.DoesNotContain("Trial period is expired", output);
        }

        [Fact]
        public void SecondInstallOfSameVersionKeepsOneEntry()
        {
            PlaceLicenceManager();
            string output;
            Assert.Equal(0, Install(out output));
            Assert.Equal(0, Install(out output));
            Assert.Equal(1, Entries().Count);
        }

        [Fact]
        public void MissingArgumentIsRejected()
        {
            PlaceLicenceManager();
            string output;
            // The version argument is left out. Exit code 2 and the absence of products.xml show
            // that the run stops before writing anything.
            Assert.Equal(2, Run(out output, "operation=install", "product=OCR", "id=OCR2013", "lic=xxocr.png"));
            Assert.Contains("Setup files are incorrect or damaged", output);
            Assert.False(File.Exists(Path.Combine(manager, "products.xml")));
        }

        [Fact]
        public void MissingLicenceManagerIsRejected()
        {
            string output;
            // Without the manager folder the run is rejected before the licence record is written.
            Assert.Equal(2, Install(out output));
            Assert.Contains("Please install Lorlevo License Manager", output);
            Assert.False(File.Exists(Path.Combine(data, "syswcr.tsp")));
        }

        // A reinstall moves the local trial's date back 30 days (Program.cs), which uses up the trial.
        [Fact]
        public void ExpiredTrialRecordWarns()
        {
            PlaceLicenceManager();
            string first, second, third;
            Install(out first);
            Install(out second);
            Install(out third);
            Assert.DoesNotContain("Trial period is expired", first + second);
            // Only the third run reports an expired trial.
            Assert.Contains("Trial period is expired", third);
        }

        [Fact]
        public void UninstallRemovesEntryLogoLogAndTemporary()
        {
            PlaceLicenceManager();
            string output;
            Install(out output);
            // Log and Temporary get nested contents to show they are removed with everything
            // inside. The empty ocr folder shows that other folders are left alone.
            Directory.CreateDirectory(Path.Combine(prog, "Log", "old"));
            File.WriteAllText(Path.Combine(prog, "Log", "old", "a.log"), "x");
            Directory.CreateDirectory(Path.Combine(prog, "Temporary"));
            File.WriteAllText(Path.Combine(prog, "Temporary", "page.png"), "x");
            Directory.CreateDirectory(Path.Combine(prog, "ocr"));

            // Uninstall is given only the logo name.
            Assert.Equal(0, Run(out output, "operation=uninstall", "lic=xxocr.png"));

            Assert.Equal(0, Entries().Count);
            Assert.False(File.Exists(Path.Combine(manager, "images", "xxocr.png")));
            Assert.False(Directory.Exists(Path.Combine(prog, "Log")), output);
            Assert.False(Directory.Exists(Path.Combine(prog, "Temporary")));
            Assert.True(Directory.Exists(Path.Combine(prog, "ocr")));
        }
    }
}
