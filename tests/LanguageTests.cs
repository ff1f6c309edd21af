using System;
using eDocDefinitions;
using Xunit;

namespace Tests
{
    public class LanguageTests
    {
        // Every OCR job passes languages as names, file codes or enum values between the parts.
        [Fact]
        public void NamesFileCodesAndEnumRoundTrip()
        {
            foreach (LorlevoLanguage lang in Enum.GetValues(typeof(LorlevoLanguage)))
            {
                string name = OCR.LanguageToString(lang);
                Assert.Equal(name, OCR.LanguageToString(OCR.StringToLanguage(name)));
                Assert.Equal(name, OCR.FileNameToLanguage(OCR.GetLanguageName(lang) + ".traineddata"));
                Assert.Equal(OCR.StringToLanguage(name), GarraLix.OCR.StringToLanguage(name));
                Assert.Equal(name, GarraLix.OCR.FileNameToLanguage(GarraLix.OCR.GetLanguageName(lang)));
            }
            // The names offered to users in the supported languages lists are the ones the mappings take.
            foreach (string name in OCR.supportedLanguages)
                Assert.Equal(name, OCR.LanguageToString(OCR.StringToLanguage(name)));
            foreach (string name in GarraLix.OCR.supportedLanguages)
                Assert.Equal(name, OCR.LanguageToString(GarraLix.OCR.StringToLanguage(name)));
        }

        [Fact]
        public void UnknownNamesFallBackToEnglish()
        {
            Assert.Equal(LorlevoLanguage.wl_ENGLISH, OCR.StringToLanguage("Klingon"));
            Assert.Equal(LorlevoLanguage.wl_RUSSIAN, OCR.StringToLanguage("russian"));
            Assert.Equal("UNKNOWN", OCR.FileNameToLanguage("xyz.traineddata"));
        }
    }
}
