using System.Collections.Generic;

namespace eDocDefinitions
{
    /// <summary>
    /// Поддержка внешнего вызова.
    /// </summary>
    public class ExternalCallDefinitions
    {
        /// <summary>
        /// Признак визуального режима обработки при внешнем вызове.
        /// </summary>
        private bool mVisibleMode = false;
        /// <summary>
        /// All three interaction flags start false; a caller has to turn each one on explicitly.
        /// </summary>
        public bool VisibleMode
        {
            get { return mVisibleMode; }
            set { mVisibleMode = value; }
        }

        /// <summary>
        /// Использовать диалоговые окна при создании папок и сохранении файлов.
        /// </summary>
        private bool mAllowWindowsSaveDialog = false;
        public bool AllowWindowsSaveDialog
        {
            get { return mAllowWindowsSaveDialog; }
            set { mAllowWindowsSaveDialog = value; }
        }

        /// <summary>
        /// Allow interactive naming.
        /// </summary>
        private bool mAllowFileNameSelection = false;
        public bool AllowFileNameSelection
        {
            get { return mAllowFileNameSelection; }
            set { mAllowFileNameSelection = value; }
        }

        /// <summary>
        /// Идентификатор вызывающего процесса.
        /// </summary>
        private string mCallerID = null;
        /// <summary>
        /// CallerID, Directory and FileName start null, and nothing here checks or fills them.
        /// </summary>
        public string CallerID
        {
            get { return mCallerID; }
            set { mCallerID = value; }
        }

        private string mDirectory = null;
        public string Directory
        {
            get { return mDirectory; }
            set { mDirectory = value; }
        }

        /// <summary>
        /// Имя файла, который должен быть создан 
        /// </summary>
        private string mFileName = null;
        public string FileName
        {
            get { return mFileName; }
            set { mFileName = value; }
        }

        /// <summary>
        /// Созданные документы.
        /// </summary>
        private List<ResultDocument> mCreatedDocuments = new List<ResultDocument>();
        /// <summary>
        /// Only a getter: the list itself cannot be replaced, but callers can change its contents
        /// in place.
        /// </summary>
        public List<ResultDocument> CreatedDocuments
        {
            get { return mCreatedDocuments; }
        }

        /// <summary>
        /// Определяет режим одной или нескольких страниц в файле.
        /// </summary>
        private FileSaveMode mSaveFileMode;
        /// <summary>
        /// Unless set, mode and format hold the zero value of their enums.
        /// </summary>
        public FileSaveMode SaveFileMode
        {
        	get { return mSaveFileMode; }
            set { mSaveFileMode = value; }
        }

        /// <summary>
        /// Формат сохраняемого документа.
        /// </summary>
        private FileSaveFormat mSaveFileFormat;
        public FileSaveFormat SaveFileFormat
        {
            get { return mSaveFileFormat; }
            set { mSaveFileFormat = value; }
        }

        /// <summary>
        /// Number of created documents.
        /// </summary>
        private int mCreatedFilesCount = 0;
        /// <summary>
        /// Set separately from CreatedDocuments; nothing here keeps it equal to
        /// CreatedDocuments.Count.
        /// </summary>
        public int CreatedFilesCount
        {
            get { return mCreatedFilesCount; }
            set { mCreatedFilesCount = value; }
        }
    }

	/// <summary>
	/// Name starts null while FullSentence and FirstWord start empty; WordsZone starts as an empty
	/// rectangle at the origin and both deltas at zero.
	/// </summary>
	public class AnchorData
	{
		public string Name;
		public string FullSentence = "";
		public string FirstWord = "";
        public System.Drawing.Rectangle WordsZone;
        public int DeltaX;
        public int DeltaY;
    }
}
