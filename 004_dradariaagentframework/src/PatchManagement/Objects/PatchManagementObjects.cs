using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using dradaria.agent.framework.util;
using System.IO;
using System.Text;
using dradaria.agent.framework.PatchManagement.Managers;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    /// <summary>
    /// Represents the approval metadata returned by the service
    /// </summary>
    [Serializable]
    public class ClassificationMetadata
    {
        private string _id;
        private string _name;

        public ClassificationMetadata() { }

        public ClassificationMetadata(string id, string name)
        {
            _id = id;
            _name = name;
        }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        [XmlElement("Id")]
        public string Id { get { return _id; } set { _id = value; } }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlElement("Name")]
        public string Name { get { return _name; } set { _name = value; } }


        /// <summary>
        /// Both fields are compared ordinally, and two null fields count as equal. This does not
        /// override object.Equals, so collections use reference equality.
        /// </summary>
        public bool Equals(ClassificationMetadata cm)
        {
            if (cm == null)
                return false;

            if (String.CompareOrdinal(Id, cm.Id) != 0)
                return false;

            if (String.CompareOrdinal(Name, cm.Name) != 0)
                return false;

            return true;
        }

    }

    /// <summary>
    /// Represents the file info that will be downloaded
    /// </summary>
    [Serializable]
    public class IndexedFileInfo
    {
        private int _index;
        private string _downloadUrl;
        private string _archivePath;
        private string _filename;
        private long _sizeNeededInBytes;
        private bool _isArchived;
        private string _checksum;


        /// <summary>
        /// Index is use to indetify what order to install files
        /// </summary>
        public IndexedFileInfo() { }

        public IndexedFileInfo(int index)
        {
            this._index = index;
        }

        public IndexedFileInfo(IndexedFileInfo info)
        {
            _index = info.Index;
            _downloadUrl = info.DownloadUrl;
            _filename = info.Filename;
            _archivePath = info.ArchivePath;
            _isArchived = info.IsArchived;
            _sizeNeededInBytes = info.SizeNeededInBytes;
            _checksum = info.Checksum;
        }

        [XmlElement("Index")]
        public int Index { get { return _index; } set { _index = value; } }

        [XmlElement("DownloadUrl")]
        public string DownloadUrl { get { return _downloadUrl; } set { _downloadUrl = value; } }

        [XmlElement("Filename")]
        public string Filename { get { return _filename; } set { _filename = value; } }

        [XmlElement("SizeNeededInBytes")]
        public long SizeNeededInBytes { get { return _sizeNeededInBytes; } set { _sizeNeededInBytes = value; } }

        [XmlElement("ArchivePath")]
        public string ArchivePath { get { return _archivePath; } set { _archivePath = value; } }

        [XmlElement("IsArchived")]
        public bool IsArchived { get { return _isArchived; } set { _isArchived = value; } }

        [XmlElement("Checksum")]
        public string Checksum { get { return _checksum; } set { _checksum = value; } }


        /// <summary>
        /// Compares two indexed files using their index.
        /// Comparer class to use with the sort methods (ICollection.Sort(IComparer) or a IList)
        /// </summary>
        public class ComparerByIndex : IComparer<IndexedFileInfo>
        {
            public int Compare(IndexedFileInfo x, IndexedFileInfo y)
            {
                // Subtraction can overflow for indices of opposite sign far apart; it is fine for
                // small install-order indices. A null entry throws.
                return x.Index - y.Index;
            }
        }
    }

    [Serializable]
    public class Metadata
    {
        public enum MetadataOrigin
        {
            NotSet,
            WUA,
            SecurityUpdates,
            TPP,
            AnniversaryUpdates,
            Wmi,
            Registry
        }

        /// <summary>
        /// Contains the basic metadata of a patch
        /// </summary>
        protected string _guid;
        protected string _thirdPartyName;
        protected string _title;
        protected string _revision;
        protected string _kbId;
        protected List<IndexedFileInfo> _indexedFileInfo;
        protected string _type;
        protected bool _isThirdParty;
        /// <summary>
        /// IsLanguagePack is not copied by the copy constructor, so copies always start with false.
        /// </summary>
        protected bool _isLanguagePack;
        protected bool _isInstalled;
        protected string _sizeNeededInBytes;
        private MetadataOrigin _origin;

        public Metadata() { }

        public Metadata(string guid)
        {
            _guid = guid;
            _indexedFileInfo = new List<IndexedFileInfo>();
        }

        public Metadata(Metadata data)
        {
            this._guid = data._guid;
            this._thirdPartyName = data._thirdPartyName;
            this._title = data._title;
            this._revision = data._revision;
            this._kbId = data._kbId;

            // An empty or null source list leaves this copy's list null, unlike the guid
            // constructor, which always creates a list. The copy is sorted by Index so files come
            // out in install order.
            if (data._indexedFileInfo != null && data._indexedFileInfo.Count > 0)
            {
                _indexedFileInfo = new List<IndexedFileInfo>();

                foreach (IndexedFileInfo info in data._indexedFileInfo)
                {
                    var newInfo = new IndexedFileInfo(info.Index)
                    {
                        DownloadUrl = info.DownloadUrl,
                        Filename = info.Filename,
                        ArchivePath = info.ArchivePath,
                        IsArchived = info.IsArchived,
                        SizeNeededInBytes = info.SizeNeededInBytes,
                        Checksum = info.Checksum
                    };

                    _indexedFileInfo.Add(newInfo);
                }

                _indexedFileInfo.Sort(new IndexedFileInfo.ComparerByIndex());
            }

            this._type = data._type;
            this._isThirdParty = data._isThirdParty;
            this._isInstalled = data._isInstalled;
            this._sizeNeededInBytes = data._sizeNeededInBytes;
            this._origin = data._origin;
        }

        [XmlElement("Guid")]
        public string Guid { get { return _guid; } set { _guid = value; } }

        [XmlElement("ThirdPartyName")]
        public string ThirdPartyName { get { return _thirdPartyName; } set { _thirdPartyName = value; } }

        [XmlElement("Title")]
        public string Title { get { return _title; } set { _title = value; } }

        [XmlElement("Revision")]
        public string Revision { get { return _revision; } set { _revision = value; } }

        [XmlElement("Kbid")]
        public string Kbid { get { return _kbId; } set { _kbId = value; } }

        [XmlArray("IndexedFileInfo")]
        [XmlArrayItem(typeof(IndexedFileInfo))]
        public List<IndexedFileInfo> IndexedFileInfo  { get { return _indexedFileInfo; } set { _indexedFileInfo = value; } }

        [XmlElement("Type")]
        public string Type { get { return _type; } set { _type = value; } }

        [XmlElement("IsThirdParty")]
        public bool IsThirdParty { get { return _isThirdParty; } set { _isThirdParty = value; } }

        [XmlElement("IsLanguagePack")]
        public bool IsLanguagePack { get { return _isLanguagePack; } set {_isLanguagePack = value; } }

        [XmlElement("IsInstalled")]
        public bool IsInstalled { get { return _isInstalled; } set { _isInstalled = value; } }

        [XmlElement("SizeNeededInBytes")]
        public string SizeNeededInBytes { get { return _sizeNeededInBytes; } set { _sizeNeededInBytes = value; } }

        [XmlElement("Origin")]
        public MetadataOrigin Origin { get { return _origin; } set { _origin = value; } }
    }

    /// <summary>
    /// This class is a metadata with the current state attached to it
    /// This is then serialized out to approvals list
    /// </summary>
    [Serializable]
    public class Metric : Metadata
    {
        public enum State
        {
            None,
            Now,
            OnSchedule,
            Complete
        }

        private DateTime _dateTime;
        private string _approval;
        private string _error;
        private State _currentState;
        private bool _recache;

        public Metric() : base() { }
        public Metric(string guid) : base(guid) { }
        public Metric(Metadata data) : base(data) { }

        /// <summary>
        /// ToString Override
        /// </summary>
        public override string ToString()
        {
            return "Title[" + _title +  "] Guid[" + _guid + "] " + "Approval[" + _approval + "] CurrentState[" + _currentState + "]";
        }

        [XmlElement("DateTime", typeof(DateTime))]
        public DateTime DateTime { get { return _dateTime; } set { _dateTime = value; } }

        [XmlElement("Approval")]
        public string Approval { get { return _approval; } set { _approval = value; } }

        [XmlElement("CurrentState")]
        public State CurrentState { get { return _currentState; } set { _currentState = value; } }

        /// <summary>
        /// Error that I received from the servier on Install and Uninstall
        /// </summary>
        [XmlElement("Error")]
        public string Error { get { return _error; } set { _error = value; } }

        /// <summary>
        /// Recache this file, preferably when you approval
        /// </summary>
        public bool RecacheFiles { get { return _recache; } set { _recache = value; } }

        /// <summary>
        /// This has no XmlElement attribute but is public and settable, so it is still serialized
        /// under its own name.
        /// </summary>
        public bool RebootRequired { get; set; }
    }

    /// <summary>
    /// Object that contain Patch Management approvals
    /// </summary>
    [Serializable]
    public class Approvals
    {
        private List<Metric> _approvals;

        /// <summary>
        /// Appliance version adding during the serialization
        /// </summary>
        [XmlElement("Version")]
        public string Version { get; set; }

        /// <summary>
        /// Common Inititialization between various constructor
        /// </summary>
        public Approvals()
        {
            _approvals = new List<Metric>();
        }

        /// <summary>
        /// Predicate function to check if a metric guid was found in list of approvals. 
        /// Also check for its state.
        /// </summary>
        /// <param name="guid">Path Guid</param>
        /// <returns>System.Boolean</returns>
        public bool IsApproved(string guid)
        {
            foreach (var metric in _approvals)
            {
                // Only Install or Uninstall count as approved, whatever the state, so Complete
                // entries still match. Declined does not count.
                if (metric.Guid == guid
                    && (metric.Approval == Mngr.Install || metric.Approval == Mngr.Uninstall))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Predicate function to check if a metric guid was found in list of uninstall approvals. 
        /// Also check for its state.
        /// </summary>
        /// <param name="guid">Path Guid</param>
        /// <returns>System.Boolean</returns>
        public bool IsApprovedForRemoval(string guid)
        {
            foreach (var metric in _approvals)
            {
                if (metric.Approval == Mngr.Uninstall && metric.Guid == guid)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Predicate function to check if a metric guid was found in list of decline approvals. 
        /// Also check for its state.
        /// </summary>
        /// <param name="guid">Path Guid</param>
        /// <returns>System.Boolean</returns>
        public bool IsDeclined(string guid)
        {
            foreach (var metric in _approvals)
            {
                if (metric.Approval == Mngr.Declined && metric.Guid == guid)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// When no entry has this Guid, the current UTC time is returned, while stored times are
        /// local. Callers cannot tell "not found" from a real date.
        /// </summary>
        public DateTime GetApprovalsDateTime(string guid)
        {
            foreach (var item in _approvals)
            {
                if (item.Guid == guid)
                {
                    return item.DateTime;
                }
            }

            // This UTC fallback can differ from the stored local times by the machine's offset.
            return DateTime.UtcNow;           
        }

        /// <summary>
        /// Approval that was approved in either Install Now or On Schedule
        /// </summary>
        /// <returns>Number of approvals</returns>
        public int InstallCount()
        {
            int count = 0;

            foreach (var item in _approvals)
            {
                // Install and uninstall counts include only pending states, Now or OnSchedule.
                // Complete and None entries are not counted.
                if (item.CurrentState == Metric.State.Now || item.CurrentState == Metric.State.OnSchedule)
                {
                    if (item.Approval == Mngr.Install)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Approval that was approved in either Install Now
        /// </summary>
        /// <returns>Number of approvals</returns>
        public int InstallNowCount()
        {
            int count = 0;

            foreach (var item in _approvals)
            {
                if (item.CurrentState == Metric.State.Now && item.Approval == Mngr.Install)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Approval that was approved in either Uninstall Now or On Schedule
        /// </summary>
        /// <returns>Number of approvals</returns>
        public int UninstallCount()
        {
            int count = 0;

            foreach (var item in _approvals)
            {
                if (item.CurrentState == Metric.State.Now || item.CurrentState == Metric.State.OnSchedule)
                {
                    if (item.Approval == Mngr.Uninstall)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Approval that was approved in either Uninstall Now 
        /// </summary>
        /// <returns>Number of approvals</returns>
        public int UninstallNowCount()
        {
            int count = 0;

            foreach (var item in _approvals)
            {
                if (item.CurrentState == Metric.State.Now && item.Approval == Mngr.Uninstall)
                {
                    count++;
                }
            }

            return count;
        }

        public List<Metric> UninstallApprovals()
        {
            List<Metric> returnItem = new List<Metric>();

            foreach (var item in _approvals)
            {
                if (item.CurrentState == Metric.State.Now || item.CurrentState == Metric.State.OnSchedule)
                {
                    if (item.Approval == Mngr.Uninstall)
                    {
                        returnItem.Add(item);
                    }
                }
            }

            return returnItem;
        }

        public List<Metric> UninstallNowApprovals()
        {
            List<Metric> returnItem = new List<Metric>();

            foreach (var item in _approvals)
            {
                if (item.CurrentState == Metric.State.Now && item.Approval == Mngr.Uninstall)
                {
                    returnItem.Add(item);
                }
            }

            return returnItem;
        }

        public List<Metric> UninstallThirdPartyApprovals()
        {
            List<Metric> returnItem = new List<Metric>();

            foreach (var item in _approvals)
            {
                if (item.CurrentState == Metric.State.Now || item.CurrentState == Metric.State.OnSchedule)
                {
                    if (item.Approval == Mngr.Uninstall && item.IsThirdParty)
                    {
                        returnItem.Add(item);
                    }
                }
            }

            return returnItem;
        }

        /// <summary>
        /// Approval that was approved in either Uninstall Now
        /// </summary>
        /// <returns>Array List to loop into</returns>
        public List<Metric> UninstallThirdPartyNowApprovals()
        {
            List<Metric> returnItem = new List<Metric>();

            foreach (var item in _approvals)
            {
                if (item.CurrentState == Metric.State.Now && item.Approval == Mngr.Uninstall && item.IsThirdParty)
                {
                    returnItem.Add(item);
                }
            }

            return returnItem;
        }

        /// <summary>
        /// Approval that was declined
        /// </summary>
        /// <returns>Number of approvals</returns>
        public int DeclinedCount()
        {
            int count = 0;

            foreach (var item in _approvals)
            {
                // Declined entries are counted whatever their state.
                if (item.Approval == Mngr.Declined)
                    count++;
            }

            return count;
        }
        
        /// <summary>
        /// Filter collection to install approvals only
        /// </summary>
        /// <returns>List of approvals</returns>
        public List<Metric> InstallApprovals()
        {
            var installApprovals = new List<Metric>();

            // Filter collections to Install only
            foreach (var item in _approvals)
            {
                if (item.CurrentState == Metric.State.Now ||
                    item.CurrentState == Metric.State.OnSchedule)
                {
                    if (item.Approval == Mngr.Install)
                    {
                        installApprovals.Add(item);
                    }
                }
            }

            return installApprovals;
        }

        /// <summary>
        /// Filter collection to install and Now approvals only
        /// </summary>
        /// <returns>List of approvals</returns>
        public List<Metric> InstallNowApprovals()
        {
            var installNowApprovals = new List<Metric>();

            // Filter collections to Install only
            foreach (var item in _approvals)
            {
                if (item.CurrentState == Metric.State.Now && item.Approval == Mngr.Install)
                {
                    installNowApprovals.Add(item);
                }
            }

            return installNowApprovals;
        }

        /// <summary>
        /// Filter collection to uninstall approvals only
        /// </summary>
        /// <returns>List of approvals</returns>
        public List<string> UninstallList()
        {
            var uninstallApprovals = new List<string>();
            
            // Filter collections to Uninstall only
            foreach (var item in _approvals)
            {
                if (item.CurrentState == Metric.State.Now ||
                    item.CurrentState == Metric.State.OnSchedule)
                {
                    if (item.Approval == Mngr.Uninstall)
                    {
                        uninstallApprovals.Add(item.Guid);
                    }
                }
            }

            return uninstallApprovals;
        }

        /// <summary>
        /// Filter collection to Decline approvals only
        /// </summary>
        /// <returns>List of approvals</returns>
        public List<string> DelinedList()
        {
            var list = new List<string>();

            // Filter collections to Declined only
            foreach (var item in _approvals)
            {
                if (item.Approval == Mngr.Declined)
                {
                    list.Add(item.Guid);
                }
            }

            return list;
        }

        public List<Metric> InstallFailedList()
        {
            var list = new List<Metric>();

            // Filter collections to Install Failed only
            foreach (var item in _approvals)
            {
                // A failure is any Install entry with a non-empty Error, in any state.
                if (item.Approval == Mngr.Install && !String.IsNullOrEmpty(item.Error))
                {
                    list.Add(item);
                }
            }

            return list;
        }

        public int InstallFailedCount()
        {
            var count = 0;

            // Filter collections to Install Failed only
            foreach (var item in _approvals)
            {
                if (item.Approval == Mngr.Install && !String.IsNullOrEmpty(item.Error))
                {
                    count++;
                }
            }

            return count;
        }

        public int UninstallFailedCount()
        {
            var count = 0;

            // Filter collections to uninstall failed only
            foreach (var item in _approvals)
            {
                if (item.Approval == Mngr.Uninstall && !String.IsNullOrEmpty(item.Error))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// This will retrieve all the packages that you have in the approvals, so that you can cleanup third party patches that
        /// you dont have an approval for
        /// </summary>
        /// <returns>Returns a list of all the files that are in Approvals for third party patches</returns>
        public List<string> ThirdPartyArchiveFiles()
        {
            var returnList = new List<string>();

            foreach (var item in _approvals)
            {
                if (item.IsThirdParty)
                {
                    var indexedFileInfo = item.IndexedFileInfo;

                    if (indexedFileInfo != null)
                    {
                        foreach (var info in indexedFileInfo)
                        {
                            // ArchivePath must be an absolute URI or a rooted path, otherwise the
                            // Uri constructor throws and the whole call fails. Only the file name
                            // is kept, so equal names from different folders appear twice.
                            if (info.IsArchived && !String.IsNullOrEmpty(info.ArchivePath))
                            {
                                var uri = new Uri(info.ArchivePath);
                                var fileName = Path.GetFileName(uri.LocalPath);

                                returnList.Add(fileName);
                            }
                        }
                    }
                }
            }
            
            return returnList;
        }

        /// <summary>
        /// Add or update the Metric system of metadata
        /// </summary>
        /// <param name="logger">Agent log instance</param>
        /// <param name="metadata">Metadata that you want to add</param>
        /// <param name="type">Type of approvals to add</param>
        /// <param name="now">Defaulted to false, used only for the install type</param>
        public bool AddOrUpdate(IAgentLog logger, Metadata metadata, string type, bool now = false)
        {
            // The return value means "recache now". It is true only when an Install or Uninstall
            // is added or updated with now set, and false on every failure.
            var recacheNow = false;

            try
            {
                if (metadata == null)
                {
                    logger.ErrorFormat("Parameter 'metadata' is null ({0}/{1})", type, now);
                    return false;
                }

                // The list can be null after deserialization when the element is absent or a
                // setter assigned null, so it is recreated here.
                if (_approvals == null)
                    _approvals = new List<Metric>();

                Metric.State newState;

                if (type == Mngr.Install || type == Mngr.Uninstall)
                {
                    if (ApprovalsMngr.Instance == null)
                    {
                        logger.ErrorFormat("Parameter 'ApprovalsMngr.Instance' is null [{0}]", metadata.Guid);
                        return false;
                    }
                    
                    bool installSchedule;
                    try
                    {
                         installSchedule = ApprovalsMngr.Instance.InstallSchedule;
                    }
                    catch (Exception e)
                    {
                        logger.ErrorFormat("Error in gathering 'InstallSchedule' [{0}]. {1}", metadata.Guid, e.Message);
                        return false;
                    }

                    // An explicit now, or an InstallSchedule flag that is true, gives the Now
                    // state. Only the explicit now asks for a recache. Otherwise the entry waits
                    // as OnSchedule.
                    if (now)
                    {
                        newState = Metric.State.Now;
                        recacheNow = true;
                    }
                    else if (installSchedule)
                        newState = Metric.State.Now;
                    else
                        newState = Metric.State.OnSchedule;
                }
                else if (type == Mngr.Declined || type == Mngr.NotApproved)
                    newState = Metric.State.Complete;
                else
                    newState = Metric.State.None;

                Metric metric;
                try 
                {
                    // The copy keeps the caller's metadata separate from the stored entry. It is
                    // also made for updates, where only its file list is used.
                    metric = new Metric(metadata);
                }
                catch (Exception e)
                {
                    logger.ErrorFormat("Error in creating 'metric' [{0}]. {1}", metadata.Guid, e.Message);
                    return false;
                }
                
                var index = -1;

                // find if the metric exists
                try
                {
                    for (int i = 0; i < _approvals.Count; i++)
                    {
                        // An ordinal Guid match finds only the first entry. Later duplicates with
                        // the same Guid are not updated.
                        if (String.CompareOrdinal(metric.Guid, _approvals[i].Guid) == 0)
                        {
                            index = i;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.ErrorFormat("Error in gathering 'index' [{0}]. {1}", metadata.Guid, e.Message);
                    return false;
                }

                if (index == -1)
                {
                    try 
                    {
                        // Add New Entry
                        metric.DateTime = DateTime.Now.ToLocalTime();
                        metric.Approval = type;
                        metric.CurrentState = newState;
                        // New entries start with an empty error. On update the existing Error is
                        // left untouched, so a previous failure stays counted by the failed
                        // queries until it is cleared elsewhere.
                        metric.Error = String.Empty;

                        _approvals.Add(metric);
                    }
                    catch (Exception e)
                    {
                        logger.ErrorFormat("Error in adding approval [{0}]. {1}", metadata.Guid, e.Message);
                        return false;
                    }

                    return recacheNow;
                }

                // Update Existing Entry
                if (_approvals[index] == null) 
                {
                    logger.ErrorFormat("Approval on index {0} is empty [{1}].", index, metadata.Guid);
                    return false;
                }
                
                try 
                {
                    if (_approvals[index].DateTime == DateTime.MinValue || _approvals[index].Approval != type)
                        _approvals[index].DateTime = DateTime.Now.ToLocalTime();

                    _approvals[index].Approval = type;
                    _approvals[index].CurrentState = newState;

                    //recache new indexed file
                    _approvals[index].IndexedFileInfo = new List<IndexedFileInfo>();
                }
                catch (Exception e)
                {
                    logger.ErrorFormat("Error in updating approval [{0}]. {1}", metadata.Guid, e.Message);
                    return false;
                }
                
                try 
                {
                    // The copy constructor leaves the file list null when the metadata had no
                    // files: then there is nothing to add.
                    foreach (var fileInfo in metric.IndexedFileInfo ?? new List<IndexedFileInfo>())
                    {
                        if (_approvals[index].IndexedFileInfo == null)
                        {
                            logger.ErrorFormat("IndexedFileInfo is null [{0}]", metadata.Guid);
                        }

                        // Each file info is copied so that later edits to the caller's metadata do
                        // not reach the stored approval.
                        _approvals[index].IndexedFileInfo.Add(new IndexedFileInfo(fileInfo));
                    }
                }
                catch (Exception e)
                {
                    logger.ErrorFormat("Error in adding IndexedFileInfo to approval [{0}]. {1}", metadata.Guid, e.Message);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An unexpected exception is only logged. The method then returns the current
                // recacheNow value rather than false.
                logger.ErrorFormat("AddOrUpdate: exception caught: {0}", ex.Message);
            }
            

            return recacheNow;
        }


        /// <summary>
        /// ToString Override
        /// Very important, this is what we log, and this will be uses for debugging purpose.
        /// </summary>
        public override string ToString()
        {          
            if (_approvals != null && _approvals.Count > 0)
            {
                var sbuilder = new StringBuilder();
                int index = 1;
                sbuilder.AppendLine();

                foreach (var item in _approvals)
                {
                    sbuilder.AppendLine("(" + index + ") Approval[" + item.Approval + "] Current State[" + item.CurrentState + "] InstallError[" + item.Error + "] Title[" + item.Title + "] Guid[" + item.Guid + "]");
                    index++;
                }
            
                return sbuilder.ToString();
            }
            else
            {
                //blank means no entry
                return string.Empty;
            }
        }

        private static readonly object _lockFile = new object();
        /// <summary>
        /// The path is fixed once, when the type is first used.
        /// </summary>
        public static string PatchApprovalFile = Utility.GetPatchManagementFolder() + "\\approvals.xml";
        /// <summary>
        /// A single serializer instance is reused, because building an XmlSerializer is costly. It
        /// is only used under _lockFile.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Approvals));

        /// <summary>
        /// List of all the approvals that we have received from the server
        /// </summary>
        [XmlArray("ApprovalsList")]
        [XmlArrayItem(typeof(Metric))]
        public List<Metric> ApprovalsList { get { return _approvals; } set { _approvals = value; } }

        /// <summary>
        /// Serialize and save the _approval Collection to *.xml file using XmlSerializer.Serializer()
        /// </summary>
        public static void SerializeToFile(Approvals approvalsList)
        {
            // The appliance version is stamped into the object itself before writing, so the
            // caller's instance is changed.
            approvalsList.Version = ApplianceConfig.Instance.ApplianceVersion;

            TextWriter writer = null;
            lock (_lockFile)
            {
                try
                {
                    // CreateText truncates an existing file, so a failure during serialization
                    // leaves a partial or empty approvals file.
                    writer = File.CreateText(PatchApprovalFile);
                    Serializer.Serialize(writer, approvalsList);

                    writer.Flush();
                    writer.Close();
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Deserialize the save the _approval Collection to *.xml file using XmlSerializer.Serializer()
        /// </summary>
        public static Approvals DeserializeFromFile()
        {
            Approvals returnObject;
            TextReader reader = null;

            lock (_lockFile)
            {
                try
                {
                    // This throws when the file is missing or not valid XML. Callers must catch
                    // the exception.
                    reader = new StreamReader(PatchApprovalFile);

                    returnObject = (Approvals)Serializer.Deserialize(reader);
                    reader.Close();
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                }
            }

            return returnObject;
        }

        /// <summary>
        /// The old file is backed up and deleted before the new one is written. If serialization
        /// then throws, no approvals file remains and the exception reaches the caller, and
        /// RestoreApprovalBackUpFile can copy the backup back.
        /// </summary>
        public static bool RemakeApprovalFile(Approvals approvalsList)
        {
            lock (_lockFile)
            {
                // Delete old approvals file, make backup copy (replaces old backup)
                if (!DeleteApprovalFile())
                {
                    return false;
                }

                // Serialize current settings into a new approvals file
                SerializeToFile(approvalsList);
            }

            return true;
        }

        public static bool RestoreApprovalBackUpFile()
        {
            bool outcome;

            lock (_lockFile)
            {
                outcome = true;

                // If there is a backup file, then try to copy it to the normal file location
                if (File.Exists(ApprovalBackUpFile()))
                {
                    try
                    {
                        // The copy overwrites the live approvals file, so anything written since
                        // the last backup is lost.
                        File.Copy(ApprovalBackUpFile(), PatchApprovalFile, true);
                    }
                    catch (Exception)
                    {
                        // File failed to copy to new location, abort
                        outcome = false;
                    }
                }
            }

            return outcome;
        }

        public static string ApprovalBackUpFile()
        {
            return PatchApprovalFile + ".bak";
        }

        public Metric GetMetric(string guid)
        {
            Metric metric = null;
            // A null or empty Guid always gives null, even if an entry has an empty Guid.
            if (string.IsNullOrEmpty(guid))
            {
                return null;
            }

            foreach (var item in _approvals)
            {
                if (guid == item.Guid)
                {
                    metric = item;
                    break;
                }
            }

            return metric;
        }

        public int DeleteAllByGuid(string guid)
        {
            return _approvals.RemoveAll(a => a.Guid == guid);
        }
        /// <summary>
        /// Delete approval based on metric requested
        /// </summary>
        /// <param name="metricToDelete">The object to delete</param>
        /// <returns>Return bool, whether we were able to remove the item or not</returns>
        public Boolean DeleteApproval(Metric metricToDelete)
        {
            var deleted = false;

            if (metricToDelete != null)
            {
                // Remove uses reference equality here, because Metric does not override Equals.
                // This reports true even when the object was not in the list.
                _approvals.Remove(metricToDelete);
                deleted = true;
            }
            else
                deleted = false;

            return deleted;
        }

        /// <summary>
        /// Filter collection to install approvals only
        /// </summary>
        /// <returns>List of approvals</returns>
        public List<Metric> InstallOnScheduleApprovals()
        {
            var installApprovals = new List<Metric>();

            // Filter collections to Install only
            foreach (var item in _approvals)
            {
                if (item.CurrentState == Metric.State.OnSchedule &&
                    item.Approval == Mngr.Install)
                {
                    installApprovals.Add(item);
                }
            }

            return installApprovals;
        }

        /// <summary>
        /// Syncs values in the approval xml file with those in the patch metadata. Approvals whose origin differs are updated,
        /// approvals without a matching metadata entry are removed.
        /// </summary>
        public static void SyncWithMetadata(IEnumerable<PatchMetadata> metadata, IAgentLog logger)
        {
            // The metadata is enumerated here, again for every approval, so a lazy sequence is
            // evaluated many times. An empty sequence skips the sync, because otherwise every
            // approval would be removed.
            if (metadata == null || !metadata.Any())
            {
                logger.Debug("SyncWithMetadata => missing metadata, skipping sync.");
                return;
            }

            // This existence check runs before the lock is taken, so the file can still vanish
            // before the read. That case is handled by the catch around DeserializeFromFile.
            if (!File.Exists(PatchApprovalFile))
            {
                logger.Debug("SyncWithMetadata => approval file isn't available, skipping sync.");
                return;
            }

            Approvals approvals;
            HashSet<string> guidsToRemove;
            
            // The read, edit and write all happen under one hold of the file lock.
            // DeserializeFromFile and SerializeToFile take the same lock again, which works
            // because Monitor locks are re-entrant on the same thread.
            lock (_lockFile)
            {
                try
                {
                    approvals = DeserializeFromFile();
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("SyncWithMetadata => could not read from approvals file. Exception: {0}", ex);
                    return;
                }

                guidsToRemove = new HashSet<string>();

                foreach (var approval in approvals.ApprovalsList)
                {
                    // An approval matches a metadata entry by exact Guid, or by a substring test
                    // of the approval Guid inside the entry's Alias, so a Guid that is only part
                    // of an alias still counts as a match. The first match in enumeration order
                    // wins.
                    var approvalMatch = metadata.FirstOrDefault(x => x.Guid.Equals(approval.Guid) || (!string.IsNullOrEmpty(x.Alias) && x.Alias.Contains(approval.Guid)));

                    if (approvalMatch == null)
                    {
                        // collect all guids that don't have a corresponding metadata entry
                        guidsToRemove.Add(approval.Guid);
                        continue;
                    }

                    // Only a changed origin triggers an update. The approval then takes the
                    // metadata's file list as the same list instance, not a copy, and its
                    // timestamp is reset to the local time.
                    if (approvalMatch.Origin != approval.Origin)
                    {
                        logger.InfoFormat("SyncWithMetadata => syncing {0}. Origins: metadata={1}, approval={2}", approval.Guid, approvalMatch.Origin, approval.Origin);
                        approval.Origin = approvalMatch.Origin;
                        approval.IndexedFileInfo = approvalMatch.IndexedFileInfo;
                        approval.DateTime = DateTime.Now.ToLocalTime();
                    }
                }

                foreach (var guid in guidsToRemove)
                {
                    //remove all occurences with the given approval (eg. 'need approval', 'install', ...)
                    logger.DebugFormat("SyncWithMetadata => patch {0} wasn't found in cached metadata, removing approval", guid);
                    // RemoveAll drops every entry with this Guid, so duplicate entries for one
                    // patch all go together.
                    approvals.DeleteAllByGuid(guid);
                }

                try
                {
                    SerializeToFile(approvals);
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("Could not write to approvals file. Exception: {0}", ex);
                    return;
                }
            }
        }

        /// <summary>
        /// Deletes PatchApprovalFile
        /// </summary>
        /// <returns>Outcome (True if successful, false otherwise)</returns>

        private static bool DeleteApprovalFile()
        {
            // This only proceeds when the calling thread already holds _lockFile. Calling it from
            // outside a lock returns false and touches no files.
            if (!Monitor.IsEntered(_lockFile))
            {
                return false;
            }

            // If approval file does not exist then nothing to do
            if (File.Exists(PatchApprovalFile))
            {
                try
                {
                    // Replaces any existing backup file; without a backup the file is kept
                    if (!CreateApprovalFileBackUp())
                    {
                        return false;
                    }

                    // Delete the approval file
                    File.Delete(PatchApprovalFile);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies PatchApprovalFile to PatchApprovalFile, adding '.bak' to filename
        /// </summary>
        /// <returns>Outcome (False if failed to create backup, true otherwise)</returns>
        private static bool CreateApprovalFileBackUp()
        {
            // The same lock precondition as DeleteApprovalFile applies: without the lock held, no
            // backup is made and false is returned.
            if (!Monitor.IsEntered(_lockFile))
            {
                return false;
            }

            var outcome = true;

            // If approval file exists, then save it into the backup file location (may replace an existing backup file)
            if (File.Exists(PatchApprovalFile))
            {
                try
                {
                    File.Copy(PatchApprovalFile, ApprovalBackUpFile(), true);
                }
                catch (Exception)
                {
                    // If we failed to create the backup file, then it will be fatal, we need to abort
                    outcome = false;
                }
            }

            return outcome;
        }
    }
}
