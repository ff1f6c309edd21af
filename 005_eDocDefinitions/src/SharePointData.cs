/*
 * Holds the site URL, folder URL and list ID used when uploading a file to a SharePoint library;
 * none has a default, so each stays null until set.
 */
namespace eDocDefinitions
{
    /// <summary>
    /// Набор свойств, необходимых для загрузки файла в библиотеку SharePoint.
    /// </summary>
    public class SharePointData
    {
        private string mSiteURL;
        public string SiteURL
        {
            get { return mSiteURL; }
            set { mSiteURL = value; }
        }
        private string mFolderURL;
        public string FolderURL
        {
            get { return mFolderURL; }
            set { mFolderURL = value; }
        }
        private string mListID;
        public string ListID
        {
            get { return mListID; }
            set { mListID = value; }
        }
    }
}
