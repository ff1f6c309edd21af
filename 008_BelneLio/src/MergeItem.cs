/*
 * Collects the OCRPreparator items that share one merge ID and writes them into a single PDF. The
 * constructor fixes how many documents to expect. ReadyToMerge turns true once the added items
 * plus errorDocsCount reach that number. Execute then writes the items to one LorlevoPDF in
 * ascending MergeOrderNumber and takes the output path and names from the first item. It empties
 * the queue as it goes and returns that first item.
 */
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
                // Example: totalDocs 3, two preparators added and one error counted gives 3 == 2 +
                // 1, so the merge is ready. Execute empties the queue, so afterwards this holds
                // only if every document failed.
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
        /// <summary>
        /// Documents counted here are never added, but they still count toward ReadyToMerge.
        /// </summary>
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
            ZalleNo.LorlevoPDF mergePDF = null;
            OCRPreparator firstPreparator = null;

            try
            {
                while (itemsQueue.Count > 0)
                {
                    // Ties keep the earlier-added item because the comparison is strict. Only
                    // order numbers below 100000 can be selected.
                    int lowestOrder = 100000;
                    OCRPreparator nextItem = null;
                    for (int idx = 0; idx < itemsQueue.Count; idx++)
                    {
                        if (itemsQueue[idx].MergeOrderNumber < lowestOrder)
                        {
                            lowestOrder = itemsQueue[idx].MergeOrderNumber;
                            nextItem = itemsQueue[idx];
                        }
                    }
                    // The lowest-ordered item sets the merged output path and the names logged for
                    // the whole merge. The writer is opened only once.
                    if (firstPreparator == null)
                    {
                        firstPreparator = nextItem;
                        OutputFileName = firstPreparator.OutputFileName;
                        FriendlyNameForLog = firstPreparator.FriendlyNameForLog;
                        InputFileName = firstPreparator.InputFileName;

                        Log("MergeItem.Execute. Start write PDF. MergeID " + MergeID + " FriendlyName  " + FriendlyNameForLog +" output: " + OutputFileName, false);
                        mergePDF = new LorlevoPDF(firstPreparator.OutputFileName);
                        mergePDF.BeginWrite();
                    }

                    Log("MergeItem.Execute. MergeID " + MergeID + " FriendlyName  " + FriendlyNameForLog + " writing item with friendly name: " + nextItem.FriendlyNameForLog, false);
                    nextItem.ExecuteMerge(mergePDF);

                    System.Threading.Thread.Sleep(500);

                    // Page files are deleted only for PDF sources, and only after ExecuteMerge has
                    // returned.
                    if (nextItem.SourceWasPDF) nextItem.DeletePages();
                    itemsQueue.Remove(nextItem);
                }
            }
            finally
            {
                // Nothing was written when every document of the merge failed.
                if (mergePDF != null) mergePDF.EndWrite();
            }


            // Null when the queue was empty on entry.
            return firstPreparator;
        }
    }
}
