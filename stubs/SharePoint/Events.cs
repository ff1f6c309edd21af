// Stand-in for SharePoint (not Microsoft's code): item event receivers and features. Feature definitions are
// the folders FEATURES/<name>/ of the farm (feature.xml with Id, ReceiverAssembly, ReceiverClass and its
// ElementManifests); a feature active on a site brings the <Receivers ListTemplateId=".."> of its element files
// to that site's lists. Receiver and job assemblies load by name, else from the farm's bin folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class SPEventPropertiesBase
    {
        public string ReceiverData { get; internal set; }
    }

    public class SPItemEventProperties : SPEventPropertiesBase
    {
        public string AfterUrl { get; internal set; }
        public Guid ListId { get; internal set; }
        public string WebUrl { get; internal set; }
        public SPWeb Web { get; internal set; }
        public Guid SiteId { get; internal set; }
        /// <summary>Field values the new item gets (those the list has).</summary>
        public Hashtable AfterProperties { get; internal set; }
    }

    public class SPItemEventReceiver
    {
        // Switched off per thread, as in SharePoint.
        [ThreadStatic] private static bool firingDisabled;

        protected bool EventFiringEnabled
        {
            get { return !firingDisabled; }
            set { firingDisabled = !value; }
        }

        public virtual void ItemAdding(SPItemEventProperties properties) { }

        internal static void FireItemAdding(SPList list, string fileName, Hashtable after)
        {
            if (firingDisabled) return;
            SPSite site = list.Web.Site;
            // Receivers come only from the element files of features active on the site
            // collection. SharePoint also fires receivers registered on the list itself, which
            // this stub never reads.
            foreach (SPFeatureDefinition def in SPFeatureCollection.Active(site))
                foreach (XElement receivers in def.Elements().SelectMany(e => Store.Kids(e, "Receivers")))
                {
                    string template = Store.Attr(receivers, "ListTemplateId");
                    if (template != "" && template != list.TemplateId.ToString()) continue;
                    foreach (XElement r in Store.Kids(receivers, "Receiver").Where(r => Value(r, "Type") == "ItemAdding"))
                    {
                        SPItemEventReceiver receiver = (SPItemEventReceiver)Store.Create(Value(r, "Class") + ", " + Value(r, "Assembly"));
                        // The properties carry no status or cancel setting, so an ItemAdding
                        // receiver cannot stop the add here as it can in SharePoint.
                        receiver.ItemAdding(new SPItemEventProperties
                        {
                            AfterUrl = list.Url + "/" + fileName, ListId = list.ID, WebUrl = list.Web.Url, Web = list.Web,
                            SiteId = site.ID, AfterProperties = after, ReceiverData = Value(r, "Data")
                        });
                    }
                }
        }

        private static string Value(XElement x, string name)
        {
            XElement e = Store.Kids(x, name).FirstOrDefault();
            return e == null ? "" : e.Value.Trim();
        }
    }

    public class SPFeatureDefinition
    {
        private readonly XElement x;
        internal readonly string dir;

        private SPFeatureDefinition(string dir)
        {
            this.dir = dir;
            x = XElement.Load(Path.Combine(dir, "feature.xml"));
        }

        public Guid Id { get { return Store.Id(x); } }
        public string DisplayName { get { return Path.GetFileName(dir); } }

        internal static List<SPFeatureDefinition> All()
        {
            string d = Store.Dir("FEATURES");
            return Directory.Exists(d) ? Directory.GetDirectories(d).Where(f => File.Exists(Path.Combine(f, "feature.xml"))).Select(f => new SPFeatureDefinition(f)).ToList()
                : new List<SPFeatureDefinition>();
        }

        internal static SPFeatureDefinition Installed(Guid featureId)
        {
            SPFeatureDefinition def = All().FirstOrDefault(d => d.Id == featureId);
            if (def == null) throw new ArgumentException("Feature " + featureId + " is not installed in this farm.");
            return def;
        }

        internal SPFeatureReceiver Receiver()
        {
            string cls = Store.Attr(x, "ReceiverClass");
            return cls == "" ? null : (SPFeatureReceiver)Store.Create(cls + ", " + Store.Attr(x, "ReceiverAssembly"));
        }

        internal IEnumerable<XElement> Elements()
        {
            return Store.Kids(x, "ElementManifests").SelectMany(m => Store.Kids(m, "ElementManifest"))
                .Select(m => XElement.Load(Path.Combine(dir, Store.Attr(m, "Location"))));
        }
    }

    public class SPFeature
    {
        internal SPFeature(SPFeatureDefinition definition, object parent) { Definition = definition; Parent = parent; }
        internal SPFeatureDefinition Definition { get; private set; }
        public object Parent { get; private set; }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; internal set; }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
    }

    /// <summary>The features active on a site collection: Add runs the receiver's FeatureActivated, Remove its FeatureDeactivating.</summary>
    public class SPFeatureCollection
    {
        private readonly SPSite site;
        internal SPFeatureCollection(SPSite site) { this.site = site; }

        internal static List<SPFeatureDefinition> Active(SPSite site)
        {
            XElement s = Store.Farm.Descendants("Site").First(e => Store.Id(e) == site.ID);
            List<Guid> ids = s.Elements("Feature").Select(Store.Id).ToList();
            return SPFeatureDefinition.All().Where(d => ids.Contains(d.Id)).ToList();
        }

        public SPFeature this[Guid featureId]
        {
            get
            {
                SPFeatureDefinition def = Active(site).FirstOrDefault(d => d.Id == featureId);
                return def == null ? null : new SPFeature(def, site);
            }
        }

        public SPFeature Add(Guid featureId)
        {
            SPFeatureDefinition def = SPFeatureDefinition.Installed(featureId);
            if (this[featureId] != null) throw new InvalidOperationException("Feature " + featureId + " is already activated.");
            SPFeature feature = new SPFeature(def, site);
            SPFeatureReceiver receiver = def.Receiver();
            if (receiver != null) receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = feature });
            Store.EditFarm(farm => farm.Descendants("Site").First(e => Store.Id(e) == site.ID).Add(new XElement("Feature", new XAttribute("Id", featureId))));
            return feature;
        }

        public void Remove(Guid featureId)
        {
            SPFeature feature = this[featureId];
            if (feature == null) throw new InvalidOperationException("Feature " + featureId + " is not activated.");
            SPFeatureReceiver receiver = feature.Definition.Receiver();
            if (receiver != null) receiver.FeatureDeactivating(new SPFeatureReceiverProperties { Feature = feature });
            Store.EditFarm(farm => farm.Descendants("Site").First(e => Store.Id(e) == site.ID).Elements("Feature").Where(e => Store.Id(e) == featureId).Remove());
        }
    }

    /// <summary>
    /// The features installed in the farm: the folders of its FEATURES. Remove uninstalls one, as the administrator
    /// does when the solution is retracted: the receiver's FeatureUninstalling runs for the first site collection
    /// that has it active (else the farm's first), then the feature leaves every site collection and its folder goes.
    /// </summary>
    public class SPFeatureDefinitionCollection : IEnumerable<SPFeatureDefinition>
    {
        public IEnumerator<SPFeatureDefinition> GetEnumerator() { return SPFeatureDefinition.All().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public void Remove(Guid featureId)
        {
            SPFeatureDefinition def = SPFeatureDefinition.Installed(featureId);
            SPFeatureReceiver receiver = def.Receiver();
            XElement site = Store.Farm.Descendants("Site").OrderBy(s => s.Elements("Feature").Any(e => Store.Id(e) == featureId) ? 0 : 1).First();
            if (receiver != null) receiver.FeatureUninstalling(new SPFeatureReceiverProperties { Feature = new SPFeature(def, new SPSite(Store.Id(site))) });
            Store.EditFarm(farm => farm.Descendants("Feature").Where(e => Store.Id(e) == featureId).Remove());
            // Deleting the feature's folder goes further than SharePoint's
            // FeatureDefinitions.Remove, which drops the definition from the farm and leaves the
            // files on disk.
            Directory.Delete(def.dir, true);
        }
    }
}
