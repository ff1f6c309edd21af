/*
 * Defines the data carried through an OCR spool, the delegate signatures for its events, and an
 * abstract engine base class. A SpoolInfo describes one request, optionally with the GUIDs and
 * token in SPSInfo. SpoolStatus and SpoolCount report on requests. BaseOCR holds the engine path,
 * temporary root and language list: setting EnginePath to non-blank text calls the subclass's
 * LoadEngine, setting Languages checks each entry with IsLanguageSupported, and Dispose calls
 * UnloadEngine. Subclasses supply the Convert call for a single SpoolInfo.
 */
using System;
using System.Collections.Generic;


namespace BaseOCRLib
{
    public enum wsLogLevel
    {
        wsLogMessage, wsLogWarning, wsLogError
    }

    public class SPSInfo
    {
        public Guid siteID;
        public Guid webID;
        public Guid listID;
        public Guid itemID;
        public bool deleteSourceItem;
        public string rootFolder;
        public byte[] userToken;
    }

    public class SpoolInfo
    {
        private string mWorkName = "";
        public string requestID;
        public string WorkName
        {
            get
            {
                // The name is created lazily and kept after the first read; assigning "" makes the
                // next read generate a fresh one.
                if (mWorkName == "")
                {
                    string guid = Guid.NewGuid().ToString().Replace("-", "");
                    // A hyphen-free GUID has 32 hex characters, and Substring(1, 30) drops the
                    // first and last, so the name is always 30 characters long.
                    mWorkName = guid.Substring(1, guid.Length - 2);
                }
                return mWorkName;
            }
            set { mWorkName = value; }
        }
        public string inputFile = "";
        public string outputDocName;
        private string mInputDir = "";
        public string convertedFile = "";
        public string languages;
        public SPSInfo spsData = null;
        public bool deleteSourceFile = true;
        public bool ocrcompleted;

        public bool completed;
        public string result;
        public DateTime dtCompleted;
        public string InputDir
        {
            get { return mInputDir; }
            set
            {
                // Ensures a trailing separator so file names can be appended directly; null and ""
                // are stored unchanged.
                if (!string.IsNullOrEmpty(value) && !value.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) value = value + System.IO.Path.DirectorySeparatorChar;
                mInputDir = value;
            }
        }

    }

    public class SpoolStatus
    {
        public string requestID;
        public bool completed;
        public string result;
        public bool exists;
    }

    public class SpoolCount
    {
        public int WaitingItemsCount;
    }

    public delegate void ConvertEvent(SpoolInfo info);
    public delegate void LogEvent(string sInfo, wsLogLevel level);
    public delegate void RemoveFromQueueEvent(string requestID);
    public delegate void StatusEvent(SpoolStatus status);
    public delegate void WaitingItemsEvent(SpoolCount info);
    public delegate void LanguagesEvent(SortedDictionary<string, string> langs);

    public abstract class BaseOCR : IDisposable
    {
        private string mEnginePath;
        private string mTemporaryRootPath;
        private string mLanguages = "";

        public event LogEvent LogInfo;
        public string Languages
        {
            get
            {
                return mLanguages;
            }
            set
            {
                mLanguages = value;
                // Entries are passed on untrimmed, so "eng, deu" queries " deu". A null value
                // throws here, and "" yields a single empty entry.
                string[] languages = mLanguages.Split(',');
                if (languagesList == null) languagesList = new List<string>();
                else languagesList.Clear();
                // PerformOCR starts true and turns false if any entry is unsupported, while the
                // supported entries are still kept. For example, "eng,xyz" with xyz unsupported
                // leaves languagesList = [eng] and PerformOCR false.
                PerformOCR = true;
                foreach (string lang in languages)
                {
                    if (!IsLanguageSupported(lang)) PerformOCR = false;
                    else languagesList.Add(lang);
                }
            }
        }
        public string TemporaryRootPath
        {
            get
            {
                return mTemporaryRootPath;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Follows the same trailing-separator rule as SpoolInfo.InputDir.
                    if (!value.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) value = value + System.IO.Path.DirectorySeparatorChar;
                }
                mTemporaryRootPath = value;
            }
        }
        public bool IsTrial { get; set; }
        public string EnginePath
        {
            get { return mEnginePath; }
            set
            {
                mEnginePath = value;
                // A null value throws at Trim, and whitespace-only text is stored without loading.
                // Each non-blank assignment calls LoadEngine again without calling UnloadEngine
                // first.
                if (mEnginePath.Trim() != "")
                    LoadEngine();
            }
        }
        protected bool PerformOCR { get; set; }
        protected List<string> languagesList = null;
        public BaseOCR()
        {

        }
        public BaseOCR(string trialRec, string pathToEngine, string languages)
        {

            // EnginePath is assigned first so the engine is loaded before Languages calls
            // IsLanguageSupported. Both overrides run before any derived constructor body.
            EnginePath = pathToEngine;
            Languages = languages;
        }
        protected void WriteToLog(string sInfo, wsLogLevel infoLevel)
        {
            // If no handler is subscribed, the message is silently dropped.
            if (LogInfo != null) LogInfo(sInfo, infoLevel);
        }
        protected abstract void LoadEngine();
        protected abstract void UnloadEngine();
        public abstract string Convert(SpoolInfo item);
        public abstract void SupportedLanguages(SortedDictionary<string, string> lst);
        public abstract bool IsLanguageSupported(string lang);


        /// <summary>
        /// Dispose only unloads the engine. Overrides that release more resources should still call
        /// the base.
        /// </summary>
        public virtual void Dispose()
        {
            UnloadEngine();
        }
    }
}
