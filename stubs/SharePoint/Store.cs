// Stand-in for SharePoint (not Microsoft's code): the farm's content kept on disk, so that every process
// that opens a site (services, pages, timer job, configurator, tests) sees the same farm. The folder is
// $LORLEVO_SP_FARM, else LorlevoSPFarm in the temporary folder; a new folder starts from farm.xml.
//   farm.xml                          servers, services, web applications, sites, webs, features, jobs
//   FEATURES/<name>/feature.xml       installed feature definitions (SharePoint's feature.xml/elements)
//   bin/                              assemblies of deployed solutions (receivers, jobs)
//   webs/<web>/properties.xml         property bag
//   webs/<web>/lists/<list>/list.xml  list, fields, view; items/<ID>.xml items; files/<UniqueId> content
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;

[assembly: InternalsVisibleTo("Microsoft.Office.Word.Server")]

namespace Microsoft.SharePoint
{
    internal static class Store
    {
        private static readonly object gate = new object();
        [ThreadStatic] private static int depth;

        internal static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("LORLEVO_SP_FARM");
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "LorlevoSPFarm");
                return Path.GetFullPath(root);
            }
        }

        internal static string Dir(params string[] parts)
        {
            return Path.Combine(new[] { Root }.Concat(parts).ToArray());
        }

        /// <summary>
        /// Runs f as the only reader/writer of the farm, across processes (a lock file created exclusively).
        /// </summary>
        internal static T Locked<T>(Func<T> f)
        {
            lock (gate)
            {
                if (depth > 0) return f();
                string root = Root;
                Directory.CreateDirectory(root);
                string lockPath = Path.Combine(root, ".lock");
                FileStream fs = null;
                while (fs == null)
                {
                    try { fs = new FileStream(lockPath, FileMode.CreateNew, FileAccess.Write, FileShare.None); }
                    catch (IOException)
                    {
                        try { if (File.GetLastWriteTime(lockPath) < DateTime.Now.AddSeconds(-30)) File.Delete(lockPath); }
                        catch { }
                        Thread.Sleep(10);
                    }
                }
                depth++;
                try
                {
                    if (!File.Exists(Path.Combine(root, "farm.xml"))) NewFarm(root);
                    return f();
                }
                finally
                {
                    depth--;
                    fs.Dispose();
                    File.Delete(lockPath);
                }
            }
        }

        internal static void Locked(Action a)
        {
            Locked<object>(() => { a(); return null; });
        }

        private static void NewFarm(string root)
        {
            XElement farm;
            using (Stream s = typeof(Store).Assembly.GetManifestResourceStream("farm.xml")) farm = XElement.Load(s);
            foreach (XElement web in farm.Descendants("Web"))
                foreach (XElement list in web.Elements("List").ToList())
                {
                    NewList(Id(web), Id(list), Attr(list, "Title"), "", (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), Attr(list, "Template")));
                    list.Remove();
                }
            farm.Save(Path.Combine(root, "farm.xml"));
        }

        internal static XElement Read(string path)
        {
            return Locked(() => File.Exists(path) ? XElement.Load(path) : null);
        }

        internal static void Write(string path, XElement x)
        {
            Locked(() => { Directory.CreateDirectory(Path.GetDirectoryName(path)); x.Save(path); });
        }

        internal static XElement Farm { get { return Read(Dir("farm.xml")); } }

        internal static void EditFarm(Action<XElement> edit)
        {
            Locked(() => { XElement farm = Farm; edit(farm); Write(Dir("farm.xml"), farm); });
        }

        internal static string Attr(XElement x, string name)
        {
            return (string)x.Attribute(name) ?? "";
        }

        internal static Guid Id(XElement x)
        {
            return new Guid(Attr(x, "Id"));
        }

        /// <summary>Children by local name, so SharePoint's namespaced feature files read like the farm's own.</summary>
        internal static IEnumerable<XElement> Kids(XElement x, string name)
        {
            return x.Elements().Where(e => e.Name.LocalName == name);
        }

        internal static string ListDir(Guid web, Guid list)
        {
            return Dir("webs", web.ToString(), "lists", list.ToString());
        }

        internal static List<XElement> Lists(Guid web)
        {
            return Locked(() =>
            {
                string d = Dir("webs", web.ToString(), "lists");
                return Directory.Exists(d) ? Directory.GetDirectories(d).Select(l => XElement.Load(Path.Combine(l, "list.xml"))).ToList() : new List<XElement>();
            });
        }

        internal static Guid NewList(Guid web, Guid id, string title, string description, SPListTemplateType template)
        {
            Write(Path.Combine(ListDir(web, id), "list.xml"), new XElement("List",
                new XAttribute("Id", id), new XAttribute("Title", title), new XAttribute("Description", description ?? ""),
                new XAttribute("Template", template), new XAttribute("Url", template == SPListTemplateType.DocumentLibrary ? title : "Lists/" + title),
                new XAttribute("RootFolderId", Guid.NewGuid()), new XAttribute("Hidden", false), new XAttribute("OnQuickLaunch", true),
                new XAttribute("ForceCheckout", false), new XAttribute("NextId", 1), new XElement("ViewField", new XAttribute("Name", "Title"))));
            return id;
        }

        /// <summary>The same GUID in every process for a name (built-in fields).</summary>
        internal static Guid NameGuid(string name)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("field:" + name)));
        }

        /// <summary>Server-relative path of an absolute or server-relative URL.</summary>
        internal static string PathOf(string url)
        {
            string p = url.Contains("://") ? Uri.UnescapeDataString(new Uri(url).AbsolutePath) : url;
            if (!p.StartsWith("/")) p = "/" + p;
            return p.Length > 1 ? p.TrimEnd('/') : p;
        }

        internal static bool Under(string path, string url)
        {
            return url == "/" || string.Equals(path, url, StringComparison.OrdinalIgnoreCase) || path.StartsWith(url + "/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A type named in the farm (job, service, receiver): loaded by name, else from the path recorded with it,
        /// else from the farm's bin folder; null when none has it.
        /// </summary>
        internal static Type LoadType(string typeName, string asmPath = null)
        {
            try
            {
                Type t = Type.GetType(typeName, false);
                if (t != null) return t;
            }
            catch { }
            string[] parts = typeName.Split(',');
            string asm = parts[1].Trim();
            Assembly a = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == asm);
            foreach (string p in new[] { asmPath, Dir("bin", asm + ".dll") })
                if (a == null && !string.IsNullOrEmpty(p) && File.Exists(p)) a = Assembly.LoadFrom(p);
            return a == null ? null : a.GetType(parts[0].Trim(), false);
        }

        internal static object Create(string typeName, string asmPath = null)
        {
            Type t = LoadType(typeName, asmPath);
            if (t == null) throw new TypeLoadException("Cannot load " + typeName);
            return Activator.CreateInstance(t, true);
        }

        // Field values are kept as text: typed when read, written back in invariant form.
        internal static string ToRaw(object v)
        {
            if (v == null) return null;
            if (v is bool) return (bool)v ? "1" : "0";
            if (v is DateTime) return ((DateTime)v).ToString("o");
            if (v is IFormattable) return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
            return v.ToString();
        }

        internal static object FromRaw(string raw, SPFieldType type)
        {
            if (raw == null) return null;
            switch (type)
            {
                case SPFieldType.Boolean: return raw == "1" || raw.Equals("true", StringComparison.OrdinalIgnoreCase);
                case SPFieldType.DateTime: return raw == "" ? (object)null : DateTime.Parse(raw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case SPFieldType.Counter: return int.Parse(raw, CultureInfo.InvariantCulture);
                default: return raw;
            }
        }
    }
}
