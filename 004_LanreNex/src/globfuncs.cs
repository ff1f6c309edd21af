using System;
using System.IO;
using BaseOCRLib;

namespace WcfScanSpooler
{
    public class globfuncs
    {
        private static object loglocker = new object();

        /// <summary>
        /// The folder of the service's assembly; Temporary and Log are kept under it.
        /// </summary>
        public static string AppFolder
        {
            get { return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// Writes one line into Log/year_month_day.log beside the service. Without logAllEvents only
        /// errors are written. A failed write is dropped.
        /// </summary>
        public static void WriteToLog(bool logAllEvents, string sInfo, wsLogLevel level)
        {
            if (!logAllEvents && level != wsLogLevel.wsLogError) return;
            try
            {
                lock (loglocker)
                {
                    string logFolder = Path.Combine(AppFolder, "Log");
                    if (!Directory.Exists(logFolder)) Directory.CreateDirectory(logFolder);
                    string logPath = Path.Combine(logFolder, DateTime.Today.Year.ToString() + "_" + DateTime.Today.Month.ToString() + "_" +
                        DateTime.Today.Day.ToString() + ".log");
                    string timeStamp = DateTime.Now.ToString("HH:mm:ss  ");
                    if (level == wsLogLevel.wsLogError) timeStamp += "ERROR:  ";
                    else if (level == wsLogLevel.wsLogWarning) timeStamp += "WARNING:  ";
                    using (FileStream fs = new FileStream(logPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine(timeStamp + sInfo);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
