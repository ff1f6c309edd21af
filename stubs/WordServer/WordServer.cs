// Stand-in for Word Automation Services (not Microsoft's code). A started ConversionJob is kept in the
// SharePoint stand-in's farm folder (word/<job>.xml); the Word service's timer job (run by the timer program
// or RunNow) converts its files with LibreOffice (soffice --headless --convert-to pdf) and writes each PDF
// into the library at its output URL, as the job's user.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Microsoft.Office.Word.Server.Service
{
    public class WordService : SPService
    {
        public WordService() { }
    }

    internal class ConversionTimerJob : SPJobDefinition
    {
        public ConversionTimerJob() { }

        public override void Execute(Guid targetInstanceId)
        {
            Conversions.ConversionJob.RunPending();
        }
    }
}

namespace Microsoft.Office.Word.Server.Conversions
{
    /// <summary>
    /// Only PDF exists in this stub, while Word Automation Services' SaveFormat also has Word
    /// document and XPS formats, among others.
    /// </summary>
    public enum SaveFormat { PDF }

    public class ConversionJobSettings
    {
        public bool UpdateFields { get; set; }
        public SaveFormat OutputFormat { get; set; }
    }

    public class ConversionJobInfo
    {
        internal ConversionJobInfo(Guid jobId) { JobId = jobId; }
        public Guid JobId { get; private set; }
    }

    public class ConversionJob
    {
        private readonly string application;
        private readonly Guid id = Guid.NewGuid();
        private readonly List<XElement> files = new List<XElement>();

        public ConversionJob(string serviceApplicationName)
        {
            application = serviceApplicationName;
            Settings = new ConversionJobSettings();
        }

        public SPUserToken UserToken { get; set; }
        public Guid SubscriptionId { get; set; }
        /// <summary>
        /// Neither Start nor the conversion reads these settings in this stub, so UpdateFields and
        /// OutputFormat change nothing, unlike Word Automation Services, where they control field
        /// updating and the output format.
        /// </summary>
        public ConversionJobSettings Settings { get; private set; }

        public void AddFile(string inputFile, string outputFile)
        {
            files.Add(new XElement("Item", new XAttribute("N", files.Count), new XAttribute("Input", inputFile), new XAttribute("Output", outputFile), new XAttribute("Status", "NotStarted")));
        }

        public void Start()
        {
            Store.Write(PathOf(id), new XElement("Job", new XAttribute("Id", id), new XAttribute("Application", application), new XAttribute("Subscription", SubscriptionId),
                new XAttribute("User", UserToken == null ? "" : UserToken.Login ?? ""), files));
        }

        private static string PathOf(Guid job)
        {
            return Store.Dir("word", job + ".xml");
        }

        internal static List<XElement> Jobs()
        {
            return Store.Locked(() => Directory.Exists(Store.Dir("word")) ? Directory.GetFiles(Store.Dir("word"), "*.xml").Select(f => XElement.Load(f)).ToList() : new List<XElement>());
        }

        /// <summary>Converts the files not yet started, one at a time, each claimed under the farm's lock.</summary>
        internal static void RunPending()
        {
            while (true)
            {
                XElement job = null, item = null;
                Store.Locked(() =>
                {
                    foreach (XElement j in Jobs())
                    {
                        item = j.Elements("Item").FirstOrDefault(i => Store.Attr(i, "Status") == "NotStarted");
                        if (item == null) continue;
                        job = j;
                        item.SetAttributeValue("Status", "InProgress");
                        Store.Write(PathOf(Store.Id(j)), j);
                        break;
                    }
                });
                if (item == null) return;
                string status = Convert(Store.Attr(item, "Input"), Store.Attr(item, "Output"), Store.Attr(job, "User")) ? "Succeeded" : "Failed";
                Store.Locked(() =>
                {
                    XElement j = Store.Read(PathOf(Store.Id(job)));
                    j.Elements("Item").First(i => Store.Attr(i, "N") == Store.Attr(item, "N")).SetAttributeValue("Status", status);
                    Store.Write(PathOf(Store.Id(job)), j);
                });
            }
        }

        private static bool Convert(string input, string output, string user)
        {
            string tmp = Path.Combine(Path.GetTempPath(), "wordconversion-" + Guid.NewGuid());
            Directory.CreateDirectory(tmp);
            try
            {
                SPUserToken token = user == "" ? null : new SPUserToken(Encoding.UTF8.GetBytes(user));
                using (SPSite site = new SPSite(input, token))
                using (SPWeb web = site.OpenWeb())
                {
                    SPFile source = (SPFile)web.GetFileOrFolderObject(input);
                    string src = Path.Combine(tmp, source.Name);
                    File.WriteAllBytes(src, source.OpenBinary(SPOpenBinaryOptions.None));
                    ProcessStartInfo psi = new ProcessStartInfo("soffice", "-env:UserInstallation=" + new Uri(Path.Combine(tmp, "profile")).AbsoluteUri +
                        " --headless --convert-to pdf --outdir \"" + tmp + "\" \"" + src + "\"");
                    psi.UseShellExecute = false;
                    using (Process p = Process.Start(psi))
                    {
                        if (!p.WaitForExit(300000)) p.Kill();
                    }
                    string pdf = Path.Combine(tmp, Path.GetFileNameWithoutExtension(src) + ".pdf");
                    if (!File.Exists(pdf)) return false;
                    int slash = output.LastIndexOf('/');
                    using (FileStream fs = File.OpenRead(pdf))
                        web.GetFolder(output.Substring(0, slash)).Files.Add(output.Substring(slash + 1), fs, true);
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Word conversion of " + input + " failed: " + e.Message);
                return false;
            }
            finally
            {
                try { Directory.Delete(tmp, true); }
                catch { }
            }
        }
    }

    public class ConversionJobStatus
    {
        private readonly XElement job;

        /// <summary>
        /// The service application name and subscription id are ignored in this stub and the job is
        /// found by its id alone, unlike Word Automation Services, which uses them to reach the job
        /// in that service application.
        /// </summary>
        public ConversionJobStatus(string serviceApplicationName, Guid jobId, Guid? subscriptionId)
        {
            job = ConversionJob.Jobs().FirstOrDefault(j => Store.Id(j) == jobId);
            if (job == null) throw new ArgumentException("Conversion job " + jobId + " not found.");
        }

        public int InProgress { get { return job.Elements("Item").Count(i => Store.Attr(i, "Status") == "InProgress"); } }
        public int NotStarted { get { return job.Elements("Item").Count(i => Store.Attr(i, "Status") == "NotStarted"); } }

        public static ReadOnlyCollection<ConversionJobInfo> GetAllActiveJobs(string serviceApplicationName, Guid? subscriptionId)
        {
            return ConversionJob.Jobs().Where(j => Store.Attr(j, "Application") == serviceApplicationName
                    && (subscriptionId == null || new Guid(Store.Attr(j, "Subscription")) == subscriptionId.Value)
                    && j.Elements("Item").Any(i => Store.Attr(i, "Status") == "NotStarted" || Store.Attr(i, "Status") == "InProgress"))
                .Select(j => new ConversionJobInfo(Store.Id(j))).ToList().AsReadOnly();
        }
    }
}
