// Stand-in for SharePoint (not Microsoft's code): lists, libraries, fields, views, queries, items, files and
// folders, stored under the farm folder (see Store.cs). A library keeps its files in its root folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType { GenericList = 100, DocumentLibrary = 101 }
    public enum SPBaseType { GenericList = 0, DocumentLibrary = 1 }
    public enum SPFieldType { Counter, Text, DateTime, Boolean, User }
    public enum SPDateTimeFieldFormatType { DateOnly, DateTime }
    public enum SPOpenBinaryOptions { None, SkipVirusScan }

    public class SPListCollection
    {
        private readonly SPWeb web;
        internal SPListCollection(SPWeb web) { this.web = web; }

        internal List<SPList> All { get { return Store.Lists(web.ID).Select(x => SPList.Make(web, x)).OrderBy(l => l.Title).ToList(); } }

        public SPList this[Guid uniqueID]
        {
            get
            {
                XElement x = Store.Read(Path.Combine(Store.ListDir(web.ID, uniqueID), "list.xml"));
                if (x == null) throw new ArgumentException("List does not exist.");
                return SPList.Make(web, x);
            }
        }

        public SPList this[int index] { get { return All[index]; } }
        public int Count { get { return All.Count; } }

        public SPList TryGetList(string listTitle)
        {
            return All.FirstOrDefault(l => string.Equals(l.Title, listTitle, StringComparison.OrdinalIgnoreCase));
        }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            return Store.Locked(() =>
            {
                if (TryGetList(title) != null) throw new ArgumentException("A list or library titled " + title + " already exists.");
                return Store.NewList(web.ID, Guid.NewGuid(), title, description, templateType);
            });
        }
    }

    public class SPList
    {
        internal readonly SPWeb Web;
        internal readonly XElement x;
        private SPFieldCollection fields;

        internal SPList(SPWeb web, XElement x) { Web = web; this.x = x; }

        internal static SPList Make(SPWeb web, XElement x)
        {
            return Store.Attr(x, "Template") == "DocumentLibrary" ? new SPDocumentLibrary(web, x) : new SPList(web, x);
        }

        internal string Dir { get { return Store.ListDir(Web.ID, ID); } }
        internal string Url { get { return Store.Attr(x, "Url"); } }
        public Guid ID { get { return Store.Id(x); } }
        public string Title { get { return Store.Attr(x, "Title"); } }
        public bool Hidden { get { return (bool)x.Attribute("Hidden"); } set { x.SetAttributeValue("Hidden", value); } }
        public bool OnQuickLaunch { get { return (bool)x.Attribute("OnQuickLaunch"); } set { x.SetAttributeValue("OnQuickLaunch", value); } }
        public bool ForceCheckout { get { return (bool)x.Attribute("ForceCheckout"); } set { x.SetAttributeValue("ForceCheckout", value); } }
        public SPBaseType BaseType { get { return this is SPDocumentLibrary ? SPBaseType.DocumentLibrary : SPBaseType.GenericList; } }
        internal int TemplateId { get { return this is SPDocumentLibrary ? 101 : 100; } }
        public SPFieldCollection Fields { get { return fields ?? (fields = new SPFieldCollection(this)); } }
        public SPView DefaultView { get { return new SPView(this); } }
        public SPFolder RootFolder { get { return new SPFolder(this); } }
        /// <summary>Every item of the list; Add() makes a new one.</summary>
        public SPListItemCollection Items { get { return new SPListItemCollection(this, LoadItems(), null); } }

        public void Update()
        {
            Store.Locked(() =>
            {
                XElement d = Store.Read(Path.Combine(Dir, "list.xml"));
                foreach (string a in new[] { "Hidden", "OnQuickLaunch", "ForceCheckout" }) d.SetAttributeValue(a, x.Attribute(a).Value);
                Store.Write(Path.Combine(Dir, "list.xml"), d);
            });
        }

        public void Delete()
        {
            Store.Locked(() => Directory.Delete(Dir, true));
        }

        public SPListItemCollection GetItems(SPQuery query)
        {
            return Caml.Run(this, query);
        }

        public SPListItem GetItemByUniqueId(Guid uniqueId)
        {
            SPListItem item = LoadItems().FirstOrDefault(i => i.UniqueId == uniqueId);
            if (item == null) throw new ArgumentException("Item does not exist.");
            return item;
        }

        public SPListItem GetItemById(int id)
        {
            XElement item = Store.Read(Path.Combine(Dir, "items", id + ".xml"));
            if (item == null) throw new ArgumentException("Item does not exist.");
            return new SPListItem(this, item);
        }

        internal List<SPListItem> LoadItems()
        {
            return Store.Locked(() =>
            {
                string d = Path.Combine(Dir, "items");
                return Directory.Exists(d) ? Directory.GetFiles(d, "*.xml").Select(f => new SPListItem(this, XElement.Load(f))).OrderBy(i => i.ID).ToList() : new List<SPListItem>();
            });
        }

        internal SPListItem FindFile(string name)
        {
            return LoadItems().FirstOrDefault(i => string.Equals(i.FileName, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, XElement x) : base(web, x) { }
    }

    public class SPField
    {
        internal SPField(string name, SPFieldType type, Guid id) { Name = name; Type = type; Id = id; }

        internal string Name { get; private set; }
        internal SPFieldType Type { get; private set; }
        public Guid Id { get; internal set; }

        /// <summary>
        /// Every field type gives value.ToString() here, or "" for null. In SharePoint, typed
        /// fields such as Boolean or User format the value their own way.
        /// </summary>
        public string GetFieldValueAsText(object value)
        {
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// The string is stored as it is, with no parsing by field type, unlike SharePoint, which
        /// converts the text to the field's type first.
        /// </summary>
        public void ParseAndSetValue(SPListItem item, string value)
        {
            item[Name] = value;
        }
    }

    public class SPFieldText : SPField
    {
        public SPFieldText(SPFieldCollection fields, string fieldName, string displayName) : base(displayName, SPFieldType.Text, Guid.Empty) { }
    }

    public class SPFieldBoolean : SPField
    {
        public SPFieldBoolean(SPFieldCollection fields, string fieldName, string displayName) : base(displayName, SPFieldType.Boolean, Guid.Empty) { }
    }

    public class SPFieldDateTime : SPField
    {
        public SPFieldDateTime(SPFieldCollection fields, string fieldName, string displayName) : base(displayName, SPFieldType.DateTime, Guid.Empty) { }
        public SPDateTimeFieldFormatType DisplayFormat { get; set; }
    }

    public class SPFieldCollection
    {
        private static readonly string[] builtIn = { "ID:Counter", "Title:Text", "Created:DateTime", "Modified:DateTime", "Author:User", "Editor:User" };
        private readonly SPList list;
        private readonly List<SPField> fields;

        internal SPFieldCollection(SPList list)
        {
            this.list = list;
            fields = builtIn.Select(b => b.Split(':')).Select(b => new SPField(b[0], (SPFieldType)Enum.Parse(typeof(SPFieldType), b[1]), Store.NameGuid(b[0])))
                .Concat(list.x.Elements("Field").Select(f => new SPField(Store.Attr(f, "Name"), (SPFieldType)Enum.Parse(typeof(SPFieldType), Store.Attr(f, "Type")), Store.Id(f))))
                .ToList();
        }

        /// <summary>
        /// The returned name is the display name unchanged, whereas SharePoint returns an internal
        /// name that encodes characters such as spaces (for example "_x0020_").
        /// </summary>
        public string Add(SPField field)
        {
            if (ContainsField(field.Name)) throw new ArgumentException("A field named " + field.Name + " already exists.");
            field.Id = Guid.NewGuid();
            XElement f = new XElement("Field", new XAttribute("Name", field.Name), new XAttribute("Type", field.Type), new XAttribute("Id", field.Id));
            Store.Locked(() =>
            {
                XElement d = Store.Read(Path.Combine(list.Dir, "list.xml"));
                d.Add(f);
                Store.Write(Path.Combine(list.Dir, "list.xml"), d);
            });
            list.x.Add(new XElement(f));
            fields.Add(field);
            return field.Name;
        }

        /// <summary>
        /// bRequired is ignored, so the field is never required, whereas SharePoint sets Required
        /// from it.
        /// </summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            return Add(new SPField(strDisplayName, type, Guid.Empty));
        }

        public bool ContainsField(string fieldName)
        {
            return Get(fieldName) != null;
        }

        public SPField GetFieldByInternalName(string strName)
        {
            SPField f = Get(strName);
            if (f == null) throw new ArgumentException("Field " + strName + " does not exist.");
            return f;
        }

        internal SPField Get(string name)
        {
            return fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal SPField Get(Guid id)
        {
            return fields.FirstOrDefault(f => f.Id == id);
        }
    }

    public class SPView
    {
        private readonly SPList list;

        internal SPView(SPList list)
        {
            this.list = list;
            ViewFields = new SPViewFieldCollection(list.x.Elements("ViewField").Select(v => Store.Attr(v, "Name")));
        }

        public SPViewFieldCollection ViewFields { get; private set; }

        public void Update()
        {
            Store.Locked(() =>
            {
                XElement d = Store.Read(Path.Combine(list.Dir, "list.xml"));
                d.Elements("ViewField").Remove();
                d.Add(ViewFields.Names.Select(n => new XElement("ViewField", new XAttribute("Name", n))));
                Store.Write(Path.Combine(list.Dir, "list.xml"), d);
            });
        }
    }

    public class SPViewFieldCollection
    {
        internal readonly List<string> Names;
        internal SPViewFieldCollection(IEnumerable<string> names) { Names = names.ToList(); }

        public void Add(string strField)
        {
            if (!Names.Contains(strField)) Names.Add(strField);
        }
    }

    public class SPQuery
    {
        public string Query { get; set; }
        public SPFolder Folder { get; set; }
        public string ViewAttributes { get; set; }
        public uint RowLimit { get; set; }
        public string ViewFields { get; set; }
        public SPListItemCollectionPosition ListItemCollectionPosition { get; set; }
    }

    /// <summary>Where a page ended: the sort key of its last item.</summary>
    public class SPListItemCollectionPosition
    {
        internal readonly string[] Key;
        internal SPListItemCollectionPosition(string[] key) { Key = key; }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly SPList list;
        private readonly List<SPListItem> items;

        internal SPListItemCollection(SPList list, List<SPListItem> items, SPListItemCollectionPosition next)
        {
            this.list = list;
            this.items = items;
            ListItemCollectionPosition = next;
        }

        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }

        public SPListItem this[Guid uniqueId]
        {
            get
            {
                SPListItem item = items.FirstOrDefault(i => i.UniqueId == uniqueId);
                if (item == null) throw new ArgumentException("Item does not exist.");
                return item;
            }
        }

        public SPListItemCollectionPosition ListItemCollectionPosition { get; private set; }

        public SPListItem Add()
        {
            return new SPListItem(list, (string)null);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class SPListItem
    {
        private readonly SPList list;
        private readonly Dictionary<string, string> values;
        private bool editorSet;

        internal SPListItem(SPList list, XElement x)
        {
            this.list = list;
            ID = (int)x.Attribute("ID");
            UniqueId = Store.Id(x);
            FileName = (string)x.Attribute("File");
            values = x.Elements("Value").ToDictionary(v => Store.Attr(v, "Name"), v => v.Value, StringComparer.OrdinalIgnoreCase);
        }

        internal SPListItem(SPList list, string fileName)
        {
            this.list = list;
            UniqueId = Guid.NewGuid();
            FileName = fileName;
            values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        internal string FileName { get; set; }
        public int ID { get; private set; }
        public Guid UniqueId { get; private set; }
        public string Name { get { return FileName ?? Raw("Title"); } }
        public SPFile File { get { return FileName == null ? null : new SPFile(this); } }
        public SPList ParentList { get { return list; } }
        public SPFieldCollection Fields { get { return list.Fields; } }

        public object this[string fieldName]
        {
            get { SPField f = Field(list.Fields.Get(fieldName), fieldName); return Store.FromRaw(Raw(f.Name), f.Type); }
            set { Set(Field(list.Fields.Get(fieldName), fieldName), value); }
        }

        public object this[Guid fieldId]
        {
            get { SPField f = Field(list.Fields.Get(fieldId), fieldId.ToString()); return Store.FromRaw(Raw(f.Name), f.Type); }
            set { Set(Field(list.Fields.Get(fieldId), fieldId.ToString()), value); }
        }

        private static SPField Field(SPField f, string name)
        {
            if (f == null) throw new ArgumentException("Value does not fall within the expected range. (field " + name + ")");
            return f;
        }

        private void Set(SPField f, object value)
        {
            if (f.Name == "ID") return;
            values[f.Name] = Store.ToRaw(value);
            if (f.Name == "Editor") editorSet = true;
        }

        internal string Raw(string name)
        {
            string v;
            if (name == "ID") return ID.ToString();
            return values.TryGetValue(name, out v) ? v : null;
        }

        internal void SetRaw(string name, string value)
        {
            values[name] = value;
        }

        public void Update()
        {
            values["Modified"] = Store.ToRaw(DateTime.Now);
            if (!editorSet) values["Editor"] = list.Web.Site.Login;
            UpdateOverwriteVersion();
        }

        /// <summary>Stores the item as it is (a new item gets its ID, Created and Author).</summary>
        public void UpdateOverwriteVersion()
        {
            Store.Locked(() =>
            {
                if (ID == 0)
                {
                    XElement d = Store.Read(Path.Combine(list.Dir, "list.xml"));
                    ID = (int)d.Attribute("NextId");
                    d.SetAttributeValue("NextId", ID + 1);
                    Store.Write(Path.Combine(list.Dir, "list.xml"), d);
                    values["Created"] = values["Modified"] = Store.ToRaw(DateTime.Now);
                    values["Author"] = list.Web.Site.Login;
                    if (!values.ContainsKey("Editor")) values["Editor"] = values["Author"];
                }
                Store.Write(Path.Combine(list.Dir, "items", ID + ".xml"), new XElement("Item", new XAttribute("ID", ID), new XAttribute("Id", UniqueId),
                    FileName == null ? null : new XAttribute("File", FileName),
                    values.Where(v => v.Value != null).Select(v => new XElement("Value", new XAttribute("Name", v.Key), v.Value))));
            });
        }

        public void Delete()
        {
            Store.Locked(() =>
            {
                System.IO.File.Delete(Path.Combine(list.Dir, "items", ID + ".xml"));
                if (FileName != null) System.IO.File.Delete(Path.Combine(list.Dir, "files", UniqueId.ToString()));
            });
        }
    }

    public class SPFile
    {
        private readonly SPListItem item;
        internal SPFile(SPListItem item) { this.item = item; }

        private string Content { get { return Path.Combine(item.ParentList.Dir, "files", item.UniqueId.ToString()); } }
        public bool Exists { get { return item != null && System.IO.File.Exists(Content); } }
        public string Name { get { return item.FileName; } }
        public string Url { get { return item.ParentList.Url + "/" + Name; } }
        public string ServerRelativeUrl { get { return ParentFolder.ServerRelativeUrl + "/" + Name; } }
        public Guid UniqueId { get { return item.UniqueId; } }
        public SPListItem Item { get { return item; } }
        public SPFolder ParentFolder { get { return item.ParentList.RootFolder; } }

        public byte[] OpenBinary(SPOpenBinaryOptions openOptions)
        {
            return Store.Locked(() => System.IO.File.ReadAllBytes(Content));
        }

        /// <summary>
        /// No check is made for an existing checkout; the current login just replaces it.
        /// SharePoint refuses to check out a file already checked out to another user.
        /// </summary>
        public void CheckOut()
        {
            item.SetRaw("CheckoutUser", item.ParentList.Web.Site.Login);
            item.UpdateOverwriteVersion();
        }

        /// <summary>
        /// checkinComment is not stored. SharePoint keeps it as the check-in comment of the new
        /// version.
        /// </summary>
        public void CheckIn(string checkinComment)
        {
            item.SetRaw("CheckoutUser", null);
            item.Update();
        }

        /// <summary>Releases the checkout and keeps the file as it was.</summary>
        public void UndoCheckOut()
        {
            item.SetRaw("CheckoutUser", null);
            item.UpdateOverwriteVersion();
        }

        public enum SPCheckOutType { Online, Offline, None }
        public SPCheckOutType CheckOutType { get { return item.Raw("CheckoutUser") == null ? SPCheckOutType.None : SPCheckOutType.Online; } }

        /// <summary>Renames the file within its folder (the stand-in's libraries have no subfolders).</summary>
        public void MoveTo(string newUrl, bool bOverwrite)
        {
            SPList list = item.ParentList;
            string rel = list.Web.Rel(newUrl), root = ParentFolder.ServerRelativeUrl;
            if (!rel.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase) || rel.IndexOf('/', root.Length + 1) >= 0)
                throw new NotSupportedException("Cannot move " + Name + " to " + newUrl + ".");
            string name = rel.Substring(root.Length + 1);
            Store.Locked(() =>
            {
                SPListItem other = list.FindFile(name);
                if (other != null && other.UniqueId != item.UniqueId)
                {
                    if (!bOverwrite) throw new IOException("A file named " + name + " already exists.");
                    other.Delete();
                }
                item.FileName = name;
                item.UpdateOverwriteVersion();
            });
        }
    }

    public class SPFileCollection
    {
        private readonly SPList list;
        internal SPFileCollection(SPList list) { this.list = list; }

        public SPFile this[string urlOfFile] { get { return new SPFile(list.FindFile(urlOfFile.Substring(urlOfFile.LastIndexOf('/') + 1))); } }

        public SPFile Add(string urlOfFile, Stream file)
        {
            return Add(urlOfFile, file, false);
        }

        /// <summary>Adds or replaces a file; a new file first runs the list's ItemAdding receivers.</summary>
        public SPFile Add(string urlOfFile, Stream file, bool overwrite)
        {
            // Only the text after the last '/' is used, so any folder path in urlOfFile is dropped
            // and the file always lands in the library's root folder, unlike SharePoint.
            string name = urlOfFile.Substring(urlOfFile.LastIndexOf('/') + 1);
            SPListItem item = list.FindFile(name);
            if (item != null && !overwrite) throw new IOException("A file named " + name + " already exists.");
            Hashtable after = new Hashtable();
            if (item == null)
            {
                // Only a new file fires ItemAdding; an overwrite fires no receiver here, where
                // SharePoint would raise its updating events.
                SPItemEventReceiver.FireItemAdding(list, name, after);
                item = new SPListItem(list, name);
            }
            foreach (DictionaryEntry e in after)
                if (list.Fields.ContainsField((string)e.Key)) item[(string)e.Key] = e.Value;
            MemoryStream data = new MemoryStream();
            file.CopyTo(data);
            Store.Locked(() =>
            {
                Directory.CreateDirectory(Path.Combine(list.Dir, "files"));
                System.IO.File.WriteAllBytes(Path.Combine(list.Dir, "files", item.UniqueId.ToString()), data.ToArray());
                item.Update();
            });
            return item.File;
        }
    }

    public class SPFolder
    {
        private readonly SPList list;
        internal SPFolder(SPList list) { this.list = list; }

        private SPList List
        {
            get
            {
                if (list == null) throw new FileNotFoundException("The folder does not exist.");
                return list;
            }
        }

        public bool Exists { get { return list != null; } }
        public string Name { get { return List.Url.Substring(List.Url.LastIndexOf('/') + 1); } }
        public string Url { get { return List.Url; } }
        public string ServerRelativeUrl { get { return List.Web.ServerRelativeUrl.TrimEnd('/') + "/" + List.Url; } }
        public Guid UniqueId { get { return new Guid(Store.Attr(List.x, "RootFolderId")); } }
        /// <summary>A list's root folder: it has no parent folder here.</summary>
        public SPFolder ParentFolder { get { return null; } }
        public Guid ParentListId { get { return List.ID; } }
        public SPDocumentLibrary DocumentLibrary { get { return List as SPDocumentLibrary; } }
        public SPFileCollection Files { get { return new SPFileCollection(List); } }
        /// <summary>
        /// This list is always empty. In SharePoint, a library's root folder has subfolders such as
        /// Forms and any folders users create.
        /// </summary>
        public List<SPFolder> SubFolders { get { return new List<SPFolder>(); } }
    }
}
