namespace eDocDefinitions
{
  /// <summary>
  /// eDocEx.ZonalPropertiesSource enumeration
  /// </summary>
  public enum ZonalPropertiesSource
  {
    /// <summary>
    /// Properties aren't taken from zone
    /// </summary>
    zpNone,

    /// <summary>
    /// Properties were taken from SharePoint to zone
    /// </summary>
    zpSharePoint,

    /// <summary>
    /// Properties were taken from eDoc definition to zone
    /// </summary>
    zpCustom
  }

  /// <summary>
  /// eDocEx.ZoneStateEnum enumeration
  /// </summary>
  public enum ZoneStateEnum
  {
    /// <summary>
    /// Zone-concrete extraction field 
    /// </summary>
    zcField,

    /// <summary>
    /// Zone-anchor. 
    /// </summary>
    zcAnchor,

    /// <summary>
    /// Zone-mixed: same zone can be anchor on some pages, field on another ones and be both on pages 3rd type
    /// </summary>
    zcMixed
  }

  /// <summary>
  /// eDoc.ZoneTemplateSource enumeration
  /// </summary>
  public enum ZoneTemplateSource
  {
    /// <summary>
    /// User template
    /// </summary>
    scUser,

    /// <summary>
    /// Library template
    /// </summary>
    scLibrary,

    /// <summary>
    /// Site template
    /// </summary>
    scSite
  }
}
