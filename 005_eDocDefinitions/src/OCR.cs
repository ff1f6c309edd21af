/*
 * Converts between three spellings of a recognition language (the LorlevoLanguage enum value, an
 * upper-case name such as "GERMAN", and a short lower-case file code such as "deu") and declares
 * the holders for recognized text. LanguageToString and StringToLanguage turn the enum into the
 * name and back. GetLanguageName turns the enum into the file code, and FileNameToLanguage turns a
 * file name carrying that code back into the name, so enum → code → name gives the same name
 * LanguageToString gives. Unmatched input falls back to English in three converters and to
 * "UNKNOWN" in FileNameToLanguage. OCRWord and OCRResult only store words, positions, text and
 * confidence.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace eDocDefinitions
{
    /// <summary>
    /// Marked DataContract, so DataContractSerializer writes only the members tagged DataMember;
    /// all five fields carry the tag, so a serialized word keeps both its box and its text.
    /// </summary>
    [DataContract]
    public class OCRWord
    {
        /// <summary>
        /// Top, Bottom, Left and Right hold the word's bounding edges as separate floats rather
        /// than a rectangle; nothing here fixes a unit or origin, so read them the way the code
        /// that fills them writes them.
        /// </summary>
        [DataMember]
        public float Top;
        [DataMember]
        public float Bottom;
        [DataMember]
        public float Left;
        [DataMember]
        public float Right;
        /// <summary>
        /// Recognized text of the one word inside the box above; it has no initializer, so it stays
        /// null until set.
        /// </summary>
        [DataMember]
        public string Text;
    }


    /// <summary>
    /// Holds one recognition pass: two word lists, the full text, a confidence and two language
    /// fields. Nothing here links these members, so whoever fills the object must keep them
    /// consistent.
    /// </summary>
    public class OCRResult
    {
        /// <summary>
        /// Both word lists start as null, not empty, so readers must test for null before iterating
        /// or counting; a missing list and an empty list are different states.
        /// </summary>
        public List<OCRWord> words = null;
        public List<OCRWord> secondwords = null;
        /// <summary>
        /// Text starts as an empty string, so a result that never set it reads as "" rather than
        /// null, unlike the word lists above.
        /// </summary>
        public string Text = "";
        /// <summary>
        /// Confidence starts at 0 and nothing here limits its range; a result that never set it
        /// reads as 0.
        /// </summary>
        public float Confidence = 0;

        /// <summary>
        /// Language1 and Language2 have no initializer, so each holds default(LorlevoLanguage), the
        /// value 0, until assigned.
        /// </summary>
        public LorlevoLanguage Language1;
        public LorlevoLanguage Language2;
    }

    /// <summary>
    /// Static helpers only; the class keeps no instance state, and supportedLanguages is its only
    /// static field.
    /// </summary>
    public class OCR
    {
        /// <summary>
        /// Returns the upper-case name for an enum value through a flat switch. StringToLanguage
        /// accepts the same names, so passing LanguageToString(x) to StringToLanguage gives x back
        /// for each listed member.
        /// </summary>
        public static string LanguageToString(LorlevoLanguage lang)
        {
            switch (lang)
            {
                case LorlevoLanguage.wl_CHINESE_SIMPLIFIED: return "CHINESE_SIMPLIFIED";
                case LorlevoLanguage.wl_CHINESE_TRADITIONAL: return "CHINESE_TRADITIONAL";
                case LorlevoLanguage.wl_CZECH: return "CZECH";
                case LorlevoLanguage.wl_DANISH: return "DANISH";
                case LorlevoLanguage.wl_DUTCH: return "DUTCH";
                case LorlevoLanguage.wl_FINNISH: return "FINNISH";
                case LorlevoLanguage.wl_FRENCH: return "FRENCH";
                case LorlevoLanguage.wl_GERMAN: return "GERMAN";
                case LorlevoLanguage.wl_GREEK: return "GREEK";
                case LorlevoLanguage.wl_HUNGARIAN: return "HUNGARIAN";
                case LorlevoLanguage.wl_HEBREW: return "HEBREW";
                case LorlevoLanguage.wl_ITALIAN: return "ITALIAN";
                case LorlevoLanguage.wl_JAPANESE: return "JAPANESE";
                case LorlevoLanguage.wl_KOREAN: return "KOREAN";
                case LorlevoLanguage.wl_NORWEGIAN: return "NORWEGIAN";
                case LorlevoLanguage.wl_POLISH: return "POLISH";
                case LorlevoLanguage.wl_PORTUGUESE: return "PORTUGUESE";
                case LorlevoLanguage.wl_RUSSIAN: return "RUSSIAN";
                case LorlevoLanguage.wl_SPANISH: return "SPANISH";
                case LorlevoLanguage.wl_SWEDISH: return "SWEDISH";
                case LorlevoLanguage.wl_TURKISH: return "TURKISH";
                case LorlevoLanguage.wl_INDONESIAN: return "INDONESIAN";
                case LorlevoLanguage.wl_ROMANIAN: return "ROMANIAN";
                case LorlevoLanguage.wl_SLOVENIAN: return "SLOVENIAN";
                case LorlevoLanguage.wl_SERBIAN: return "SERBIAN";
                case LorlevoLanguage.wl_TAGALOG: return "TAGALOG";
                case LorlevoLanguage.wl_VIETNAMESE: return "VIETNAMESE";
                case LorlevoLanguage.wl_UKRAINIAN: return "UKRAINIAN";
                case LorlevoLanguage.wl_SLOVAKIAN: return "SLOVAKIAN";
                case LorlevoLanguage.wl_BULGARIAN: return "BULGARIAN";
                case LorlevoLanguage.wl_LATVIAN: return "LATVIAN";
                case LorlevoLanguage.wl_LITHUANIAN: return "LITHUANIAN";
                case LorlevoLanguage.wl_CATALAN: return "CATALAN";
                case LorlevoLanguage.wl_ARABIC: return "ARABIC";
                case LorlevoLanguage.wl_AFRICAANS: return "AFRICAANS";
                case LorlevoLanguage.wl_ALBANIAN: return "ALBANIAN";
                case LorlevoLanguage.wl_AZERBAIJANI: return "AZERBAIJANI";
                case LorlevoLanguage.wl_BASQUE: return "BASQUE";
                case LorlevoLanguage.wl_BELARUSIAN: return "BELARUSIAN";
                case LorlevoLanguage.wl_BENGALI: return "BENGALI";
                case LorlevoLanguage.wl_CHEROKEE: return "CHEROKEE";
                case LorlevoLanguage.wl_CROATIAN: return "CROATIAN";
                case LorlevoLanguage.wl_ESPERANTO: return "ESPERANTO";
                case LorlevoLanguage.wl_ESTONIAN: return "ESTONIAN";
                case LorlevoLanguage.wl_FRANKISH: return "FRANKISH";
                case LorlevoLanguage.wl_GALICIAN: return "GALICIAN";
                case LorlevoLanguage.wl_HINDI: return "HINDI";
                case LorlevoLanguage.wl_ICELANDIC: return "ICELANDIC";
                case LorlevoLanguage.wl_KANNADA: return "KANNADA";
                case LorlevoLanguage.wl_MACEDONIAN: return "MACEDONIAN";
                case LorlevoLanguage.wl_MALAY: return "MALAY";
                case LorlevoLanguage.wl_MALAYALAM: return "MALAYALAM";
                case LorlevoLanguage.wl_MALTESE: return "MALTESE";
                case LorlevoLanguage.wl_SWAHILI: return "SWAHILI";
                case LorlevoLanguage.wl_TAMIL: return "TAMIL";
                case LorlevoLanguage.wl_TELUGU: return "TELUGU";
                case LorlevoLanguage.wl_THAI: return "THAI";
                // wl_ENGLISH has no case of its own and reaches this default. So does any value
                // not listed above, including a number cast to the enum that matches no member, so
                // a new enum member is named "ENGLISH" until a case is added for it.
                default: return "ENGLISH";
            }
        }

        /// <summary>
        /// Parses a language name back into the enum. The input is upper-cased first, so matching
        /// ignores case: "german", "German" and "GERMAN" all give wl_GERMAN.
        /// </summary>
        public static LorlevoLanguage StringToLanguage(string langName)
        {
            // A null langName throws NullReferenceException here because ToUpper runs before any
            // check; an empty or unknown name does not throw but falls through to the default.
            switch (langName.ToUpper())
            {
                case "CHINESE_SIMPLIFIED": return LorlevoLanguage.wl_CHINESE_SIMPLIFIED;
                case "CHINESE_TRADITIONAL": return LorlevoLanguage.wl_CHINESE_TRADITIONAL;
                case "CZECH": return LorlevoLanguage.wl_CZECH;
                case "DANISH": return LorlevoLanguage.wl_DANISH;
                case "DUTCH": return LorlevoLanguage.wl_DUTCH;
                case "FINNISH": return LorlevoLanguage.wl_FINNISH;
                case "FRENCH": return LorlevoLanguage.wl_FRENCH;
                case "GERMAN": return LorlevoLanguage.wl_GERMAN;
                case "GREEK": return LorlevoLanguage.wl_GREEK;
                case "HUNGARIAN": return LorlevoLanguage.wl_HUNGARIAN;
                case "HEBREW": return LorlevoLanguage.wl_HEBREW;
                case "ITALIAN": return LorlevoLanguage.wl_ITALIAN;
                case "JAPANESE": return LorlevoLanguage.wl_JAPANESE;
                case "KOREAN": return LorlevoLanguage.wl_KOREAN;
                case "NORWEGIAN": return LorlevoLanguage.wl_NORWEGIAN;
                case "POLISH": return LorlevoLanguage.wl_POLISH;
                case "PORTUGUESE": return LorlevoLanguage.wl_PORTUGUESE;
                case "RUSSIAN": return LorlevoLanguage.wl_RUSSIAN;
                case "SPANISH": return LorlevoLanguage.wl_SPANISH;
                case "SWEDISH": return LorlevoLanguage.wl_SWEDISH;
                case "TURKISH": return LorlevoLanguage.wl_TURKISH;
                case "INDONESIAN": return LorlevoLanguage.wl_INDONESIAN;
                case "ROMANIAN": return LorlevoLanguage.wl_ROMANIAN;
                case "SLOVENIAN": return LorlevoLanguage.wl_SLOVENIAN;
                case "SERBIAN": return LorlevoLanguage.wl_SERBIAN;
                case "TAGALOG": return LorlevoLanguage.wl_TAGALOG;
                case "VIETNAMESE": return LorlevoLanguage.wl_VIETNAMESE;
                case "UKRAINIAN": return LorlevoLanguage.wl_UKRAINIAN;
                case "SLOVAKIAN": return LorlevoLanguage.wl_SLOVAKIAN;
                case "BULGARIAN": return LorlevoLanguage.wl_BULGARIAN;
                case "LATVIAN": return LorlevoLanguage.wl_LATVIAN;
                case "LITHUANIAN": return LorlevoLanguage.wl_LITHUANIAN;
                case "CATALAN": return LorlevoLanguage.wl_CATALAN;
                case "ARABIC": return LorlevoLanguage.wl_ARABIC;
                case "AFRICAANS": return LorlevoLanguage.wl_AFRICAANS;
                case "ALBANIAN": return LorlevoLanguage.wl_ALBANIAN;
                case "AZERBAIJANI": return LorlevoLanguage.wl_AZERBAIJANI;
                case "BASQUE": return LorlevoLanguage.wl_BASQUE;
                case "BELARUSIAN": return LorlevoLanguage.wl_BELARUSIAN;
                case "BENGALI": return LorlevoLanguage.wl_BENGALI;
                case "CHEROKEE": return LorlevoLanguage.wl_CHEROKEE;
                case "CROATIAN": return LorlevoLanguage.wl_CROATIAN;
                case "ESPERANTO": return LorlevoLanguage.wl_ESPERANTO;
                case "ESTONIAN": return LorlevoLanguage.wl_ESTONIAN;
                case "FRANKISH": return LorlevoLanguage.wl_FRANKISH;
                case "GALICIAN": return LorlevoLanguage.wl_GALICIAN;
                case "HINDI": return LorlevoLanguage.wl_HINDI;
                case "ICELANDIC": return LorlevoLanguage.wl_ICELANDIC;
                case "KANNADA": return LorlevoLanguage.wl_KANNADA;
                case "MACEDONIAN": return LorlevoLanguage.wl_MACEDONIAN;
                case "MALAY": return LorlevoLanguage.wl_MALAY;
                case "MALAYALAM": return LorlevoLanguage.wl_MALAYALAM;
                case "MALTESE": return LorlevoLanguage.wl_MALTESE;
                case "SWAHILI": return LorlevoLanguage.wl_SWAHILI;
                case "TAMIL": return LorlevoLanguage.wl_TAMIL;
                case "TELUGU": return LorlevoLanguage.wl_TELUGU;
                case "THAI": return LorlevoLanguage.wl_THAI;
                // Unknown names, "ENGLISH" and "" all end here as wl_ENGLISH, so a misspelled name
                // such as "GERMEN" selects English and no error is raised.
                default: return LorlevoLanguage.wl_ENGLISH;
            }
        }

        /// <summary>
        /// Maps a file name whose stem is a short language code to the upper-case language name,
        /// e.g. "deu.dat" → "GERMAN". The result is a name string, not the enum; pass it to
        /// StringToLanguage to get the enum value.
        /// </summary>
        public static string FileNameToLanguage(string sFileName)
        {
            // Only the part before the first dot is kept, so "rus.old.dat" becomes "rus". The test
            // index > 0 skips a dot at position 0, so ".eng" keeps its dot, matches nothing and
            // returns "UNKNOWN"; a name with no dot is used whole. A null name throws at IndexOf.
            int index = sFileName.IndexOf(".");
            if (index > 0)
                sFileName = sFileName.Substring(0, index);
            // Lower-casing makes the match ignore case: "DEU.DAT" → "deu" → "GERMAN".
            sFileName = sFileName.ToLower();
            switch (sFileName)
            {
                // English has an explicit case here, unlike the other converters, where it comes
                // only from the default branch.
                case "eng": return "ENGLISH";
                case "chi_tra": return "CHINESE_TRADITIONAL";
                case "chi_sim": return "CHINESE_SIMPLIFIED";
                case "ces": return "CZECH";
                case "dan": return "DANISH";
                case "nld": return "DUTCH";
                case "fin": return "FINNISH";
                case "fra": return "FRENCH";
                case "deu": return "GERMAN";
                case "ell": return "GREEK";
                case "hun": return "HUNGARIAN";
                case "ita": return "ITALIAN";
                case "jpn": return "JAPANESE";
                case "kor": return "KOREAN";
                case "nor": return "NORWEGIAN";
                case "pol": return "POLISH";
                case "por": return "PORTUGUESE";
                case "rus": return "RUSSIAN";
                case "spa": return "SPANISH";
                case "swe": return "SWEDISH";
                case "tur": return "TURKISH";
                case "ind": return "INDONESIAN";
                case "ron": return "ROMANIAN";
                case "slv": return "SLOVENIAN";
                case "srp": return "SERBIAN";
                case "tgl": return "TAGALOG";
                case "vie": return "VIETNAMESE";
                case "ukr": return "UKRAINIAN";
                case "slk": return "SLOVAKIAN";
                case "bul": return "BULGARIAN";
                case "lav": return "LATVIAN";
                case "lit": return "LITHUANIAN";
                case "cat": return "CATALAN";
                case "heb": return "HEBREW";
                case "ara": return "ARABIC";
                case "afr": return "AFRICAANS";
                case "sqi": return "ALBANIAN";
                case "aze": return "AZERBAIJANI";
                case "eus": return "BASQUE";
                case "bel": return "BELARUSIAN";
                case "ben": return "BENGALI";
                case "chr": return "CHEROKEE";
                case "hrv": return "CROATIAN";
                case "epo": return "ESPERANTO";
                case "est": return "ESTONIAN";
                case "frk": return "FRANKISH";
                case "glg": return "GALICIAN";
                case "hin": return "HINDI";
                case "isl": return "ICELANDIC";
                case "kan": return "KANNADA";
                case "mkd": return "MACEDONIAN";
                case "msa": return "MALAY";
                case "mal": return "MALAYALAM";
                case "mlt": return "MALTESE";
                case "swa": return "SWAHILI";
                case "tam": return "TAMIL";
                case "tel": return "TELUGU";
                case "tha": return "THAI";
                // Unlike the other three converters, an unmatched code does not fall back to
                // English: "xyz.dat" returns "UNKNOWN". That string is not in supportedLanguages,
                // and StringToLanguage would turn it into wl_ENGLISH.
                default: return "UNKNOWN";
            }
        }

        /// <summary>
        /// Returns the short file code for an enum value, the reverse of the lookup in
        /// FileNameToLanguage: wl_GREEK gives "ell", and FileNameToLanguage("ell.dat") gives
        /// "GREEK", the same string LanguageToString(wl_GREEK) returns.
        /// </summary>
        public static string GetLanguageName(LorlevoLanguage lang)
        {
            switch (lang)
            {
                case LorlevoLanguage.wl_CHINESE_SIMPLIFIED: return "chi_sim";
                case LorlevoLanguage.wl_CHINESE_TRADITIONAL: return "chi_tra";
                case LorlevoLanguage.wl_CZECH: return "ces";
                case LorlevoLanguage.wl_DANISH: return "dan";
                case LorlevoLanguage.wl_DUTCH: return "nld";
                case LorlevoLanguage.wl_FINNISH: return "fin";
                case LorlevoLanguage.wl_FRENCH: return "fra";
                case LorlevoLanguage.wl_GERMAN: return "deu";
                case LorlevoLanguage.wl_GREEK: return "ell";
                case LorlevoLanguage.wl_HUNGARIAN: return "hun";
                case LorlevoLanguage.wl_ITALIAN: return "ita";
                case LorlevoLanguage.wl_JAPANESE: return "jpn";
                case LorlevoLanguage.wl_KOREAN: return "kor";
                case LorlevoLanguage.wl_NORWEGIAN: return "nor";
                case LorlevoLanguage.wl_POLISH: return "pol";
                case LorlevoLanguage.wl_PORTUGUESE: return "por";
                case LorlevoLanguage.wl_RUSSIAN: return "rus";
                case LorlevoLanguage.wl_SPANISH: return "spa";
                case LorlevoLanguage.wl_SWEDISH: return "swe";
                case LorlevoLanguage.wl_TURKISH: return "tur";
                case LorlevoLanguage.wl_INDONESIAN: return "ind";
                case LorlevoLanguage.wl_ROMANIAN: return "ron";
                case LorlevoLanguage.wl_SLOVENIAN: return "slv";
                case LorlevoLanguage.wl_SERBIAN: return "srp";
                case LorlevoLanguage.wl_TAGALOG: return "tgl";
                case LorlevoLanguage.wl_VIETNAMESE: return "vie";
                case LorlevoLanguage.wl_UKRAINIAN: return "ukr";
                case LorlevoLanguage.wl_SLOVAKIAN: return "slk";
                case LorlevoLanguage.wl_BULGARIAN: return "bul";
                case LorlevoLanguage.wl_LATVIAN: return "lav";
                case LorlevoLanguage.wl_LITHUANIAN: return "lit";
                case LorlevoLanguage.wl_CATALAN: return "cat";
                case LorlevoLanguage.wl_HEBREW: return "heb";
                case LorlevoLanguage.wl_ARABIC: return "ara";
                case LorlevoLanguage.wl_AFRICAANS: return "afr";
                case LorlevoLanguage.wl_ALBANIAN: return "sqi";
                case LorlevoLanguage.wl_AZERBAIJANI: return "aze";
                case LorlevoLanguage.wl_BASQUE: return "eus";
                case LorlevoLanguage.wl_BELARUSIAN: return "bel";
                case LorlevoLanguage.wl_BENGALI: return "ben";
                case LorlevoLanguage.wl_CHEROKEE: return "chr";
                case LorlevoLanguage.wl_CROATIAN: return "hrv";
                case LorlevoLanguage.wl_ESPERANTO: return "epo";
                case LorlevoLanguage.wl_ESTONIAN: return "est";
                case LorlevoLanguage.wl_FRANKISH: return "frk";
                case LorlevoLanguage.wl_GALICIAN: return "glg";
                case LorlevoLanguage.wl_HINDI: return "hin";
                case LorlevoLanguage.wl_ICELANDIC: return "isl";
                case LorlevoLanguage.wl_KANNADA: return "kan";
                case LorlevoLanguage.wl_MACEDONIAN: return "mkd";
                case LorlevoLanguage.wl_MALAY: return "msa";
                case LorlevoLanguage.wl_MALAYALAM: return "mal";
                case LorlevoLanguage.wl_MALTESE: return "mlt";
                case LorlevoLanguage.wl_SWAHILI: return "swa";
                case LorlevoLanguage.wl_TAMIL: return "tam";
                case LorlevoLanguage.wl_TELUGU: return "tel";
                case LorlevoLanguage.wl_THAI: return "tha";
                // As in LanguageToString, wl_ENGLISH and any unlisted value reach this default and
                // get "eng".
                default: return "eng";
            }
        }

        /// <summary>
        /// Upper-case names in the form LanguageToString returns, with ENGLISH first and the rest
        /// in alphabetical order; StringToLanguage accepts each of them. The field is public,
        /// static and not readonly, so any caller can replace the array or change its entries for
        /// every other user.
        /// </summary>
        public static string[] supportedLanguages = new string[]
        {
            "ENGLISH", "AFRICAANS", "ALBANIAN", "ARABIC", "AZERBAIJANI", "BASQUE", "BELARUSIAN",
            "BENGALI", "BULGARIAN", "CATALAN", "CHEROKEE", "CHINESE_SIMPLIFIED",
            "CHINESE_TRADITIONAL", "CROATIAN", "CZECH", "DANISH", "DUTCH", "ESPERANTO",
            "ESTONIAN", "FINNISH", "FRANKISH", "FRENCH", "GALICIAN", "GERMAN", "GREEK",
            "HEBREW", "HINDI", "HUNGARIAN", "ICELANDIC", "INDONESIAN", "ITALIAN", "JAPANESE",
            "KANNADA", "KOREAN", "LATVIAN", "LITHUANIAN", "MACEDONIAN", "MALAY", "MALAYALAM",
            "MALTESE", "NORWEGIAN", "POLISH", "PORTUGUESE", "ROMANIAN", "RUSSIAN", "SERBIAN", "SLOVAKIAN",
            "SLOVENIAN", "SPANISH", "SWAHILI", "SWEDISH", "TAGALOG", "TAMIL", "TELUGU", "THAI",
            "TURKISH", "UKRAINIAN", "VIETNAMESE"
        };

    }
}
