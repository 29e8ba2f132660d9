/*
 * Defines two task types and the remote control interface through which a caller inspects and
 * steers the agent. Most inspection members come in pairs: a count and a lookup that takes an id
 * and returns a string. These cover scan, action, asset discovery, interface discovery and remote
 * tasks, task responses, worker threads and modules. Other members read configuration, submit
 * events that freeze, unfreeze, enable or disable subsystems, set or clear attempt counters, and
 * request or clear reboots.
 */
using System;

namespace dradaria.agent.framework
{
    public enum TaskTypes
    {
        ScanTask,Topology
    }

    public interface IRemotingObject
    {
        //public API
        String GetServerStatus();
        /// <summary>
        /// Each count pairs with the lookup on the next line. For example, GetScanTaskCount gives a
        /// number, and GetScanTasks returns text for the task id it is given.
        /// </summary>
        Int32 GetScanTaskCount();
        String GetScanTasks(String TaskId);
        Int32 GetActionTaskCount();
        String GetActionTasks(String TaskId);
        Int32 GetAssetDiscoTaskCount();
        String GetAssetDiscoTasks(String TaskId);
        Int32 GetInterfaceDiscoTaskCount();
        String GetInterfaceDiscoTasks(String TaskId);
        Int32 GetRemoteTaskCount();
        String GetRemoteTasks(String TaskId);

        /// <summary>
        /// Thread members follow the same pattern, except that the busy-thread lookup takes a work
        /// thread id.
        /// </summary>
        Int32 GetTotalThreadCount();
        Int32 GetBusyThreadCount();
        String GetBusyThreads(String WorkThreadId);

        Int32 GetScanTaskResponseCount();
        String GetScanTaskResponses(String TaskId);
        Int32 GetNonScanTaskResponseCount();
        String GetNonScanTaskResponses(String TaskId);
        Int32 GetModulesCount();
        String GetModules(String ServiceId);

        String GetProbeRepositoryServerMessage();
        String DoCheckConfig();

        String DoGetConfig_Appliance();
        String DisconnectSharpSSHTunnel();
        String GetConfigTypeSignatures();
        Int32 GetApplianceID();

        /// <summary>
        /// From here to just before TriggerAVDefRoutine, every member returns a string to the
        /// caller.
        /// </summary>
        String SetXMPPValue(bool value);
        String GetPendingJobsInQScheduler();

        String SubmitEventToFreezeBackupManager();

        String SubmitEventToUnfreezeBackupManager();

        String SubmitEventToEnableBackupManager();

        String SubmitEventToDisableBackupManager();

        /// <summary>
        /// Takes the counter value to set; the later Set...Impl methods take no argument.
        /// </summary>
        String SetD2DBackupManagerInstallAttempts(int installCounter);

        String SubmitEventToDisableAVDefenderProfileApply();

        String SubmitEventToEnableAVDefenderProfileApply();

        string DisableCheckForThirdPartyAvBeforeUpgradeImpl();

        string EnableCheckForThirdPartyAvBeforeUpgradeImpl();

        string DisableAvAggressiveCleanupAttemptImpl();

        string EnableAvAggressiveCleanupAttemptImpl();

        string ClearAVDefenderUpgradeAttemptsImpl();

        string SetMaxAvDefenderUpgradeAttemptsImpl();

        string ClearMaxBackupUpgradeAttemptsImpl();

        string ClearMaxBackupInstallTakeoverAttemptsImpl();

        string ClearAvDefenderInstallAttemptsImpl();

        string SetAvDefenderMaxInstallAttemptsImpl();

        string ClearAvDefenderModuleInstallAttemptsImpl();

        string SetAvDefenderMaxModuleInstallAttemptsImpl();
        string SetEnableAddOnAccessExclusionsImpl();
        string SetDisableAddOnAccessExclusionsImpl();

        string GetBMErrorMessages();

        string GetRebootManagerStatus();
        /// <summary>
        /// From here to the end, every member returns void, so the caller gets no result text back.
        /// </summary>
        void TriggerAVDefRoutine();

        /// <summary>
        /// Takes the retry timestamp as a string rather than a numeric type.
        /// </summary>
        void TriggerAVDefenderRetry(string retrytimestamp);

        void TriggerAVDefenderUninstall();

        void TriggerAVSwitchover();

        void RequestAVDefenderReboot();

        void RequestIntegratedBackupReboot();

        void RequestPatchManagementReboot();

        void RequestSentinelOneReboot();

        void ClearAllRebootRequests();
        
        void EnableMaxBackupManagerRequests();

        void DisableMaxBackupManagerRequests();

    }
}
