using System.Drawing;

namespace eDocDefinitions
{
	/// <summary>
	/// Holds one page as several image paths with its resolution; nothing here links the paths or
	/// checks the values, so callers must keep them consistent.
	/// </summary>
	public class ImageSet
	{
    public string OriginalImage { get; set; }
    public string ScreenImage { get; set; }
    public string OcrImage { get; set; }
    /// <summary>
    /// Horizontal and vertical resolution are separate and may differ; both default to zero until
    /// set, so a consumer should not divide by them unchecked.
    /// </summary>
    public int HResolution { get; set; }
    public int VResolution { get; set; }

	}

	/// <summary>
	/// A produced output file together with the extra properties that travel with it.
	/// </summary>
	public class ResultDocument
	{
		public string FilePath { get; set; }

		/// <summary>
		/// Read-only so callers add to or clear the one collection rather than replacing it; it is
		/// created with the object and never null here.
		/// </summary>
		public ExternalPropertiesCollection PropertiesCollection{get{return mPropertiesCollection;}}

		ExternalPropertiesCollection mPropertiesCollection = new ExternalPropertiesCollection();
	}

	#region enums
	/// <summary>
	/// eDoc.BarcodeAction enumeration.
	/// </summary>
	public enum BarcodeAction
	{
		/// <summary>
		/// No action
		/// </summary>
		baNoAction,
		
		/// <summary>
		/// Save to SharePoint
		/// </summary>
		baSaveToSharePoint,
	}

	/// <summary>
	/// delegate of process progress.
	/// </summary>
  public delegate void EventProgress(object sender, int progressValue, int totalValue);
	
	/// <summary>
	/// eDoc.FileSaveFormat enumeration
	/// </summary>
	
	public enum FileSaveFormat
	{
    /// <summary>
		/// Text format.
		/// </summary>
		ffText,

		/// <summary>
		/// Rich Text Format.
		/// </summary>
		ffRTF,

    /// <summary>
		/// Positions.
		/// </summary>
		ffPositions
	}

	/// <summary>
	/// eDoc.FileSaveMode enumeration
	/// </summary>
	public enum FileSaveMode
	{
		/// <summary>
		/// Result content contain text only.
		/// </summary>
		fsTextOnly,

		/// <summary>
		/// Result content contain text and images.
		/// </summary>
		fsTextImages,

    /// <summary>
		/// Result content contain images only.
		/// </summary>
    fsImages
	}

	/// <summary>
	/// eDoc.ProcessLaunchMode enumeration
	/// </summary>
	public enum ProcessLaunchMode
	{
    /// <summary>
    /// Standalone launch mode.
    /// </summary>
    pcStandAlone,

    /// <summary>
    /// External launch mode ( full launch process with scanning on scanning device ).
    /// </summary>
    pcExternal
	}

  /// <summary>
  /// eDoc.ProcessSource enumeration
  /// </summary>
  public enum ProcessSource
  {
    /// <summary>
    /// Input files are scanned from scanner device.
    /// </summary>
    poScan,

    /// <summary>
    /// Input files are predefined and loaded from disk by OCR process.
    /// </summary>
    poFile
  }

	/// <summary>
	/// eDoc.PropertyDestination enumeration
	/// </summary>
	public enum PropertyDestination
	{
		/// <summary>
		/// Common property.
		/// </summary>
		pdCommon,

		/// <summary>
    /// SharePoint property.
		/// </summary>
    pdSharePoint,

    /// <summary>
    /// CRM property.
    /// </summary>
    pdCRM
	}

	/// <summary>
	/// eDoc.PropertyType enumeration
	/// </summary>
	public enum PropertyType
	{
		/// <summary>
		/// Property contain string
		/// </summary>
		ptString,

		/// <summary>
		/// Property contain number.
		/// </summary>
		ptNumber,

		/// <summary>
		/// Property contain URL.
		/// </summary>
		ptURL
	}
    /// <summary>
    /// eDoc.ScanColor enumeration
    /// </summary>
    public enum ScanColor
    {
        /// <summary>
        /// Color
        /// </summary>
        Color = 1,

        /// <summary>
        /// GrayScale
        /// </summary>
        Gray = 2,

        /// <summary>
        /// BlackAndWhite
        /// </summary>
        BlackWhite = 4,
    }
    /// <summary>
    /// Chooses between starting a new scan and appending pages to the current one.
    /// </summary>
    public enum ScanProcessType
    {
        /// <summary>
        /// First member, so it is the default value of an unassigned ScanProcessType field.
        /// </summary>
        sptNew,
        sptAddPage,
    }

    /// <summary>
    /// eDoc.ScanProtocolType enumeration
    /// </summary>
    public enum ScanProtocolType
    {
        /// <summary>
        /// TWAIN
        /// </summary>
        spTWAIN,

        /// <summary>
        /// WIA
        /// </summary>
        spWIA,
    }

    /// <summary>
    /// eDoc.ScanSource enumeration
    /// </summary>
    public enum ScanSource
    {
        /// <summary>
        /// FlatBed
        /// </summary>
        ssFlatbed,

        /// <summary>
        /// Feeder
        /// </summary>
        ssFeeder,
    }

    /// <summary>
    /// eDoc.SeparatorState enumeration
    /// </summary>
    public enum SeparatorState
    {
        /// <summary>
        /// Separator state is undefined
        /// </summary>
        ssUndefined,

        /// <summary>
        /// Page is normal page, not a separator
        /// </summary>
        ssRegularPage,

        /// <summary>
        /// Page is a Separator
        /// </summary>
        ssSeparator
    }
	#endregion
}  
