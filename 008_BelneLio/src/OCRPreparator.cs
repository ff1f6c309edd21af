/*
 * Turns a list of page image files into a searchable PDF by running OCR on each page and writing
 * the page image together with its recognised text. A caller sets the properties, adds pages with
 * AddPage, and then calls Execute to create OutputFileName or ExecuteMerge to append pages to a
 * PDF that another owner opens and closes. If any added page is a TIFF, the whole job goes through
 * ExecuteTif, which splits frames with PrepareImages and skips failed pages. Otherwise
 * ExecuteCommon processes the pages directly and stops at the first error. The outcome is reported
 * through ConvertStatus, ErrorMessage, ResultSeconds and OnLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using eDocDefinitions;
using ZalleNo;


namespace BelneLio
{
    public class OCRPreparator
    {
        //Events
        public event LogEvent OnLog;

        //Properties & fields common for both types of jobs
        private string mTempPath;
        /// <summary>
        /// The setter adds the directory separator when it is missing, so "C:\temp" becomes
        /// "C:\temp\" and temporary names can be built by plain concatenation; null or empty is
        /// stored unchanged.
        /// </summary>
        public string TemporaryPath
        {
            get { return mTempPath; }
            set
            {
                mTempPath = value;
                if (!string.IsNullOrEmpty(mTempPath) && !mTempPath.EndsWith(Fix64Redirection.gslash))
                    mTempPath += Fix64Redirection.gslash;
            }
        }

        public string CallerID { get; set; }        


        private string mFriendlyName;
        /// <summary>
        /// Falls back to InputFileName when no friendly name was set or it was set to empty.
        /// </summary>
        public string FriendlyNameForLog
        {
            get
            {
                if (!string.IsNullOrEmpty(mFriendlyName))
                    return mFriendlyName;
                else
                    return InputFileName;
            }
            set
            {
                mFriendlyName = value;
            }
        }

        public string InputFileName { get; set; }
        public DateTime Created { get; set; }
        public string OutputFileName { get; set; }        
        public bool SourceWasPDF { get; set; }
        public LorlevoLanguage OCRLanguage1 { get; set; }
        public LorlevoLanguage OCRLanguage2 { get; set; }
        public bool ConvertStatus { get; set; }
        public int MergeOrderNumber { get; set; }
        public string Watermark1 { get; set; }
        public string Watermark2 { get; set; }
        public string ErrorMessage { get; set; }
        public int ResultSeconds { get; set; }

        /// <summary>
        /// Page files in the order they become PDF pages; AddPage fills this list, and DeletePages
        /// removes the files but keeps the entries.
        /// </summary>
        List<string> pages = new List<string>();

        //if set, pages will be written to this LorlevoPDF,
        //instead of using outputFile to (re)create a file
        private LorlevoPDF mMergePDF = null;
        /// <summary>
        /// AddPage sets this once any page has a .tif-style extension, and nothing clears it, so a
        /// single TIFF sends every page of the job through ExecuteTif.
        /// </summary>
        private bool pagesContainsTif = false;

        public OCRPreparator()
        {
            Created = DateTime.Now;
        }


        /// <summary>
        /// These percentages, 70 and 20 by default, are used only by ExecuteCommon when
        /// SourceWasPDF is set, to make the reduced JPEG that is written as the visible page.
        /// </summary>
        public int ImageFromPDFResizePercent { get { return mImageFromPDFResizePercent; } set { mImageFromPDFResizePercent = value; } }
        public int ImageFromPDFQualityPercent { get { return mImageFromPDFQualityPercent; } set { mImageFromPDFQualityPercent = value; } }
        private int mImageFromPDFResizePercent = 70;
        private int mImageFromPDFQualityPercent = 20;

        /// <summary>
        /// The extension is lower-cased before the prefix test, so ".TIF" and ".tiff" both count; a
        /// path without an extension does not.
        /// </summary>
        public void AddPage(string filePath)
        {
            pages.Add(filePath);
            if (Path.GetExtension(filePath).ToLower().StartsWith(".tif"))
                pagesContainsTif = true;
        }

        /// <summary>
        /// Only InputFileName is checked for existence; the page files are opened later. When that
        /// file is missing, the status and message are set and no page is processed.
        /// </summary>
        public void Execute()
        {
            if (!File.Exists(InputFileName))
            {
                ConvertStatus = false;
                ErrorMessage = "File " + InputFileName + " does not exist";
                Log("OCRPreparator. Execute. Item: " + FriendlyNameForLog + "; File " + InputFileName + " does not exist", true);
                return;
            }

            Log("OCRPreparator. Execute. Item " + FriendlyNameForLog, false);

            if (pagesContainsTif) ExecuteTif();
            else ExecuteCommon();

            // Blocks the caller three more seconds after every conversion that got past the
            // existence check, whether it succeeded or not.
            System.Threading.Thread.Sleep(3000);
        }

        /// <summary>
        /// Skips the input-file check and stores the shared PDF in mMergePDF, which stays set after
        /// the call, so neither helper begins or ends that PDF.
        /// </summary>
        public void ExecuteMerge(LorlevoPDF mergePDF)
        {
            mMergePDF = mergePDF;

            Log("OCRPreparator. ExecuteMerge. Item " + FriendlyNameForLog, false);

            if (pagesContainsTif) ExecuteTif();
            else ExecuteCommon();

            System.Threading.Thread.Sleep(3000);
        }

        /// <summary>
        /// Drops the message when no handler is attached.
        /// </summary>
        private void Log(string sInfo, bool isError)
        {
            if (this.OnLog != null)
                OnLog(sInfo, isError);
        }

        /// <summary>
        /// Processes the pages in order and stops at the first exception. The catch below sets
        /// ConvertStatus false and keeps the message, while the nested finally blocks still end the
        /// PDF and close the engine.
        /// </summary>
        private void ExecuteCommon()
        {
            Log("OCRPreparator. ExecuteCommon Start. Item " + FriendlyNameForLog, false);
            ConvertStatus = false;
            DateTime startTime = DateTime.Now;

            ImageHelper imgHelper = null;
            LorlevoOCR ocrEngine = null;
            LorlevoPDF writeToPDF = null;
            int iConverted = 0;

            try
            {
                imgHelper = new ImageHelper();
                ocrEngine = new LorlevoOCR();

                try
                {                    
                    // Initialisation sits inside the try whose finally calls CloseEngine, so the
                    // engine is closed even when initialisation or any page fails.
                    ocrEngine.InitEngine(OCRLanguage1, OCRLanguage2);

                    // Only a PDF created here is begun here and ended in the finally below; a
                    // merge target stays open for its owner.
                    if (mMergePDF == null)
                    {
                        writeToPDF = new LorlevoPDF(OutputFileName);
                        writeToPDF.BeginWrite();
                    }
                    else writeToPDF = mMergePDF;                

                    try
                    {
                        //process each page
                        foreach (string sFile in pages)
                        {
                            Bitmap BMPFromPDF = null;
                            // The name is unique for each page. This file is only created and read
                            // when SourceWasPDF is set, and it is deleted once the page is
                            // written.
                            string tempFile = mTempPath + Guid.NewGuid().ToString() + ".jpg";
                            if (SourceWasPDF)
                            {
                                //to jpeg. Use first to prepare image and then compress the result into low quality file from which OCR will be performed.                        
                                imgHelper.ScaleJPGByResolution(sFile, tempFile, mImageFromPDFResizePercent, mImageFromPDFQualityPercent);
                            }

                            // origImage is the page as loaded, and srcImage is the version
                            // prepared for OCR. srcImage is saved to a temporary file with the
                            // page's own extension because ProcessImage takes a file path.
                            using (Bitmap origImage = (Bitmap)Bitmap.FromFile(sFile))
                            {
                                using (Bitmap srcImage = imgHelper.ImageForOCR(origImage, false))
                                {
                                    string extension = Path.GetExtension(sFile);
                                    //prepare temp file
                                    string ocrTempFile = mTempPath + Guid.NewGuid().ToString() + extension;
                                    imgHelper.SaveImage(srcImage, ocrTempFile, srcImage.PixelFormat, false);
                                    try
                                    {
                                        //OCR
                                        OCRResult attrs = ocrEngine.ProcessImage(ocrTempFile, OcrType.otHOCR, false);
                                        //write output
                                        try
                                        {
                                            // For pages that came from a PDF, the reduced JPEG
                                            // becomes the visible image; otherwise the original
                                            // bitmap does. srcImage is passed alongside in both
                                            // cases.
                                            if (SourceWasPDF)
                                            {
                                                BMPFromPDF = (Bitmap)Bitmap.FromFile(tempFile);
                                                writeToPDF.WritePage(BMPFromPDF, srcImage, extension, attrs, Watermark1, Watermark2);
                                            }
                                            else
                                            {
                                                writeToPDF.WritePage(origImage, srcImage, extension, attrs, Watermark1, Watermark2);
                                            }
                                        }
                                        finally
                                        {

                                            // The bitmap is disposed first so it releases its hold
                                            // on the temporary JPEG before the delete; delete
                                            // errors are ignored.
                                            if (SourceWasPDF)
                                            {
                                                if (BMPFromPDF != null)
                                                    BMPFromPDF.Dispose();
                                                BMPFromPDF = null;
                                                try { File.Delete(tempFile); }
                                                catch { }
                                            }
                                        }
                                        // Counts written pages; this line is reached only when
                                        // WritePage did not throw.
                                        iConverted++;
                                    }
                                    finally
                                    {
                                        try { File.Delete(ocrTempFile); }
                                        catch { }
                                    }

                                } //srcImage disposed

                            } //origImage disposed

                            // Pauses 500 ms only while iConverted is below Count-1. With three
                            // pages, it pauses after the first page (1<2) but not after the second
                            // (2<2 is false) or the third.
                            if (pages.Count > 1 && iConverted < pages.Count - 1)
                                System.Threading.Thread.Sleep(500);
                        }
                    }
                    finally
                    {
                        // Runs even when a page throws, so a PDF created here is still ended; a
                        // merge PDF is left to its owner.
                        if (mMergePDF == null)
                            writeToPDF.EndWrite();
                    }

                }
                finally
                {
                    ocrEngine.CloseEngine();
                }

                // Reached only when no page, EndWrite or CloseEngine threw.
                ConvertStatus = true;
            }
            catch (Exception e)
            {
                ConvertStatus = false;
                ErrorMessage = e.Message;
                Log("OCRPreparator. ExecuteCommon. Item " + FriendlyNameForLog + " conversion failed: " + e.Message, true);
            }
            // Measured on both success and failure; the cast truncates, so 4.9 seconds is stored
            // as 4.
            TimeSpan span = DateTime.Now - startTime;
            ResultSeconds = (int)span.TotalSeconds;
            Log("OCRPreparator. ExecuteCommon End. Item " + FriendlyNameForLog + "; seconds elapsed: " + span.TotalSeconds.ToString(), false);

        }

        /// <summary>
        /// Works like ExecuteCommon but tolerates bad pages. When PrepareImages fails, that file is
        /// skipped unless it is the only page. An OCR or write failure is fatal only when the job
        /// is one file with one frame.
        /// </summary>
        private void ExecuteTif()
        {
            //ConvertStatus can be set true for partially converted file
            ConvertStatus = false;
            Log("OCRPreparator. ExecuteTif Start. Item " + FriendlyNameForLog, false);

            DateTime startTime = DateTime.Now;

            // Every ImageSet the loop reaches is added here, so the outer finally deletes its
            // temporary files whether the job succeeds or fails.
            List<ImageSet> forDeleting = new List<ImageSet>();

            try
            {                                
                LorlevoOCR ocrEngine = new LorlevoOCR();

                try
                {

                    Log("OCRPreparator. ExecuteTif Init engine " + FriendlyNameForLog, false);
                    ocrEngine.InitEngine(OCRLanguage1, OCRLanguage2);

                    LorlevoPDF writeToPDF;
                    if (mMergePDF == null)
                    {
                        writeToPDF = new LorlevoPDF(OutputFileName);
                        writeToPDF.BeginWrite();
                    }
                    else
                        writeToPDF = mMergePDF;

                    try
                    {
                        foreach (string sFile in pages)
                        {
                            //file to be appended to writeToPDF by this input file
                            //normally, it is a single file, however the input file can be a multi-tiff
                            List<ImageSet> images = null;

                            try
                            {
                                Log("OCRPreparator. PrepareImages " + FriendlyNameForLog, false);
                                // With one page, the error is rethrown and fails the item. With
                                // several pages, the failure is logged and the page is skipped
                                // because images stays null.
                                images = PrepareImages(sFile);
                            }
                            catch (Exception e)
                            {
                                //if multipage, we skip the failed page
                                if (pages.Count == 1)
                                {
                                    Log("OCRPreparator. PrepareImages failed " + FriendlyNameForLog + ": " + e.Message, false);
                                    throw new ApplicationException(e.Message);
                                }
                                else
                                {
                                    Log("OCRPreparator. ExecuteTif. Item " + FriendlyNameForLog + " PrepareImages failed. Excluding page. " + e.Message, true);
                                }
                            }                            

                            if (images == null)
                                continue;

                            //process each page
                            foreach (ImageSet currentImages in images)
                            {
                                // Added before OCR so the temporary files are removed even if OCR
                                // or writing fails.
                                forDeleting.Add(currentImages);

                                //OCR
                                OCRResult attrs = null;
                                // On an OCR failure, attrs stays null and the page is still
                                // written below; only a job of one file with one frame fails the
                                // item instead.
                                try
                                {                                    
                                    attrs = ocrEngine.ProcessImage(currentImages.OcrImage, OcrType.otHOCR, false);
                                }
                                catch (Exception e)
                                {
                                    Log("OCRPreparator. ExecuteTif. Item " + FriendlyNameForLog + " OCR failed. " + e.Message, true);
                                    if (pages.Count == 1 && images.Count == 1)
                                        throw new ApplicationException(e.Message);
                                }

                                //write output
                                try
                                {
                                    // A failed write is logged and that page is left out of the
                                    // PDF, except in the one-file, one-frame case, which rethrows.
                                    writeToPDF.WritePage(currentImages, attrs, Watermark1, Watermark2);                                    
                                }
                                catch (Exception e)
                                {
                                    Log("OCRPreparator. ExecuteTif. Item " + FriendlyNameForLog + " write page failed. " + e.Message, true);
                                    if (pages.Count == 1 && images.Count == 1)
                                        throw new ApplicationException(e.Message);
                                }
                            }

                        } //one image (page) processed


                    }
                    finally
                    {

                        if (mMergePDF == null)
                            writeToPDF.EndWrite();
                    }

                }
                finally
                {
                    ocrEngine.CloseEngine();
                }

                ConvertStatus = true;
            }
            catch (Exception e)
            {
                ConvertStatus = false;                
                ErrorMessage = e.Message;
                Log("OCRPreparator. ExecuteTif. Item " + FriendlyNameForLog + " conversion failed " + e.Message, true);
            }
            finally
            {
                // Removes both the OCR copy and the prepared copy of each set; a failure on one
                // set is swallowed and the loop continues.
                foreach (ImageSet currentImages in forDeleting)
                {
                    try
                    {
                        if (File.Exists(currentImages.OriginalImage))
                            File.Delete(currentImages.OriginalImage);
                        if (File.Exists(currentImages.OcrImage))
                            File.Delete(currentImages.OcrImage);
                    }
                    catch { }
                }
            }

            //ConvertStatus can be true for partially converted file
            TimeSpan span = DateTime.Now - startTime;
            ResultSeconds = (int)span.TotalSeconds;
            Log("OCRPreparator. ExecuteTif End. Item " + FriendlyNameForLog + "; seconds elapsed: " + span.TotalSeconds.ToString(), false);
        }

        /// <summary>
        /// Deletes the input page files themselves, not the temporary files; errors are ignored and
        /// the list is kept.
        /// </summary>
        public void DeletePages()
        {
            foreach (string s in pages)
            {
                try
                {
                    if (File.Exists(s))
                        File.Delete(s);

                }
                catch { }
            }
        }

        /// <summary>
        /// Writes each frame of sFile as an ImageSet of two temporary files. Each name is
        /// TemporaryPath, then "c_" or "o_", the base name, "_", the frame index, and an extension
        /// chosen from the pixel format. For example, a three-frame "scan.tif" gives c_scan_0,
        /// c_scan_1 and c_scan_2, plus matching o_ names.
        /// </summary>
        private List<ImageSet> PrepareImages(string sFile)
        {
            List<ImageSet> imagesToBeProcessed = new List<ImageSet>();
            ImageHelper helper = new ImageHelper();

            //Decide extension
            string extension;
            // The pixel format and extension are read once per file and reused for every frame.
            PixelFormat pf = helper.GetPixelFormat(sFile);
            extension = helper.ExtensionFromPixelFormat(sFile, pf);
            string originalExtension = Path.GetExtension(sFile).ToLower();
            // The first set is created before the branch so that frame 0 and non-TIFF input reuse
            // it; a non-TIFF file yields exactly one set.
            ImageSet image = new ImageSet();
            imagesToBeProcessed.Add(image);
            //Get output names
            image.OriginalImage = TemporaryPath + "c_" + Path.GetFileNameWithoutExtension(sFile) + "_" + "0" + extension;

            image.OcrImage = TemporaryPath + "o_" + Path.GetFileNameWithoutExtension(sFile) + "_" + "0" + extension;

            if (originalExtension.StartsWith(".tif"))
            {
                using (Image tiffImage = Image.FromFile(sFile))
                {
                    int totalPages = tiffImage.GetFrameCount(FrameDimension.Page);
                    for (int i = 0; i < totalPages; i++)
                    {
                        if (i > 0)
                        {
                            image = new ImageSet();
                            image.OriginalImage = TemporaryPath + "c_" + Path.GetFileNameWithoutExtension(sFile) + "_" + i.ToString() + extension;
                            image.OcrImage = TemporaryPath + "o_" + Path.GetFileNameWithoutExtension(sFile) + "_" + i.ToString() + extension;
                            imagesToBeProcessed.Add(image);
                        }
                        // Selecting the frame before the cast makes SaveImageSet see that frame's
                        // pixels.
                        tiffImage.SelectActiveFrame(FrameDimension.Page, i);

                        // The final argument is true only for a single-frame TIFF.
                        helper.SaveImageSet(image, (Bitmap)tiffImage, sFile, pf, false, false, totalPages == 1);

                    }
                }
            }
            else
            {
                // A non-TIFF image is treated as a single frame with index 0.
                using (Image sourceImage = Image.FromFile(sFile))
                {
                    //create modified images
                    helper.SaveImageSet(image, (Bitmap)sourceImage, sFile, pf, false, false);
                }
            }
            
            return imagesToBeProcessed;
        }
    }
}
