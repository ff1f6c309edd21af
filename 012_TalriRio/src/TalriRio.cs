/*
 * Turns a spooled input file (a single image, a multi-page TIFF or a PDF) into a searchable PDF by
 * rendering each page to a pair of JPEG files and passing them one by one to MultiPagePDFOCR.
 * Convert drives the flow. PrepareImages fills a list of ImageSet pairs. The first and optional
 * second language from the semicolon-separated item.languages are then checked against the
 * language pack folder, and pages are written between BeginWrite and EndWrite. A PDF is first
 * rendered by an external converter run through ExecuteCommand, and by the PdfFocus library only
 * when that yields no pages. Working files are named from item.WorkName inside item.InputDir, so
 * cleanup can delete them by wildcard.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BaseOCRLib;
using GarraLix;
using ZalleNo;
using LorlevoLanguage = eDocDefinitions.LorlevoLanguage;
using System.IO;
using System.Reflection;
using System.Drawing.Imaging;
using System.Diagnostics;

namespace TalriRio
{
    /// <summary>
    /// Holds no fields of its own; everything a conversion needs comes from the SpoolInfo passed to
    /// Convert and the files it names on disk.
    /// </summary>
    public class TalriRio: BaseOCRLib.BaseOCR, IDisposable
    {
        public TalriRio(string trialRec, string pathToEngine, string languages)
            : base(trialRec, pathToEngine, languages)
        {
            
        }

        public TalriRio()
            : base()
        {

        }

        /// <summary>
        /// Left empty because no engine is kept between calls; each Convert creates its own
        /// MultiPagePDFOCR and closes it before returning.
        /// </summary>
        protected override void LoadEngine()
        {
        }

        protected override void UnloadEngine()
        {
        }
        /// <summary>
        /// A language counts as installed when its .traineddata file, named by OCR.GetLanguageName,
        /// exists; the file is not opened or checked further.
        /// </summary>
        private bool LanguageInstalled(LorlevoLanguage lang)
        {
            // Only the assembly's folder is kept; the language packs are looked up under
            // ocr/tessdata beside it.
            string sAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string sPath = Path.Combine(sAppPath, "ocr", "tessdata", OCR.GetLanguageName(lang) + ".traineddata");
            return File.Exists(sPath);
        }
        /// <summary>
        /// Lists the languages found as .traineddata files in the ocr/tessdata folder beside the
        /// assembly. Directory.GetFiles throws if that folder does not exist.
        /// </summary>
        public override void SupportedLanguages(SortedDictionary<string, string> lst)
        {
            string sAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string folder = Path.Combine(sAppPath, "ocr", "tessdata");
            string[] files = System.IO.Directory.GetFiles(folder, "*.traineddata");
            foreach (string s in files)
            {
                string sLang = OCR.FileNameToLanguage(System.IO.Path.GetFileNameWithoutExtension(s));
                // Names the mapper does not recognise come back as UNKNOWN and are skipped. The
                // display value upper-cases only the first letter, so ENGLISH is shown as English.
                // Because lst.Add throws on an existing key, two files that map to the same
                // language name raise an exception.
                if (sLang != "UNKNOWN")
                    lst.Add(sLang, sLang.Substring(0, 1) + sLang.Substring(1).ToLower());
            }
        }
        /// <summary>
        /// Returns "OK" on success, or otherwise a message for the first step that failed. Source
        /// deletion and the final rename happen only after EndWrite has closed the PDF.
        /// </summary>
        public override string Convert(SpoolInfo item)
        {
            // sRes carries the status through the whole method and is the value returned at the
            // end.
            string sRes = "OK";
            List<ImageSet> imagesList = new List<ImageSet>();
            Exception error = null;
            try
            {
                this.WriteToLog("TalriRio.Convert. Before PrepareImages: " + item.inputFile, wsLogLevel.wsLogMessage);
                PrepareImages(item, imagesList);
                this.WriteToLog("TalriRio.Convert. After PrepareImages: " + item.inputFile, wsLogLevel.wsLogMessage);
            }
            catch (Exception x)
            {
                // Any exception from image preparation, including the ApplicationException thrown
                // by PrepareTIF or the image-file branch, ends the conversion here with a fixed
                // message. JPEGs already written are left in place.
                this.WriteToLog("TalriRio. PrepareImages Error: " + x.Message, wsLogLevel.wsLogError);
                return "Convert to image error";
            }

            // The list is empty when PrepareImages rejected the extension, or when a PDF produced
            // no page from either renderer.
            if (imagesList.Count == 0)
                return "Unsupported file format";

            // Only the first two entries are used. "A;B" gives main language A and second language
            // B, while a single "A" makes A both main and second.
            string[] langs = item.languages.Split(';');
            LorlevoLanguage mainLanguage = OCR.StringToLanguage(langs[0]);
            if (LanguageInstalled(mainLanguage) == false)
            {
                // The page images are deleted before returning, since no PDF will be built from
                // them. The leading and trailing wildcards match the c_ and o_ prefixed files as
                // well as the converter's WorkName_N files.
                ClearFilesAfterError(item.InputDir, "*" + item.WorkName + "*.jpg");
                return mainLanguage.ToString() + " Language Pack is not installed. Please ask your system administrator to download it from http://ocr-vendor.example/product.aspx?ID=128";
            }
            LorlevoLanguage secondLanguage;
            if (langs.Length > 1)
            {
                secondLanguage = OCR.StringToLanguage(langs[1]);
                if (LanguageInstalled(secondLanguage) == false)
                {
                    ClearFilesAfterError(item.InputDir, "*" + item.WorkName + "*.jpg");
                    return secondLanguage.ToString() + " Language Pack is not installed. Please ask your system administrator to download it from http://ocr-vendor.example/product.aspx?ID=128";
                }
            }
            else
                secondLanguage = mainLanguage;

            // Writes to item.convertedFile; the name the caller asked for is applied only by the
            // rename near the end of this method.
            MultiPagePDFOCR pdfocr = new MultiPagePDFOCR(item.convertedFile, mainLanguage, secondLanguage, "", true, Path.Combine(item.InputDir, "tmp"), false, 100);
            // BeginWrite has to succeed before any WritePage. On failure EndWrite is not called,
            // since the try/finally begins only after this check.
            sRes = pdfocr.BeginWrite();
            if (sRes != "OK")
            {
                ClearFilesAfterError(item.InputDir, "*" + item.WorkName + "*.jpg");
                return sRes;
            }
            try
            {
                // Pages are written in list order, which is the page order built by the Prepare
                // method that filled the list.
                for (int i = 0; i < imagesList.Count; i++)
                {
                    sRes = pdfocr.WritePage(imagesList[i]);
                    if (sRes != "OK")
                    {
                        // A result starting with OCRERROR is only logged, and the loop goes on to
                        // the next page. sRes keeps the last page's result, so a warning on the
                        // final page becomes the return value. Any other non-OK result stops the
                        // loop and deletes the images, and EndWrite still runs through the
                        // finally.
                        if (sRes.StartsWith("OCRERROR"))
                            this.WriteToLog("TalriRio.Convert PDF OCR Warning: " + sRes, wsLogLevel.wsLogWarning);
                        else
                        {
                            this.WriteToLog("TalriRio.Convert PDF creation error (0): " + sRes, wsLogLevel.wsLogError);
                            ClearFilesAfterError(item.InputDir, "*" + item.WorkName + "*.jpg");
                            return sRes;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // The exception is kept in error so the source file is not deleted later, and its
                // message becomes the result. Image cleanup and the rename still run afterwards.
                error = x;
                sRes = error.Message;
                this.WriteToLog("TalriRio.Convert PDF creation error(1): " + error.Message, wsLogLevel.wsLogError);
            }
            finally
            {
                // Runs on every way out of the try, including the early return for a page error,
                // so the writer is closed whenever BeginWrite succeeded.
                pdfocr.EndWrite();
                pdfocr = null;
            }
            this.WriteToLog("TalriRio.Convert. Deleting files after OCR", wsLogLevel.wsLogMessage);
            // Each delete sits in its own try so that one locked or missing file does not stop the
            // rest. Failed deletes are ignored without logging.
            foreach (ImageSet set in imagesList)
            {
                try
                {
                    File.Delete(set.OcrImage);
                    this.WriteToLog("TalriRio.Convert. Deleted: " + set.OcrImage, wsLogLevel.wsLogMessage);
                }
                catch { }
                try
                {
                    File.Delete(set.OriginalImage);
                    this.WriteToLog("TalriRio.Convert. Deleted: " + set.OriginalImage, wsLogLevel.wsLogMessage);
                }
                catch { }
                // InputDir is joined by plain concatenation here and below, so it must end with a
                // directory separator for these paths to land inside it.
                try { File.Delete(item.InputDir + "result.htm"); }
                catch { }

            }
            // The source is deleted only once every page was written, and before the rename, so
            // an output named like the input can take its place.
            if (item.deleteSourceFile && error == null)
            {
                try
                {
                    this.WriteToLog("TalriRio.Convert. Item settings requires delete source file. Deleting.", wsLogLevel.wsLogMessage);
                    File.Delete(item.InputDir + item.inputFile);
                }
                catch { }
            }
            // rename converted pdf
            if (item.spsData == null && File.Exists(item.convertedFile))
            {
                // The move runs only when spsData is null and the converted PDF exists; it targets
                // InputDir + outputDocName. If it fails, the error becomes the result and the PDF
                // keeps its converted name.
                try
                {
                    File.Move(item.convertedFile, item.InputDir + item.outputDocName);
                }
                catch (Exception x)
                {
                    error = x;
                    sRes = error.Message;
                    this.WriteToLog("Cannot rename file " + item.convertedFile + " to " + item.InputDir + item.outputDocName, wsLogLevel.wsLogError);
                }
            }
            // After an exception in the page loop or a failed rename, sRes holds that error.
            return sRes;
        }

        /// <summary>
        /// Matches case-insensitively by upper-casing the argument, so "english" finds "ENGLISH";
        /// only entries stored in upper case can ever match. A null argument throws.
        /// </summary>
        public override bool IsLanguageSupported(string lang)
        {
            lang = lang.ToUpper();
            foreach (string s in OCR.supportedLanguages)
            {
                if (s == lang)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns a new inverted copy and leaves originalImg untouched; the caller owns the
        /// returned bitmap and is responsible for disposing it.
        /// </summary>
        private Image InvertImageUnsafe(Image originalImg)
        {
            Bitmap bmp = new Bitmap(originalImg);
            // Locking as 32bpp ARGB gives 4 bytes per pixel in B, G, R, A order whatever the
            // source format, and the pointer walk below relies on that layout.
            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(new Rectangle
                (0, 0, bmp.Width, bmp.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite,
                PixelFormat.Format32bppArgb);

            int stride = bmpData.Stride;

            unsafe
            {
                System.IntPtr scan0 = bmpData.Scan0;

                byte* bptr = (byte*)(void*)scan0;
                // stridepad is the byte gap between the end of one row's pixels and the start of
                // the next. It is usually 0 for 32bpp rows, but adding it keeps the walk aligned
                // if rows are padded.
                int stridepad = stride - (bmp.Width * 4);
                int width = bmp.Width;
                for (int j = 0; j < bmp.Height; ++j)
                {
                    for (int i = 0; i < width; ++i)
                    {
                        // Each colour byte becomes 255 minus itself, so B=255, G=200, R=10 turns
                        // into 0, 55, 245. The alpha byte at bptr[3] is left as it was.
                        bptr[0] = (byte)(255 - bptr[0]); //Blue
                        bptr[1] = (byte)(255 - bptr[1]); //Green
                        bptr[2] = (byte)(255 - bptr[2]); //Red

                        bptr += 4;
                    }
                    bptr += stridepad;
                }
                // UnlockBits writes the changed buffer back into bmp before the bitmap is
                // returned.
                bmp.UnlockBits(bmpData);
            }
            return bmp;
        }
        /// <summary>
        /// Adds one ImageSet per page, pairing a lower-resolution copy (OriginalImage) with a copy
        /// prepared for recognition (OcrImage). The TIFF and single-image branches throw
        /// ApplicationException for Convert to catch. PreparePDFMain reports failure through its
        /// return value instead.
        /// </summary>
        private void PrepareImages(SpoolInfo currentItem, List<ImageSet> imagesList)
        {
            string sInputExt = Path.GetExtension(currentItem.inputFile).ToLower();
            string file = currentItem.WorkName + "_t.jpg";
            this.WriteToLog("PrepareImages. Start. Extension: " + sInputExt, wsLogLevel.wsLogMessage);
            // The extension is compared in lower case. An unsupported one returns with the list
            // empty, which Convert reports as an unsupported format.
            if (sInputExt != ".jpg" && sInputExt != ".pdf" && sInputExt != ".jpeg" &&
                sInputExt != ".bmp" && sInputExt != ".gif"
                && sInputExt != ".tif" && sInputExt != ".tiff" && sInputExt != ".png")

            {
                this.WriteToLog("PrepareImages. Unsupported Extension. End", wsLogLevel.wsLogMessage);
                return;
            }

            // StartsWith covers both .tif and .tiff.
            if (sInputExt.StartsWith(".tif"))
            {
                this.WriteToLog("PrepareImages. Before PrepareTIF", wsLogLevel.wsLogMessage);
                PrepareTIF(currentItem, imagesList);
                this.WriteToLog("PrepareImages. After PrepareTIF", wsLogLevel.wsLogMessage);
            }
            else if (sInputExt == ".pdf")
            {
                this.WriteToLog("PrepareImages. Before PreparePDFMain", wsLogLevel.wsLogMessage);
                bool res = PreparePDFMain(currentItem, imagesList);
                this.WriteToLog("PrepareImages. After PreparePDFMain. Result: " + res, wsLogLevel.wsLogMessage);
                // The library renderer runs only when the external converter failed or produced no
                // page files.
                if (res == false)
                {
                    this.WriteToLog("PrepareImages. Before PreparePDF", wsLogLevel.wsLogMessage);
                    PreparePDF(currentItem, imagesList);
                    this.WriteToLog("PrepareImages. After PreparePDF", wsLogLevel.wsLogMessage);
                }
            }
            else
            {
                this.WriteToLog("PrepareImages. Start prepare imageset from image file", wsLogLevel.wsLogMessage);
                // iCase records the last step reached and goes into the error text: 1 means
                // opening the file, 2 or 3 the first copy, and 4 or 5 the OCR copy.
                int iCase = 1;
                try
                {
                    ImageSet set = new ImageSet();
                    // A single image gets the unsuffixed names c_WorkName.jpg and o_WorkName.jpg,
                    // and both are saved as JPEG whatever the input format.
                    set.OriginalImage = currentItem.InputDir + "c_" + currentItem.WorkName + ".jpg";
                    set.OcrImage = currentItem.InputDir + "o_" + currentItem.WorkName + ".jpg";

                    using (Image im = Image.FromFile(currentItem.InputDir + currentItem.inputFile))
                    {
                        iCase = 2;
                        using (Image normalized = new ImageHelper().NormalizeResolution(im, ResolutionType.rtMinimalImageResolution, false))
                        {
                            iCase = 3;
                            normalized.Save(set.OriginalImage, ImageFormat.Jpeg);
                        }
                        iCase = 4;
                        using (Image normalized = new ImageHelper().NormalizeResolution(im, ResolutionType.rtOCR, false))
                        {
                            iCase = 5;
                            normalized.Save(set.OcrImage, ImageFormat.Jpeg);
                        }
                    }
                    // The set is added only after both files were saved, so a failure leaves the
                    // list empty.
                    imagesList.Add(set);
                }
                catch (Exception x)
                {
                    this.WriteToLog("PrepareImages. Prepare imageset from image file failed. Error Code: " + iCase.ToString() + "; Exception: " + x.Message, wsLogLevel.wsLogError);
                    throw new ApplicationException("PrepareImages. Prepare imageset from image file failed. Error Code: " + iCase.ToString() + "; Exception: " + x.Message);
                }
                this.WriteToLog("PrepareImages. After prepare imageset from image file", wsLogLevel.wsLogMessage);

            }
            this.WriteToLog("PrepareImages. End", wsLogLevel.wsLogMessage);
        }

        /// <summary>
        /// Writes a c_ and an o_ JPEG for every frame of a multi-page TIFF, suffixed with the
        /// zero-based frame index. A three-page file gives c_W_0.jpg to c_W_2.jpg and the matching
        /// o_ names.
        /// </summary>
        void PrepareTIF(SpoolInfo currentItem, List<ImageSet> imagesList)
        {
            int iCase = 0;
            this.WriteToLog("PrepareTif. Start", wsLogLevel.wsLogMessage);
            try
            {
                using (Image image = Image.FromFile(currentItem.InputDir + currentItem.inputFile))
                {
                    iCase = 1;
                    int frameCount = image.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);
                    // The set for frame 0 is created before the loop and used when f is 0, while
                    // later frames each get a new set. Sets are added before their files are
                    // saved, but any save error throws, so Convert never writes a partial list.
                    ImageSet imageSet = new ImageSet();
                    imageSet.OriginalImage = currentItem.InputDir + "c_" + currentItem.WorkName + "_0.jpg";
                    imageSet.OcrImage = currentItem.InputDir + "o_" + currentItem.WorkName + "_0.jpg";
                    imagesList.Add(imageSet);

                    for (int f = 0; f < frameCount; f++)
                    {
                        if (f > 0)
                        {
                            imageSet = new ImageSet();
                            imageSet.OriginalImage = currentItem.InputDir + "c_" + currentItem.WorkName + "_" + f.ToString() + ".jpg";
                            imageSet.OcrImage = currentItem.InputDir + "o_" + currentItem.WorkName + "_" + f.ToString() + ".jpg";
                            imagesList.Add(imageSet);
                        }
                        iCase = 2;
                        // Selecting the frame before both NormalizeResolution calls makes both
                        // copies come from frame f rather than from the previously active one.
                        image.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, f);
                        iCase = 3;
                        using (Image normalized = new ImageHelper().NormalizeResolution(image, ResolutionType.rtMinimalImageResolution, false))
                        {
                            iCase = 4;
                            normalized.Save(imageSet.OriginalImage, ImageFormat.Jpeg);
                        }
                        iCase = 5;
                        using (Image normalized = new ImageHelper().NormalizeResolution(image, ResolutionType.rtOCR, false))
                        {
                            iCase = 6;
                            normalized.Save(imageSet.OcrImage, ImageFormat.Jpeg);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // iCase 0 means the file could not be opened, 1 counting frames, 2 selecting a
                // frame, 3 to 4 the first copy and 5 to 6 the OCR copy.
                this.WriteToLog("PrepareTif Error. Code: " + iCase.ToString() + "; Exception: " + x.Message, wsLogLevel.wsLogError);
                throw new ApplicationException("PrepareTif Error. Code: " + iCase.ToString() + "; Exception: " + x.Message);
            }
            this.WriteToLog("PrepareTif. End", wsLogLevel.wsLogMessage);
        }
        /// <summary>
        /// Runs an external program without a window and returns true only if it exits within
        /// waitTime milliseconds with exit code 0. Standard output and error are captured only for
        /// the log.
        /// </summary>
        bool ExecuteCommand(string sCommand, string sArgs, int waitTime)
        {
            this.WriteToLog("ExecuteCommand Start: " + sCommand + " " + sArgs, wsLogLevel.wsLogMessage);
            using (Process p = new Process())
            {
                p.StartInfo.FileName = sCommand;
                p.StartInfo.Arguments = sArgs;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.ErrorDialog = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;

                p.Start();
                // The wait is limited to waitTime milliseconds. Both pipes are read while the process
                // runs, so a full pipe cannot block it.
                System.Threading.Tasks.Task<string> outRead = p.StandardOutput.ReadToEndAsync();
                System.Threading.Tasks.Task<string> errRead = p.StandardError.ReadToEndAsync();
                // A process still running after the wait is killed and false is returned; its
                // captured output is then not logged.
                p.WaitForExit(waitTime);
                try
                {
                    if (p.HasExited == false)
                    {
                        this.WriteToLog("ExecuteCommand TimeOut. Killing process", wsLogLevel.wsLogMessage);
                        p.Kill();
                        this.WriteToLog("ExecuteCommand TimeOut. Process has been killed", wsLogLevel.wsLogMessage);
                        return false;
                    }
                }
                catch (Exception x)
                {
                    // If checking HasExited itself throws, the process is killed as on a timeout.
                    // Every path through this catch returns false, including a failed kill.
                    this.WriteToLog("ExecuteCommand Exception: " + x.Message, wsLogLevel.wsLogError);
                    try
                    {
                        this.WriteToLog("ExecuteCommand TimeOut. Killing process", wsLogLevel.wsLogMessage);
                        p.Kill();
                        this.WriteToLog("ExecuteCommand TimeOut. Process has been killed", wsLogLevel.wsLogMessage);
                        return false;
                    }
                    catch (Exception xx)
                    {
                        this.WriteToLog("ExecuteCommand Killing Process Exception: " + xx.Message, wsLogLevel.wsLogError);
                        return false;
                    }
                }
                // Result waits for the asynchronous read to finish; by this point the process has
                // exited.
                string readOut = outRead.Result;
                this.WriteToLog("ExecuteCommand.  StandardOutput: " + readOut, wsLogLevel.wsLogMessage);
                string readErr = errRead.Result;
                this.WriteToLog("ExecuteCommand.  StandardError: " + readErr, wsLogLevel.wsLogMessage);

                if (p.ExitCode != 0)
                {
                    this.WriteToLog("ExecuteCommand End. ExitCode != 0. Returning false", wsLogLevel.wsLogMessage);
                    return false;
                }
                else
                {
                    this.WriteToLog("ExecuteCommand End. Success.", wsLogLevel.wsLogMessage);
                    return true;
                }
            }
        }

        /// <summary>
        /// Deletes every file in sPath that matches the wildcard pattern and ignores files that
        /// cannot be deleted. Directory.GetFiles throws if sPath does not exist.
        /// </summary>
        void ClearFilesAfterError(string sPath, string sPattern)
        {
            string[] files = Directory.GetFiles(sPath, sPattern);
            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    this.WriteToLog("ClearFilesAfterError. Delete file: " + files[i], wsLogLevel.wsLogMessage);
                    File.Delete(files[i]);
                }
                catch { }
            }
        }
        /// <summary>
        /// Renders each PDF page at 200 dpi with an external converter into WorkName_1.jpg,
        /// WorkName_2.jpg and so on, then builds the sets from those files. Returns false when the
        /// converter fails or exits non-zero, and deletes files starting with WorkName in that
        /// case. Also returns false when no page file exists, so PrepareImages falls back to the
        /// library renderer.
        /// </summary>
        bool PreparePDFMain(SpoolInfo currentItem, List<ImageSet> imagesList)
        {
            this.WriteToLog("PreparePDFMain Start", wsLogLevel.wsLogMessage);
            int iCase = 0;
            try
            {
                string sPath = currentItem.InputDir;
                //create images by ghostscript
                string fileFrom = currentItem.InputDir + currentItem.inputFile;
                string fileNameOnly = Path.GetFileNameWithoutExtension(currentItem.inputFile);
                string sCommand = @"C:\Program Files (x86)\pdf995\res\convert\gswin32c.exe";
                // The converter substitutes the page number for %d, and the loop below looks for
                // pages numbered from 1.
                string sArgs = "-dNOPAUSE -dBATCH -dSAFER -sDEVICE=jpeg -dJPEGQ=100 -r200 -dGraphicsAlphaBits=4 -dTextAlphaBits=4 -sOutputFile=\"" +
                    currentItem.InputDir + currentItem.WorkName + "_%d.jpg\" \"" + fileFrom + "\"";

                iCase = 1;
                // The converter gets 60000 ms, one minute, before it is killed and the PDF is
                // treated as not rendered.
                bool res = ExecuteCommand(sCommand, sArgs, 60000);
                if (res == false)
                {
                    this.WriteToLog("PreparePDFMain. ExecuteC Failed. Clearing files", wsLogLevel.wsLogMessage);
                    ClearFilesAfterError(currentItem.InputDir, currentItem.WorkName + "*.jpg");
                    return false;
                }
                bool bWasAtLeastOneSuccess = false;
                // Pages are read in order until the first missing number, so files _1 to _4 give
                // four sets; the upper bound only caps the loop.
                for (int i = 1; i < 100000; i++)
                {
                    string fName = currentItem.InputDir + currentItem.WorkName + "_" + i.ToString() + ".jpg";
                    string fNameThumb = currentItem.InputDir + currentItem.WorkName + "_" + i.ToString() + "_o.jpg";
                    if (File.Exists(fName))
                    {
                        ImageSet set = new ImageSet();
                        // Here the full-size converter output is the OCR image. A copy scaled to
                        // 0.9 and named WorkName_i_o.jpg becomes the original image.
                        set.OcrImage = fName;
                        iCase = 2;
                        GenerateThumbnail(0.9, fName, fNameThumb);
                        iCase = 3;
                        set.OriginalImage = fNameThumb;
                        imagesList.Add(set);
                        bWasAtLeastOneSuccess = true;
                    }
                    else
                        break;
                }
                if (bWasAtLeastOneSuccess == false)
                    return false;
            }
            catch (Exception x)
            {
                this.WriteToLog("PreparePDFMain Error Code: " + iCase.ToString() + "; Exception: " + x.Message, wsLogLevel.wsLogError);
                // This pattern matches only names beginning with WorkName, so c_ and o_ prefixed
                // files in the folder are not touched.
                ClearFilesAfterError(currentItem.InputDir, currentItem.WorkName + "*.jpg");
                return false;
            }
            this.WriteToLog("PreparePDFMain End", wsLogLevel.wsLogMessage);
            return true;
        }
        /// <summary>
        /// Draws sourcePath scaled by scaleFactor onto a new bitmap using bicubic interpolation.
        /// Sizes are truncated, so a 1001 x 1400 page at 0.9 becomes 900 x 1260. Saving with the
        /// source's RawFormat keeps a JPEG as JPEG, which is why the source stays open until after
        /// the save.
        /// </summary>
        private void GenerateThumbnail(double scaleFactor, string sourcePath, string destPath)
        {
            using (Image image = Image.FromFile(sourcePath))
            {
                int newWidth = (int)(image.Width * scaleFactor);
                int newHeight = (int)(image.Height * scaleFactor);
                using (Bitmap thumbnailBitmap = new Bitmap(newWidth, newHeight))
                {
                    using (Graphics thumbnailGraph = Graphics.FromImage(thumbnailBitmap))
                    {
                        thumbnailGraph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        thumbnailGraph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        thumbnailGraph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                        Rectangle imageRectangle = new Rectangle(0, 0, newWidth, newHeight);
                        thumbnailGraph.DrawImage(image, imageRectangle);
                    }
                    // Save using the original image's format
                    thumbnailBitmap.Save(destPath, image.RawFormat);
                }
            }
        }

        /// <summary>
        /// Fallback PDF renderer using the PdfFocus library: every page is rendered twice as JPEG
        /// into InputDir, once with prefix o_ and once with c_. Sets are built for pages 1 to
        /// PageCount with the page number appended straight after WorkName, as in o_W1.jpg, so
        /// these paths must match the names ToImage writes. A PDF with no pages adds nothing, and
        /// Convert then reports an unsupported format.
        /// </summary>
        void PreparePDF(SpoolInfo currentItem, List<ImageSet> imagesList)
        {
            SautinSoft.PdfFocus document = new SautinSoft.PdfFocus();
            document.Serial = "YOUR_PDFFOCUS_SERIAL";

            string sPath = currentItem.InputDir;
            document.OpenPdf(currentItem.InputDir + currentItem.inputFile);

            if (document.PageCount > 0)
            {
                // Set the output image format
                document.ImageOptions.ImageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                int code = document.ToImage(sPath, "o_" + currentItem.WorkName);
                document.ToImage(sPath, "c_" + currentItem.WorkName);

                for (int p = 1; p <= document.PageCount; p++)
                {
                    ImageSet set = new ImageSet();
                    set.OriginalImage = currentItem.InputDir + "c_" + currentItem.WorkName + p.ToString() + ".jpg";
                    set.OcrImage = currentItem.InputDir + "o_" + currentItem.WorkName + p.ToString() + ".jpg";
                    imagesList.Add(set);
                }
            }

        }
    }
}
