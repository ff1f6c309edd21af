using System.IO;

namespace eDocDefinitions
{
    /// <summary>
    /// Единым объитем описывается страница. Все нюансы ее создания, перемещение, обработки, удаления и тд.
    /// </summary>
    public class PageObject : System.IDisposable
    {
        /// <summary>
        /// Collection of all system and user’s defied properties extracted from scanned document.
        /// </summary>
        private ExternalPropertiesCollection mPropertiesList = new ExternalPropertiesCollection();

        /// <summary>
        /// path to image files of scanned page.
        /// </summary>
        private ImageSet mImagePathes;
        public ImageSet ImagePathes
        {
        	get { return mImagePathes; }
        }
        
        private SeparatorState mSeparator = SeparatorState.ssUndefined;

        public PageObject()
        {
            mImagePathes = new ImageSet();
        }

        /// <summary>
        /// Source process.
        /// </summary>
        public ProcessSource ImageSource { get; set; }
        /// <summary>
        /// Barcode from scanned page.
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// Признак страницы разделителя.
        /// </summary>
        public SeparatorState Separator
        {
            get { return mSeparator; }
            set { mSeparator = value; }
        }

        /// <summary>
        /// Результаты OCR
        /// </summary>
        public OCRResult OCRData { get; set; }

		/// <summary>
		/// Получить коллекцию свойств
		/// </summary>
		public ExternalPropertiesCollection PropertiesCollection
		{
			get { return mPropertiesList; }
		}
        
        /// <summary>
        /// Удаляет все файлы созданные при распознавании страницы.
        /// </summary>
        public void Clear()
        {
            // File.Exists returns false for null or empty paths, so image paths that were never
            // set are skipped.
            if (mImagePathes!=null) {
                if (File.Exists(mImagePathes.OcrImage)) DeleteFile(mImagePathes.OcrImage);
                if (File.Exists(mImagePathes.OriginalImage)) DeleteFile(mImagePathes.OriginalImage);
                if (File.Exists(mImagePathes.ScreenImage)) DeleteFile(mImagePathes.ScreenImage);
            }
        }

        /// <summary>
        /// Failures such as a locked file are swallowed: the file stays on disk and no error
        /// reaches the caller.
        /// </summary>
        private void DeleteFile(string sFilePath)
        {
            if (!string.IsNullOrEmpty(sFilePath) && File.Exists(sFilePath))
            {
                try
                {
                    File.Delete(sFilePath);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Уничтожить объект
        /// </summary>
        public void Dispose()
        {
            // GC.SuppressFinalize is not called, so the finalizer later runs Clear again; the
            // existence checks then skip the files already deleted.
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
          // disposing is ignored: explicit disposal and finalization both delete the page's image
          // files.
          Clear();
        }

        /// <summary>
        /// A page dropped without Dispose still has its image files deleted when it is collected,
        /// at a time the garbage collector chooses.
        /// </summary>
        ~PageObject()
        {
            Dispose(false);
        }

    }
}
