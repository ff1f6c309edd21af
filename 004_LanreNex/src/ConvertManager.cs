using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using BaseOCRLib;

namespace WcfScanSpooler
{
    /// <summary>
    /// Converts the waiting items of the shared queue one at a time with the TalriRio engine. An
    /// item bound for SharePoint is left to the SharePointManager once converted; any other item,
    /// and one whose conversion failed, is completed with the engine's result.
    /// </summary>
    public class ConvertManager
    {
        public List<SpoolInfo> WorkQueue;
        public object lockObject;
        public bool StopRequest = false;

        private TalriRio.TalriRio engine;
        private bool mLogAllEvents;

        public ConvertManager()
        {
            mLogAllEvents = ConfigurationManager.AppSettings["LogLevel"] == "1";
            engine = new TalriRio.TalriRio();
            engine.LogInfo += new LogEvent(engine_LogInfo);
        }

        private void engine_LogInfo(string sInfo, wsLogLevel level)
        {
            globfuncs.WriteToLog(mLogAllEvents, sInfo, level);
        }

        public void Run()
        {
            while (!StopRequest)
            {
                SpoolInfo item;
                lock (lockObject) item = WorkQueue.Find(si => !si.ocrcompleted && !si.completed);
                if (item == null)
                {
                    Thread.Sleep(500);
                    continue;
                }

                // The conversion runs outside the lock so status calls are answered meanwhile.
                string result;
                try
                {
                    result = engine.Convert(item);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                }
                globfuncs.WriteToLog(mLogAllEvents, "ConvertManager. " + item.requestID + ": " + result, result == "OK" ? wsLogLevel.wsLogMessage : wsLogLevel.wsLogError);

                lock (lockObject)
                {
                    item.result = result;
                    item.ocrcompleted = true;
                    if (item.spsData == null || result != "OK")
                    {
                        item.completed = true;
                        item.dtCompleted = DateTime.Now;
                    }
                }
            }
        }

        public void GetSupportedLanguages(SortedDictionary<string, string> langs)
        {
            engine.SupportedLanguages(langs);
        }
    }
}
