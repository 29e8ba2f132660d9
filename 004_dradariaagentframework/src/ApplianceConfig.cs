#pragma warning disable CS1591
using System;
using dradaria.agent.framework.Communication.APC;
using dradaria.agent.framework.Configuration;

namespace dradaria.agent.framework
{
    /// <summary>
    /// The appliance's own settings (ApplianceConfig.xml in ../config). Times named *Time are in
    /// milliseconds, *Secs/*InSeconds in seconds, *Minutes in minutes, timestamps in ticks.
    /// </summary>
    [ConfigurationFile("ApplianceConfig.xml", "../config")]
    public class ApplianceConfig : ConfigurationFile, IApplianceConfig
    {
        /// <summary>
        /// The one deploy type enum; agent must stay 0 (FileSubmit tests (int)DeployType == 0).
        /// </summary>
        public enum AgentDeployType
        {
            agent = 0,
            probe,
            RMM,
            Standalone
        }

        public delegate void GenericFilesTimestampChangedHandler(long genericFilesTimestamp);

        public event GenericFilesTimestampChangedHandler GenericFilesTimestampChanged;

        private static readonly ApplianceConfig instance = new ApplianceConfig();
        private static bool loaded = false;

        private ApplianceConfig()
        {
        }

        /// <summary>
        /// The single instance; the file is read on the first use.
        /// </summary>
        public static ApplianceConfig Instance
        {
            get
            {
                lock (instance)
                {
                    if (!loaded)
                    {
                        // Set first, so a logging call made while loading does not load again.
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
        public static ApplianceConfig InstanceNoLoad()
        {
            return instance;
        }

        // Identity
        [ConfigurationItem] public int ApplianceID = -1;
        /// <summary>
        /// "0.0.0.0" is the unset version (RecoverConfigFile).
        /// </summary>
        [ConfigurationItem] public string ApplianceVersion = "0.0.0.0";
        [ConfigurationItem] public AgentDeployType DeployType = AgentDeployType.agent;
        [ConfigurationItem] public bool IsManaged = false;
        [ConfigurationItem] public bool Is64Bit = Environment.Is64BitOperatingSystem;
        [ConfigurationItem] public string PasswordEncrypt = String.Empty;
        [ConfigurationItem] public string LwtS1Status = "Unknown";

        /// <summary>
        /// AgentLog writes Debug at 5 or more, Info 4, Warn 3, Error 2, Fatal 1; 0 is silent.
        /// </summary>
        [ConfigurationItem] public int LogLevel { get; set; } = 3;

        // Server link (StatusMachine, DataSender, ThresholdEngine)
        [ConfigurationItem] public int ServerBusyWaitTime = 300000;
        [ConfigurationItem] public int NetworkErrorMinWaitTime = 60000;
        [ConfigurationItem] public int NetworkErrorMaxWaitTime = 180000;
        [ConfigurationItem] public int RestartOnNetworkErrorAfterMinutes = 1440;
        [ConfigurationItem] public long InvalidApplianceStartTime = 0L;
        [ConfigurationItem] public int InvalidApplianceUninstallAttempts = 0;
        [ConfigurationItem] public long UninstallCooldownTimestamp = 0L;
        /// <summary>
        /// 0 or less means the built-in 5 days and 5 hours (StatusMachine).
        /// </summary>
        [ConfigurationItem] public int WaitUninstallOrphanSecs = 0;
        [ConfigurationItem] public int WaitUninstallOrphanCheckIntervalSecs = 0;
        [ConfigurationItem] public int DataSubmitWaitCount = 2;
        [ConfigurationItem] public int DataSubmitWaitTime = 5000;
        /// <summary>
        /// "Failed", "Warning", "No Data" or "Stale" (ThresholdEngine).
        /// </summary>
        [ConfigurationItem] public string ConnectionErrorState = "Failed";

        // XMPP over BOSH (HttpBindClient, XMPPHelper, XMPPHeartBeat)
        [ConfigurationItem] public bool IsXMPPAllowed = true;
        [ConfigurationItem] public bool PrimaryBoshConfig = true;
        [ConfigurationItem] public bool ResetPrimaryXmppConfigOnStartup = true;
        [ConfigurationItem] public string BoshUrlPath = "/http-bind/";
        [ConfigurationItem] public string DirectBoshUrlScheme1 = "https";
        [ConfigurationItem] public int DirectBoshPort1 = 7443;
        [ConfigurationItem] public string DirectBoshUrlPath1 = "/http-bind/";
        [ConfigurationItem] public string DirectBoshUrlScheme2 = "http";
        [ConfigurationItem] public int DirectBoshPort2 = 7070;
        [ConfigurationItem] public string DirectBoshUrlPath2 = "/http-bind/";
        [ConfigurationItem] public int HTTPPollingDelay = 900;
        [ConfigurationItem] public int WaittimeoutInSeconds = 60;
        [ConfigurationItem] public int XMPPInitialReconnectDelay = 10;
        [ConfigurationItem] public int XMPPMaxReconnectDelay = 300;
        [ConfigurationItem] public int XMPPHeartBeat = 300;

        // Repository downloads (AbstractDownloader, ThirdPartySISClient, ProbeVersionList)
        [ConfigurationItem] public string SISServerURL;
        [ConfigurationItem] public int SISDownloadTimeoutMilliseconds = 600000;
        [ConfigurationItem] public bool Test_DisableSISDownload = false;
        [ConfigurationItem] public long RepositoryTimestamp = 0L;
        [ConfigurationItem] public ProbeRepositoryEndpointList ProbeRepositoryEndpoints = new ProbeRepositoryEndpointList();
        [ConfigurationItem] public ProbeVersionList ProbeVersions = new ProbeVersionList();
        [ConfigurationItem] private bool UseProbeCache = false;

        // Patching and maintenance
        [ConfigurationItem] public bool ScheduledDowntimeEnabled = false;
        [ConfigurationItem] public int PatchSuppressionTimeoutMinutes = 60;
        [ConfigurationItem] private string PendingReboots = String.Empty;
        [ConfigurationItem] private long PendingRebootTS = 0L;
        [ConfigurationItem] private int RebootDelay = 0;

        // IApplianceConfig
        [ConfigurationItem] public int DelayForMaintenanceRecordDeleteProperty { get; set; }
        [ConfigurationItem] public bool UseWindowsSchedulerAsFallBackForExecutionProperty { get; set; }
        [ConfigurationItem] public string GVexecFilename { get; set; }
        [ConfigurationItem] public bool IsUsingPsexec { get; set; }
        [ConfigurationItem] public string PsexecFileName { get; set; }
        [ConfigurationItem] public bool RunServiceOnSafeBootWithNetwork { get; set; }
        [ConfigurationItem] public string ServiceName { get; set; }
        [ConfigurationItem] public string MSPID { get; set; }
        [ConfigurationItem] public string FipsEnabled { get; set; } = "false";

        private long genericFilesTimestamp = 0L;
        /// <summary>
        /// Raises GenericFilesTimestampChanged when the value changes.
        /// </summary>
        [ConfigurationItem]
        public long GenericFilesTimestamp
        {
            get { return genericFilesTimestamp; }
            set
            {
                if (value != genericFilesTimestamp)
                {
                    genericFilesTimestamp = value;
                    if (GenericFilesTimestampChanged != null)
                        GenericFilesTimestampChanged(value);
                }
            }
        }

        public AgentDeployType GetDeployType
        {
            get { return DeployType; }
        }

        public bool SISServerURLValid
        {
            get { return Uri.IsWellFormedUriString(SISServerURL, UriKind.Absolute); }
        }

        public bool GetUseProbeCache()
        {
            return UseProbeCache;
        }

        public int GetRebootDelay()
        {
            return RebootDelay;
        }

        public string GetPendingReboots()
        {
            return PendingReboots;
        }

        public long GetPendingRebootTS()
        {
            return PendingRebootTS;
        }

        /// <summary>
        /// Pending reboots must outlive a restart, so the setters save.
        /// </summary>
        public void SetPendingReboots(string newPendingReboots)
        {
            PendingReboots = newPendingReboots;
            Save();
        }

        public void SetPendingRebootTS(long ts)
        {
            PendingRebootTS = ts;
            Save();
        }

        /// <summary>
        /// Patch management searches and installs through the WSUS server only (InstallUtil.OnlyUseWSUS).
        /// </summary>
        [ConfigurationItem] public bool PatchOnlyUseWSUS = false;

        /// <summary>
        /// The update installer also takes a search that succeeded with errors (WUAInstallerWrapper).
        /// </summary>
        [ConfigurationItem] public bool PatchIgnoreSucceededWithErrorsResultCode = false;
    }
}
