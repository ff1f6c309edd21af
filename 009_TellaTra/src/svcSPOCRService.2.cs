using System;
using System.ServiceProcess;
using System.Timers;
using System.ServiceModel;
using TellaTra.wcfOCR;
using Microsoft.SharePoint;


namespace TellaTra
{
    /// <summary>
    /// Callbacks that queue work: a single controlled file, a folder or whole site to merge into
    /// one output, or an unattended file without a user token.
    /// </summary>
    public delegate void AddControlledItemEvent(string requestID, Guid siteID, Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, Boolean convertIfContainsText, Boolean overwrite, string newFileName, Byte[] userToken);
    public delegate void AddMergeFolderEvent(Guid siteID, Guid webID, string folderRelativeURL, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, Byte[] userToken);
    public delegate void AddMergeSiteEvent(Guid siteID, Guid webID, string ocrLang1, string ocrLang2, bool convertIfContainsText, bool overwrite, bool recursive, string convertedFileName, Byte[] userToken);
    public delegate void AddUnattendedItemEvent(string requestID, Guid siteID, Guid webID, string fileRelativeURL, string ocrLang1, string ocrLang2, Boolean convertIfContainsText, string newFileName);
}
