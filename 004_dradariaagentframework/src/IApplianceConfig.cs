
/*
 * Contract for the appliance's configuration. It covers pending-reboot bookkeeping, a
 * generic-files timestamp with a change event, helper executable file names, service settings,
 * deploy type and several flags.
 */
namespace dradaria.agent.framework
{
    public interface IApplianceConfig
    {
        
        int DelayForMaintenanceRecordDeleteProperty
        {
            get;
            set;
        }

        long GenericFilesTimestamp { get; set; }

        /// <summary>
        /// Lets listeners learn of changes to GenericFilesTimestamp; the handler type is declared
        /// on ApplianceConfig.
        /// </summary>
        event ApplianceConfig.GenericFilesTimestampChangedHandler GenericFilesTimestampChanged;
        string GetPendingReboots();
        long GetPendingRebootTS();
        int GetRebootDelay();

       bool GetUseProbeCache();

        string GVexecFilename { get; }

        bool IsUsingPsexec { get; }

        int LogLevel { get; set; }

        string PsexecFileName { get; }

        bool RunServiceOnSafeBootWithNetwork { get; }
        ApplianceConfig.AgentDeployType GetDeployType { get; }
        string ServiceName { get; }

        /// <summary>
        /// These setters pair with GetPendingReboots and GetPendingRebootTS, which read the same
        /// values back.
        /// </summary>
        void SetPendingReboots(string newPendingReboots);
        void SetPendingRebootTS(long ts);
        bool UseWindowsSchedulerAsFallBackForExecutionProperty
        {
            get;
            set;
        }

        bool SISServerURLValid { get; }

        string MSPID { get; }

        string FipsEnabled { get; }
    }
}
