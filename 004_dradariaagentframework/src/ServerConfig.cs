#pragma warning disable CS1591
using System;
using dradaria.agent.framework.Configuration;

namespace dradaria.agent.framework
{
    /// <summary>
    /// The management server endpoint and the sessions and bearer tokens it issued
    /// (ServerConfig.xml in ../config). A reset leaves the endpoint on loopback (RecoverConfigFile).
    /// </summary>
    [ConfigurationFile("ServerConfig.xml", "../config")]
    public class ServerConfig : ConfigurationFile
    {
        private static readonly ServerConfig instance = new ServerConfig();
        private static bool loaded = false;

        private ServerConfig()
        {
        }

        /// <summary>
        /// The single instance; the file is read on the first use.
        /// </summary>
        public static ServerConfig Instance
        {
            get
            {
                lock (instance)
                {
                    if (!loaded)
                    {
                        loaded = true;
                        instance.Load();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// The same instance, without reading the file when it has not been read yet.
        /// </summary>
        public static ServerConfig InstanceNoLoad()
        {
            return instance;
        }

        [ConfigurationItem] public string Protocol = "http";
        [ConfigurationItem] public string ServerIP = "127.0.0.1";
        [ConfigurationItem] public int Port = 8080;
        /// <summary>
        /// Empty: the system proxy is used (FileDownloader). The user may be "DOMAIN\user".
        /// </summary>
        [ConfigurationItem] public string Proxy = String.Empty;
        [ConfigurationItem] public string ProxyUserName = String.Empty;
        [ConfigurationItem] public string ProxyPassword = String.Empty;

        [ConfigurationItem] public int AgentSessionId = -1;
        [ConfigurationItem] public int AssetDiscoSessionId = -1;
        [ConfigurationItem] public int InterDiscoSessionId = -1;
        [ConfigurationItem] public int InvalidToNormalStatusCount = 0;

        /// <summary>
        /// Bearer tokens; empty or "0" means none (JwtTokenManager).
        /// </summary>
        [ConfigurationItem] public string AgentAuth = String.Empty;
        [ConfigurationItem] public string AssetDiscoAuth = String.Empty;
        [ConfigurationItem] public string InterDiscoAuth = String.Empty;
        /// <summary>
        /// A token this many days or fewer from expiry is renewed.
        /// </summary>
        [ConfigurationItem] public int ExpirationThreshold = 7;
    }
}
