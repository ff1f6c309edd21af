// Stand-in for SharePoint (not Microsoft's code): farm, servers, services, web applications and timer jobs,
// read from and kept in the farm's farm.xml. A job definition is stored with its type, name, parent and
// schedule; the stand-in timer program (stubs/SharePointTimer) runs the stored jobs on their schedules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// Real SharePoint's SPServerRole also has values such as Application and WebFrontEnd. Only
    /// these two exist here, so Role throws in Enum.Parse for a server stored with any other role.
    /// </summary>
    public enum SPServerRole { Invalid, SingleServer }
    /// <summary>
    /// Real SharePoint also defines the None and ContentDatabase lock types; this stub has only
    /// Job.
    /// </summary>
    public enum SPJobLockType { Job }

    public class SPFarm
    {
        /// <summary>
        /// Every call gives a fresh object and never null, while real SharePoint gives null on a
        /// machine that is not joined to a farm.
        /// </summary>
        public static SPFarm Local { get { return new SPFarm(); } }

        public SPServerCollection Servers { get { return new SPServerCollection(Store.Farm.Elements("Server").Select(s => new SPServer(s)).ToList()); } }

        /// <summary>The farm's services whose assembly this process can load.</summary>
        public List<SPService> Services
        {
            get
            {
                List<SPService> services = new List<SPService>();
                foreach (XElement s in Store.Farm.Elements("Service"))
                {
                    Type t = Store.LoadType(Store.Attr(s, "Type"));
                    if (t == null) continue;
                    SPService service = (SPService)Activator.CreateInstance(t, true);
                    service.x = s;
                    services.Add(service);
                }
                return services;
            }
        }

        public SPFeatureDefinitionCollection FeatureDefinitions { get { return new SPFeatureDefinitionCollection(); } }
    }

    public class SPServer
    {
        private readonly XElement x;
        internal SPServer(XElement x) { this.x = x; }
        public Guid Id { get { return Store.Id(x); } }
        public string DisplayName { get { string n = Store.Attr(x, "Name"); return n == "" ? Environment.MachineName : n; } }
        public SPServerRole Role { get { return (SPServerRole)Enum.Parse(typeof(SPServerRole), Store.Attr(x, "Role")); } }
    }

    public class SPServerCollection : IEnumerable<SPServer>
    {
        private readonly List<SPServer> servers;
        internal SPServerCollection(List<SPServer> servers) { this.servers = servers; }
        public SPServer this[Guid id] { get { return servers.FirstOrDefault(s => s.Id == id); } }
        public IEnumerator<SPServer> GetEnumerator() { return servers.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPServiceApplication
    {
        internal SPServiceApplication(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class SPService
    {
        internal XElement x;
        protected SPService() { }
        public List<SPServiceApplication> Applications { get { return x.Elements("Application").Select(a => new SPServiceApplication(Store.Attr(a, "Name"))).ToList(); } }
        public List<SPJobDefinition> JobDefinitions { get { return SPJobDefinition.Load("service:" + GetType().FullName, this); } }
    }

    public class SPWebService
    {
        public static SPWebService ContentService { get { return new SPWebService(); } }
        public SPWebApplicationCollection WebApplications { get { return new SPWebApplicationCollection(Store.Farm.Elements("WebApplication").Select(w => new SPWebApplication(w)).ToList()); } }
        public SPFarm Farm { get { return SPFarm.Local; } }
    }

    public class SPWebApplicationCollection : IEnumerable<SPWebApplication>
    {
        private readonly List<SPWebApplication> apps;
        internal SPWebApplicationCollection(List<SPWebApplication> apps) { this.apps = apps; }
        public SPWebApplication this[Guid id] { get { return apps.FirstOrDefault(a => a.Id == id); } }
        public SPWebApplication this[string name] { get { return apps.FirstOrDefault(a => a.Name == name); } }
        public IEnumerator<SPWebApplication> GetEnumerator() { return apps.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPWebApplication
    {
        private readonly XElement x;
        internal SPWebApplication(XElement x) { this.x = x; }
        public Guid Id { get { return Store.Id(x); } }
        public string Name { get { return Store.Attr(x, "Name"); } }
        internal string Url { get { return Store.Attr(x, "Url").TrimEnd('/'); } }
        public List<SPSite> Sites { get { return x.Elements("Site").Select(s => new SPSite(Store.Id(s))).ToList(); } }
        public List<SPJobDefinition> JobDefinitions { get { return SPJobDefinition.Load("app:" + Id, this); } }
        public SPFarm Farm { get { return SPFarm.Local; } }
    }

    public class SPMinuteSchedule
    {
        public int BeginSecond { get; set; }
        public int EndSecond { get; set; }
        public int Interval { get; set; }
    }

    public class SPJobDefinition
    {
        private Guid id = Guid.NewGuid();
        private string parentKey;
        private Guid server;

        public SPJobDefinition() { }

        /// <summary>
        /// This constructor and the service one below ignore the lock type and do not store it.
        /// Real SharePoint keeps it as the job's LockType and uses it to decide where the job runs.
        /// </summary>
        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            Name = name;
            Parent = webApplication;
            parentKey = "app:" + webApplication.Id;
            if (server != null) this.server = server.Id;
        }

        public SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType)
        {
            Name = name;
            Parent = service;
            parentKey = "service:" + service.GetType().FullName;
            if (server != null) this.server = server.Id;
        }

        public string Name { get; private set; }
        public string Title { get; set; }
        public string TypeName { get { return GetType().FullName; } }
        public object Parent { get; private set; }
        public SPMinuteSchedule Schedule { get; set; }
        public virtual string Description { get { return ""; } }

        public virtual void Execute(Guid targetInstanceId) { }

        public void Update()
        {
            Store.EditFarm(farm =>
            {
                farm.Elements("Job").Where(j => Store.Id(j) == id).Remove();
                farm.Add(new XElement("Job", new XAttribute("Id", id), new XAttribute("Name", Name), new XAttribute("Title", Title ?? Name),
                    new XAttribute("Type", GetType().AssemblyQualifiedName), new XAttribute("Asm", GetType().Assembly.Location),
                    new XAttribute("Parent", parentKey), new XAttribute("Server", server),
                    Schedule == null ? null : new[] { new XAttribute("Interval", Schedule.Interval), new XAttribute("BeginSecond", Schedule.BeginSecond), new XAttribute("EndSecond", Schedule.EndSecond) }));
            });
        }

        public void Delete()
        {
            Store.EditFarm(farm => farm.Elements("Job").Where(j => Store.Id(j) == id).Remove());
        }

        /// <summary>Runs the job at once, in this process, as the timer service would.</summary>
        public void RunNow()
        {
            // Real SharePoint's RunNow asks the timer service to run the job. This stub calls
            // Execute directly, on the caller's thread, with an empty target instance id.
            Execute(Guid.Empty);
        }

        internal static List<SPJobDefinition> Load(string parentKey, object parent)
        {
            List<SPJobDefinition> jobs = new List<SPJobDefinition>();
            foreach (XElement j in Store.Farm.Elements("Job").Where(j => Store.Attr(j, "Parent") == parentKey))
            {
                Type t = Store.LoadType(Store.Attr(j, "Type"), Store.Attr(j, "Asm"));
                if (t == null) continue;
                SPJobDefinition job = (SPJobDefinition)Activator.CreateInstance(t, true);
                job.id = Store.Id(j);
                job.Name = Store.Attr(j, "Name");
                job.Title = Store.Attr(j, "Title");
                job.Parent = parent;
                job.parentKey = parentKey;
                job.server = new Guid(Store.Attr(j, "Server") == "" ? Guid.Empty.ToString() : Store.Attr(j, "Server"));
                if (j.Attribute("Interval") != null)
                    job.Schedule = new SPMinuteSchedule { Interval = (int)j.Attribute("Interval"), BeginSecond = (int)j.Attribute("BeginSecond"), EndSecond = (int)j.Attribute("EndSecond") };
                jobs.Add(job);
            }
            return jobs;
        }
    }
}
