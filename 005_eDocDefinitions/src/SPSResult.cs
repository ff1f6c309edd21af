/*
 * Carries the result of checking a document in an SPS library: the item and list identifiers, the
 * site URLs, whether the file is checked out, whether files were created, and an error message
 * text.
 */
namespace eDocDefinitions
{
    /// <summary>
    /// Набор свойст, необходимых для проверки наличия файла в библиотеке SPS и проверку его блокировок. 
    /// </summary>
    public class SPSResult
    {
        public string ErrorMessage { get; set; }
        /// <summary>
        /// ItemID starts as an empty string while the other strings start null, so an unset ID
        /// reads as "" and a null test alone will not detect it.
        /// </summary>
        private string mItemID = "";
        public string ItemID
        {
            get { return mItemID; }
            set { mItemID = value; }
        }

        private string mRootSiteURL;
        public string RootSiteURL
        {
            get { return mRootSiteURL; }
            set { mRootSiteURL = value; }
        }

        private string mListID;
        public string ListID
        {
            get { return mListID; }
            set { mListID = value; }
        }

        public string SiteURL { get; set; }

        private bool mFileCheckedOut;
        public bool FileCheckedOut
        {
            get { return mFileCheckedOut; }
            set { mFileCheckedOut = value; }
        }

        private string mServerRelatedDocURL;
        public string ServerRelatedDocURL
        {
            get { return mServerRelatedDocURL; }
            set { mServerRelatedDocURL = value; }
        }

        public bool FilesWasCreated { get; set; }
        public bool MultipleFiles { get; set; }
    }
}
