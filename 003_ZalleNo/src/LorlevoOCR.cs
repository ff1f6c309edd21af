/*
 * Runs Tesseract OCR on page image files and reports the languages that are available and
 * installed. The constructors fix the tessdata folder, InitEngine loads engines for a language
 * pair into fields, ProcessImage reads those fields to return text, hOCR word boxes and
 * confidence, and CloseEngine disposes the engines. A pair that involves Arabic is not merged into
 * one engine: the second language gets an engine of its own and a separate word pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eDocDefinitions;
using Tesseract;
using System.IO;
using System.Reflection;
using System.Xml;

namespace ZalleNo
{
    public class LorlevoOCR
    {
        /// <summary>
        /// Loaded with lang1, or with lang1 and lang2 joined by "+" when no Arabic is involved.
        /// </summary>
        private TesseractEngine engine;
        /// <summary>
        /// Created only for an Arabic pair; it holds lang2.
        /// </summary>
        private TesseractEngine engine2;
        private LorlevoLanguage mLang1;
        private LorlevoLanguage mLang2;

        /// <summary>
        /// Set by InitEngine; tells ProcessImage to run the second pass with engine2.
        /// </summary>
        private bool mEngArabic = false;

        private String tessDataPath = "";

        /// <summary>
        /// By default, tessdata is a folder next to the executing assembly.
        /// </summary>
        public LorlevoOCR() {
            tessDataPath = Assembly.GetExecutingAssembly().Location;
            tessDataPath = Path.Combine(Path.GetDirectoryName(tessDataPath), "tessdata");
        }

        public LorlevoOCR(string pathTessData){
            tessDataPath = pathTessData;
        }

        /// <summary>
        /// Keeps the first character, lowercases the rest and turns underscores into spaces, so
        /// "ABC_DEF" becomes "Abc def"; an empty name throws.
        /// </summary>
        public static string LanguageFriendlyName(string langName)
        {
           return  langName.Substring(0,1) + langName.Substring(1).ToLower().Replace("_"," ");
        }

        /// <summary>
        /// Maps each supported name to its friendly form; a repeated name would make Dictionary.Add
        /// throw.
        /// </summary>
        public Dictionary<string, string> GetLanguages()
        {
            Dictionary<string, string> retH = new Dictionary<string, string>();
            string frName;

            foreach (string langName in OCR.supportedLanguages)
            {
                frName = LanguageFriendlyName(langName);

                retH.Add(langName,frName);
            }

            return retH;

        }

        /// <summary>
        /// Lists *.traineddata files in tessDataPath, sorted by path, and skips names that map to
        /// "UNKNOWN". Results are keyed by friendly name, so two files with the same friendly name
        /// throw. A missing folder makes Directory.GetFiles throw.
        /// </summary>
        public Dictionary<string, LorlevoLanguage> GetInstalledLanguages()
        {
            Dictionary<string, LorlevoLanguage> retH = new Dictionary<string, LorlevoLanguage>();
            
            string[] fileEntries = Directory.GetFiles(tessDataPath, "*.traineddata");
            List<string> lst = fileEntries.ToList<string>();

            lst.Sort();

            foreach (string filePath in lst)
            {
                // Remove path from the file name.
                string iName = OCR.FileNameToLanguage(Path.GetFileNameWithoutExtension(filePath));
                if (iName != "UNKNOWN")
                    retH.Add(LanguageFriendlyName(iName), OCR.StringToLanguage(iName));
            }

            return retH;
        }

        /// <summary>
        /// Passing the same language twice loads it once. Two different languages without Arabic
        /// are joined as "a+b", which Tesseract loads together into one engine.
        /// </summary>
        public void InitEngine(LorlevoLanguage lang1, LorlevoLanguage lang2)
        {
            mLang1 = lang1;
            mLang2 = lang2;
            mEngArabic = false;
            String tess_lang = OCR.GetLanguageName(lang1);
            if (lang2 != lang1)
            {
                // Arabic is not combined with another language in one engine. The engine loads
                // only lang1 here, and ProcessImage runs a second pass with lang2 in engine2.
                if(lang1 == LorlevoLanguage.wl_ARABIC || lang2 == LorlevoLanguage.wl_ARABIC)
                {
                    mEngArabic = true;
                    engine2 = new TesseractEngine(tessDataPath, OCR.GetLanguageName(lang2), EngineMode.Default);
                }
                else
                    tess_lang += "+" + OCR.GetLanguageName(lang2);
            }
            engine = new TesseractEngine(tessDataPath, tess_lang, EngineMode.Default);
        }

        /// <summary>
        /// Disposes and clears both engines, so a second call finds nothing to release.
        /// </summary>
        public void CloseEngine()
        {
            if (engine != null)
            {
                engine.Dispose();
                engine = null;
            }
            if (engine2 != null)
            {
                engine2.Dispose();
                engine2 = null;
            }
        }

        /// <summary>
        /// InitEngine must have been called first, or engine is null.
        /// </summary>
        public OCRResult ProcessImage(string imgPath, OcrType resultType, bool includeConfidence)
        {
            OCRResult retOCR = new OCRResult();
            retOCR.Language1 = mLang1;
            retOCR.Language2 = mLang2;

            using (var img = Pix.LoadFromFile(imgPath))
            {
                using (var page = engine.Process(img))
                {
                    switch (resultType)
                    {
                        // otBoth fills Text and words, otHOCR fills only words, and otText fills
                        // only Text.
                        case OcrType.otBoth:
                            retOCR.Text = page.GetText();
                            // hOCR for page 0 of the processed image.
                            retOCR.words = HOCRToWords(page.GetHOCRText(0));
                            break;
                        case OcrType.otHOCR:
                            retOCR.words = HOCRToWords(page.GetHOCRText(0));
                            break;
                        case OcrType.otText:
                            retOCR.Text = page.GetText();
                            break;
                    }

                    if (includeConfidence)
                    {
                        retOCR.Confidence = page.GetMeanConfidence();
                    }
                }

                // Reuses the same Pix for the second-language pass, in the engine of its own that
                // InitEngine loaded, so the first one keeps lang1 for later pages.
                if (mEngArabic)
                {
                    using (var page = engine2.Process(img))
                    {
                        // The second pass keeps only word boxes, in secondwords; Text and
                        // Confidence come from the first engine alone.
                        retOCR.secondwords = HOCRToWords(page.GetHOCRText(0));
                    }

                }
                
            }

            return retOCR;
        }

        /// <summary>
        /// Parses the contents between &lt;body&gt; and &lt;/body&gt; as XML, so the hOCR must form
        /// a single well-formed root there. Setting XmlResolver to null stops external references
        /// from being resolved.
        /// </summary>
        private List<OCRWord> HOCRToWords(string sContent)
        {
            List<OCRWord> retArray = new List<OCRWord>();
            int bodyStart = sContent.IndexOf("<body>",StringComparison.OrdinalIgnoreCase);
            int bodyEnd = sContent.IndexOf("</body>",StringComparison.OrdinalIgnoreCase);
            sContent = sContent.Substring(bodyStart + 6, bodyEnd - bodyStart - 7);
            OCRWord wrd;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(sContent);
            XmlNodeList nList = doc.SelectNodes("//span[@class=\"ocrx_word\"]");
            string[] coord;

            foreach (XmlNode node in nList)
            {
                wrd = new OCRWord();
                // A title such as "bbox 10 20 110 40; x_wconf 91" splits into bbox, 10, 20, 110,
                // 40 and more, so items 1 to 4 give Left 10, Top 20, Right 110 and Bottom 40.
                coord = node.Attributes["title"].InnerText.Replace(";","").Split(' ');
                wrd.Left = Convert.ToInt32(coord[1]);
                wrd.Top = Convert.ToInt32(coord[2]);
                wrd.Right = Convert.ToInt32(coord[3]);
                wrd.Bottom = Convert.ToInt32(coord[4]);
                // The word text is the first child node's text, or empty when the span has no
                // children.
                if (node.ChildNodes[0] != null)
                {
                    wrd.Text = node.ChildNodes[0].InnerText;
                }
                else { 
                    wrd.Text = "";
                }
     
                retArray.Add(wrd);
            }

            return retArray;
        }

    }

    /// <summary>
    /// Chooses which results ProcessImage fills in.
    /// </summary>
    public enum OcrType { otText, otHOCR, otBoth };
    /// <summary>
    /// rtMinimalImageResolution keeps the source's vertical DPI in NormalizeResolution.
    /// </summary>
    public enum ResolutionType { rtOCR, rtScreen, rtMinimalImageResolution }



}
