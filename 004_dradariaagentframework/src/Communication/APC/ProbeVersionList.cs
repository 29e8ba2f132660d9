using System;
using System.Collections.Generic;
using System.Collections;


namespace dradaria.agent.framework.Communication.APC
{
    [Serializable]  //NOTE, needs to be serializable!
    public struct HostVersionPair<K, V, P>
    {
        public K Host;
        public V Version;
        public P Priority;

        public HostVersionPair(K host, V version, P priority)
        {
            this.Host = host;
            this.Version = version;
            this.Priority = priority;
        }
    }

    [Serializable]  //NOTE, needs to be serializable!
    public class ProbeVersionList : IEnumerable<HostVersionPair<string, String, int>>
    {
        /// <summary>
        /// The lock is static, so it is shared by every instance and also guards the static config
        /// lookups; instance methods on different lists block each other.
        /// </summary>
        private static object lockObject = new object();

        ///////////////////////////////////////
        //Constructor Methods
        ///////////////////////////////////////
        #region Constructor Methods

        public ProbeVersionList() 
        {
            
        }

        #endregion

        ///////////////////////////////////////
        //Public Methods
        ///////////////////////////////////////
        #region Public Methods
        
        /// <summary>
        /// Adds a HostVersionPair/Probe Version to the ProbeVersionList
        /// </summary>
        /// <param name="kvp"></param>
        public void Add(HostVersionPair<string, String, int> kvp)
        {
            lock (lockObject)
            {
                // This overload does not remove an existing entry for the host, so it can create
                // duplicates; Get and GetPriority then return the first match.
                probeVersionTable.Add(kvp);
            }
        }

        /// <summary>
        /// Adds a host and version to the ProbeVersionList
        /// </summary>
        /// <param name="host"></param>
        /// <param name="version"></param>
        public void Add(string host, System.Version version, int priority)
        {
            lock (lockObject)
            {
                //remove overwritting present host
                bool isIdPresent = false;
                HostVersionPair<string, string, int> oldPair = new HostVersionPair<string, string, int>();
                // The loop keeps the last match, and only that one entry is removed, so earlier
                // duplicates stay and Get still finds the first one.
                foreach (HostVersionPair<string, string, int> kvp in this.probeVersionTable)
                {
                    if (kvp.Host == host)
                    {
                        isIdPresent = true;
                        oldPair = kvp;
                    }
                }
                if (isIdPresent == true)
                {
                    // List.Remove uses struct value equality, so it removes the first entry equal
                    // to oldPair, which may not be the same list position.
                    this.probeVersionTable.Remove(oldPair);
                }

                // The version is stored as a string and parsed again in Get; a null version throws
                // NullReferenceException before the add.
                this.probeVersionTable.Add(new HostVersionPair<string,string,int>(host, version.ToString(), priority));
            }
        }

        /// <summary>
        /// Pulls the ProbeVersionList from the framework config and finds the version from the given host.
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static System.Version GetVersionFromConfig(string host)
        {
            lock (lockObject)
            {
                ProbeVersionList list = ApplianceConfig.Instance.ProbeVersions;
                System.Version version = list.Get(host);
                return version;
            }
        }

        /// <summary>
        /// Pulls the ProbeVersionList from the framework config and finds the priority from the given host.
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static int? GetPriorityFromConfig(string host)
        {
            lock (lockObject)
            {
                ProbeVersionList list = ApplianceConfig.Instance.ProbeVersions;
                int? priority = list.GetPriority(host);
                return priority;
            }
        }

        /// <summary>
        /// Get the version associated with the given host
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public System.Version Get(string host)
        {
            lock (lockObject)
            {
                foreach (HostVersionPair<string, String, int> kvp in this.probeVersionTable)
                {
                    // Host comparison uses ordinal string equality and is case sensitive.
                    if (kvp.Host == host)
                        return new System.Version(kvp.Version);
                }
                return null;
            }
        }

        /// <summary>
        /// Get the priority associated with the given host
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public int? GetPriority(string host)
        {
            lock (lockObject)
            {
                foreach (HostVersionPair<string, String, int> kvp in this.probeVersionTable)
                {
                    if (kvp.Host == host)
                        return kvp.Priority;
                }
                return null;
            }
        }

        /// <summary>
        /// Converts the ProbeVersionList into an array of HostVersionPair
        /// </summary>
        /// <returns></returns>
        public HostVersionPair<string, String, int>[] ToArray()
        {
            lock (lockObject)
            {
                return this.probeVersionTable.ToArray();
            }
        }

        /// <summary>
        /// Updates the Framework.Config with the instance ProbeVersionList
        /// </summary>
        public void UpdateConfig()
        {
            lock (lockObject)
            {
                // The config stores this instance itself, so later changes to this list are seen
                // through ApplianceConfig.
                ApplianceConfig.Instance.ProbeVersions = this;
            }
        }

        public void SaveToConfig()
        {
            lock (lockObject)
            {
                ApplianceConfig.Instance.Save();
            }
        }

        #endregion

        ///////////////////////////////////////
        //IEnumerator Interface Implementation 
        ///////////////////////////////////////
        #region IEnumerator Implementation
        
        public IEnumerator<HostVersionPair<string, String, int>> GetEnumerator()
        {
            // Enumeration does not take the lock; an Add running at the same time makes the
            // enumerator throw InvalidOperationException.
            return this.probeVersionTable.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.probeVersionTable.GetEnumerator();
        }
        
        #endregion

        ///////////////////////////////////////
        //Private Members
        ///////////////////////////////////////
        #region Private Members
        
        protected List<HostVersionPair<string, String, int>> probeVersionTable = new List<HostVersionPair<string, String, int>>();
        
        #endregion
    }
}
