// Stand-in for the PDF page renderer service (IwcfConverterListener, an outside product) that 008_BelneLio calls
// through svcPDFConverter: ConvertItem renders each page of the PDF into a PNG with Debian's pdftoppm, and
// ReadyItems / NextReadyItem hand the results to the caller that asked. It deletes neither the PDF nor the images.
// Start: mono PdfConverter.exe (address in PdfConverter.exe.config); runs until it is killed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;

namespace PdfConverter
{
    [ServiceContract]
    public interface IwcfConverterListener
    {
        [OperationContract]
        void ConvertItem(string callerID, string inputPDF, string friendlyNameForLog, string outPath, bool highPriority);

        [OperationContract]
        CompletedItem[] ReadyItems(string callerID);

        [OperationContract]
        CompletedItem NextReadyItem(string callerID);
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SyranoPDFConverter")]
    public class CompletedItem
    {
        [DataMember] public string CallerID { get; set; }
        [DataMember] public bool ConvertStatus { get; set; }
        [DataMember] public string FriendlyNameForLog { get; set; }
        [DataMember] public string[] GeneratedImages { get; set; }
        [DataMember] public string OriginPath { get; set; }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class wcfConverterListener : IwcfConverterListener
    {
        // Pages are rendered at the OCR resolution.
        private const int Resolution = 300;

        private readonly List<CompletedItem> queue = new List<CompletedItem>();
        private readonly List<CompletedItem> done = new List<CompletedItem>();
        private readonly Dictionary<CompletedItem, string> outPaths = new Dictionary<CompletedItem, string>();

        public wcfConverterListener()
        {
            new Thread(Work) { IsBackground = true }.Start();
        }

        public void ConvertItem(string callerID, string inputPDF, string friendlyNameForLog, string outPath, bool highPriority)
        {
            CompletedItem item = new CompletedItem { CallerID = callerID, OriginPath = inputPDF, FriendlyNameForLog = friendlyNameForLog };
            lock (queue)
            {
                outPaths[item] = outPath;
                queue.Insert(highPriority ? 0 : queue.Count, item);
                Monitor.Pulse(queue);
            }
        }

        public CompletedItem[] ReadyItems(string callerID)
        {
            lock (done)
            {
                CompletedItem[] items = done.Where(i => i.CallerID == callerID).ToArray();
                done.RemoveAll(i => i.CallerID == callerID);
                return items;
            }
        }

        public CompletedItem NextReadyItem(string callerID)
        {
            lock (done)
            {
                CompletedItem item = done.FirstOrDefault(i => i.CallerID == callerID);
                if (item != null) done.Remove(item);
                return item;
            }
        }

        private void Work()
        {
            while (true)
            {
                CompletedItem item;
                string outPath;
                lock (queue)
                {
                    while (queue.Count == 0) Monitor.Wait(queue);
                    item = queue[0];
                    queue.RemoveAt(0);
                    outPath = outPaths[item];
                    outPaths.Remove(item);
                }
                Render(item, outPath);
                lock (done) done.Add(item);
            }
        }

        // pdftoppm writes PREFIX-N.png (N zero-padded to the page count's width), so the names sort in page order.
        private static void Render(CompletedItem item, string outPath)
        {
            try
            {
                Directory.CreateDirectory(outPath);
                string prefix = Guid.NewGuid().ToString("N");
                ProcessStartInfo psi = new ProcessStartInfo("pdftoppm",
                    "-r " + Resolution + " -png \"" + item.OriginPath + "\" \"" + Path.Combine(outPath, prefix) + "\"")
                    { UseShellExecute = false, RedirectStandardError = true };
                using (Process p = Process.Start(psi))
                {
                    string error = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    item.GeneratedImages = Directory.GetFiles(outPath, prefix + "-*.png").OrderBy(f => f, StringComparer.Ordinal).ToArray();
                    item.ConvertStatus = p.ExitCode == 0 && item.GeneratedImages.Length > 0;
                    Console.WriteLine(item.OriginPath + ": " + item.GeneratedImages.Length + " pages " + error.Trim());
                }
            }
            catch (Exception e)
            {
                item.ConvertStatus = false;
                Console.WriteLine(item.OriginPath + ": " + e.Message);
            }
        }
    }

    static class Program
    {
        static void Main()
        {
            ServiceHost host = new ServiceHost(new wcfConverterListener(), new Uri[] { });
            host.Open();
            Console.WriteLine("PDF converter stand-in listening at " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
