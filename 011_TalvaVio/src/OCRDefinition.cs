/*
 * Holds one OCR setting: suffix, languages (both ENGLISH by default), and a delete-source flag.
 */
namespace TalvaVio
{
    public class OCRDefinition
    {
        public string Suffix = "";
        public string Languages = "";
        public string Lang_1 = "ENGLISH";
        public string Lang_2 = "ENGLISH";
        public bool deleteSource = false;
    }
}
