/*
 * Keeps discovery, update-scan, backup-tool and logged-in-user settings in one shared instance.
 * Its attributed fields are handled by the inherited ConfigurationFile code and the file named in
 * its attribute. Field initializers set the defaults when the static instance is created, and then
 * the private constructor calls Load. TurnoffPatchSynFlags clears both new-patch flags before
 * calling Save.
 */
#pragma warning disable CS1911
#pragma warning disable CS1591
using System;
using dradaria.agent.framework.Configuration;

namespace dradaria.agent.framework
{
    [ConfigurationFile("DiscoveryConfig.xml", "../config")]
    public class DiscoveryConfig : ConfigurationFile
    {
        [ConfigurationItem] public int AssetDiscoApplianceID = -1;
        [ConfigurationItem] public int InterfaceDiscoApplianceID = -1;
        [ConfigurationItem] public int ThreadIdleTimeOut = 10;
        [ConfigurationItem] public int MaxThreadLiveTime = 45;
        [ConfigurationItem] public int MaxScanThreadCount = 50;
        [ConfigurationItem] public int NetBiosTimeOut = 1000;
        [ConfigurationItem] public int PingTimeOut = 4000;
        [ConfigurationItem] public string WSUSVersionsSupported = "3.2.7600.226";
        [ConfigurationItem] public bool DumpResultToFile = false;
        [ConfigurationItem] public bool DisableSNMPForVMware = true;
        /// <summary>
        /// DateTime.Now is read when the instance is built, so this default is the local time at
        /// which the type is first used, before Load runs.
        /// </summary>
        [ConfigurationItem] public DateTime LastWSUSSyncTime = DateTime.Now;

        [ConfigurationItem] public bool UseExternalOSDiscovery = true;

        public static DiscoveryConfig Instance
        {
            get { return instance; }
        }

        [ConfigurationItem] public bool enableSimpleAssetTag = true;
        [ConfigurationItem] public bool enableSimpleAssetTagCopy = true;

        [ConfigurationItem] public long WUATimeOutInMins = 30;
        [ConfigurationItem] public long ApplicationComplianceScanIntervalInMin = 360;
        /// <summary>
        /// This value has the same timing as above but is stored as a tick count in 100-nanosecond
        /// units.
        /// </summary>
        [ConfigurationItem] public long ApplianceStartTime = DateTime.Now.Ticks;
        [ConfigurationItem] public string WuaError = String.Empty;
        [ConfigurationItem] public string WuaErrorUpdateTime = String.Empty;

        [ConfigurationItem] public string AsigraDLL;

        [ConfigurationItem] public string LoggedInUserName;
        [ConfigurationItem] public string LoggedInUserDomain;
        [ConfigurationItem] public bool UserLoggedIn;

        [ConfigurationItem] public int DefaultSPXPort = 13581;
        [ConfigurationItem] public int DiscoveredSPXPort = -1;
        [ConfigurationItem] public bool DiscoFoundNewPatchInfo = false;
        [ConfigurationItem] public bool ServiceFoundNewPatchInfo = false;
        [ConfigurationItem] public bool runShadowProtectScriptResetDone = false;
        [ConfigurationItem] public bool runShadowProtectScript = false;
        [ConfigurationItem] public bool runShadowProtectScriptReadOnly = false;
        [ConfigurationItem] public bool useShadowProtectVBScript = false;
        [ConfigurationItem] public int VEEAMDiscoveryTimeout = 30;
        [ConfigurationItem] public bool UseCustomDiscoverIntervalFromConfig = false;
        [ConfigurationItem] public bool GoogleChromeDiscoveryEnabled = false;
        /// <summary>
        /// MinValue is earlier than any other DateTime, so this default compares as older than any
        /// recorded time.
        /// </summary>
        [ConfigurationItem] public DateTime LastGoogleChromeProfilesSendTime = DateTime.MinValue;

        private DiscoveryConfig()
        {
            this.Load();
        }

        private static readonly DiscoveryConfig instance = new DiscoveryConfig();

        /// <summary>
        /// Assigns through Instance rather than this. The private constructor allows only the
        /// static instance, so both names refer to the same object. Save is called only after both
        /// flags are false.
        /// </summary>
        public void TurnoffPatchSynFlags()
        {
            DiscoveryConfig.Instance.ServiceFoundNewPatchInfo = false;
            DiscoveryConfig.Instance.DiscoFoundNewPatchInfo = false;
            this.Save();
        }
    }
}
