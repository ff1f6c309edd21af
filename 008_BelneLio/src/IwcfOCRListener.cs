using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ServiceModel;


namespace BelneLio
{
    /// <summary>
    /// Operations a client calls on the OCR service; the delegates below carry the same parameters
    /// in the same order.
    /// </summary>
    [ServiceContract]
    public interface IwcfOCRListener
    {
        //tempPath
        [OperationContract]
        void SetTemporaryPath(string temporaryPath);

        //detailed log
        [OperationContract]
        void SetLogLevel(bool detailedLog);

        //Add single file to convert
        [OperationContract]
        void ConvertFile(string callerID, string inputFile, string outFile, string friendlyNameForLog,
                         string ocrLanguage1, string ocrLanguage2, bool convertIfAlreadyContainsText, bool highPriority,
                         string mergeID, int mergeTotal, int mergeOrder);

        //Add multiple file to convert into single PDF 
        [OperationContract]
        void ConvertPages(string callerID, List<string> inputPages, string outFile, string ocrLanguage1, string ocrLanguage2);

        //Get the count of converting tasks = Queued + Converting
        [OperationContract]
        int GetItemsInProgressCount();

        //Ready tasks get. Result should be destroyed after each use.
        [OperationContract]
        List<ConvertedDocument> ReadyItems(string callerID);

        //Ready task get. Result should be destroyed after each use.
        [OperationContract]
        ConvertedDocument NextReadyItem(string callerID);

        //get Insalled OCR languages
        [OperationContract]
        string[] GetInstalledLanguages();

        /// <summary>
        /// Lets a client write its own messages into the service log, flagged as error or info.
        /// </summary>
        [OperationContract]
        void WriteToLog(string sInfo, bool isError);  
    }

    /// <summary>
    /// One delegate per contract operation, used to pass each incoming call on to the code that
    /// handles it.
    /// </summary>
    public delegate void TempPathEvent(string tempPath);
    public delegate void SetLogLevelEvent(bool detailedLog);
    /// <summary>
    /// Mirrors ConvertFile; the merge values identify a group of inputs and this item's position in
    /// it.
    /// </summary>
    public delegate void IncomeEvent(string callerID, string inputFile, string outputFile, string friendlyNameForLog, string ocrLanguage1, 
                                                        string ocrLanguage2, bool convertIfAlreadyContainsText, bool highPriority, string mergeID, int mergeTotal, int mergeOrder);
    public delegate void IncomePagesEvent(string callerID, List<string> inputPages, string outputFile, string ocrLanguage1, string ocrLanguage2);
    public delegate int ActiveCountEvent();
    /// <summary>
    /// Returns one document per call; ReadyItemsEvent instead fills a list the caller supplies, so
    /// it returns nothing.
    /// </summary>
    public delegate ConvertedDocument NextReadyItemEvent(string callerID);
    public delegate void ReadyItemsEvent(string callerID, List<ConvertedDocument> listItems);
    public delegate string[] InstalledLanguagesEvent();
    public delegate void LogEvent(string sInfo, bool isError);
}
