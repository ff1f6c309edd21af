using System;
using System.Collections.Generic;
using eDocDefinitions;

namespace GarraLix
{
    /// <summary>
    /// Writes a searchable PDF one page at a time: BeginWrite opens the file, each WritePage adds
    /// the page image with the words OCRIt reads from its OCR image as hidden text, and EndWrite
    /// closes it. The writing itself is ZalleNo.LorlevoPDF's.
    /// </summary>
    public class MultiPagePDFOCR
    {
        private ZalleNo.LorlevoPDF mPdf;
        private LorlevoLanguage mLanguage1;
        private LorlevoLanguage mLanguage2;
        private string mWatermark;
        private bool mPerformOCR;

        /// <summary>
        /// An empty watermark draws none. The temporary folder, the second flag and the number are
        /// taken as the caller passes them; this writer keeps no files of its own and needs none
        /// of them.
        /// </summary>
        public MultiPagePDFOCR(string outputFile, LorlevoLanguage language1, LorlevoLanguage language2, string watermark,
            bool performOCR, string tempFolder, bool flag, int number)
        {
            mPdf = new ZalleNo.LorlevoPDF(outputFile);
            mLanguage1 = language1;
            mLanguage2 = language2;
            mWatermark = watermark;
            mPerformOCR = performOCR;
        }

        public string BeginWrite()
        {
            return mPdf.BeginWrite();
        }

        /// <summary>
        /// Returns "OK", "OCRERROR: " and the engine's answer when the page was written without
        /// text, or the writer's error when the page could not be written.
        /// </summary>
        public string WritePage(ImageSet set)
        {
            List<OCRWord> words = new List<OCRWord>();
            string sOCR = "OK";
            if (mPerformOCR)
                sOCR = OCR.OCRIt(set.OcrImage, words, mLanguage1, mLanguage2);

            OCRResult ocrData = new OCRResult();
            ocrData.Language1 = mLanguage1;
            ocrData.Language2 = mLanguage2;
            if (sOCR == "OK")
            {
                ocrData.words = new List<eDocDefinitions.OCRWord>();
                foreach (OCRWord w in words)
                {
                    eDocDefinitions.OCRWord word = new eDocDefinitions.OCRWord();
                    word.Left = w.Left;
                    word.Top = w.Top;
                    word.Right = w.Right;
                    word.Bottom = w.Bottom;
                    word.Text = w.Text;
                    ocrData.words.Add(word);
                }
            }

            eDocDefinitions.ImageSet iSet = new eDocDefinitions.ImageSet();
            iSet.OriginalImage = set.OriginalImage;
            iSet.OcrImage = set.OcrImage;
            // libgdiplus (Mono) stores no resolution in the JPEGs it writes, and the writer then
            // takes the set's. The original covers the same page as the OCR image, whose copies
            // are made at ImageHelper.ocr_DPI.
            try
            {
                using (System.Drawing.Image ocrImg = System.Drawing.Image.FromFile(set.OcrImage))
                using (System.Drawing.Image origImg = System.Drawing.Image.FromFile(set.OriginalImage))
                {
                    float ocrRes = ocrImg.VerticalResolution > 0 ? ocrImg.VerticalResolution : ZalleNo.ImageHelper.ocr_DPI;
                    iSet.HResolution = iSet.VResolution = (int)Math.Round(ocrRes * origImg.Width / ocrImg.Width);
                }
            }
            catch { }
            string sRes = mPdf.WritePage(iSet, ocrData, mWatermark, "");
            if (sRes != "OK")
                return sRes;
            if (sOCR != "OK")
                return "OCRERROR: " + sOCR;
            return "OK";
        }

        public string EndWrite()
        {
            return mPdf.EndWrite();
        }
    }
}
