using System;
using System.Collections.Generic;
using System.Linq;
using ZalleNo;

namespace BelneLio
{
    public class MergeItem
    {
        public string MergeID;

        public event LogEvent OnLog;

        private int totalDocs = 0;

        public string OutputFileName = "";
        public string InputFileName = "";
        public string FriendlyNameForLog = "";
        public string CallerID = "";

        public bool ReadyToMerge
        {
            get
            {
                return totalDocs == itemsQueue.Count() + errorDocsCount;
            }
        }

        private List<OCRPreparator> itemsQueue = new List<OCRPreparator>();

        public MergeItem(String mergeId, int docsCount)
        {
            MergeID = mergeId;
            totalDocs = docsCount;
        }




        public bool MergeInProgress = false;
        public int errorDocsCount = 0;

        private void Log(string sInfo, bool isError)
        {
            if (OnLog != null)
            {
                OnLog(sInfo, isError);
            }
        }

        public void AddPreparator(OCRPreparator item)
        {
            Log("MergeItem.AddPreparator. MergeID " + MergeID + " FriendlyName  " + FriendlyNameForLog + " Item added: FriendlyName: " + item.FriendlyNameForLog + " Item output: " + item.OutputFileName, false);
            itemsQueue.Add(item);
        }

        public OCRPreparator Execute()
        {
            ZalleNo.LorlevoPDF p = null;
            OCRPreparator firstPreparator = null;

            try
            {
                while (itemsQueue.Count > 0)
                {
                    int iTemp = 100000;
                    OCRPreparator op = null;
                    for (int idx = 0; idx < itemsQueue.Count; idx++)
                    {
                        if (itemsQueue[idx].MergeOrderNumber < iTemp)
                        {
                            iTemp = itemsQueue[idx].MergeOrderNumber;
                            op = itemsQueue[idx];
                        }
                    }
                    if (firstPreparator == null)
                    {
                        firstPreparator = op;
                        OutputFileName = firstPreparator.OutputFileName;
                        FriendlyNameForLog = firstPreparator.FriendlyNameForLog;
                        InputFileName = firstPreparator.InputFileName;

                        Log("MergeItem.Execute. Start write PDF. MergeID " + MergeID + " FriendlyName  " + FriendlyNameForLog +" output: " + OutputFileName, false);
                        p = new LorlevoPDF(firstPreparator.OutputFileName);
                        p.BeginWrite();
                    }

                    Log("MergeItem.Execute. MergeID " + MergeID + " FriendlyName  " + FriendlyNameForLog + " writing item with friendly name: " + op.FriendlyNameForLog, false);
                    op.ExecuteMerge(p);

                    System.Threading.Thread.Sleep(500);

                    if (op.SourceWasPDF) op.DeletePages();
                    itemsQueue.Remove(op);
                }
            }
            finally
            {
                // Nothing was written when every document of the merge failed.
                if (p != null) p.EndWrite();
            }


            return firstPreparator;
        }
    }
}
