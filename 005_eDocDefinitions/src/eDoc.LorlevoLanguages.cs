/*
 * Lists the recognition languages as a plain enumeration, so each member's integer value is its
 * position in the list, counting from zero.
 */
namespace eDocDefinitions
{
  // *****************************************************************
  /// <summary>
  /// eDoc.LorlevoLanguage enumeration.
  /// </summary>
  public enum LorlevoLanguage 
  {
    /// <summary>
    /// wl_CHINESE_SIMPLIFIED is 0. Inserting or reordering members shifts the value of every later
    /// one.
    /// </summary>
    wl_CHINESE_SIMPLIFIED,
    wl_CHINESE_TRADITIONAL,
    wl_CZECH,
    wl_DANISH,
    wl_DUTCH,
    wl_ENGLISH,
    wl_FINNISH,
    wl_FRENCH,
    wl_GERMAN,
    wl_GREEK,
    wl_HUNGARIAN,
    wl_ITALIAN,
    wl_JAPANESE,
    wl_KOREAN,
    wl_NORWEGIAN,
    wl_POLISH,
    wl_PORTUGUESE,
    wl_RUSSIAN,    
    wl_SPANISH,
    wl_SWEDISH,
    wl_TURKISH,
    /// <summary>
    /// The alphabetical run ends here, so new languages are appended rather than sorted in;
    /// wl_INDONESIAN is 21.
    /// </summary>
    wl_INDONESIAN,
    wl_ROMANIAN,
    wl_SLOVENIAN,
    wl_SERBIAN,
    wl_TAGALOG,
    wl_VIETNAMESE,
    wl_UKRAINIAN,
    wl_SLOVAKIAN,
    wl_BULGARIAN,
    wl_LATVIAN,
    wl_LITHUANIAN,
    wl_CATALAN,
    wl_HEBREW,
    wl_ARABIC,
    wl_AFRICAANS,
    wl_ALBANIAN,
    wl_AZERBAIJANI,
    wl_BASQUE,
    wl_BELARUSIAN,
    wl_BENGALI,
    wl_CHEROKEE,
    wl_CROATIAN,
    wl_ESPERANTO,
    wl_ESTONIAN,
    wl_FRANKISH,
    wl_GALICIAN,
    wl_HINDI,
    wl_ICELANDIC,
    wl_KANNADA,
    wl_MACEDONIAN,
    wl_MALAY,
    wl_MALAYALAM,
    wl_MALTESE,
    wl_SWAHILI,
    wl_TAMIL,
    wl_TELUGU,
    wl_THAI,
    wl_BURMESE,
    /// <summary>
    /// wl_URDU is 59, giving 60 members in all.
    /// </summary>
    wl_URDU,
  }
}
