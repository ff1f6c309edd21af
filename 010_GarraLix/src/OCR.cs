/*
 * Converts OCR language identifiers between three forms: upper-case names such as "GERMAN",
 * LorlevoLanguage enum values, and short codes such as "deu". It also runs the tesseract.exe found
 * in an "ocr" folder beside the executing assembly and turns the hOCR it produces into OCRWord
 * boxes. The enum overload of OCRIt converts both languages with GetLanguageName and then calls
 * the string overload. That overload starts the process, waits up to two minutes, reads
 * Temporary/result.html, and appends one OCRWord per word span to the caller's list. Every call
 * writes and reads that same result file. Results come back as a status string: "OK" on success,
 * otherwise an error message.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Xml;
using eDocDefinitions;

namespace GarraLix
{
    /// <summary>
    /// One recognized word: the pixel edges of its box from the hOCR "bbox" title, plus its text.
    /// OCRIt fills the edges from integers, so the float fields always hold whole numbers.
    /// </summary>
    public class OCRWord
    {
        public float Top;
        public float Bottom;
        public float Left;
        public float Right;
        public String Text;
    }

    public class OCR
    {
        /// <summary>
        /// list of supported languages is passed to user by this array
        /// </summary>
        public static String[] supportedLanguages = { "ENGLISH", "AFRICAANS", "ALBANIAN", "ARABIC", "AZERBAIJANI", "BASQUE", "BELARUSIAN", "BENGALI", "BULGARIAN",
            "CATALAN", "CHEROKEE", "CHINESE_SIMPLIFIED", "CHINESE_TRADITIONAL", "CROATIAN", "CZECH", "DANISH", "DUTCH", "ESPERANTO",
            "ESTONIAN", "FINNISH", "FRANKISH", "FRENCH", "GALICIAN", "GERMAN", "GREEK", "HEBREW", "HINDI", "HUNGARIAN", "ICELANDIC",
            "INDONESIAN", "ITALIAN", "JAPANESE", "KANNADA", "KOREAN", "LATVIAN", "LITHUANIAN", "MACEDONIAN", "MALAY", "MALAYALAM",
            "MALTESE", "NORWEGIAN", "POLISH", "PORTUGUESE", "ROMANIAN", "RUSSIAN", "SERBIAN", "SLOVAKIAN", "SLOVENIAN", "SPANISH",
            "SWAHILI", "SWEDISH", "TAGALOG", "TAMIL", "TELUGU", "THAI", "TURKISH", "UKRAINIAN", "VIETNAMESE" };

        /// <summary>
        /// converts the language string to LorlevoLanguage enum type
        /// </summary>
        /// <param name="langName">language name</param>
        /// <returns></returns>
        public static LorlevoLanguage StringToLanguage(String langName)
        {
            // Matching is case-insensitive because the input is upper-cased first, so "german" and
            // "German" both give wl_GERMAN. A null langName throws before any case is tested.
            switch (langName.ToUpper())
            {
                case "CHINESE_SIMPLIFIED":
                    return LorlevoLanguage.wl_CHINESE_SIMPLIFIED;
                case "CHINESE_TRADITIONAL":
                    return LorlevoLanguage.wl_CHINESE_TRADITIONAL;
                case "CZECH":
                    return LorlevoLanguage.wl_CZECH;
                case "DANISH":
                    return LorlevoLanguage.wl_DANISH;
                case "DUTCH":
                    return LorlevoLanguage.wl_DUTCH;
                case "FINNISH":
                    return LorlevoLanguage.wl_FINNISH;
                case "FRENCH":
                    return LorlevoLanguage.wl_FRENCH;
                case "GERMAN":
                    return LorlevoLanguage.wl_GERMAN;
                case "GREEK":
                    return LorlevoLanguage.wl_GREEK;
                case "HUNGARIAN":
                    return LorlevoLanguage.wl_HUNGARIAN;
                case "HEBREW":
                    return LorlevoLanguage.wl_HEBREW;
                case "ITALIAN":
                    return LorlevoLanguage.wl_ITALIAN;
                case "JAPANESE":
                    return LorlevoLanguage.wl_JAPANESE;
                case "KOREAN":
                    return LorlevoLanguage.wl_KOREAN;
                case "NORWEGIAN":
                    return LorlevoLanguage.wl_NORWEGIAN;
                case "POLISH":
                    return LorlevoLanguage.wl_POLISH;
                case "PORTUGUESE":
                    return LorlevoLanguage.wl_PORTUGUESE;
                case "RUSSIAN":
                    return LorlevoLanguage.wl_RUSSIAN;
                case "SPANISH":
                    return LorlevoLanguage.wl_SPANISH;
                case "SWEDISH":
                    return LorlevoLanguage.wl_SWEDISH;
                case "TURKISH":
                    return LorlevoLanguage.wl_TURKISH;
                case "INDONESIAN":
                    return LorlevoLanguage.wl_INDONESIAN;
                case "ROMANIAN":
                    return LorlevoLanguage.wl_ROMANIAN;
                case "SLOVENIAN":
                    return LorlevoLanguage.wl_SLOVENIAN;
                case "SERBIAN":
                    return LorlevoLanguage.wl_SERBIAN;
                case "TAGALOG":
                    return LorlevoLanguage.wl_TAGALOG;
                case "VIETNAMESE":
                    return LorlevoLanguage.wl_VIETNAMESE;
                case "UKRAINIAN":
                    return LorlevoLanguage.wl_UKRAINIAN;
                case "SLOVAKIAN":
                    return LorlevoLanguage.wl_SLOVAKIAN;
                case "BULGARIAN":
                    return LorlevoLanguage.wl_BULGARIAN;
                case "LATVIAN":
                    return LorlevoLanguage.wl_LATVIAN;
                case "LITHUANIAN":
                    return LorlevoLanguage.wl_LITHUANIAN;
                case "CATALAN":
                    return LorlevoLanguage.wl_CATALAN;
                case "ARABIC":
                    return LorlevoLanguage.wl_ARABIC;
                case "AFRICAANS":
                    return LorlevoLanguage.wl_AFRICAANS;
                case "ALBANIAN":
                    return LorlevoLanguage.wl_ALBANIAN;
                case "AZERBAIJANI":
                    return LorlevoLanguage.wl_AZERBAIJANI;
                case "BASQUE":
                    return LorlevoLanguage.wl_BASQUE;
                case "BELARUSIAN":
                    return LorlevoLanguage.wl_BELARUSIAN;
                case "BENGALI":
                    return LorlevoLanguage.wl_BENGALI;
                case "CHEROKEE":
                    return LorlevoLanguage.wl_CHEROKEE;
                case "CROATIAN":
                    return LorlevoLanguage.wl_CROATIAN;
                case "ESPERANTO":
                    return LorlevoLanguage.wl_ESPERANTO;
                case "ESTONIAN":
                    return LorlevoLanguage.wl_ESTONIAN;
                case "FRANKISH":
                    return LorlevoLanguage.wl_FRANKISH;
                case "GALICIAN":
                    return LorlevoLanguage.wl_GALICIAN;
                case "HINDI":
                    return LorlevoLanguage.wl_HINDI;
                case "ICELANDIC":
                    return LorlevoLanguage.wl_ICELANDIC;
                case "KANNADA":
                    return LorlevoLanguage.wl_KANNADA;
                case "MACEDONIAN":
                    return LorlevoLanguage.wl_MACEDONIAN;
                case "MALAY":
                    return LorlevoLanguage.wl_MALAY;
                case "MALAYALAM":
                    return LorlevoLanguage.wl_MALAYALAM;
                case "MALTESE":
                    return LorlevoLanguage.wl_MALTESE;
                case "SWAHILI":
                    return LorlevoLanguage.wl_SWAHILI;
                case "TAMIL":
                    return LorlevoLanguage.wl_TAMIL;
                case "TELUGU":
                    return LorlevoLanguage.wl_TELUGU;
                case "THAI":
                    return LorlevoLanguage.wl_THAI;
                // "ENGLISH" has no case of its own and arrives here, as does every unrecognized or
                // misspelled name. Unknown input therefore silently selects English instead of
                // failing.
                default:
                    return LorlevoLanguage.wl_ENGLISH;
            }
        }

        public static String FileNameToLanguage(String sFileName)
        {
            // Keeps only the text before the first '.', so "deu.traineddata" becomes "deu", which
            // maps to "GERMAN". The codes are the same ones GetLanguageName produces. A null name
            // throws here.
            int pos = sFileName.IndexOf(".");
            // The test is pos > 0, not pos >= 0. A name that starts with '.' is therefore left
            // whole and ends up as "UNKNOWN".
            if (pos > 0) sFileName = sFileName.Substring(0, pos);

            // Lower-casing lets "DEU.traineddata" match the same case as "deu.traineddata".
            sFileName = sFileName.ToLower();
            switch (sFileName)
            {
                case "eng":
                    return "ENGLISH";
                case "chi_tra":
                    return "CHINESE_TRADITIONAL";
                case "chi_sim":
                    return "CHINESE_SIMPLIFIED";
                case "ces":
                    return "CZECH";
                case "dan":
                    return "DANISH";
                case "nld":
                    return "DUTCH";
                case "fin":
                    return "FINNISH";
                case "fra":
                    return "FRENCH";
                case "deu":
                    return "GERMAN";
                case "ell":
                    return "GREEK";
                case "hun":
                    return "HUNGARIAN";
                case "ita":
                    return "ITALIAN";
                case "jpn":
                    return "JAPANESE";
                case "kor":
                    return "KOREAN";
                case "nor":
                    return "NORWEGIAN";
                case "pol":
                    return "POLISH";
                case "por":
                    return "PORTUGUESE";
                case "rus":
                    return "RUSSIAN";
                case "spa":
                    return "SPANISH";
                case "swe":
                    return "SWEDISH";
                case "tur":
                    return "TURKISH";
                case "ind":
                    return "INDONESIAN";
                case "ron":
                    return "ROMANIAN";
                case "slv":
                    return "SLOVENIAN";
                case "srp":
                    return "SERBIAN";
                case "tgl":
                    return "TAGALOG";
                case "vie":
                    return "VIETNAMESE";
                case "ukr":
                    return "UKRAINIAN";
                case "slk":
                    return "SLOVAKIAN";
                case "bul":
                    return "BULGARIAN";
                case "lav":
                    return "LATVIAN";
                case "lit":
                    return "LITHUANIAN";
                case "cat":
                    return "CATALAN";
                case "heb":
                    return "HEBREW";
                case "ara":
                    return "ARABIC";
                case "afr":
                    return "AFRICAANS";
                case "sqi":
                    return "ALBANIAN";
                case "aze":
                    return "AZERBAIJANI";
                case "eus":
                    return "BASQUE";
                case "bel":
                    return "BELARUSIAN";
                case "ben":
                    return "BENGALI";
                case "chr":
                    return "CHEROKEE";
                case "hrv":
                    return "CROATIAN";
                case "epo":
                    return "ESPERANTO";
                case "est":
                    return "ESTONIAN";
                case "frk":
                    return "FRANKISH";
                case "glg":
                    return "GALICIAN";
                case "hin":
                    return "HINDI";
                case "isl":
                    return "ICELANDIC";
                case "kan":
                    return "KANNADA";
                case "mkd":
                    return "MACEDONIAN";
                case "msa":
                    return "MALAY";
                case "mal":
                    return "MALAYALAM";
                case "mlt":
                    return "MALTESE";
                case "swa":
                    return "SWAHILI";
                case "tam":
                    return "TAMIL";
                case "tel":
                    return "TELUGU";
                case "tha":
                    return "THAI";
                // Unlike StringToLanguage, an unrecognized code is not mapped to English. Callers
                // get the literal "UNKNOWN" and must handle it themselves.
                default:
                    return "UNKNOWN";
            }
        }

        /// <summary>
        /// Maps each enum value to the code OCRIt passes after "-l". Feeding that code to
        /// FileNameToLanguage and the result to StringToLanguage gives back the original value.
        /// wl_ENGLISH has no case here and reaches the default branch.
        /// </summary>
        public static string GetLanguageName(LorlevoLanguage lang) {
            string sName;
            switch (lang) {
                case LorlevoLanguage.wl_CHINESE_SIMPLIFIED:
                    sName = "chi_sim";
                    break;
                case LorlevoLanguage.wl_CHINESE_TRADITIONAL:
                    sName = "chi_tra";
                    break;
                case LorlevoLanguage.wl_CZECH:
                    sName = "ces";
                    break;
                case LorlevoLanguage.wl_DANISH:
                    sName = "dan";
                    break;
                case LorlevoLanguage.wl_DUTCH:
                    sName = "nld";
                    break;
                case LorlevoLanguage.wl_FINNISH:
                    sName = "fin";
                    break;
                case LorlevoLanguage.wl_FRENCH:
                    sName = "fra";
                    break;
                case LorlevoLanguage.wl_GERMAN:
                    sName = "deu";
                    break;
                case LorlevoLanguage.wl_GREEK:
                    sName = "ell";
                    break;
                case LorlevoLanguage.wl_HUNGARIAN:
                    sName = "hun";
                    break;
                case LorlevoLanguage.wl_ITALIAN:
                    sName = "ita";
                    break;
                case LorlevoLanguage.wl_JAPANESE:
                    sName = "jpn";
                    break;
                case LorlevoLanguage.wl_KOREAN:
                    sName = "kor";
                    break;
                case LorlevoLanguage.wl_NORWEGIAN:
                    sName = "nor";
                    break;
                case LorlevoLanguage.wl_POLISH:
                    sName = "pol";
                    break;
                case LorlevoLanguage.wl_PORTUGUESE:
                    sName = "por";
                    break;
                case LorlevoLanguage.wl_RUSSIAN:
                    sName = "rus";
                    break;
                case LorlevoLanguage.wl_SPANISH:
                    sName = "spa";
                    break;
                case LorlevoLanguage.wl_SWEDISH:
                    sName = "swe";
                    break;
                case LorlevoLanguage.wl_TURKISH:
                    sName = "tur";
                    break;
                case LorlevoLanguage.wl_INDONESIAN:
                    sName = "ind";
                    break;
                case LorlevoLanguage.wl_ROMANIAN:
                    sName = "ron";
                    break;
                case LorlevoLanguage.wl_SLOVENIAN:
                    sName = "slv";
                    break;
                case LorlevoLanguage.wl_SERBIAN:
                    sName = "srp";
                    break;
                case LorlevoLanguage.wl_TAGALOG:
                    sName = "tgl";
                    break;
                case LorlevoLanguage.wl_VIETNAMESE:
                    sName = "vie";
                    break;
                case LorlevoLanguage.wl_UKRAINIAN:
                    sName = "ukr";
                    break;
                case LorlevoLanguage.wl_SLOVAKIAN:
                    sName = "slk";
                    break;
                case LorlevoLanguage.wl_BULGARIAN:
                    sName = "bul";
                    break;
                case LorlevoLanguage.wl_LATVIAN:
                    sName = "lav";
                    break;
                case LorlevoLanguage.wl_LITHUANIAN:
                    sName = "lit";
                    break;
                case LorlevoLanguage.wl_CATALAN:
                    sName = "cat";
                    break;
                case LorlevoLanguage.wl_HEBREW:
                    sName = "heb";
                    break;
                case LorlevoLanguage.wl_ARABIC:
                    sName = "ara";
                    break;
                // From this case on the code is returned directly instead of being stored in sName
                // and breaking out. Both styles produce the same result.
                case LorlevoLanguage.wl_AFRICAANS:
                    return "afr";
                case LorlevoLanguage.wl_ALBANIAN:
                    return "sqi";
                case LorlevoLanguage.wl_AZERBAIJANI:
                    return "aze";
                case LorlevoLanguage.wl_BASQUE:
                    return "eus";
                case LorlevoLanguage.wl_BELARUSIAN:
                    return "bel";
                case LorlevoLanguage.wl_BENGALI:
                    return "ben";
                case LorlevoLanguage.wl_CHEROKEE:
                    return "chr";
                case LorlevoLanguage.wl_CROATIAN:
                    return "hrv";
                case LorlevoLanguage.wl_ESPERANTO:
                    return "epo";
                case LorlevoLanguage.wl_ESTONIAN:
                    return "est";
                case LorlevoLanguage.wl_FRANKISH:
                    return "frk";
                case LorlevoLanguage.wl_GALICIAN:
                    return "glg";
                case LorlevoLanguage.wl_HINDI:
                    return "hin";
                case LorlevoLanguage.wl_ICELANDIC:
                    return "isl";
                case LorlevoLanguage.wl_KANNADA:
                    return "kan";
                case LorlevoLanguage.wl_MACEDONIAN:
                    return "mkd";
                case LorlevoLanguage.wl_MALAY:
                    return "msa";
                case LorlevoLanguage.wl_MALAYALAM:
                    return "mal";
                case LorlevoLanguage.wl_MALTESE:
                    return "mlt";
                case LorlevoLanguage.wl_SWAHILI:
                    return "swa";
                case LorlevoLanguage.wl_TAMIL:
                    return "tam";
                case LorlevoLanguage.wl_TELUGU:
                    return "tel";
                case LorlevoLanguage.wl_THAI:
                    return "tha";
                // Any value not listed above, including wl_ENGLISH, becomes "eng".
                default:
                    sName = "eng";
                    break;
            }
            return sName;
        }

        /// <summary>
        /// Converts both languages to codes and delegates to the string overload. Passing the same
        /// language twice gives a single-language run, because the codes then compare equal there.
        /// </summary>
        public static String OCRIt(string filePath, List<OCRWord> resList, LorlevoLanguage lang1, LorlevoLanguage lang2)
        {
            string sLang1 = GetLanguageName(lang1);
            string sLang2 = GetLanguageName(lang2);

            return OCRIt(filePath, resList, sLang1, sLang2);
        }

        /// <summary>
        /// Returns "OK" after appending the recognized words to resList, which is added to and
        /// never cleared. Otherwise it returns a time-out text, the engine's standard-error text,
        /// or an exception message. When parsing fails partway, words appended before the failure
        /// stay in the list.
        /// </summary>
        public static String OCRIt(string filePath, List<OCRWord> resList, string sLang1, string sLang2)
        {
            // Both folders are resolved next to the running assembly, not the working directory,
            // so OCR works the same whatever the current directory is.
            string currAsmbl = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string sOCRFolder = Path.Combine(currAsmbl, "ocr");
            string sTempFolder = Path.Combine(currAsmbl, "Temporary");

            using (Process ocrProc = new Process())
            {
                // The engine executable must sit in the "ocr" folder; TESSDATA_PREFIX below points
                // at the same folder.
                ocrProc.StartInfo.FileName = Path.Combine(sOCRFolder, "tesseract.exe");
                // Quoted input path, then the output base "Temporary\result" (the engine adds the
                // extension), then the languages, then the "nobatch" and "hocr" config names. Two
                // different codes are joined with '+': "deu" and "eng" give "-l deu+eng", while
                // "deu" and "deu" give "-l deu".
                if (sLang1 == sLang2)
                    ocrProc.StartInfo.Arguments = "\"" + filePath + "\" \"" + Path.Combine(sTempFolder, "result") + "\" -l " + sLang1 + " nobatch hocr";
                else
                    ocrProc.StartInfo.Arguments = "\"" + filePath + "\" \"" + Path.Combine(sTempFolder, "result") + "\" -l " + sLang1 + "+" + sLang2 + " nobatch hocr";

                // StringDictionary.Add throws on an existing key, so an inherited TESSDATA_PREFIX is
                // overwritten instead. The trailing separator is part of the value.
                if (ocrProc.StartInfo.EnvironmentVariables.ContainsKey("TESSDATA_PREFIX"))
                    ocrProc.StartInfo.EnvironmentVariables["TESSDATA_PREFIX"] = sOCRFolder + Path.DirectorySeparatorChar;
                else
                    ocrProc.StartInfo.EnvironmentVariables.Add("TESSDATA_PREFIX", sOCRFolder + Path.DirectorySeparatorChar);

                // UseShellExecute must be false, because redirected streams and the
                // EnvironmentVariables set above only take effect without the shell.
                ocrProc.StartInfo.UseShellExecute = false;
                ocrProc.StartInfo.CreateNoWindow = true;
                ocrProc.StartInfo.ErrorDialog = true;
                // Both streams are captured so that a non-zero exit can return the engine's error
                // text.
                ocrProc.StartInfo.RedirectStandardOutput = true;
                ocrProc.StartInfo.RedirectStandardError = true;

                // Start throws if tesseract.exe is missing. That happens before the try block
                // below, so the exception reaches the caller instead of becoming a returned
                // message.
                ocrProc.Start();
                // Both pipes are read while the engine runs, so a full pipe cannot block it.
                System.Threading.Tasks.Task<string> outRead = ocrProc.StandardOutput.ReadToEndAsync();
                System.Threading.Tasks.Task<string> errRead = ocrProc.StandardError.ReadToEndAsync();
                // The limit is 120000 milliseconds, that is two minutes; WaitForExit returns false
                // at that point instead of throwing.
                ocrProc.WaitForExit(120000);
                if (!ocrProc.HasExited)
                {
                    // Kill can fail if the process exits between the check and the call. The
                    // failure is swallowed and the time-out text is returned either way.
                    try { ocrProc.Kill(); }
                    catch { }
                    return "ERROR: OCR Time-out";
                }
                // Result blocks until the process closes its pipes, which normally happens at
                // exit, so both texts are complete here.
                string sOCROutput = outRead.Result;
                string sError = errRead.Result;
                // Any non-zero exit code counts as failure, and the captured error text is
                // returned as it is, even when it is empty.
                if (ocrProc.ExitCode != 0)
                {
                    return sError;
                }
            }
            try
            {
                // Reads the file the engine wrote under the output base from the arguments. If it
                // is missing or locked, the exception is caught below and its message is returned.
                FileStream fs = new FileStream(Path.Combine(sTempFolder, "result.html"), FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs);
                var htmlSource = sr.ReadToEnd();
                sr.Close();
                fs.Close();

                // Both searches ignore case, so "<BODY>" is found too. If either tag is missing,
                // IndexOf gives -1 and the Substring below throws, which ends in the catch.
                int pos1 = htmlSource.IndexOf("<body>", StringComparison.OrdinalIgnoreCase);
                int pos2 = htmlSource.IndexOf("</body>", StringComparison.OrdinalIgnoreCase);
                // The content starts just past the 6-character "<body>" and stops one character
                // before "</body>". For example, pos1 = 100 and pos2 = 200 give start 106 and
                // length 93, covering 106 through 198 and dropping character 199. The body content
                // must then form exactly one root element, or LoadXml throws.
                htmlSource = htmlSource.Substring(pos1 + 6, pos2 - pos1 - 7);

                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, no external DTD or entity is fetched while the markup is
                // parsed.
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(htmlSource);
                // Selects every span, at any depth, whose class attribute is exactly "ocrx_word".
                // A span with several classes listed does not match.
                XmlNodeList nl = xmldoc.SelectNodes("//span[@class=\"ocrx_word\"]");
                foreach (XmlNode item in nl)
                {
                    OCRWord ocr = new OCRWord();
                    // The title is expected to read "bbox left top right bottom". Splitting on
                    // spaces puts the keyword at index 0 and the four edges at indexes 1 to 4. A
                    // span without a title throws, and the catch turns that into the returned
                    // message.
                    String title = item.Attributes["title"].InnerText;
                    String[] coords = title.Split(' ');

                    // For a title such as "bbox 36 92 96 116" this gives Left 36, Top 92, Right 96
                    // and Bottom 116. Any token that is not a plain integer throws a
                    // FormatException, which is also returned as a message.
                    ocr.Left = Convert.ToInt32(coords[1]);
                    ocr.Top = Convert.ToInt32(coords[2]);
                    ocr.Right = Convert.ToInt32(coords[3]);
                    ocr.Bottom = Convert.ToInt32(coords[4]);
                    // The XmlNodeList indexer gives null for an empty span, so a word without
                    // content gets empty text. Otherwise the text is the InnerText of the first
                    // child only, which includes any text nested inside it.
                    if (item.ChildNodes[0] != null)
                    {
                        ocr.Text = item.ChildNodes[0].InnerText;
                    }
                    else
                    {
                        ocr.Text = "";
                    }
                    // Each word is added as soon as it is parsed, so a later failure leaves the
                    // earlier words in the list.
                    resList.Add(ocr);
                }
            }
            catch (Exception e)
            {
                // Returns only the message text. The caller gets no exception object and no stack
                // trace.
                return e.Message;
            }

            // Callers test for this exact literal to tell success from an error text.
            return "OK";
        }
    }
}
