// Stand-in for SharePoint (not Microsoft's code): utilities, the _layouts page base and grid, and the
// namespaces the code only names in `using` directives.
using System;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>The time as written, with a 'Z' (SharePoint's form for CAML values).</summary>
        public static string CreateISO8601DateTimeFromSystemDateTime(DateTime dtIn)
        {
            return dtIn.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        public static string GetFullUrl(SPSite Site, string WebUrl)
        {
            return Site.WebApplication.Url + WebUrl;
        }
    }

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string value)
        {
            return HttpUtility.HtmlEncode(value);
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : System.Web.UI.Page { }
    public class SPGridView : System.Web.UI.WebControls.GridView { }
}

namespace Microsoft.SharePoint.WebPartPages { internal static class Namespace { } }
namespace Microsoft.SharePoint.Workflow { internal static class Namespace { } }
namespace Microsoft.SharePoint.Security { internal static class Namespace { } }
