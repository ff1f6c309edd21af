// Stand-in for SharePoint's timer service (not Microsoft's code): every few seconds it reads the farm's timer
// jobs (those of the web applications and of the services) and runs each one whose SPMinuteSchedule interval
// has come round, calling Execute as the timer service would. The farm folder is $LORLEVO_SP_FARM.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.SharePoint.Administration;

namespace SharePointTimer
{
    static class Program
    {
        static void Main()
        {
            Dictionary<string, long> lastSlot = new Dictionary<string, long>();
            while (true)
            {
                List<SPJobDefinition> jobs = SPWebService.ContentService.WebApplications.SelectMany(a => a.JobDefinitions)
                    .Concat(SPFarm.Local.Services.SelectMany(s => s.JobDefinitions)).ToList();
                foreach (SPJobDefinition job in jobs)
                {
                    int interval = job.Schedule != null && job.Schedule.Interval > 0 ? job.Schedule.Interval : 1;
                    long slot = DateTime.Now.Ticks / TimeSpan.TicksPerMinute / interval;
                    string key = job.TypeName + "|" + job.Name;
                    long last;
                    if (!lastSlot.TryGetValue(key, out last)) last = slot;
                    lastSlot[key] = slot;
                    if (slot == last) continue;
                    Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " running " + job.Name);
                    try { job.Execute(Guid.Empty); }
                    catch (Exception e) { Console.Error.WriteLine(job.Name + " failed: " + e); }
                }
                Thread.Sleep(5000);
            }
        }
    }
}
