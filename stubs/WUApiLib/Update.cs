// Stand-in for the Windows Update Agent COM API: updates, categories, history entries and services, read from catalog elements.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WUApiLib
{
    /// <summary>
    /// A catalog element. Attributes are read on every access, so a download or install shows at once.
    /// </summary>
    internal class Node
    {
        internal readonly XElement E;

        internal Node(XElement e)
        {
            E = e;
        }

        protected string A(string name) => (string)E.Attribute(name);

        internal bool Flag(string name) => A(name) == "1" || string.Equals(A(name), "true", StringComparison.OrdinalIgnoreCase);

        protected T Enum<T>(string name, string prefix, T absent) where T : struct
            => A(name) == null ? absent : (T)System.Enum.Parse(typeof(T), prefix + A(name), true);

        /// <summary>
        /// Sets a flag here and on the same update (found by its Id path) in the catalog file, so later sessions see it.
        /// </summary>
        internal void Set(string name)
        {
            E.SetAttributeValue(name, "1");
            var ids = E.AncestorsAndSelf("Update").Select(u => (string)u.Attribute("Id")).Reverse().ToList();
            Catalog.Change(root => ids.Aggregate(root, (at, id) => at.Elements("Update").First(u => (string)u.Attribute("Id") == id))
                .SetAttributeValue(name, "1"));
        }
    }

    internal class Update : Node, IUpdate2
    {
        internal Update(XElement e) : base(e) { }

        public IUpdateIdentity Identity => new Identity(A("Id"), (int?)E.Attribute("Revision") ?? 0);
        public string Title => A("Title");
        public string Description => A("Description");
        public string MsrcSeverity => A("Severity");
        public DateTime LastDeploymentChangeTime => (DateTime)E.Attribute("Date");
        public object Deadline => (DateTime?)E.Attribute("Deadline");
        public UpdateType Type => Enum("Type", "ut", UpdateType.utSoftware);
        public bool IsInstalled => Flag("Installed");
        public bool IsMandatory => Flag("Mandatory");
        public bool IsUninstallable => Flag("Uninstallable");
        public bool AutoSelectOnWebSites => Flag("AutoSelectOnWebSites");
        public decimal MaxDownloadSize => (decimal?)E.Attribute("MaxDownloadSize") ?? 0;
        public StringCollection KBArticleIDs => Strings("KB");
        public StringCollection SupersededUpdateIDs => Strings("Supersedes");
        public StringCollection MoreInfoUrls => Strings("MoreInfoUrl");
        public StringCollection Languages => Strings("Language");
        public string EulaText => (string)E.Element("Eula");
        public bool EulaAccepted => Flag("EulaAccepted") || E.Element("Eula") == null;
        public ICategoryCollection Categories => new Categories(E.Elements("Category").Select(c => new Category(c)));
        public UpdateCollection BundledUpdates => Collection(E.Elements("Update").Select(b => new Update(b)));
        public IUpdateDownloadContentCollection DownloadContents => new Contents(E.Elements("Content").Select(c => new Content(c)));
        public IInstallationBehavior InstallationBehavior => new Behavior(E);

        /// <summary>
        /// Downloaded itself, or every bundled update that has content is (cached one by one).
        /// </summary>
        public bool IsDownloaded => Flag("Downloaded")
            || BundledUpdates.Count > 0 && BundledUpdates.All(b => b.IsDownloaded || b.DownloadContents.Count == 0);

        internal OperationResultCode InstallResult => Enum("InstallResult", "orc", OperationResultCode.orcSucceeded);
        internal int InstallHResult => A("HResult") == null ? 0 : unchecked((int)Convert.ToUInt32(A("HResult"), 16));

        public void AcceptEula() => Set("EulaAccepted");

        /// <summary>
        /// Takes the update's files from local paths; a missing file fails as the agent does.
        /// </summary>
        public void CopyToCache(StringCollection pFiles)
        {
            foreach (var file in pFiles.Where(f => !File.Exists(f)))
            {
                throw Catalog.Error(unchecked((int)0x80070002), "The system cannot find the file specified: " + file);
            }
            Set("Downloaded");
        }

        internal static UpdateCollection Collection(IEnumerable<IUpdate> updates)
        {
            var c = new UpdateCollection();
            c.AddRange(updates);
            return c;
        }

        StringCollection Strings(string name)
        {
            var c = new StringCollection();
            c.AddRange(E.Elements(name).Select(x => x.Value));
            return c;
        }
    }

    internal class Identity : IUpdateIdentity
    {
        internal Identity(string updateId, int revisionNumber)
        {
            UpdateID = updateId;
            RevisionNumber = revisionNumber;
        }

        public string UpdateID { get; }
        public int RevisionNumber { get; }
    }

    internal class Behavior : Node, IInstallationBehavior
    {
        internal Behavior(XElement e) : base(e) { }

        public InstallationRebootBehavior RebootBehavior => Enum("RebootBehavior", "irb", InstallationRebootBehavior.irbNeverReboots);
        public bool CanRequestUserInput => Flag("UserInput");
        public InstallationImpact Impact => Enum("Impact", "ii", InstallationImpact.iiNormal);
    }

    /// <summary>
    /// A category; its parent is the Category element nested in it.
    /// </summary>
    internal class Category : Node, ICategory
    {
        internal Category(XElement e) : base(e) { }

        public string CategoryID => A("Id");
        public string Name => A("Name");
        public string Type => A("Type");
        public ICategory Parent => E.Element("Category") == null ? null : new Category(E.Element("Category"));
    }

    internal class Content : Node, IUpdateDownloadContent
    {
        internal Content(XElement e) : base(e) { }

        public string DownloadUrl => A("Url");
    }

    /// <summary>
    /// A history entry; a missing UpdateID, Result or Date fails on reading, as incomplete entries do.
    /// </summary>
    internal class HistoryEntry : Node, IUpdateHistoryEntry
    {
        internal HistoryEntry(XElement e) : base(e) { }

        public IUpdateIdentity UpdateIdentity => A("UpdateID") == null ? null : new Identity(A("UpdateID"), 0);
        public OperationResultCode ResultCode => (OperationResultCode)System.Enum.Parse(typeof(OperationResultCode), "orc" + A("Result"), true);
        public DateTime Date => (DateTime)E.Attribute("Date");
    }

    internal class Service : Node, IUpdateService
    {
        internal Service(XElement e) : base(e) { }

        public string ServiceID => A("Id");
        public string ServiceUrl => A("Url");
    }

    internal class Categories : List<ICategory>, ICategoryCollection
    {
        internal Categories(IEnumerable<ICategory> items) : base(items) { }
    }

    internal class Contents : List<IUpdateDownloadContent>, IUpdateDownloadContentCollection
    {
        internal Contents(IEnumerable<IUpdateDownloadContent> items) : base(items) { }
    }

    internal class HistoryEntries : List<IUpdateHistoryEntry>, IUpdateHistoryEntryCollection
    {
        internal HistoryEntries(IEnumerable<IUpdateHistoryEntry> items) : base(items) { }
    }

    internal class Services : List<IUpdateService>, IUpdateServiceCollection
    {
        internal Services(IEnumerable<IUpdateService> items) : base(items) { }
    }
}
