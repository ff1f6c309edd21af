// Stand-in for SharePoint (not Microsoft's code): sites, webs, users, elevation, the page context.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public sealed class SPContext
    {
        /// <summary>The site and web of the current request: the part of its path before /_layouts.</summary>
        public static SPContext Current
        {
            get
            {
                HttpContext h = HttpContext.Current;
                if (h == null) return null;
                SPContext c = h.Items["SPContext"] as SPContext;
                if (c == null)
                {
                    string path = h.Request.Url.AbsolutePath;
                    int i = path.IndexOf("/_layouts", StringComparison.OrdinalIgnoreCase);
                    c = new SPContext();
                    c.Site = new SPSite(i >= 0 ? path.Substring(0, i) : path);
                    c.Web = c.Site.OpenWeb();
                    h.Items["SPContext"] = c;
                }
                return c;
            }
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
    }

    /// <summary>Carries a user: the login name as bytes.</summary>
    public sealed class SPUserToken
    {
        public SPUserToken(byte[] token) { BinaryToken = token; }
        public byte[] BinaryToken { get; private set; }
        internal string Login { get { return BinaryToken == null || BinaryToken.Length == 0 ? null : Encoding.UTF8.GetString(BinaryToken); } }
        internal static SPUserToken For(string login) { return new SPUserToken(Encoding.UTF8.GetBytes(login)); }
    }

    public class SPUser
    {
        private readonly string login;
        internal SPUser(string login) { this.login = login; }
        public SPUserToken UserToken { get { return SPUserToken.For(login); } }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();
        [ThreadStatic] private static bool elevated;

        /// <summary>
        /// Only a thread-static flag is set here, so sites opened inside act as the system account
        /// while the thread keeps its Windows identity, unlike SharePoint, which runs the code
        /// under the application pool's identity.
        /// </summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            bool was = elevated;
            elevated = true;
            try { secureCode(); }
            finally { elevated = was; }
        }

        /// <summary>Who a site opened without a token acts as: the system account when elevated, else the caller.</summary>
        internal static string CurrentLogin
        {
            get
            {
                if (elevated) return "SHAREPOINT\\system";
                HttpContext h = HttpContext.Current;
                if (h != null && h.User != null && !string.IsNullOrEmpty(h.User.Identity.Name)) return h.User.Identity.Name;
                return Environment.UserDomainName + "\\" + Environment.UserName;
            }
        }
    }

    public class SPSite : IDisposable
    {
        private readonly XElement x;
        private readonly string path;
        private SPWeb rootWeb;

        public SPSite(Guid id) : this(id, null) { }

        public SPSite(Guid id, SPUserToken userToken)
        {
            x = Store.Farm.Descendants("Site").FirstOrDefault(s => Store.Id(s) == id);
            if (x == null) throw new FileNotFoundException("The site with the id " + id + " could not be found.");
            path = Store.Attr(x, "Url");
            Login = (userToken == null ? null : userToken.Login) ?? SPSecurity.CurrentLogin;
        }

        public SPSite(string requestUrl) : this(requestUrl, null) { }

        public SPSite(string requestUrl, SPUserToken userToken)
        {
            path = Store.PathOf(requestUrl);
            x = Store.Farm.Descendants("Site").Where(s => Store.Under(path, Store.Attr(s, "Url"))).OrderByDescending(s => Store.Attr(s, "Url").Length).FirstOrDefault();
            if (x == null) throw new FileNotFoundException("The site " + requestUrl + " could not be found.");
            Login = (userToken == null ? null : userToken.Login) ?? SPSecurity.CurrentLogin;
        }

        internal string Login { get; private set; }
        public Guid ID { get { return Store.Id(x); } }
        public string Url { get { string u = Store.Attr(x, "Url"); return WebApplication.Url + (u == "/" ? "" : u); } }
        public SPUserToken UserToken { get { return SPUserToken.For(Login); } }
        public SPWebApplication WebApplication { get { return new SPWebApplication(x.Parent); } }
        public SPFeatureCollection Features { get { return new SPFeatureCollection(this); } }
        public bool AllowUnsafeUpdates { get; set; }
        public SPWeb RootWeb { get { return rootWeb ?? (rootWeb = new SPWeb(this, x.Element("Web"))); } }

        /// <summary>The deepest web of the URL the site was opened with.</summary>
        public SPWeb OpenWeb()
        {
            return new SPWeb(this, x.Descendants("Web").Where(w => Store.Under(path, Store.Attr(w, "Url"))).OrderByDescending(w => Store.Attr(w, "Url").Length).First());
        }

        public SPWeb OpenWeb(Guid gWebId)
        {
            XElement w = x.Descendants("Web").FirstOrDefault(e => Store.Id(e) == gWebId);
            if (w == null) throw new FileNotFoundException("The web with the id " + gWebId + " could not be found.");
            return new SPWeb(this, w);
        }

        /// <summary>
        /// Does nothing in this stub, unlike SharePoint, where disposing a site releases its
        /// unmanaged resources, including its RootWeb.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        private readonly XElement x;
        private SPPropertyBag properties;

        internal SPWeb(SPSite site, XElement x) { Site = site; this.x = x; }

        public SPSite Site { get; private set; }
        public Guid ID { get { return Store.Id(x); } }
        public string Title { get { return Store.Attr(x, "Title"); } }
        public uint Language { get { return uint.Parse(Store.Attr(x, "Language")); } }
        public string ServerRelativeUrl { get { return Store.Attr(x, "Url"); } }
        public string Url { get { return Site.WebApplication.Url + (ServerRelativeUrl == "/" ? "" : ServerRelativeUrl); } }
        public SPWeb ParentWeb { get { return x.Parent.Name == "Web" ? new SPWeb(Site, x.Parent) : null; } }
        /// <summary>
        /// A plain List of new SPWeb objects in this stub, unlike SharePoint's SPWebCollection.
        /// </summary>
        public List<SPWeb> Webs { get { return x.Elements("Web").Select(w => new SPWeb(Site, w)).ToList(); } }
        public SPListCollection Lists { get { return new SPListCollection(this); } }
        public SPPropertyBag Properties { get { return properties ?? (properties = new SPPropertyBag(ID)); } }
        public bool AllowUnsafeUpdates { get; set; }
        public SPUser CurrentUser { get { return new SPUser(Site.Login); } }
        /// <summary>The web's top folders: the root folder of each of its lists.</summary>
        public List<SPFolder> Folders { get { return Lists.All.Select(l => l.RootFolder).ToList(); } }

        public object GetFileOrFolderObject(string strUrl)
        {
            object o = Find(strUrl);
            if (o == null) throw new FileNotFoundException("File or folder " + strUrl + " not found.");
            return o;
        }

        public SPFolder GetFolder(string strUrl)
        {
            return Find(strUrl) as SPFolder ?? new SPFolder(null);
        }

        public SPListItem GetListItem(string strUrl)
        {
            SPFile f = Find(strUrl) as SPFile;
            if (f == null) throw new FileNotFoundException("Item " + strUrl + " not found.");
            return f.Item;
        }

        /// <summary>Server-relative path of a URL given absolute, server-relative or relative to this web.</summary>
        internal string Rel(string url)
        {
            if (!url.Contains("://") && !url.StartsWith("/")) url = ServerRelativeUrl.TrimEnd('/') + "/" + url;
            return Store.PathOf(url);
        }

        private object Find(string url)
        {
            string rel = Rel(url);
            foreach (SPList l in Lists.All)
            {
                string root = l.RootFolder.ServerRelativeUrl;
                if (string.Equals(rel, root, StringComparison.OrdinalIgnoreCase)) return l.RootFolder;
                if (rel.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase))
                {
                    SPListItem item = l.FindFile(rel.Substring(root.Length + 1));
                    return item == null ? null : item.File;
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing in this stub, unlike SharePoint, where disposing a web releases its
        /// unmanaged resources.
        /// </summary>
        public void Dispose() { }
    }

    public class SPPropertyBag
    {
        private readonly string path;
        private readonly Dictionary<string, string> values;
        private readonly HashSet<string> changed = new HashSet<string>();

        internal SPPropertyBag(Guid web)
        {
            path = Store.Dir("webs", web.ToString(), "properties.xml");
            XElement x = Store.Read(path);
            values = x == null ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                : x.Elements("Property").ToDictionary(e => Store.Attr(e, "Name"), e => Store.Attr(e, "Value"), StringComparer.OrdinalIgnoreCase);
        }

        public string this[string key]
        {
            get { string v; return values.TryGetValue(key, out v) ? v : null; }
            set { values[key] = value; changed.Add(key); }
        }

        public void Add(string key, string value)
        {
            values.Add(key, value);
            changed.Add(key);
        }

        public void Update()
        {
            Store.Locked(() =>
            {
                XElement x = Store.Read(path) ?? new XElement("Properties");
                foreach (string k in changed)
                {
                    x.Elements("Property").Where(e => string.Equals(Store.Attr(e, "Name"), k, StringComparison.OrdinalIgnoreCase)).Remove();
                    x.Add(new XElement("Property", new XAttribute("Name", k), new XAttribute("Value", values[k] ?? "")));
                }
                Store.Write(path, x);
            });
            changed.Clear();
        }
    }
}
