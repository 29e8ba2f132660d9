/*
 * A singleton configuration bound by its attribute to ProbeRepositoryConfig.xml in ../config, and
 * loaded once when the static instance is created. Fields marked ConfigurationItem are the
 * persisted values. The three properties read and write their backing fields under one shared
 * lock, and each setter writes the whole file by calling Save.
 */
using System;
using System.Security.Cryptography;

namespace dradaria.agent.framework.Communication.APC
{
    [Configuration.ConfigurationFileAttribute("ProbeRepositoryConfig.xml", @"../config")]
    public class ProbeRepositoryConfig : Configuration.ConfigurationFile
    {
        private static readonly ProbeRepositoryConfig instance = new ProbeRepositoryConfig();
        private static Object cfgLock = new Object();

        /// <summary>
        /// The key item is declared with DataProtectionScope.LocalMachine, the ProtectedData scope
        /// for protection tied to the machine rather than the user.
        /// </summary>
        [Configuration.ConfigurationItem(true, new int[] { 0, 0, 0, 0 }, DataProtectionScope.LocalMachine)]
        public String AuthenticationKey;

        [Configuration.ConfigurationItem()]
        public int Port;

        public static ProbeRepositoryConfig Instance
        {
            get { return instance; }
        }

        private ProbeRepositoryConfig(): base()
        {
            // Load runs inside the private constructor, so the first access to Instance already
            // returns the values read from the file.
            Load();
        }

        #region Properties
        public String LatestAgentInstallerPath
        {
            get { lock (cfgLock)
                  {
                      return latestAgentInstallerPath;
                  }
            }
            set { lock (cfgLock)
                  {
                      latestAgentInstallerPath = value;
                  }
                  // Save is called after the lock is released, so cfgLock covers only the field
                  // assignment and not the write to disk.
                  Save();
            }
        }
        
        public String LatestAgentSHA1CheckSum
        {
            get {
                  lock (cfgLock)
                  {
                      return latestAgentSHA1CheckSum;
                  }                
            }
            set { lock (cfgLock)
                  {
                      latestAgentSHA1CheckSum = value;
                  }
                  Save();
            }
        }
        
        public String ServerVersion
        {
            get
            {
                lock (cfgLock)
                {
                    return serverVersion;                    
                }
            }
            set
            {
                lock (cfgLock)
                {
                    serverVersion = value;
                }
                Save();
            }
        }
        #endregion

        [Configuration.ConfigurationItem()]
        private String latestAgentInstallerPath;

        [Configuration.ConfigurationItem()]
        private String latestAgentSHA1CheckSum;

        [Configuration.ConfigurationItem()]
        public String serverVersion;
    }
}
