/*
 * Builds an A4 PDF, one page per call, from scanned images and their OCR words. Each page puts the
 * words in one or two non-printing text layers, then draws the image in its own layer on top, at
 * the same scale. BeginWrite must run first, because it creates the Document, FileStream and
 * PdfWriter held in the fields; WritePage then adds one page per call, and EndWrite flushes and
 * closes all three. BeginWrite, WritePage and EndWrite report success as "OK" and failure as an
 * exception message instead of throwing. The two page builders share the same scaling, font choice
 * and word placement: one loads images from the paths in an ImageSet with retries, the other takes
 * bitmaps already in memory.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;
using System.IO;
using iTextSharp;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace ZalleNo
{
    public  class LorlevoPDF
    {

        /// <summary>
        /// Only read when BeginWrite opens the output stream.
        /// </summary>
        private string mOutputPath;

        /// <summary>
        /// Created by BeginWrite and used by every WritePage and by EndWrite. Calling those before
        /// BeginWrite hits null fields, and the resulting exception comes back as a message string.
        /// </summary>
        iTextSharp.text.Document document;
        iTextSharp.text.pdf.PdfWriter writer;
        FileStream fs; // the port's Document.Close leaves the output stream open: EndWrite closes it

        /// <summary>
        /// The font folder of the system (under Mono, ~/.fonts).
        /// </summary>
        public static string GetFontFolderPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        }

        // The iTextSharp port reads images from bytes only.
        private static byte[] ImageBytes(System.Drawing.Image image, ImageFormat format)
        {
            // The chosen ImageFormat decides how the bitmap is re-encoded into the buffer that
            // iTextSharp reads.
            using (MemoryStream ms = new MemoryStream()) { image.Save(ms, format); return ms.ToArray(); }
        }

        /// <summary>
        /// Only stores the path; no file is created or opened until BeginWrite.
        /// </summary>
        public LorlevoPDF(string pdfPath)
        {
            mOutputPath = pdfPath;
        }

        
        /// <summary>
        /// Zero margins make the whole A4 sheet available for the image. FileMode.Create truncates
        /// an existing file, and FileShare.None keeps other handles off it until EndWrite closes
        /// fs.
        /// </summary>
        public string BeginWrite()
        {
            try
            {
                document = new iTextSharp.text.Document();
                document.SetMargins(0, 0, 0, 0);
                fs = new FileStream(mOutputPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                writer = PdfWriter.GetInstance(document, fs);
                // Open comes after GetInstance so the writer is attached to the document before
                // any page content is added.
                document.Open();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "OK";
        }


        /// <summary>
        /// Passing "" as the first watermark makes the page builder skip the watermark step.
        /// </summary>
        public string WritePage(eDocDefinitions.ImageSet iSet, eDocDefinitions.OCRResult ocrData)
        {
            return WritePage(iSet, ocrData, "", "");
        }

        /// <summary>
        /// Loads both images from the ImageSet paths, with retries. It scales the original to the
        /// page and writes the OCR words into one or two hidden text layers under an image layer.
        /// Returns "OK" or the message of the first exception that escapes.
        /// </summary>
        public string WritePage(eDocDefinitions.ImageSet iSet, eDocDefinitions.OCRResult ocrData,
        string watermark1, string watermark2)
        {
            string sErr = "OK";

            float printedFootSize = 0;
            // Text is written only when a list exists and is non-empty; a null ocrData makes both
            // flags false and yields an image-only page.
            bool ocrDataExist = (null != ocrData && null != ocrData.words && ocrData.words.Count != 0);
            bool secondOcrData = (null != ocrData && null != ocrData.secondwords && ocrData.secondwords.Count != 0);
            

            //if second layer is exist in the ocrData, secondocrData is true
            
           if (secondOcrData && !ocrDataExist)
            
            {
               //if only the second layer is exist in the ocrData and the first is not exist
               //changes the second layer's name to the first layer in the object          
                ocrData.words = ocrData.secondwords;
                // After this swap only the first-layer branch runs, so a lone second list is
                // written as layer "Text1".
                ocrData.secondwords = null;
                ocrDataExist = true;
                secondOcrData = false;
           }

            try
            {
                
                Bitmap ocrImage = null;
                Bitmap origImage = null;
                 
                float outWidthPage = 0;
                float outHeightPage = 0;
                float ocrPixelsPerPoint;

                // With BeginWrite's zero margins and no footer, A4 leaves 595 × 842 points for the
                // image.
                float HeightPage = iTextSharp.text.PageSize.A4.Height - document.TopMargin - document.BottomMargin - printedFootSize;
                float WidthPage = iTextSharp.text.PageSize.A4.Width - document.LeftMargin - document.RightMargin;
                float WidthOCRImage = 0;
                float HeightOCRImage = 0;
                float verticalResolution = 0;

                const int maxRetries = 5;
                int retryCount = 0;

                // Only the OCR image's width is kept; it later sets the pixel-to-point ratio for
                // the word boxes. FileNotFoundException derives from IOException, so a missing
                // file is also retried, five attempts one second apart, before the exception goes
                // to the outer catch.
                while (retryCount < maxRetries)
                {
                    try
                    {
                        using (System.Drawing.Image imgOCR = System.Drawing.Image.FromFile(iSet.OcrImage))
                        {
                            WidthOCRImage = imgOCR.Width;
                            HeightOCRImage = imgOCR.Height;
                            verticalResolution = imgOCR.VerticalResolution;
                        }
                        break; // Exit the while loop if the operation is successful
                    }
                    catch (IOException ex)
                    {
                        // Handle the IOException with retries
                        retryCount++;
                        if (retryCount == maxRetries)
                        {// Throw the exception after maximum retries
                            // The rethrown IOException keeps the original as its inner exception,
                            // and its message becomes the return value.
                            throw new IOException("101" + ex.Message, ex);
                        }
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                try
                {
                    try
                    {
                        retryCount = 0;
                        while (retryCount < maxRetries)
                        {                     
                            try
                            {
                                // The original image is the bitmap drawn on the page and
                                // watermarked; an exception other than IOException, e.g. from the
                                // watermark, leaves the loop at once with no retry.
                                origImage = (Bitmap)System.Drawing.Image.FromFile(iSet.OriginalImage);
                                // libgdiplus (Mono) writes no resolution into TIFF and JPEG files; the set keeps the source's.
                                if (origImage.VerticalResolution == 0) origImage.SetResolution(iSet.HResolution, iSet.VResolution);
                                if (watermark1 != "") { 
                                    ImageHelper wmHelper = new ImageHelper();
                                    wmHelper.SetWaterMark(origImage, watermark1, watermark2);
                                }
                                break;
                            }
                            catch (IOException ex)
                            {
                                // Handle the IOException with retries
                                retryCount++;
                                if (retryCount == maxRetries)
                                {
                                    // Throw the exception after maximum retries
                                    throw new IOException("10" + ex.Message, ex);
                                }
                                System.Threading.Thread.Sleep(1000);
                            }
                        }

                        // Hands the bitmap to ocrImage and clears origImage so the finally below
                        // does not dispose it. If loading or watermarking throws first, the
                        // finally disposes the partly prepared bitmap.
                        ocrImage = origImage;
                        origImage = null;
                    }
                    finally
                    {
                        if (origImage != null)
                        {
                            origImage.Dispose();
                            origImage = null;
                        }
                    }

                    document.NewPage();
                    
                    ImageFormat ifmt;
                    // A 1-bit image is encoded as GIF. Otherwise only the lower-case extensions
                    // ".tif" and ".gif" are matched, and any other extension, including ".TIF" or
                    // ".tiff", gives JPEG.
                    if (ocrImage.PixelFormat == PixelFormat.Format1bppIndexed)
                        ifmt = ImageFormat.Gif;
                    else
                    {
                        string ext = Path.GetExtension(iSet.OriginalImage);
                        switch (ext)
                        {
                            case ".tif":
                                ifmt = ImageFormat.Tiff;
                                break;
                            case ".gif":
                                ifmt = ImageFormat.Gif;
                                break;
                            default:
                                ifmt = ImageFormat.Jpeg;
                                break;
                        }
                    }
                    
                    // 72 / dpi × 100 is the percent at which one image pixel spans 1/dpi inch.
                    // Example: at 300 dpi it is 24%, so 2480 px become 595.2 pt.
                    float verticalScaleImg = 72 / ocrImage.VerticalResolution*100;
                    iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(ImageBytes(ocrImage, ifmt));
                  
                    //the ocrImage is sacled with the same scale that the original image was scaled (vertically) 
                    //We assume that the both images are aligned                   
                    img.ScalePercent(verticalScaleImg);


                    float dx = img.ScaledWidth - WidthPage;
                    float dy = img.ScaledHeight - HeightPage;



                    // ScaleToFit shrinks the image with its aspect ratio kept. Example: 2480×3508
                    // px at 300 dpi give 595.2×841.9 pt, which is wider than 595, so the image is
                    // reduced slightly; smaller images are never enlarged.
                    if (img.ScaledHeight > HeightPage || img.ScaledWidth > WidthPage)
                    {
                        outWidthPage = img.ScaledWidth;
                        outHeightPage = img.ScaledHeight;
                        img.ScaleToFit(WidthPage, HeightPage);
                    }

                    // Uses the OCR image's pixel width against the final scaled width, so OCR box
                    // coordinates map onto the drawn original. Example: 2480 px over 595 pt is
                    // about 4.17 px per point, so a word at Left 417 px lands about 100 pt right
                    // of the image's left edge.
                    ocrPixelsPerPoint = WidthOCRImage / img.ScaledWidth;

                    iTextSharp.text.pdf.PdfContentByte cb = writer.DirectContent;

                    
                    // Centres the image horizontally. With zero margins, an image 500 pt wide
                    // gives (595 − 500) / 2 = 47.5.
                    float xmarg = (iTextSharp.text.PageSize.A4.Width - img.ScaledWidth - document.LeftMargin) / 2;

                    
                    string fontFolder = GetFontFolderPath();  

                    // Fonts are tried in this order: arialuni.ttf in the system font folder; then
                    // a font from the tessdata folder next to the executing assembly, picked by
                    // Language1 or Language2 (traditional Chinese, then simplified Chinese, then
                    // Burmese, then Thai); otherwise arial.ttf. Any chosen file that does not
                    // exist falls back to arial.ttf, and arial.ttf is not checked, so if it is
                    // missing, CreateFont throws and the page returns that message.
                    string fontPath = Path.Combine(fontFolder, "arialuni.ttf");
                    
                    if (!File.Exists(fontPath))
                    {
                        string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                        path = Path.GetDirectoryName(path);
                         
                        fontPath = Path.Combine(path, "tessdata") + Path.DirectorySeparatorChar;
                        if (!ocrDataExist)
                            fontPath = Path.Combine(fontFolder, "arial.ttf");
                        else
                        {
                            if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_CHINESE_TRADITIONAL || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_CHINESE_TRADITIONAL)
                            {
                                fontPath += "mingliu.ttf";
                            }
                            else if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_CHINESE_SIMPLIFIED || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_CHINESE_SIMPLIFIED)
                            {
                                fontPath += "simsun.ttf";
                            }
                            else if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_BURMESE || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_BURMESE)
                            {
                                fontPath += "unbom.ttf";
                            }
                            else if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_THAI || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_THAI)
                            {
                                fontPath += "kinnari.ttf";
                            }
                                        
                            else
                                fontPath = Path.Combine(fontFolder, "arial.ttf"); 
                        }

                        if (!File.Exists(fontPath))
                            fontPath = Path.Combine(fontFolder, "arial.ttf");

                    }
      
                    // IDENTITY_H encoding with embedding lets any glyph of the chosen TrueType
                    // file be written and carries the font inside the PDF.
                    iTextSharp.text.pdf.BaseFont bf = iTextSharp.text.pdf.BaseFont.CreateFont(fontPath, BaseFont.IDENTITY_H, BaseFont.EMBEDDED);

                    int i;

                    if (ocrDataExist)
                    {
                        // SetPrint("Print", false) keeps the layer off printed output. The image
                        // layer is drawn after it, so the picture covers this text on screen.
                        iTextSharp.text.pdf.PdfLayer text1Layer = new PdfLayer("Text1", writer);
                        text1Layer.SetPrint("Print", false);
                        cb.BeginLayer(text1Layer);
                        try
                        {
                            for (i = 0; i < ocrData.words.Count; i++)
                            {
                                eDocDefinitions.OCRWord cWord = ocrData.words[i];
                                try
                                {
                                    // The box height in OCR pixels becomes the font size in
                                    // points. Example: 50 px at 4.17 px/pt gives 12 pt. A zero
                                    // height is raised to 0.1 so the width measure and the Font
                                    // get a positive size.
                                    float currFontSizePoint = (cWord.Bottom - cWord.Top) / ocrPixelsPerPoint;
                                    if (currFontSizePoint == 0) currFontSizePoint = 0.1f;

                                    float boxRwidth = cWord.Right / ocrPixelsPerPoint;
                                    float boxLwidth = cWord.Left / ocrPixelsPerPoint;
                                    float boxTop = cWord.Top / ocrPixelsPerPoint;
                                    float currWidth = boxRwidth - boxLwidth;
                                    

                                    float strWidth = bf.GetWidthPoint(cWord.Text, currFontSizePoint);

                                    // Only shrinks, never enlarges, so the rendered word fits the
                                    // OCR box width. Example: 80 pt of text at 12 pt in a 60 pt
                                    // box gives sc 1.333 and a size of 9 pt.
                                    if (strWidth > currWidth)
                                    {
                                        float sc = strWidth / currWidth;
                                        currFontSizePoint = currFontSizePoint / sc;
                                    }


                                    iTextSharp.text.Font f = new iTextSharp.text.Font(bf, currFontSizePoint, iTextSharp.text.Font.NORMAL);

                                    // If either language is Urdu or Hebrew, the word is
                                    // right-aligned at the box's right edge with right-to-left run
                                    // direction; otherwise it is left-aligned at its left edge.
                                    // PDF y grows upward, so the baseline is the page height minus
                                    // the box top minus the font size. Example: top 100 pt with 12
                                    // pt text gives y = 842 − 100 − 12 = 730.
                                    if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_URDU || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_URDU)
                                    {
                                        iTextSharp.text.pdf.ColumnText.ShowTextAligned(cb, iTextSharp.text.Element.ALIGN_RIGHT, new Phrase(cWord.Text, f), boxRwidth + xmarg, iTextSharp.text.PageSize.A4.Height - boxTop - document.TopMargin - currFontSizePoint - printedFootSize, 0, PdfWriter.RUN_DIRECTION_RTL, 0);
                                    }
                                    else if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_HEBREW || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_HEBREW)
                                    {
                                        iTextSharp.text.pdf.ColumnText.ShowTextAligned(cb, iTextSharp.text.Element.ALIGN_RIGHT,
                        new Phrase(cWord.Text, f), boxRwidth + xmarg, iTextSharp.text.PageSize.A4.Height - boxTop - document.TopMargin - currFontSizePoint - printedFootSize, 0, PdfWriter.RUN_DIRECTION_RTL, 0);

                                    }
                                    else
                                    {
                                        iTextSharp.text.pdf.ColumnText.ShowTextAligned(cb, iTextSharp.text.Element.ALIGN_LEFT,
                        new Phrase(cWord.Text, f), boxLwidth + xmarg, iTextSharp.text.PageSize.A4.Height - boxTop - document.TopMargin - currFontSizePoint - printedFootSize, 0);
                                    }

                                }
                                catch { }
                            }
                        }
                        finally
                        {
                            // EndLayer in finally keeps BeginLayer and EndLayer paired even if the
                            // loop aborts, so the following layers are not nested inside this one.
                            cb.EndLayer();
                        }
                    }

                    // Written as a separate layer, "Text2", with the same font, size fitting,
                    // language alignment and coordinates as the first list.
                    if (secondOcrData)
                    {
                        iTextSharp.text.pdf.PdfLayer text2Layer = new PdfLayer("Text2", writer);
                        text2Layer.SetPrint("Print", false);
                        cb.BeginLayer(text2Layer);
                        try
                        {
                            for (i = 0; i < ocrData.secondwords.Count; i++)
                            {
                                eDocDefinitions.OCRWord cWord = ocrData.secondwords[i];
                                try
                                {
                                    float currFontSizePoint = (cWord.Bottom - cWord.Top) / ocrPixelsPerPoint;
                                    if (currFontSizePoint == 0) currFontSizePoint = 0.1f;

                                    float boxRwidth = cWord.Right / ocrPixelsPerPoint;
                                    float boxLwidth = cWord.Left / ocrPixelsPerPoint;
                                    float boxTop = cWord.Top / ocrPixelsPerPoint;
                                    float currWidth = boxRwidth - boxLwidth;


                                    float strWidth = bf.GetWidthPoint(cWord.Text, currFontSizePoint);

                                    if (strWidth > currWidth)
                                    {
                                        float sc = strWidth / currWidth;
                                        currFontSizePoint = currFontSizePoint / sc;
                                    }


                                    iTextSharp.text.Font f = new iTextSharp.text.Font(bf, currFontSizePoint, iTextSharp.text.Font.NORMAL);

                                    if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_URDU || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_URDU)
                                    {
                                        iTextSharp.text.pdf.ColumnText.ShowTextAligned(cb, iTextSharp.text.Element.ALIGN_RIGHT, new Phrase(cWord.Text, f), boxRwidth + xmarg, iTextSharp.text.PageSize.A4.Height - boxTop - document.TopMargin - currFontSizePoint - printedFootSize, 0, PdfWriter.RUN_DIRECTION_RTL, 0);
                                    }
                                    else if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_HEBREW || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_HEBREW)
                                    {
                                        iTextSharp.text.pdf.ColumnText.ShowTextAligned(cb, iTextSharp.text.Element.ALIGN_RIGHT,
                        new Phrase(cWord.Text, f), boxRwidth + xmarg, iTextSharp.text.PageSize.A4.Height - boxTop - document.TopMargin - currFontSizePoint - printedFootSize, 0, PdfWriter.RUN_DIRECTION_RTL, 0);

                                    }
                                    else
                                    {
                                        iTextSharp.text.pdf.ColumnText.ShowTextAligned(cb, iTextSharp.text.Element.ALIGN_LEFT,
                        new Phrase(cWord.Text, f), boxLwidth + xmarg, iTextSharp.text.PageSize.A4.Height - boxTop - document.TopMargin - currFontSizePoint - printedFootSize, 0);
                                    }

                                }
                                catch { }
                            }
                        }
                        finally
                        {
                            cb.EndLayer();
                        }
                    }
                    // The image layer comes last, so it is drawn over both text layers. Its
                    // bottom-left corner is set so the image's top edge meets the top margin.
                    iTextSharp.text.pdf.PdfLayer imgLayer = new PdfLayer("Image", writer);
                    
                    cb.BeginLayer(imgLayer);
                    img.SetAbsolutePosition(xmarg, iTextSharp.text.PageSize.A4.Height - img.ScaledHeight - document.TopMargin - printedFootSize);
                    cb.AddImage(img);
                    cb.EndLayer();
                    img = null;
                    
                }
                finally
                {
                    // Runs on every path after the bitmap was encoded into bytes, so the decoded
                    // image is not held after the page is built.
                    if (ocrImage != null)
                    {
                        ocrImage.Dispose();
                        ocrImage = null;
                    }

                }


            }
        
           
            catch (Exception ex)
            {
                // Any failure, including the retry exceptions and font loading, is reported to the
                // caller as the exception's message.
                return ex.Message;
            }

            return sErr;
        }


        /// <summary>
        /// In-memory variant: the caller keeps ownership of both bitmaps, and neither is disposed
        /// here. The watermark is drawn into bmpOriginal itself and a zero resolution is
        /// overwritten on it, so the caller's bitmap changes. bmpOcr is read only when words exist,
        /// and only for its width and resolution. Only ocrData.words is written, as one layer named
        /// "Text"; secondwords is not used.
        /// </summary>
        public string WritePage(Bitmap bmpOriginal, Bitmap bmpOcr, string srcFileExtension, eDocDefinitions.OCRResult ocrData, string watermark1, string watermark2)
        {
            string sErr = "OK";

            float printedFootSize = 0;
            bool ocrDataExist = (null != ocrData && null != ocrData.words && ocrData.words.Count != 0);

            try
            {
                float outWidthPage = 0;
                float outHeightPage = 0;
                float ocrPixelsPerPoint;            

                float HeightPage = iTextSharp.text.PageSize.A4.Height - document.TopMargin - document.BottomMargin - printedFootSize;
                float WidthPage = iTextSharp.text.PageSize.A4.Width - document.LeftMargin - document.RightMargin;
                float WidthOCRImage = 0;
                float HeightOCRImage = 0;
                float verticalResolution=0;
                if (ocrDataExist)
                {
                    WidthOCRImage = bmpOcr.Width;
                    HeightOCRImage = bmpOcr.Height;
                    verticalResolution = bmpOcr.VerticalResolution;
                }
                // IsNullOrEmpty also skips a null first watermark. Errors while drawing the
                // watermark are ignored and the page is built without it.
                if (!string.IsNullOrEmpty(watermark1) )
                    {
                    try
                    {
                        ImageHelper wmHelper = new ImageHelper();
                        wmHelper.SetWaterMark(bmpOriginal, watermark1, watermark2);     
                    }
                    catch
                        { }
                }


                try
                {
                    document.NewPage();
                    ImageFormat ifmt;
                    if (bmpOriginal.PixelFormat == PixelFormat.Format1bppIndexed)
                        ifmt = ImageFormat.Gif;
                    else
                    {
                        // Lower-casing and the extra ".tiff" case make the match case-insensitive;
                        // a null extension throws, and that exception is returned as the message.
                        string ext = srcFileExtension.ToLower();
                        switch (ext)
                        {
                            case ".tif":
                            case ".tiff":
                                ifmt = ImageFormat.Tiff;
                                break;
                            case ".gif":
                                ifmt = ImageFormat.Gif;
                                break;
                            default:
                                ifmt = ImageFormat.Jpeg;
                                break;
                        }
                    }
                    // libgdiplus (Mono) writes no resolution into TIFF and JPEG files: read as 96 dpi, as GDI+ does.
                    if (bmpOriginal.VerticalResolution == 0) bmpOriginal.SetResolution(ImageHelper.screen_DPI, ImageHelper.screen_DPI);
                    // Same percent formula as the file variant; after the 96 dpi default above, a
                    // 96 dpi bitmap is drawn at 75%.
                    float verticalScaleImg = 72 / bmpOriginal.VerticalResolution * 100;
                    iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(ImageBytes(bmpOriginal, ifmt));
                    img.ScalePercent(verticalScaleImg);


                    float dx = img.ScaledWidth - WidthPage;
                    float dy = img.ScaledHeight - HeightPage;

                    

                    if (img.ScaledHeight > HeightPage || img.ScaledWidth > WidthPage)
                    {
                        outWidthPage = img.ScaledWidth;
                        outHeightPage = img.ScaledHeight;
                        img.ScaleToFit(WidthPage, HeightPage);
                    }
                    
                    iTextSharp.text.pdf.PdfContentByte cb = writer.DirectContent;


                    float xmarg = (iTextSharp.text.PageSize.A4.Width - img.ScaledWidth - document.LeftMargin) / 2;


                    string fontFolder = GetFontFolderPath();  

                        string fontPath = Path.Combine(fontFolder, "arialuni.ttf");

                       
                    if (!File.Exists(fontPath))
                    {
                        string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                        path = Path.GetDirectoryName(path);
                        fontPath = Path.Combine(path, "tessdata") + Path.DirectorySeparatorChar;
                        if (!ocrDataExist)
                            fontPath = Path.Combine(fontFolder, "arial.ttf");
                        else
                        {
                            if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_CHINESE_TRADITIONAL || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_CHINESE_TRADITIONAL)
                            {
                            fontPath += "mingliu.ttf";
                            }
                            else if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_CHINESE_SIMPLIFIED || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_CHINESE_SIMPLIFIED)
                            {
                                fontPath += "simsun.ttf";
                            }
                            else if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_BURMESE || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_BURMESE)
                            {
                                fontPath += "unbom.ttf";
                            }
                            else if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_THAI || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_THAI)
                            {
                                fontPath += "kinnari.ttf";
                            }
                            else
                                fontPath = Path.Combine(fontFolder, "arial.ttf"); 
                        }

                        if (!File.Exists(fontPath))
                            fontPath = Path.Combine(fontFolder, "arial.ttf");
                    }

                    iTextSharp.text.pdf.BaseFont bf = iTextSharp.text.pdf.BaseFont.CreateFont(fontPath, BaseFont.IDENTITY_H, BaseFont.EMBEDDED);

                    
                    if (ocrDataExist)
                    {
                        // Computed inside the branch because bmpOcr is only read when words exist
                        // and may be unused otherwise.
                        ocrPixelsPerPoint = WidthOCRImage / img.ScaledWidth;

                        iTextSharp.text.pdf.PdfLayer text1Layer = new PdfLayer("Text", writer);
                        text1Layer.SetPrint("Print", false);
                        cb.BeginLayer(text1Layer);
                        try
                        {
                            int i;
                            for (i = 0; i < ocrData.words.Count; i++)
                            {
                                eDocDefinitions.OCRWord cWord = ocrData.words[i];
                                try
                                {
                                    float currFontSizePoint = (cWord.Bottom - cWord.Top) / ocrPixelsPerPoint;
                                    if (currFontSizePoint == 0) currFontSizePoint = 0.1f;

                                    float boxRwidth = cWord.Right / ocrPixelsPerPoint;
                                    float boxLwidth = cWord.Left / ocrPixelsPerPoint;
                                    float boxTop = cWord.Top / ocrPixelsPerPoint;
                                    float currWidth = boxRwidth - boxLwidth;


                                    float strWidth = bf.GetWidthPoint(cWord.Text, currFontSizePoint);

                                    if (strWidth > currWidth)
                                    {
                                        float sc = strWidth / currWidth;
                                        currFontSizePoint = currFontSizePoint / sc;
                                    }


                                    iTextSharp.text.Font f = new iTextSharp.text.Font(bf, currFontSizePoint, iTextSharp.text.Font.NORMAL);

                                    if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_URDU || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_URDU)
                                    {
                                        iTextSharp.text.pdf.ColumnText.ShowTextAligned(cb, iTextSharp.text.Element.ALIGN_RIGHT, new Phrase(cWord.Text, f), boxRwidth + xmarg, iTextSharp.text.PageSize.A4.Height - boxTop - document.TopMargin - currFontSizePoint - printedFootSize, 0, PdfWriter.RUN_DIRECTION_RTL, 0);
                                    }
                                    else if (ocrData.Language1 == eDocDefinitions.LorlevoLanguage.wl_HEBREW || ocrData.Language2 == eDocDefinitions.LorlevoLanguage.wl_HEBREW)
                                    {
                                        iTextSharp.text.pdf.ColumnText.ShowTextAligned(cb, iTextSharp.text.Element.ALIGN_RIGHT,
                                                new Phrase(cWord.Text, f), boxRwidth + xmarg, iTextSharp.text.PageSize.A4.Height - boxTop - document.TopMargin - currFontSizePoint - printedFootSize, 0, PdfWriter.RUN_DIRECTION_RTL, 0);

                                    }
                                    else
                                    {
                                        iTextSharp.text.pdf.ColumnText.ShowTextAligned(cb, iTextSharp.text.Element.ALIGN_LEFT,
                                                new Phrase(cWord.Text, f), boxLwidth + xmarg, iTextSharp.text.PageSize.A4.Height - boxTop - document.TopMargin - currFontSizePoint - printedFootSize, 0);
                                    }

                                }
                                catch { }
                            }
                        }
                        finally
                        {
                            cb.EndLayer();
                        }
                    }

                    
                    // As in the file variant, the image layer is drawn last, over the text, with
                    // its top edge at the top margin.
                    iTextSharp.text.pdf.PdfLayer imgLayer = new PdfLayer("Image", writer);
                    
                    cb.BeginLayer(imgLayer);
                    img.SetAbsolutePosition(xmarg, iTextSharp.text.PageSize.A4.Height - img.ScaledHeight - document.TopMargin - printedFootSize);
                    cb.AddImage(img);
                    cb.EndLayer();
                    img = null;
                }
                finally
                {
                }

            }
           
            catch (Exception ex)
            {
                return ex.Message;
            }

            return sErr;
        }

     
        /// <summary>
        /// Flushes the writer, closes the document, then closes the stream. If iTextSharp refuses
        /// to close an empty document, a page holding "ABC" at 1 pt is added so the close can
        /// succeed.
        /// </summary>
        public string EndWrite() {
            try {
                writer.Flush();
                document.Close();
                fs.Close();
            }
            catch (Exception ex) {
                // This branch depends on the exact text of the exception message; any other
                // failure only returns its message.
                if (ex.Message == "The document has no pages.") {
                    document.NewPage();
                    iTextSharp.text.pdf.PdfContentByte cb = writer.DirectContent;
                    cb.BeginText();
                    // Helvetica is one of the standard PDF Type 1 fonts, so it needs no font file
                    // and is not embedded.
                    iTextSharp.text.pdf.BaseFont bf = iTextSharp.text.pdf.BaseFont.CreateFont("Helvetica", iTextSharp.text.pdf.BaseFont.CP1252, iTextSharp.text.pdf.BaseFont.NOT_EMBEDDED);
                    cb.SetFontAndSize(bf, 1);
                    cb.ShowText("ABC");
                    cb.EndText();
                    writer.Flush();
                    document.Close();
                    fs.Close();
                    // Fields are cleared only on this path; after a normal close they keep the
                    // disposed objects, so a further BeginWrite is needed before writing again.
                    cb = null;
                    writer = null;
                    document = null;
                    GC.Collect();
                    return "OK";
                }
                else
                    return ex.Message;
            }
            return "OK";
        }

    }
}
