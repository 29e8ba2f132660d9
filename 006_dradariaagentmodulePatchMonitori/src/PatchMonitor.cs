/*
 * Builds the patch-status report for one monitoring task. It collects Windows updates from a live
 * Windows Update Agent scan, a serialized result or a cached result, keeps only the categories
 * named in the task, sorts each update into a "missing" or "not approved" bucket, and also reports
 * third-party patches, reboot state, scan and install schedules, download sources and Windows
 * Update client health. Execute parses the task parameters, calls InitData to reset all instance
 * state, then runs a first attempt. A second attempt that restarts the service and rescans runs
 * only when the first returns null after a COM-style error. A failure timestamp is kept in the
 * request's task-parameter table so that repeated scan errors are reported once and then held back
 * until a timeout passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;

using dradaria.agent.framework;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;
using dradaria.agent.framework.PatchManagement.Managers;
using dradaria.agent.framework.PatchManagement.Utilities;
using dradaria.agent.framework.WindowsUpdate;

namespace dradaria.agent.module.PatchMonitoringModule
{
    /// <summary>
    /// Agent module that answers a patch-monitoring task request. All results pass through instance
    /// fields, so one Execute call must run InitData before PatchData, and the response is built
    /// only from what that run gathered.
    /// </summary>
    public class PatchMonitor : NBaseModule
    {
        /// <summary>
        /// Each constant in this block becomes the ScanDetail name of one entry in
        /// DataToDtoResponse, so changing a value changes the key the response carries. Each
        /// category has a count key and a details key.
        /// </summary>
        private const string MissingCount = "PATCH_MISSING_COUNT";
        private const string ErrorCount = "PATCH_WITHERROR_COUNT";
        private const string MissingSecurityCount = "PATCH_MISSING_SECURITY_COUNT";
        private const string MissingSecurityDetails = "PATCH_MISSING_SECURITY_DETAILS";
        private const string MissingCriticalCount = "PATCH_MISSING_CRITICAL_COUNT";
        private const string MissingCriticalDetails = "PATCH_MISSING_CRITICAL_DETAILS";
        private const string MissingSpCount = "PATCH_MISSING_SP_COUNT";
        private const string MissingSpDetails = "PATCH_MISSING_SP_DETAILS";
        private const string MissingRollupCount = "PATCH_MISSING_ROLLUP_COUNT";
        private const string MissingRollupDetails = "PATCH_MISSING_ROLLUP_DETAILS";
        private const string MissingFeaturePackCount = "PATCH_MISSING_FEATURE_PACK_COUNT";
        private const string MissingFeaturePackDetails = "PATCH_MISSING_FEATURE_PACK_DETAILS";
        private const string MissingUpdateCount = "PATCH_MISSING_UPDATE_COUNT";
        private const string MissingUpdateDetails = "PATCH_MISSING_UPDATE_DETAILS";
        private const string MissingDriverCount = "PATCH_MISSING_DRIVER_COUNT";
        private const string MissingDriverDetails = "PATCH_MISSING_DRIVER_DETAILS";
        private const string MissingDefinitionFileCount = "PATCH_MISSING_DEFINITION_FILE_COUNT";
        private const string MissingDefinitionFileDetails = "PATCH_MISSING_DEFINITION_FILE_DETAILS";
        private const string MissingMissingToolsCount = "PATCH_MISSING_TOOLS_COUNT";
        private const string MissingMissingToolsDetails = "PATCH_MISSING_TOOLS_DETAILS";
        private const string MissingUnknownCount = "PATCH_MISSING_UNKNOWN_COUNT";
        private const string MissingUnknownDetails = "PATCH_MISSING_UNKNOWN_DETAILS";
        private const string MissingByAgeCount = "PATCH_BY_AGE_COUNT";
        private const string MissingByAgeDetails = "PATCH_MISSING_BY_AGE_DETAILS";
        private const string MissingThirdPartyCount = "THIRDPARTY_MISSING_COUNT";
        private const string MissingThirdPartyDetails = "THIRDPARTY_MISSING_DETAILS";
        private const string MissingUpgradeCount = "PATCH_MISSING_UPGRADE_COUNT";
        private const string MissingUpgradeDetails = "PATCH_MISSING_UPGRADE_DETAILS";

        /// <summary>
        /// Keys for the "not approved" buckets. They are filled only when patch management is
        /// enabled; in the other mode the counts stay 0 and the details stay empty.
        /// </summary>
        private const string NotApprovedSecurityCount = "PATCH_NOT_APPROVED_SECURITY_COUNT";
        private const string NotApprovedSecurityDetails = "PATCH_NOT_APPROVED_SECURITY_DETAILS";
        private const string NotApprovedCriticalCount = "PATCH_NOT_APPROVED_CRITICAL_COUNT";
        private const string NotApprovedCriticalDetails = "PATCH_NOT_APPROVED_CRITICAL_DETAILS";
        private const string NotApprovedSpCount = "PATCH_NOT_APPROVED_SP_COUNT";
        private const string NotApprovedSpDetails = "PATCH_NOT_APPROVED_SP_DETAILS";
        private const string NotApprovedRollupCount = "PATCH_NOT_APPROVED_ROLLUP_COUNT";
        private const string NotApprovedRollupDetails = "PATCH_NOT_APPROVED_ROLLUP_DETAILS";
        private const string NotApprovedFeaturePackCount = "PATCH_NOT_APPROVED_FEATURE_PACK_COUNT";
        private const string NotApprovedFeaturePackDetails = "PATCH_NOT_APPROVED_FEATURE_PACK_DETAILS";
        private const string NotApprovedUpdateCount = "PATCH_NOT_APPROVED_UPDATE_COUNT";
        private const string NotApprovedUpdateDetails = "PATCH_NOT_APPROVED_UPDATE_DETAILS";
        private const string NotApprovedDriverCount = "PATCH_NOT_APPROVED_DRIVER_COUNT";
        private const string NotApprovedDriverDetails = "PATCH_NOT_APPROVED_DRIVER_DETAILS";
        private const string NotApprovedDefinitionFileCount = "PATCH_NOT_APPROVED_DEFINITION_FILE_COUNT";
        private const string NotApprovedDefinitionFileDetails = "PATCH_NOT_APPROVED_DEFINITION_FILE_DETAILS";
        private const string NotApprovedToolsCount = "PATCH_NOT_APPROVED_TOOLS_COUNT";
        private const string NotApprovedToolsDetails = "PATCH_NOT_APPROVED_TOOL_DETAILS";
        private const string NotApprovedUnknownCount = "PATCH_NOT_APPROVED_UNKNOWN_COUNT";
        private const string NotApprovedUnknownDetails = "PATCH_NOT_APPROVED_UNKNOWN_DETAILS";
        private const string NotApprovedThirdPartyCount = "THIRDPARTY_NOT_APPROVED_COUNT";
        private const string NotApprovedThirdPartyDetails = "THIRDPARTY_NOT_APPROVED_DETAILS";
        private const string NotApprovedUpgradeCount = "PATCH_NOT_APPROVED_UPGRADE_COUNT";
        private const string NotApprovedUpgradeDetails = "PATCH_NOT_APPROVED_UPGRADE_DETAILS";

        /// <summary>
        /// Keys for the entries produced by GetNextScanSchedule, GetNextInstallationSchedule, the
        /// reboot flag and BuildDownloadSourceString.
        /// </summary>
        private const string NextScanSchedule = "NEXT_SCAN_SCHEDULE";
        private const string NextInstallationSchedule = "NEXT_INSTALLATION_SCHEDULE";
        private const string RebootRequired = "REBOOT_REQUIRED";
        private const string DownloadSource = "PATCH_DOWNLOAD_SOURCE";
        /// <summary>
        /// Suffix appended to error texts, both in misconfigured responses and in the WUA error
        /// text that GetWuaErrorMessage builds.
        /// </summary>
        private const string KbLinkMessage = "Please see KBA #10018 in the N-central online documentation.";

        /// <summary>
        /// Windows Update service name passed to every ServiceUtil call for checking, stopping and
        /// starting the service.
        /// </summary>
        private const string WuaService = "wuauserv";

        /// <summary>
        /// Key in the request's task-parameter table. It holds the time, formatted by
        /// AddErrorSuppression, at which a run of scan failures began. Its presence drives
        /// IsErrorSuppressionInProgress.
        /// </summary>
        private const string ErrorTimeKey = "ErrorStartTime";

        /// <summary>
        /// Keys for the Windows Update client entries. Both the full response and
        /// MinimumPatchResponse include all seven.
        /// </summary>
        private const string WindowsUpdateClientInstalledVersionKey = "WINDOWS_UPDATE_CLIENT_INSTALLED_VERSION";
        private const string WindowsUpdateClientManagedVersionKey = "WINDOWS_UPDATE_CLIENT_MANAGED_VERSION";
        private const string WindowsUpdateClientLatestVersionKey = "WINDOWS_UPDATE_CLIENT_LATEST_VERSION";
        private const string WindowsUpdateClientManagedKBKey = "WINDOWS_UPDATE_CLIENT_MANAGED_KB";
        private const string WindowsUpdateClientLatestKBKey = "WINDOWS_UPDATE_CLIENT_LATEST_KB";
        private const string WindowsUpdateClientStatusKey = "WINDOWS_UPDATE_CLIENT_STATUS";
        private const string WindowsUpdateClientThresholdKey = "WINDOWS_UPDATE_CLIENT_THRESHOLD_STATUS";

        /// <summary>
        /// Status texts chosen by the string overload of GetWindowsUpdateClientStatus. The
        /// scheduled variants get the next install time appended, and any of them may get a WUA
        /// error suffix.
        /// </summary>
        private const string wucUpToDate = "Up to date";
        private const string wucPatchManagementDisabled = "Patch management is turned off";
        private const string wucUpdateRequiredNoWindow = "Update is required but no upcoming installation windows found";
        private const string wucLastAttemptFailedScheduled = "Last install attempt failed, scheduled for automatic update";
        private const string wucScheduledForUpdate = "Scheduled for automatic update";
        private const string wucUpdateFailed = "Update failed";
        private const string wucFunctionalUpdateAvailable = "Functional, update available";
        private const string wucUpdateAvailable = "Update available";
        private const string wucNewerVersionMayBeAvailable = "A newer version may be available";

        /// <summary>
        /// Kept so helpers can reach the task id and the mutable task-parameter table used for
        /// error suppression.
        /// </summary>
        private DTORequest _request;
        /// <summary>
        /// Parsed once per Execute; AgeLimit and TypeList drive the filtering in both
        /// data-gathering modes.
        /// </summary>
        private TaskParams _params;
        /// <summary>
        /// Counters zeroed by InitData and incremented while updates are classified; they are
        /// written out with the invariant culture.
        /// </summary>
        private long _missingCount;
        private long _errorCount;
        private long _byAgeCount;
        private long _missingSecurityCount;
        private long _missingCriticalCount;
        private long _missingSpCount;
        private long _missingUpdateCount;
        private long _missingDriverCount;
        private long _missingRollupCount;
        private long _missingFeaturePackCount;
        private long _missingDefinitionFileCount;
        private long _missingToolsCount;
        private long _missingUnknownCount;
        private long _missingthirdPartyCount;
        private long _missingUpgradesCount;
        private long _notApprovedSecurityCount;
        private long _notApprovedCriticalCount;
        private long _notApprovedSpCount;
        private long _notApprovedRollupCount;
        private long _notApprovedFeaturePackCount;
        private long _notApprovedUpdateCount;
        private long _notApprovedDriverCount;
        private long _notApprovedDefinitionFileCount;
        private long _notApprovedToolsCount;
        private long _notApprovedUnknownCount;
        private long _notApprovedthirdPartyCount;
        private long _notApprovedUpgradesCount;
        /// <summary>
        /// Detail strings produced from the matching lists by StringUtilities.MergeStrings near the
        /// end of PatchData. The two third-party strings are merged directly in the third-party
        /// regions.
        /// </summary>
        private string _missingByAgeDetails;
        private string _missingSecurityDetails;
        private string _missingCriticalDetails;
        private string _missingSpDetails;
        private string _missingRollupDetails;
        private string _missingFeaturePackDetails;
        private string _missingUpdateDetails;
        private string _missingDriverDetails;
        private string _missingDefinitionFileDetails;
        private string _missingToolsDetails;
        private string _missingUnknownDetails;
        private string _missingThirdPartyDetails;
        private string _missingUpgradesDetails;
        private string _notApprovedSecurityDetails;
        private string _notApprovedCriticalDetails;
        private string _notApprovedSpDetails;
        private string _notApprovedRollupDetails;
        private string _notApprovedFeaturePackDetails;
        private string _notApprovedUpdateDetails;
        private string _notApprovedDriverDetails;
        private string _notApprovedDefinitionFileDetails;
        private string _notApprovedToolsDetails;
        private string _notApprovedUnknownDetails;
        private string _notApprovedthirdPartyDetails;
        private string _notApprovedUpgradesDetails;
        /// <summary>
        /// Reported as "1" or "0". PatchData sets it from the Windows Update reboot flag, combined
        /// with the PatchConfig value when patch management is on.
        /// </summary>
        private string _isRebootRequired;
        /// <summary>
        /// Filled by GetWindowsUpdateClientInfo and left empty until it runs.
        /// </summary>
        private string _windowsUpdateClientInstalledVersion;
        private string _windowsUpdateClientLatestVersion;
        private string _windowsUpdateClientManagedVersion;
        private string _windowsUpdateClientLatestKB;
        private string _windowsUpdateClientManagedKB;
        private string _windowsUpdateClientStatus;
        private string _windowsUpdateClientThreshold;
        /// <summary>
        /// Per-category lists of BuildString entries, in release-date order after the sort in
        /// PatchData.
        /// </summary>
        private List<String> _missingSecurity;
        private List<String> _missingCritical;
        private List<String> _missingSp;
        private List<String> _missingRollup;
        private List<String> _missingFeaturePack;
        private List<String> _missingUpdate;
        private List<String> _missingDriver;
        private List<String> _missingDefinitionFile;
        private List<String> _missingUnknown;
        private List<String> _missingUpgrades;
        private List<String> _missingTools;
        /// <summary>
        /// Entries shaped "id&lt;*&gt;title&lt;*&gt;days". SortMissingPatches reorders them by
        /// descending days before they are merged.
        /// </summary>
        private List<String> _missingByAge;
        /// <summary>
        /// Category strings split from the task's type list. An update is considered only if its
        /// CategoryString exactly equals one of them.
        /// </summary>
        private List<String> _patchTypes;
        private List<String> _notApprovedSecurity;
        private List<String> _notApprovedCritical;
        private List<String> _notApprovedSp;
        private List<String> _notApprovedUpdateRollup;
        private List<String> _notApprovedFeaturePack;
        private List<String> _notApprovedUpdate;
        private List<String> _notApprovedDriver;
        private List<String> _notApprovedDefinitionFile;
        private List<String> _notApprovedTools;
        private List<String> _notApprovedUnknown;
        private List<String> _notApprovedUpgrades;


        /// <summary>
        /// Only sets the module name that the base class exposes; all other state is set in
        /// InitData.
        /// </summary>
        public PatchMonitor()
        {
            moduleName = "PatchMonitoringModule.dll";
        }

        /// <summary>
        /// Entry point. If parsing the parameters throws, for example when the type list is
        /// missing, it returns a misconfigured response prefixed "102" and never scans. Otherwise
        /// it resets state and runs the first attempt. Only a null from the first attempt leads to
        /// the second attempt. Any exception escaping both attempts becomes a "201 Failed"
        /// misconfigured response.
        /// </summary>
        public override DTOResponse Execute(DTORequest request)
        {
            Logger.TraceFormat("Execute => PatchManagementEnabled[{0}]", PatchManager.PatchManager.Instance.IsPatchManagementEnabled.ToString());
            _request = request;
            try
            {
                // The TaskParams constructor throws MissingFieldException without Patch_Type_List,
                // and throws conversion errors for non-boolean or non-numeric flag and age values.
                _params = new TaskParams(_request.TaskID, _request.getTaskParameter());
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Execute => Failed to retrieve task parameters. {0}", ex);
                return MisconfiguredRespose("102 " + ex.Message);
            }


            // Must run before either attempt: PatchData appends to the lists and adds to the
            // counters, so leftovers from an earlier call on the same instance would be reported
            // again.
            InitData();
            try
            {
                // GetPatchDataFirstAttempt returns null only for recognised COM-style failures.
                // Its misconfigured responses, such as a stopped service, are returned as they
                // are, without a retry.
                var patchDataResponse = GetPatchDataFirstAttempt() ?? GetPatchDataSecondAttempt();
                // The second attempt never returns null; it returns a response, a minimum response
                // or an empty one. So the dump always has an object to work on.
                Logger.TraceFormat("Execute => {0}", patchDataResponse.dumpToString2());
                return patchDataResponse;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Execute => {0}", ex);
                return MisconfiguredRespose("201 Failed. Exception:" + ex.Message + KbLinkMessage);
            }
        }

        /// <summary>
        /// Thrown by GetCachedPatches when DiscoveryConfig already holds a WUA error text. The
        /// second attempt checks for this type so that suppression starts at the recorded error
        /// time, not at the current time.
        /// </summary>
        private class WuaScanException : Exception
        {
            public WuaScanException(string message) : base(message)
            {
                // this space was intentionally left blank
            }
        }

        /// <summary>
        /// Restores every counter to 0, every details and client string to empty, the reboot flag
        /// to "0" and every list to a new empty list. It must cover every field that PatchData
        /// accumulates into.
        /// </summary>
        private void InitData()
        {
            _missingCount = 0;
            _errorCount = 0;
            _byAgeCount = 0;
            _missingSecurityCount = 0;
            _missingCriticalCount = 0;
            _missingSpCount = 0;
            _missingUpdateCount = 0;
            _missingDriverCount = 0;
            _missingRollupCount = 0;
            _missingFeaturePackCount = 0;
            _missingDefinitionFileCount = 0;
            _missingToolsCount = 0;
            _missingUnknownCount = 0;
            _missingthirdPartyCount = 0;
            _missingUpgradesCount = 0;
            _notApprovedCriticalCount = 0;
            _notApprovedSecurityCount = 0;
            _notApprovedSpCount = 0;
            _notApprovedRollupCount = 0;
            _notApprovedFeaturePackCount = 0;
            _notApprovedUpdateCount = 0;
            _notApprovedDriverCount = 0;
            _notApprovedDefinitionFileCount = 0;
            _notApprovedToolsCount = 0;
            _notApprovedUnknownCount = 0;
            _notApprovedthirdPartyCount = 0;
            _notApprovedUpgradesCount = 0;

            _missingSecurityDetails = String.Empty;
            _missingCriticalDetails = String.Empty;
            _missingSpDetails = String.Empty;
            _missingRollupDetails = String.Empty;
            _missingFeaturePackDetails = String.Empty;
            _missingUpdateDetails = String.Empty;
            _missingDriverDetails = String.Empty;
            _missingDefinitionFileDetails = String.Empty;
            _missingToolsDetails = String.Empty;
            _missingUnknownDetails = String.Empty;
            _missingThirdPartyDetails = String.Empty;
            _missingByAgeDetails = String.Empty;
            _missingUpgradesDetails = String.Empty;

            _notApprovedSecurityDetails = String.Empty;
            _notApprovedCriticalDetails = String.Empty;
            _notApprovedSpDetails = String.Empty;
            _notApprovedRollupDetails = String.Empty;
            _notApprovedFeaturePackDetails = String.Empty;
            _notApprovedUpdateDetails = String.Empty;
            _notApprovedDriverDetails = String.Empty;
            _notApprovedDefinitionFileDetails = String.Empty;
            _notApprovedToolsDetails = String.Empty;
            _notApprovedUnknownDetails = String.Empty;
            _notApprovedthirdPartyDetails = String.Empty;
            _notApprovedUpgradesDetails = String.Empty;

            _isRebootRequired = "0";

            _windowsUpdateClientInstalledVersion = String.Empty;
            _windowsUpdateClientLatestVersion = String.Empty;
            _windowsUpdateClientLatestKB = String.Empty;
            _windowsUpdateClientManagedVersion = String.Empty;
            _windowsUpdateClientManagedKB = String.Empty;
            _windowsUpdateClientStatus = String.Empty;
            _windowsUpdateClientThreshold = String.Empty;

            _missingSecurity = new List<String>();
            _missingCritical = new List<String>();
            _missingSp = new List<String>();
            _missingRollup = new List<String>();
            _missingFeaturePack = new List<String>();
            _missingUpdate = new List<String>();
            _missingDriver = new List<String>();
            _missingDefinitionFile = new List<String>();
            _missingUnknown = new List<String>();
            _missingUpgrades = new List<String>();
            _missingTools = new List<String>();
            _missingByAge = new List<String>();
            _patchTypes = new List<String>();

            _notApprovedSecurity = new List<String>();
            _notApprovedCritical = new List<String>();
            _notApprovedSp = new List<String>();
            _notApprovedUpdateRollup = new List<String>();
            _notApprovedFeaturePack = new List<String>();
            _notApprovedUpdate = new List<String>();
            _notApprovedDriver = new List<String>();
            _notApprovedDefinitionFile = new List<String>();
            _notApprovedTools = new List<String>();
            _notApprovedUnknown = new List<String>();
            _notApprovedUpgrades = new List<String>();
        }

        /// <summary>
        /// Calls TurnoffPatchSynFlags, makes sure the service is running and runs PatchData once.
        /// On success any stored suppression time is cleared. Exceptions whose message carries one
        /// of the four markers return null so Execute moves on to the second attempt. Any other
        /// exception ends the task with a "201" misconfigured response.
        /// </summary>
        private DTOResponse GetPatchDataFirstAttempt()
        {
            DiscoveryConfig.Instance.TurnoffPatchSynFlags();

            // IsWuaServiceRunning may try to start the service itself. A false result means it is
            // disabled while patch management is off, or it did not start in time. Exceptions from
            // the start call are not caught here and reach Execute.
            if (!IsWuaServiceRunning())
            {
                Logger.Error("GetPatchDataFirstAttempt => Wua service isn't running");
                return MisconfiguredRespose("201 Automatic Update service is not running.");
            }

            try
            {
                var patchData = PatchData();
                ClearErrorSuppression();
                return patchData;
            }
            catch (Exception ex)
            {
                // These are the same marker substrings that GetWuaErrorMessage recognises. A
                // WuaScanException whose stored text contains one of them also takes the retry
                // path.
                if (ex.Message.Contains("HRESULT") || ex.Message.Contains("SEARCH_TIMEOUT") || ex.Message.Contains("NULL_RESULT") || ex.Message.Contains("CONVERSION_ERROR"))
                {
                    Logger.ErrorFormat("GetPatchDataFirstAttempt => Error: {0} - {1}", PatchErrorCode.ErrorHandler.ExtractCOMException(ex.Message), PatchErrorCode.ErrorHandler.ErrorLookup(ex));
                    return null;
                }
                else
                {
                    Logger.ErrorFormat("GetPatchDataFirstAttempt => {0}", ex);
                    return MisconfiguredRespose("201 " + ex.Message + KbLinkMessage);
                }
            }
        }

        /// <summary>
        /// Restarts the service unless it is disabled while patch management is off, waits and
        /// rescans. When the rescan fails it decides between a minimum response and an empty one.
        /// Example with a 60-minute timeout: the first failure stores the current time and returns
        /// the minimum response. Failures within the next 60 minutes return an empty response.
        /// Later failures find the old time expired and return the minimum response each time,
        /// until a success clears the key.
        /// </summary>
        private DTOResponse GetPatchDataSecondAttempt()
        {
            if (Logger.IsWarnEnabled)
            {
                Logger.Warn("GetPatchDataSecondAttempt => Performing additional scan due to COM exceptions");
            }

            if (ServiceUtil.IsDisabled(WuaService) && PatchManager.PatchManager.Instance.IsPatchManagementEnabled == false)
            {
                Logger.TraceFormat("IsWuaServiceRunning => Windows Update service is disabled by user And PatchManagement is not enabled; will not attempt restart.");
            }
            else
            {
                Logger.TraceFormat("GetPatchDataSecondAttempt => Restarting {0}...", WuaService);

                try
                {
                    // Stop and forced start each wait up to two minutes. A failure here is only
                    // logged, and the rescan below still runs.
                    ServiceUtil.StopService(WuaService, true, new TimeSpan(0, 2, 0));
                    ServiceUtil.StartServiceForceSetting(WuaService, true, new TimeSpan(0, 2, 0));
                }
                catch (Exception ex)
                {
                    if (Logger.IsWarnEnabled)
                    {
                        Logger.WarnFormat("GetPatchDataSecondAttempt => Could not restart {0}. {1}", WuaService, ex);
                    }
                }

                // Gives the restarted service ten seconds before PatchData queries it again. This
                // runs only on the restart branch.
                Thread.Sleep(10000);
            }

            try
            {
                var patchData = PatchData();
                ClearErrorSuppression();
                return patchData;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("GetPatchDataSecondAttempt => Error: {0}", ex);

                // For a stored WUA error, suppression is dated from DiscoveryConfig's
                // WuaErrorUpdateTime, so the window counts from when the error was recorded.
                // AddErrorSuppression ignores this if a time is already stored.
                if (ex is WuaScanException)
                {
                    AddErrorSuppression(ParseWuaErrorUpdateTime());
                }

                // If a start time was written just above but is already older than the timeout,
                // this AddErrorSuppression call changes nothing because the key exists. The
                // minimum response is still returned.
                if (!IsErrorSuppressionInProgress())
                {
                    AddErrorSuppression(DateTime.Now);
                    return MinimumPatchResponse();
                }

                // Inside the suppression window the module returns a response with no data, so the
                // failure is not reported again.
                return new DTOResponse();
            }
        }

        /// <summary>
        /// Returns false when no start time is stored. Otherwise it parses the stored text with
        /// DateTime.Parse under the current culture and compares the elapsed minutes with
        /// PatchSuppressionTimeoutMinutes. Example: stored 10:00, now 10:45, timeout 60: 45 &lt;
        /// 60, so the result is true. A value that does not parse throws to the caller.
        /// </summary>
        private bool IsErrorSuppressionInProgress()
        {
            var t = _request.getTaskParameter();
            if (!t.ContainsKey(ErrorTimeKey))
            {
                return false;
            }

            var errorStartTime = DateTime.Parse(t[ErrorTimeKey].ToString());
            var difference = DateTime.Now - errorStartTime;
            var status = difference.TotalMinutes < ApplianceConfig.Instance.PatchSuppressionTimeoutMinutes;
            Logger.TraceFormat("IsErrorSuppressionInProgress => Suppression: [{0}] (comparing time difference [{1:F2}] mins with suppresion time [{2}] mins.)", status, difference.TotalMinutes, ApplianceConfig.Instance.PatchSuppressionTimeoutMinutes);
            return status;
        }

        /// <summary>
        /// Writes the start time only when the key is absent, so the earliest failure time is kept
        /// across later failures. The table is the one returned by getTaskParameter on the current
        /// request.
        /// </summary>
        private void AddErrorSuppression(DateTime date)
        {
            var t = _request.getTaskParameter();
            if (!t.ContainsKey(ErrorTimeKey))
            {
                // The quoted separators keep '-' and ':' literal, so the stored text looks the
                // same under every culture, for example "2024-05-01 14:30:00" style with a 24-hour
                // clock.
                t.Add(ErrorTimeKey, date.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss"));
                Logger.WarnFormat("AddErrorSuppression => Starting suppression. Time: {0}", t[ErrorTimeKey]);
            }
        }

        /// <summary>
        /// Called after every successful PatchData, so the next failure starts a new suppression
        /// window.
        /// </summary>
        private void ClearErrorSuppression()
        {
            var t = _request.getTaskParameter();
            if (t.ContainsKey(ErrorTimeKey))
            {
                Logger.Trace("ClearErrorSuppression => removing error suppression timeout");
                t.Remove(ErrorTimeKey);
            }
        }

        /// <summary>
        /// Falls back to the current time when the configured text is missing or cannot be parsed,
        /// so suppression then behaves like a fresh failure.
        /// </summary>
        private DateTime ParseWuaErrorUpdateTime()
        {
            try
            {
                return DateTime.Parse(DiscoveryConfig.Instance.WuaErrorUpdateTime);
            }
            catch (Exception ex)
            {
                Logger.Warn("Error in reading 'WuaErrorUpdateTime' from DiscoveryConfig", ex);
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Carries only the task id, the current time and the error text. The same method serves
        /// parameter errors ("102"), service and scan errors ("201").
        /// </summary>
        private DTOResponse MisconfiguredRespose(string errorMessage)
        {
            return new DTOResponse(_request.TaskID.ToString(CultureInfo.InvariantCulture), Utility.GetCurrentTimeString(), errorMessage);
        }

        /// <summary>
        /// Used when the second attempt fails outside a suppression window. It reports only the two
        /// schedules and the seven Windows Update client entries, with no patch counts.
        /// GetNextScanSchedule can also update the registry here.
        /// </summary>
        private DTOResponse MinimumPatchResponse()
        {
            var nextScanTime = GetNextScanSchedule();
            var nextInstallTime = GetNextInstallationSchedule();

            GetWindowsUpdateClientInfo();

            var installedClient = new T_Cooked { ScanDetail = WindowsUpdateClientInstalledVersionKey, CookedData = _windowsUpdateClientInstalledVersion };
            var managedClient = new T_Cooked { ScanDetail = WindowsUpdateClientManagedVersionKey, CookedData = _windowsUpdateClientManagedVersion };
            var latestClient = new T_Cooked { ScanDetail = WindowsUpdateClientLatestVersionKey, CookedData = _windowsUpdateClientLatestVersion };
            var managedKb = new T_Cooked { ScanDetail = WindowsUpdateClientManagedKBKey, CookedData = _windowsUpdateClientManagedKB };
            var latestKb = new T_Cooked { ScanDetail = WindowsUpdateClientLatestKBKey, CookedData = _windowsUpdateClientLatestKB };
            var status = new T_Cooked { ScanDetail = WindowsUpdateClientStatusKey, CookedData = _windowsUpdateClientStatus };
            var threshold = new T_Cooked { ScanDetail = WindowsUpdateClientThresholdKey, CookedData = _windowsUpdateClientThreshold };

            var cookedData = new ArrayList
                {
                    nextScanTime,
                    nextInstallTime,
                    installedClient,
                    managedClient,
                    latestClient,
                    managedKb,
                    latestKb,
                    status,
                    threshold
                };

            // The task id comes from the request itself; _params was built from the same id in
            // Execute.
            var data = new T_Data { TaskID = _request.TaskID, LocalScanTime = Utility.GetCurrentTimeString(), Cooked = (T_Cooked[])cookedData.ToArray(typeof(T_Cooked)) };
            return new DTOResponse(new[] { data });
        }

        /// <summary>
        /// Uses reflection to look through DiscoveryConfig's public fields for one named WuaError.
        /// Returns false as soon as it is found, or true when no field has that name. PatchData
        /// uses this to choose between a plain serialized read and GetCachedPatches.
        /// </summary>
        private bool IsOldFrameworkVersion()
        {
            // The WuaError field only exists in newer agent frameworks;
            // if it is missing, use serialized data
            var discoveryConfigType = typeof(DiscoveryConfig);
            var fields = discoveryConfigType.GetFields();
            foreach (var fi in fields)
            {
                // Logs every public field name while searching, only when debug logging is on.
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("PatchData IsOldFrameworkVersion =>Field Name:{0}", fi.Name);
                }

                if (fi.Name == "WuaError")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when patch management is off, or when PostRebootScanMngr asks for a real scan. With
        /// patch management on and no such request, the serialized or cached results are used.
        /// </summary>
        private bool DoRealPatchScan_ThrowIfMissing()
        {
            return !PatchManager.PatchManager.Instance.IsPatchManagementEnabled || PostRebootScanMngr.Instance.DoRealPatchScan;
        }

        /// <summary>
        /// Any exception from the check, including a member that is missing at run time, yields
        /// false. PatchData then reads stored results instead of scanning.
        /// </summary>
        private bool DoRealPatchScan()
        {
            try
            {
                return DoRealPatchScan_ThrowIfMissing();
            }
            catch
            {
                // Older NCAs won't have this method in the PatchManager object
                return false;
            }
        }

        /// <summary>
        /// Collects updates, sorts them by release date, computes the reboot flag, classifies
        /// updates in one of two modes, orders the age list, merges every list into its details
        /// string, reads the client info and builds the full response. Exceptions other than a sort
        /// failure propagate to the attempt that called it.
        /// </summary>
        private DTOResponse PatchData()
        {
            Logger.TraceFormat("PatchData => AgeLimit[{0}] PathTypeFilter[{1}] IncludeOffline[{2}] ExclusiveOffline[{3}]", _params.AgeLimit, _params.TypeList, _params.IncludeOffline, _params.ExclusiveOffline);

            IWindowsUpdate scanner = dradaria.agent.framework.WindowsUpdate.WindowsUpdate.Instance;
            UpdateResult updates;

            // Order of sources: a live scan when DoRealPatchScan is true, otherwise a serialized
            // read for frameworks without WuaError, otherwise GetCachedPatches, which throws if a
            // stored WUA error exists.
            if (DoRealPatchScan())
            {
                Logger.Trace("PatchData => Retrieving updates from wua scan...");
                updates = scanner.Updates(WindowsUpdateClient.Microsoft, false);
            }
            else if (IsOldFrameworkVersion())
            {
                Logger.Trace("PatchData (old) => Retrieving updates from serialized file...");
                updates = scanner.SerializedUpdates(WindowsUpdateClient.Microsoft);
            }
            else
            {
                // A WuaScanException from here skips everything below, and the attempt's catch
                // handles it.
                updates = GetCachedPatches(scanner);
            }

            try
            {
                // Ascending release date, so each category list starts with the oldest update. If
                // sorting throws, the error is only logged and the unsorted array is used.
                Array.Sort(updates.Updates, (a, b) => DateTime.Compare(a.ReleaseDate, b.ReleaseDate));
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("PatchData => Sorting failed, Continue with unsorted data. Exception:{0}", ex);
                }
            }

            // The Windows Update "reboot after last install" flag always counts. The PatchConfig
            // PendingReboot value is added only with patch management on, so with it off only the
            // first source can set the flag.
            bool isRebootPending_WU = dradaria.agent.framework.WindowsUpdate.WindowsUpdate.Instance.IsRebootAfterLastInstall();
            bool isRebootPending_Install = false;
            if (PatchManager.PatchManager.Instance.IsPatchManagementEnabled)
            {
                isRebootPending_Install = IsRebootPending();
            }
            bool isRebootRequired = (isRebootPending_WU || isRebootPending_Install);
            Logger.TraceFormat("PatchData => Reboot[{0}] = WindowsUpdate Reboot[{1}] || InstallMngr(IsPendingReboot) Reboot[{2}]", isRebootRequired, isRebootPending_WU, isRebootPending_Install);
            _isRebootRequired = isRebootRequired ? "1" : "0";

            // The entries are compared with CategoryString as they are. Spaces next to a comma
            // stay part of an entry, and an entry must match exactly to be included.
            _patchTypes.AddRange(_params.TypeList.Split(','));

            // With patch management on, approvals split updates into missing and not-approved
            // buckets. Otherwise every listed update counts as missing.
            if (PatchManager.PatchManager.Instance.IsPatchManagementEnabled)
            {
                DataForPatchManagement(ref updates);
            }
            else
            {
                DataForNonPatchManagement(ref updates);
            }

            // Must run before _missingByAge is merged below, since it replaces the list with a
            // reordered one.
            SortMissingPatches();

            // Each list becomes one details string. An empty list still goes through MergeStrings,
            // so its result is whatever MergeStrings returns for an empty array.
            _missingByAgeDetails = StringUtilities.MergeStrings(_missingByAge.ToArray());
            _missingSecurityDetails = StringUtilities.MergeStrings(_missingSecurity.ToArray());
            _missingCriticalDetails = StringUtilities.MergeStrings(_missingCritical.ToArray());
            _missingSpDetails = StringUtilities.MergeStrings(_missingSp.ToArray());
            _missingRollupDetails = StringUtilities.MergeStrings(_missingRollup.ToArray());
            _missingFeaturePackDetails = StringUtilities.MergeStrings(_missingFeaturePack.ToArray());
            _missingUpdateDetails = StringUtilities.MergeStrings(_missingUpdate.ToArray());
            _missingDriverDetails = StringUtilities.MergeStrings(_missingDriver.ToArray());
            _missingDefinitionFileDetails = StringUtilities.MergeStrings(_missingDefinitionFile.ToArray());
            _missingToolsDetails = StringUtilities.MergeStrings(_missingTools.ToArray());
            _missingUnknownDetails = StringUtilities.MergeStrings(_missingUnknown.ToArray());
            _missingUpgradesDetails = StringUtilities.MergeStrings(_missingUpgrades.ToArray());

            _notApprovedSecurityDetails = StringUtilities.MergeStrings(_notApprovedSecurity.ToArray());
            _notApprovedCriticalDetails = StringUtilities.MergeStrings(_notApprovedCritical.ToArray());
            _notApprovedSpDetails = StringUtilities.MergeStrings(_notApprovedSp.ToArray());
            _notApprovedRollupDetails = StringUtilities.MergeStrings(_notApprovedUpdateRollup.ToArray());
            _notApprovedFeaturePackDetails = StringUtilities.MergeStrings(_notApprovedFeaturePack.ToArray());
            _notApprovedUpdateDetails = StringUtilities.MergeStrings(_notApprovedUpdate.ToArray());
            _notApprovedDriverDetails = StringUtilities.MergeStrings(_notApprovedDriver.ToArray());
            _notApprovedDefinitionFileDetails = StringUtilities.MergeStrings(_notApprovedDefinitionFile.ToArray());
            _notApprovedToolsDetails = StringUtilities.MergeStrings(_notApprovedTools.ToArray());
            _notApprovedUnknownDetails = StringUtilities.MergeStrings(_notApprovedUnknown.ToArray());
            _notApprovedUpgradesDetails = StringUtilities.MergeStrings(_notApprovedUpgrades.ToArray());

            // Read after classification so the client status reflects the current WUA error and
            // suppression state.
            GetWindowsUpdateClientInfo();

            return DataToDtoResponse();
        }

        /// <summary>
        /// Reads the serialized result only when DiscoveryConfig has no WUA error text. Otherwise
        /// it throws a WuaScanException carrying that text, and the retry and suppression logic
        /// uses its type and message.
        /// </summary>
        private UpdateResult GetCachedPatches(IWindowsUpdate scanner)
        {
            if (string.IsNullOrEmpty(DiscoveryConfig.Instance.WuaError))
            {
                Logger.Trace("PatchData => Retrieving updates from serialized file...");
                return scanner.SerializedUpdates(WindowsUpdateClient.Microsoft);
            }

            throw new WuaScanException(DiscoveryConfig.Instance.WuaError);
        }

        /// <summary>
        /// Reads PatchConfig.xml from the agent config folder, opened with ReadWrite sharing so
        /// another writer can still hold it. The "PendingReboot" element of the document's second
        /// child node is compared with "0". Any failure, such as a missing file, a missing element
        /// or bad XML, is logged and returns false.
        /// </summary>
        private bool IsRebootPending()
        {
            try
            {
                var path = System.IO.Path.Combine(Utility.GetConfigFolder(), "PatchConfig.xml");
                var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var streamReader = new StreamReader(fileStream);
                var buf = streamReader.ReadToEnd();
                streamReader.Close();
                fileStream.Close();

                var xmlDoc = new XmlDocument();
                // No resolver is set, so the parser does not fetch external DTDs or entities that
                // the file refers to.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(buf);
                var documents = xmlDoc.ChildNodes;
                // Index 1 takes the node after the first top-level node, which with an XML
                // declaration is the root element. Without a declaration this index points
                // elsewhere and the lookup below fails, which gives false.
                var document = documents[1];
                var pendingReboot = document["PendingReboot"].InnerText;

                Logger.TraceFormat("PatchData => Pending Reboot from Patch Config file :{0}", pendingReboot);
                // Any text other than exactly "0", including "1", "true" or empty, counts as a
                // pending reboot.
                return pendingReboot != "0";
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Failed to read pending reboot value from the Patch Config file :{0}; assuming false.", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads ProbeCacheTimeoutInMins from PatchConfig.xml and reports true only when it comes
        /// out as 0. Examples: "0" gives true, "30" gives false, and a missing file or element
        /// gives false because the default of 1 remains. int.TryParse sets its output to 0 when the
        /// text is not an integer, so text like "abc" also gives true.
        /// </summary>
        private bool IsSkipProbeRepoEnabled()
        {
            var skipProbeRepoEnabledTimoutInMins = 1;
            try
            {
                var path = System.IO.Path.Combine(Utility.GetConfigFolder(), "PatchConfig.xml");
                var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var streamReader = new StreamReader(fileStream);
                var buf = streamReader.ReadToEnd();
                streamReader.Close();
                fileStream.Close();

                var xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(buf);
                var documents = xmlDoc.ChildNodes;
                var document = documents[1];
                var probeCacheTimoutInMins = document["ProbeCacheTimeoutInMins"].InnerText;

                Logger.TraceFormat("IsSkipProbeRepoEnabled => ProbeCacheTimeoutInMins from Patch Config file :{0}", probeCacheTimoutInMins);

                int.TryParse(probeCacheTimoutInMins, out skipProbeRepoEnabledTimoutInMins);
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Failed to read ProbeCacheTimeoutInMins value from the Patch Config file :{0}; assuming false.", ex.Message);
            }
            return skipProbeRepoEnabledTimoutInMins == 0;
        }

        /// <summary>
        /// Reads PatchOnlyUseWSUS from ApplianceConfig.xml, whose second top-level node is used in
        /// the same way as in PatchConfig. bool.TryParse accepts "true" or "false" in any letter
        /// case; anything else, or any read failure, gives false.
        /// </summary>
        private bool GetPatchOnlyUseWsus()
        {
            var patchOnlyUseWSUS = false;
            try
            {
                var path = System.IO.Path.Combine(Utility.GetConfigFolder(), "ApplianceConfig.xml");
                var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var streamReader = new StreamReader(fileStream);
                var buf = streamReader.ReadToEnd();
                streamReader.Close();
                fileStream.Close();

                var xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(buf);
                var documents = xmlDoc.ChildNodes;
                var document = documents[1];
                var patchOnlyUseWSUSStr = document["PatchOnlyUseWSUS"].InnerText;

                Logger.TraceFormat("GetPatchOnlyUseWSUS => PatchOnlyUseWSUS from ApplianceConfig file :{0}", patchOnlyUseWSUSStr);

                bool.TryParse(patchOnlyUseWSUSStr, out patchOnlyUseWSUS);
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Failed to read pending reboot value from the Patch Config file :{0}; assuming false.", ex.Message);
            }
            return patchOnlyUseWSUS;
        }

        // ThirdParty and Windows updates pending uninstall show up as missing
        // these should be shown under "not-approved"
        private bool IsApprovedForRemoval(dradaria.agent.framework.PatchManagement.Objects.Approvals approvals, string id)
        {
            // Looks for an approval entry whose Approval text equals "Uninstall", ignoring case,
            // and whose Guid equals the id exactly. An exception while walking the list, such as a
            // null list, is logged and returns false.
            try
            {
                foreach (var metric in approvals.ApprovalsList)
                {
                    if (metric.Approval.Equals("Uninstall", StringComparison.OrdinalIgnoreCase) &&
                        metric.Guid == id)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.ErrorFormat(" *** ERROR *** Failed in IsApprovedForRemoval method(). Error: {0}", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Classifies Microsoft updates using the current approvals, then adds third-party patches
        /// if that feature is on. Checks run in a fixed order: offline or third-party, pending
        /// uninstall, category, declined, empty record, error status, approval. Only approved or
        /// known-bad updates add to _missingCount and the age list; all others go to not-approved
        /// buckets.
        /// </summary>
        private void DataForPatchManagement(ref UpdateResult updateResult)
        {
            // Fetched once, so every update and third-party patch in this run is judged against
            // the same approval set.
            var approvals = ApprovalsMngr.Instance.CurrentApprovals();

            foreach (var updateinfo in updateResult.Updates)
            {
                // Offline updates are always ignored here. Third-party entries in the WUA result
                // are skipped because the third-party region below reports them from
                // ThirdPartyMngr.
                if ((updateinfo.Status == UpdateStatus.Offline) || updateinfo.IsThirdParty)
                {
                    continue;
                }

                // Check pending uninstall patches for Windows patches
                if (updateinfo.Status == UpdateStatus.Detected ||
                    updateinfo.Status == UpdateStatus.Downloaded || // to cover install windows
                    !updateinfo.IsInstalled)
                {
                    // Covers updates that are detected, downloaded or not installed. If one is
                    // approved for uninstall it is dropped, so a removal in progress does not show
                    // as missing.
                    if (IsApprovedForRemoval(approvals, updateinfo.UpdateId))
                    {
                        Logger.TraceFormat("DataForPatchManagement => Skipping uninstalled patch [{0}] status [{1}]",
                            updateinfo.Title, updateinfo.Status);
                        continue;
                    }
                }

                // The category filter comes before the approval checks, so updates of unlisted
                // types are never counted in any bucket, not even as errors.
                if (!_patchTypes.Contains(updateinfo.CategoryString))
                {
                    continue;
                }

                // Declined updates are dropped completely and do not appear as not approved.
                if (approvals.IsDeclined(updateinfo.UpdateId))
                {
                    Logger.TraceFormat("DataForPatchManagement => Skipping declined patch [{0}]", updateinfo.Title);
                    continue;
                }

                // A record is dropped only when id, title and status text are all empty; a single
                // non-empty field keeps it.
                if (String.IsNullOrEmpty(updateinfo.UpdateId) && String.IsNullOrEmpty(updateinfo.Title) && String.IsNullOrEmpty(updateinfo.StatusString))
                {
                    Logger.DebugFormat("Dropping empty UpdateInfo.");
                    continue;
                }

                // In this mode an error update raises only _errorCount. It is left out of
                // _missingCount, the age list and every category bucket.
                if (updateinfo.Status == UpdateStatus.Error)
                {
                    _errorCount++;
                    continue;
                }

                // Treat known bad as approved
                if (approvals.IsApproved(updateinfo.UpdateId) ||
                    updateinfo.Status == UpdateStatus.KnownBadUpdate)
                {
                    // A known-bad update is handled like an approved one even when it has no
                    // approval.
                    Logger.DebugFormat("Approved: GUID [{0}] status [{1}] ", updateinfo.UpdateId, updateinfo.Status);
                    _missingCount++;

                    var currentTime = DateTime.Now;
                    var difference = currentTime.Subtract(updateinfo.ReleaseDate);
                    // Age is measured from release date to now. Example: AgeLimit 60 and an update
                    // released 61.7 days ago gives an entry ending in "62", since "##" rounds to
                    // whole days. For values under half a day, "##" gives empty text, which
                    // SortMissingPatches cannot parse, so that entry is left out of the ordered
                    // list.
                    if (difference.TotalDays >= _params.AgeLimit)
                    {
                        var byAgeString = updateinfo.UpdateId + "<*>" + updateinfo.Title + "<*>" + difference.TotalDays.ToString("##");
                        _missingByAge.Add(byAgeString);
                        _byAgeCount++;
                    }

                    // Categories without a case are counted in _missingCount above but appear in
                    // no category list.
                    switch (updateinfo.Category)
                    {
                        case Category.Security:
                            {
                                _missingSecurity.Add(BuildString(updateinfo));
                                _missingSecurityCount++;
                                break;
                            }

                        case Category.Critical:
                            {
                                _missingCritical.Add(BuildString(updateinfo));
                                _missingCriticalCount++;
                                break;
                            }

                        case Category.Sp:
                            {
                                _missingSp.Add(BuildString(updateinfo));
                                _missingSpCount++;
                                break;
                            }

                        case Category.Rollup:
                            {
                                _missingRollup.Add(BuildString(updateinfo));
                                _missingRollupCount++;
                                break;
                            }

                        case Category.FeaturePack:
                            {
                                _missingFeaturePack.Add(BuildString(updateinfo));
                                _missingFeaturePackCount++;
                                break;
                            }

                        case Category.Update:
                            {
                                _missingUpdate.Add(BuildString(updateinfo));
                                _missingUpdateCount++;
                                break;
                            }

                        case Category.Driver:
                            {
                                _missingDriver.Add(BuildString(updateinfo));
                                _missingDriverCount++;
                                break;
                            }

                        case Category.DefinitionFile:
                            {
                                _missingDefinitionFile.Add(BuildString(updateinfo));
                                _missingDefinitionFileCount++;
                                break;
                            }

                        case Category.Tools:
                            {
                                _missingTools.Add(BuildString(updateinfo));
                                _missingToolsCount++;
                                break;
                            }

                        case Category.Unknown:
                            {
                                _missingUnknown.Add(BuildString(updateinfo));
                                _missingUnknownCount++;
                                break;
                            }

                        case Category.Upgrades:
                            {
                                _missingUpgrades.Add(BuildString(updateinfo));
                                _missingUpgradesCount++;
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }

                    // Skips the not-approved switch, so an update is reported in exactly one
                    // bucket.
                    continue;
                }

                // Not-approved updates are listed by category only. They add nothing to
                // _missingCount or the age list.
                switch (updateinfo.Category)
                {
                    case Category.Security:
                        {
                            _notApprovedSecurity.Add(BuildString(updateinfo));
                            _notApprovedSecurityCount++;
                            break;
                        }

                    case Category.Critical:
                        {
                            _notApprovedCritical.Add(BuildString(updateinfo));
                            _notApprovedCriticalCount++;
                            break;
                        }

                    case Category.Sp:
                        {
                            _notApprovedSp.Add(BuildString(updateinfo));
                            _notApprovedSpCount++;
                            break;
                        }

                    // The rollup list here is named _notApprovedUpdateRollup and is merged into
                    // _notApprovedRollupDetails at the end of PatchData.
                    case Category.Rollup:
                        {
                            _notApprovedUpdateRollup.Add(BuildString(updateinfo));
                            _notApprovedRollupCount++;
                            break;
                        }

                    case Category.FeaturePack:
                        {
                            _notApprovedFeaturePack.Add(BuildString(updateinfo));
                            _notApprovedFeaturePackCount++;
                            break;
                        }

                    case Category.Update:
                        {
                            _notApprovedUpdate.Add(BuildString(updateinfo));
                            _notApprovedUpdateCount++;
                            break;
                        }

                    case Category.Driver:
                        {
                            _notApprovedDriver.Add(BuildString(updateinfo));
                            _notApprovedDriverCount++;
                            break;
                        }

                    case Category.DefinitionFile:
                        {
                            _notApprovedDefinitionFile.Add(BuildString(updateinfo));
                            _notApprovedDefinitionFileCount++;
                            break;
                        }

                    case Category.Tools:
                        {
                            _notApprovedTools.Add(BuildString(updateinfo));
                            _notApprovedToolsCount++;
                            break;
                        }

                    case Category.Unknown:
                        {
                            _notApprovedUnknown.Add(BuildString(updateinfo));
                            _notApprovedUnknownCount++;
                            break;
                        }

                    case Category.Upgrades:
                        {
                            _notApprovedUpgrades.Add(BuildString(updateinfo));
                            _notApprovedUpgradesCount++;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            #region Third-Party
            // Third-party patches are reported only when third-party patch management is on. They
            // are not filtered by the task's type list, and their entries use MergedStringsForDto
            // rather than BuildString.
            if (PatchManager.PatchManager.Instance.IsThirdPartyPatchManagementEnabled)
            {
                var thirdparty = ThirdPartyMngr.Instance.GetAvailablePatches();

                var miss = new List<string>();
                var notAppr = new List<string>();
                foreach (var patch in thirdparty)
                {
                    Logger.DebugFormat("PatchGuid [{0}] Name [{1}] ", patch.PatchGuid, patch.Name);
                    // Declined third-party patches are dropped before any other check.
                    if (approvals.IsDeclined(patch.PatchGuid))
                    {
                        Logger.TraceFormat("DataForPatchManagement => Skipping declined patch [{0}]", patch.Title);
                        continue;
                    }
                    // A patch approved for removal whose metric state is Complete has already been
                    // uninstalled, so it is dropped. One approved for removal but not yet complete
                    // carries on to the checks below.
                    if (approvals.IsApprovedForRemoval(patch.PatchGuid) &&
                        approvals.GetMetric(patch.PatchGuid).CurrentState == dradaria.agent.framework.PatchManagement.Objects.Metric.State.Complete)
                    {
                        Logger.TraceFormat("DataForPatchManagement => Skipping Completed + Uninstalled patch [{0}]", patch.Title);
                        continue;
                    }
                    // Approved patches count as missing and can join the age list. Every other
                    // patch that is not declined counts as not approved.
                    if (approvals.IsApproved(patch.PatchGuid))
                    {
                        var currentTime = DateTime.Now;
                        var diff = currentTime.Subtract(patch.ReleaseDate);
                        if (diff.TotalDays >= _params.AgeLimit)
                        {
                            var byAge = patch.PatchGuid + "<*>" + patch.Title + "<*>" + diff.TotalDays.ToString("##");
                            _missingByAge.Add(byAge);
                            _byAgeCount++;
                        }
                        miss.Add(patch.MergedStringsForDto);
                        _missingthirdPartyCount++;
                    }
                    else
                    {
                        notAppr.Add(patch.MergedStringsForDto);
                        _notApprovedthirdPartyCount++;
                    }
                }
                // Both third-party details strings are set only in this branch. When the feature
                // is off they keep the empty values from InitData.
                _missingThirdPartyDetails = StringUtilities.MergeStrings(miss.ToArray());
                _notApprovedthirdPartyDetails = StringUtilities.MergeStrings(notAppr.ToArray());

                // Added once after the loop. This works because InitData zeroed the third-party
                // count, so _missingCount ends as Microsoft missing plus third-party missing.
                _missingCount += _missingthirdPartyCount;

            }
            #endregion
        }

        /// <summary>
        /// Used when patch management is off, with no approvals involved. Every non-offline,
        /// non-third-party update of a listed type counts as missing, including error updates,
        /// which also raise _errorCount. All third-party patches returned by ThirdPartyMngr are
        /// added as missing as well, and nothing goes into not-approved buckets.
        /// </summary>
        private void DataForNonPatchManagement(ref UpdateResult updateResult)
        {
            Logger.Trace("DataForNonPatchManagement =>");

            foreach (var updateinfo in updateResult.Updates)
            {
                if ((updateinfo.Status == UpdateStatus.Offline) || updateinfo.IsThirdParty || !_patchTypes.Contains(updateinfo.CategoryString))
                {
                    continue;
                }

                // Counted before the error check, so in this mode an error update appears in both
                // the missing count and the error count, unlike in patch-management mode.
                _missingCount++;

                if (updateinfo.Status == UpdateStatus.Error)
                {
                    _errorCount++;
                }

                var currentTime = DateTime.Now;
                var difference = currentTime.Subtract(updateinfo.ReleaseDate);
                // Same age rule and "##" day formatting as in patch-management mode.
                if (difference.TotalDays >= _params.AgeLimit)
                {
                    var byAgeString = updateinfo.UpdateId + "<*>" + updateinfo.Title + "<*>" + difference.TotalDays.ToString("##");
                    _missingByAge.Add(byAgeString);
                    _byAgeCount++;
                }
                
                // Categories without a case add to _missingCount but to no category list.
                switch (updateinfo.Category)
                {
                    case Category.Security:
                        {
                            _missingSecurity.Add(BuildString(updateinfo));
                            _missingSecurityCount++;
                            break;
                        }

                    case Category.Critical:
                        {
                            _missingCritical.Add(BuildString(updateinfo));
                            _missingCriticalCount++;
                            break;
                        }

                    case Category.Sp:
                        {
                            _missingSp.Add(BuildString(updateinfo));
                            _missingSpCount++;
                            break;
                        }

                    case Category.Rollup:
                        {
                            _missingRollup.Add(BuildString(updateinfo));
                            _missingRollupCount++;
                            break;
                        }

                    case Category.FeaturePack:
                        {
                            _missingFeaturePack.Add(BuildString(updateinfo));
                            _missingFeaturePackCount++;
                            break;
                        }

                    case Category.Update:
                        {
                            _missingUpdate.Add(BuildString(updateinfo));
                            _missingUpdateCount++;
                            break;
                        }

                    case Category.Driver:
                        {
                            _missingDriver.Add(BuildString(updateinfo));
                            _missingDriverCount++;
                            break;
                        }

                    case Category.DefinitionFile:
                        {
                            _missingDefinitionFile.Add(BuildString(updateinfo));
                            _missingDefinitionFileCount++;
                            break;
                        }

                    case Category.Tools:
                        {
                            _missingTools.Add(BuildString(updateinfo));
                            _missingToolsCount++;
                            break;
                        }

                    case Category.Unknown:
                        {
                            _missingUnknown.Add(BuildString(updateinfo));
                            _missingUnknownCount++;
                            break;
                        }

                    case Category.Upgrades:
                        {
                            _missingUpgrades.Add(BuildString(updateinfo));
                            _missingUpgradesCount++;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            #region Third-Party
            {
                // Runs on every call in this mode, without checking whether third-party management
                // is enabled or whether the category is listed.
                var thirdparty = ThirdPartyMngr.Instance.GetAvailablePatches();

                var miss = new List<string>();
                foreach (var patch in thirdparty)
                {
                    var currentTime = DateTime.Now;
                    var diff = currentTime.Subtract(patch.ReleaseDate);
                    if (diff.TotalDays >= _params.AgeLimit)
                    {
                        var byAge = patch.PatchGuid + "<*>" + patch.Title + "<*>" + diff.TotalDays.ToString("##");
                        _missingByAge.Add(byAge);
                        _byAgeCount++;
                    }
                    miss.Add(patch.MergedStringsForDto);
                    _missingthirdPartyCount++;
                }
                // The not-approved third-party details keep their empty value in this mode.
                _missingThirdPartyDetails = StringUtilities.MergeStrings(miss.ToArray());
                _missingCount += _missingthirdPartyCount;
            }
            #endregion
        }

        /// <summary>
        /// Turns the gathered state into one T_Data holding a fixed, ordered list of key and value
        /// entries. Counts are written with the invariant culture, so a count of 1234 is written as
        /// "1234" with no group separator. The scan schedule call may update the registry, and the
        /// response is delayed three seconds before it is returned.
        /// </summary>
        private DTOResponse DataToDtoResponse()
        {
            var missingCountToO = new T_Cooked { ScanDetail = MissingCount, CookedData = _missingCount.ToString(CultureInfo.InvariantCulture) };
            var errorCountToO = new T_Cooked { ScanDetail = ErrorCount, CookedData = _errorCount.ToString(CultureInfo.InvariantCulture) };
            var missingSecurityCountToO = new T_Cooked { ScanDetail = MissingSecurityCount, CookedData = _missingSecurityCount.ToString(CultureInfo.InvariantCulture) };
            var missingSecurityDetailsToO = new T_Cooked { ScanDetail = MissingSecurityDetails, CookedData = _missingSecurityDetails };
            var missingCriticalCountToO = new T_Cooked { ScanDetail = MissingCriticalCount, CookedData = _missingCriticalCount.ToString(CultureInfo.InvariantCulture) };
            var missingCriticalDetailsToO = new T_Cooked { ScanDetail = MissingCriticalDetails, CookedData = _missingCriticalDetails };
            var missingSpCountToO = new T_Cooked { ScanDetail = MissingSpCount, CookedData = _missingSpCount.ToString(CultureInfo.InvariantCulture) };
            var missingSpDetailsToO = new T_Cooked { ScanDetail = MissingSpDetails, CookedData = _missingSpDetails };
            var missingUpdatesCountToO = new T_Cooked { ScanDetail = MissingUpdateCount, CookedData = _missingUpdateCount.ToString(CultureInfo.InvariantCulture) };
            var missingUpdatesDetailsToO = new T_Cooked { ScanDetail = MissingUpdateDetails, CookedData = _missingUpdateDetails };
            var missingThirdPartyCountToO = new T_Cooked { ScanDetail = MissingThirdPartyCount, CookedData = _missingthirdPartyCount.ToString(CultureInfo.InvariantCulture) };
            var missingThirdPartyDetailsToO = new T_Cooked { ScanDetail = MissingThirdPartyDetails, CookedData = _missingThirdPartyDetails };
            var missingUpdateRollupCountToO = new T_Cooked { ScanDetail = MissingRollupCount, CookedData = _missingRollupCount.ToString(CultureInfo.InvariantCulture) };
            var missingUpdateRollupDetailsToO = new T_Cooked { ScanDetail = MissingRollupDetails, CookedData = _missingRollupDetails };
            var missingFeaturePackCountToO = new T_Cooked { ScanDetail = MissingFeaturePackCount, CookedData = _missingFeaturePackCount.ToString(CultureInfo.InvariantCulture) };
            var missingFeaturePackDetailsToO = new T_Cooked { ScanDetail = MissingFeaturePackDetails, CookedData = _missingFeaturePackDetails };
            var missingDriversCountToO = new T_Cooked { ScanDetail = MissingDriverCount, CookedData = _missingDriverCount.ToString(CultureInfo.InvariantCulture) };
            var missingDriversDetailsToO = new T_Cooked { ScanDetail = MissingDriverDetails, CookedData = _missingDriverDetails };
            var missingDefinitionFileCountToO = new T_Cooked { ScanDetail = MissingDefinitionFileCount, CookedData = _missingDefinitionFileCount.ToString(CultureInfo.InvariantCulture) };
            var missingDefinitionFileDetailsToO = new T_Cooked { ScanDetail = MissingDefinitionFileDetails, CookedData = _missingDefinitionFileDetails };
            var missingToolsCountToO = new T_Cooked { ScanDetail = MissingMissingToolsCount, CookedData = _missingToolsCount.ToString(CultureInfo.InvariantCulture) };
            var missingToolsDetailsToO = new T_Cooked { ScanDetail = MissingMissingToolsDetails, CookedData = _missingToolsDetails };
            var missingUnknownCountToO = new T_Cooked { ScanDetail = MissingUnknownCount, CookedData = _missingUnknownCount.ToString(CultureInfo.InvariantCulture) };
            var missingUnknownDetailsToO = new T_Cooked { ScanDetail = MissingUnknownDetails, CookedData = _missingUnknownDetails };
            var missingByAgeCountToO = new T_Cooked { ScanDetail = MissingByAgeCount, CookedData = _byAgeCount.ToString(CultureInfo.InvariantCulture) };
            var missingByAgeDetailsToO = new T_Cooked { ScanDetail = MissingByAgeDetails, CookedData = _missingByAgeDetails };
            // In patch-management mode this call also rewrites the NextDetectionTime registry
            // value.
            var nextScanTime = GetNextScanSchedule();
            var nextInstallTime = GetNextInstallationSchedule();
            var downloadSource = new T_Cooked { ScanDetail = DownloadSource };
            // Makes the config-file reads and registry lookups of the two download-status methods
            // each time a full response is built.
            downloadSource.CookedData = BuildDownloadSourceString();
            var rebootRequired = new T_Cooked { ScanDetail = RebootRequired, CookedData = _isRebootRequired };
            var notApprovedSecurityCount = new T_Cooked { ScanDetail = NotApprovedSecurityCount, CookedData = _notApprovedSecurityCount.ToString(CultureInfo.InvariantCulture) };
            var notApprovedSecurityDetails = new T_Cooked { ScanDetail = NotApprovedSecurityDetails, CookedData = _notApprovedSecurityDetails };
            var notApprovedCriticalCount = new T_Cooked { ScanDetail = NotApprovedCriticalCount, CookedData = _notApprovedCriticalCount.ToString(CultureInfo.InvariantCulture) };
            var notApprovedCriticalDetails = new T_Cooked { ScanDetail = NotApprovedCriticalDetails, CookedData = _notApprovedCriticalDetails };
            var notApprovedSpCount = new T_Cooked { ScanDetail = NotApprovedSpCount, CookedData = _notApprovedSpCount.ToString(CultureInfo.InvariantCulture) };
            var notApprovedSpDetails = new T_Cooked { ScanDetail = NotApprovedSpDetails, CookedData = _notApprovedSpDetails };
            var notApprovedThirdPartyCount = new T_Cooked { ScanDetail = NotApprovedThirdPartyCount, CookedData = _notApprovedthirdPartyCount.ToString(CultureInfo.InvariantCulture) };
            var notApprovedThirdPartyDetails = new T_Cooked { ScanDetail = NotApprovedThirdPartyDetails, CookedData = _notApprovedthirdPartyDetails };
            var notApprovedRollupCount = new T_Cooked { ScanDetail = NotApprovedRollupCount, CookedData = _notApprovedRollupCount.ToString(CultureInfo.InvariantCulture) };
            var notApprovedRollupDetails = new T_Cooked { ScanDetail = NotApprovedRollupDetails, CookedData = _notApprovedRollupDetails };
            var notApprovedFeaturePackCount = new T_Cooked { ScanDetail = NotApprovedFeaturePackCount, CookedData = _notApprovedFeaturePackCount.ToString(CultureInfo.InvariantCulture) };
            var notApprovedFeaturePackDetails = new T_Cooked { ScanDetail = NotApprovedFeaturePackDetails, CookedData = _notApprovedFeaturePackDetails };
            var notApprovedUpdateCount = new T_Cooked { ScanDetail = NotApprovedUpdateCount, CookedData = _notApprovedUpdateCount.ToString(CultureInfo.InvariantCulture) };
            var notApprovedUpdateDetails = new T_Cooked { ScanDetail = NotApprovedUpdateDetails, CookedData = _notApprovedUpdateDetails };
            var notApprovedDriverCount = new T_Cooked { ScanDetail = NotApprovedDriverCount, CookedData = _notApprovedDriverCount.ToString(CultureInfo.InvariantCulture) };
            var notApprovedDriverDetails = new T_Cooked { ScanDetail = NotApprovedDriverDetails, CookedData = _notApprovedDriverDetails };
            var notApprovedDefinitionFileCount = new T_Cooked { ScanDetail = NotApprovedDefinitionFileCount, CookedData = _notApprovedDefinitionFileCount.ToString(CultureInfo.InvariantCulture) };
            var notApprovedDefinitionFileDetails = new T_Cooked { ScanDetail = NotApprovedDefinitionFileDetails, CookedData = _notApprovedDefinitionFileDetails };
            var notApprovedToolsCount = new T_Cooked { ScanDetail = NotApprovedToolsCount, CookedData = _notApprovedToolsCount.ToString(CultureInfo.InvariantCulture) };
            var notApprovedToolsDetails = new T_Cooked { ScanDetail = NotApprovedToolsDetails, CookedData = _notApprovedToolsDetails };
            var notApprovedUnknownCount = new T_Cooked { ScanDetail = NotApprovedUnknownCount, CookedData = _notApprovedUnknownCount.ToString(CultureInfo.InvariantCulture) };
            var notApprovedUnknownDetails = new T_Cooked { ScanDetail = NotApprovedUnknownDetails, CookedData = _notApprovedUnknownDetails };
            var installedClient = new T_Cooked { ScanDetail = WindowsUpdateClientInstalledVersionKey, CookedData = _windowsUpdateClientInstalledVersion };
            var managedClient = new T_Cooked { ScanDetail = WindowsUpdateClientManagedVersionKey, CookedData = _windowsUpdateClientManagedVersion };
            var latestClient = new T_Cooked { ScanDetail = WindowsUpdateClientLatestVersionKey, CookedData = _windowsUpdateClientLatestVersion };
            var managedKb = new T_Cooked { ScanDetail = WindowsUpdateClientManagedKBKey, CookedData = _windowsUpdateClientManagedKB };
            var latestKb = new T_Cooked { ScanDetail = WindowsUpdateClientLatestKBKey, CookedData = _windowsUpdateClientLatestKB };
            var status = new T_Cooked { ScanDetail = WindowsUpdateClientStatusKey, CookedData = _windowsUpdateClientStatus };
            var threshold = new T_Cooked { ScanDetail = WindowsUpdateClientThresholdKey, CookedData = _windowsUpdateClientThreshold };
            var missingUpgradeCountStr = new T_Cooked { ScanDetail = MissingUpgradeCount, CookedData = _missingUpgradesCount.ToString(CultureInfo.InvariantCulture) };
            var missingUpgradeStr = new T_Cooked { ScanDetail = MissingUpgradeDetails, CookedData = _missingUpgradesDetails };
            var notApprovedUpgradeCountStr = new T_Cooked { ScanDetail = NotApprovedUpgradeCount, CookedData = _notApprovedUpgradesCount.ToString(CultureInfo.InvariantCulture) };
            var notApprovedUpgradeStr = new T_Cooked { ScanDetail = NotApprovedUpgradeDetails, CookedData = _notApprovedUpgradesDetails };

            var cookedData = new ArrayList
                    {
                        missingCountToO,
                        errorCountToO,
                        missingSecurityCountToO,
                        missingSecurityDetailsToO,
                        missingCriticalCountToO,
                        missingCriticalDetailsToO,
                        missingSpCountToO,
                        missingSpDetailsToO,
                        missingUpdatesCountToO,
                        missingUpdatesDetailsToO,
                        missingThirdPartyCountToO,
                        missingThirdPartyDetailsToO,
                        missingUpdateRollupCountToO,
                        missingUpdateRollupDetailsToO,
                        missingFeaturePackCountToO,
                        missingFeaturePackDetailsToO,
                        missingDriversCountToO,
                        missingDriversDetailsToO,
                        missingDefinitionFileCountToO,
                        missingDefinitionFileDetailsToO,
                        missingToolsCountToO,
                        missingToolsDetailsToO,
                        missingUnknownCountToO,
                        missingUnknownDetailsToO,
                        missingByAgeCountToO,
                        missingByAgeDetailsToO,
                        nextScanTime,
                        nextInstallTime,
                        downloadSource,
                        rebootRequired,
                        notApprovedSecurityCount,
                        notApprovedSecurityDetails,
                        notApprovedCriticalCount,
                        notApprovedCriticalDetails,
                        notApprovedSpCount,
                        notApprovedSpDetails,
                        notApprovedThirdPartyCount,
                        notApprovedThirdPartyDetails,
                        notApprovedRollupCount,
                        notApprovedRollupDetails,
                        notApprovedFeaturePackCount,
                        notApprovedFeaturePackDetails,
                        notApprovedUpdateCount,
                        notApprovedUpdateDetails,
                        notApprovedDriverCount,
                        notApprovedDriverDetails,
                        notApprovedDefinitionFileCount,
                        notApprovedDefinitionFileDetails,
                        notApprovedToolsCount,
                        notApprovedToolsDetails,
                        notApprovedUnknownCount,
                        notApprovedUnknownDetails,
                        installedClient,
                        managedClient,
                        latestClient,
                        managedKb,
                        latestKb,
                        status,
                        threshold,
                        missingUpgradeCountStr,
                        missingUpgradeStr,
                        notApprovedUpgradeCountStr,
                        notApprovedUpgradeStr
                    };
            // A three-second pause before the response is assembled. If the sleep throws, the
            // error is logged and the response is still returned.
            try
            {
                Thread.Sleep(TimeSpan.FromSeconds(3));
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("Adding artificial delay failed: {0}", ex.Message);
                }
            }

            // Uses the task id saved in _params, which Execute built from the same request.
            var data = new T_Data { TaskID = _params.TaskId, LocalScanTime = Utility.GetCurrentTimeString(), Cooked = (T_Cooked[])cookedData.ToArray(typeof(T_Cooked)) };
            return new DTOResponse(new[] { data });
        }

        /// <summary>
        /// With patch management off, the entry reads "Patch management is turned off". With it on,
        /// installing takes priority over downloading, and only when neither is in progress is the
        /// schedule text from BuildInstallStatusString used.
        /// </summary>
        private T_Cooked GetNextInstallationSchedule()
        {
            var nextInstallTime = new T_Cooked { ScanDetail = NextInstallationSchedule };
            if (PatchManager.PatchManager.Instance.IsPatchManagementEnabled)
            {
                if (PatchManager.PatchManager.Instance.InstallingUpdates)
                {
                    nextInstallTime.CookedData = "Patch installation is in progress...";
                }
                else if (PatchManager.PatchManager.Instance.DownloadingUpdates)
                {
                    nextInstallTime.CookedData = "Patch download is in progress...";
                }
                else
                {
                    nextInstallTime.CookedData = BuildInstallStatusString();
                }
            }
            else
            {
                nextInstallTime.CookedData = wucPatchManagementDisabled;
            }
            return nextInstallTime;
        }

        /// <summary>
        /// With patch management on, it reports the next detection time, or a "not defined" text
        /// when there is none, and updates the registry. With it off, it reports the next asset
        /// detection time, or "--".
        /// </summary>
        private T_Cooked GetNextScanSchedule()
        {
            var nextScanTime = new T_Cooked { ScanDetail = NextScanSchedule };
            if (PatchManager.PatchManager.Instance.IsPatchManagementEnabled)
            {
                nextScanTime.CookedData = PatchManager.PatchManager.Instance.NextDetectionEvent == null ? "Detection window has not been defined." : Utility.FormatTimeString(PatchManager.PatchManager.Instance.NextDetectionEvent.Value);
                // Runs whenever the scan schedule is built with patch management on, including for
                // the minimum response.
                UpdatePatchNextDetectionTimeRegistryEntry();
            }
            else
            {
                nextScanTime.CookedData = PatchManager.PatchManager.Instance.NextAssetDetectionEvent == null
                              ? "--"
                              : Utility.FormatTimeString(PatchManager.PatchManager.Instance.NextAssetDetectionEvent.Value);
            }

            return nextScanTime;
        }

        /// <summary>
        /// Uses reflection to look for a public WillInstallPatchesImmediately method on
        /// PatchManager. If found, it is invoked and its result read as a boolean: true gives the
        /// immediate-install text, otherwise the next install time or "not defined" is used. If no
        /// such method exists, or the call throws or returns null, the result stays empty and the
        /// fallback below applies.
        /// </summary>
        private string BuildInstallStatusString()
        {
            // To use new framework functionality, decide based on available methods
            var result = string.Empty;
            var methodName = "WillInstallPatchesImmediately";
            var methods = typeof(PatchManager.PatchManager).GetMethods();

            //get the next install status to show in the monitor details
            foreach (var methodInfo in methods)
            {
                if (methodInfo.Name.Equals(methodName))
                {
                    // Logged at error level on purpose, so it shows which branch ran, even though
                    // nothing failed.
                    Logger.Error("BuildInstallStatusString: NEW framework");
                    try
                    {
                        var installsImmediately = false;
                        var methodResult = methodInfo.Invoke(PatchManager.PatchManager.Instance, null);
                        // Parses the returned object's text, so a boolean true ("True") parses as
                        // true, and any non-boolean result reads as false.
                        bool.TryParse(methodResult.ToString(), out installsImmediately);
                        if (installsImmediately)
                        {
                            result = "Installation window configured to patch immediately on approval.";
                        }
                        else if (PatchManager.PatchManager.Instance.NextInstallEvent != null)
                        {
                            result = Utility.FormatTimeString(PatchManager.PatchManager.Instance.NextInstallEvent.Value);
                        }
                        else
                        {
                            result = "Install window has not been defined.";
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("BuildInstallStatusString(): Exception occured invoking " + methodName, ex);
                    }
                }
            }

            // Fallback when the reflective path did not produce text. Here a missing next install
            // time is reported as immediate install on approval, not as "not defined".
            if (string.IsNullOrEmpty(result))
            {
                Logger.Error("BuildInstallStatusString: Old framework");
                if (PatchManager.PatchManager.Instance.NextInstallEvent != null)
                {
                    result = Utility.FormatTimeString(PatchManager.PatchManager.Instance.NextInstallEvent.Value);
                }
                else
                {
                    result = "Installation window configured to patch immediately on approval.";
                }
            }

            return result;
        }

        /// <summary>
        /// Joins the two source descriptions into one line. Example with patch management off:
        /// "Microsoft Updates: Unmanaged | 3rd Party Updates: Unmanaged".
        /// </summary>
        public string BuildDownloadSourceString()
        {
            return $"Microsoft Updates: {GetMsUpdateDownloadStatus()} | 3rd Party Updates: {getTPDownloadStatus()}";
        }

        /// <summary>
        /// Checks in order: patch management off gives "Unmanaged". The WSUS-only setting gives
        /// "WSUS " plus the configured server, or "No source" when the registry has none. A probe
        /// cache timeout of 0 gives "Windows Update". A known download source gives "Probe " plus
        /// that source. Otherwise IsProbeCacheTimeoutEnabled decides whether Windows Update is
        /// allowed as a fallback.
        /// </summary>
        private string GetMsUpdateDownloadStatus()
        {
            if (!PatchManager.PatchManager.Instance.IsPatchManagementEnabled)
            {
                return "Unmanaged";
            }

            var patchOnlyUseWSUS = GetPatchOnlyUseWsus();
            if (patchOnlyUseWSUS)
            {
                // An empty result, from a missing key, a missing value or a failed read, gives the
                // "WSUS unavailable" text.
                var wsusString = GetWsusAddressAndPort();
                if (!string.IsNullOrEmpty(wsusString))
                {
                    return "WSUS " + wsusString;
                }

                return "No source (WSUS unavailable)";
            }

            var actualMsUpdateDLSource = PatchManager.PatchManager.Instance.DownloadSource;
            var probeCacheTimeoutEnabled = PatchManager.PatchManager.Instance.IsProbeCacheTimeoutEnabled;
            var skipProbeRepoEnabled = IsSkipProbeRepoEnabled();

            // This check comes before the download source, so a probe cache timeout of 0 always
            // reports Windows Update, even when a probe source is set.
            if (skipProbeRepoEnabled)
            {
                return "Windows Update";
            }
            if (actualMsUpdateDLSource != null)
            {
                return "Probe " + actualMsUpdateDLSource;
            }

            return !probeCacheTimeoutEnabled ? "No source (Probe unavailable, Windows Update not allowed)" : "Windows Update (Probe unavailable)";
        }

        /// <summary>
        /// Same decision order as the Microsoft side, but without the WSUS step and with an added
        /// "Not Enabled" result when third-party management is off. Both sides read the same
        /// PatchManager DownloadSource.
        /// </summary>
        private string getTPDownloadStatus()
        {
            if (!PatchManager.PatchManager.Instance.IsPatchManagementEnabled)
            {
                return "Unmanaged";
            }

            if(!PatchManager.PatchManager.Instance.IsThirdPartyPatchManagementEnabled)
            {
                return "Not Enabled";
            }

            var actualTPDLSource = PatchManager.PatchManager.Instance.DownloadSource;
            var probeCacheTimeoutEnabled = PatchManager.PatchManager.Instance.IsProbeCacheTimeoutEnabled;
            var skipProbeRepoEnabled = IsSkipProbeRepoEnabled();

            if (skipProbeRepoEnabled)
            {
                return "Direct from vendors";
            }
            if (actualTPDLSource != null)
            {
                return "Probe " + actualTPDLSource;
            }

            return !probeCacheTimeoutEnabled ? "No source (Probe unavailable, Direct from vendors not allowed)" : "Direct from vendors (Probe unavailable)";
        }

        /// <summary>
        /// Queries a new detector for the installed client version and for the latest and managed
        /// client metadata, then stores the versions, the KB numbers, the text status and the
        /// numeric threshold. Only the latest KB gets a "KB" prefix, and only when it is non-empty;
        /// the managed KB number is stored as returned. Detector exceptions are not caught here.
        /// </summary>
        private void GetWindowsUpdateClientInfo()
        {
            var detector = new WindowsUpdateClientDetector(Logger);
            var installed = detector.GetInstalledWUCVersion();
            var latest = detector.GetLatestWUCMetadataFromSIS();
            var managed = detector.GetManagedWUCMetadataFromSIS();

            _windowsUpdateClientInstalledVersion = installed.Version;
            _windowsUpdateClientLatestVersion = latest.Version;
            _windowsUpdateClientLatestKB = !string.IsNullOrEmpty(latest.KB) ? "KB" + latest.KB : string.Empty;
            _windowsUpdateClientManagedKB = managed.KBNumber;
            _windowsUpdateClientManagedVersion = managed.Version;
            _windowsUpdateClientStatus = GetWindowsUpdateClientStatus(installed, managed, latest);
            _windowsUpdateClientThreshold = GetWindowsUpdateClientStatusThreshold();
        }

        /// <summary>
        /// Returns the disabled text when patch management is off. Otherwise it compares normalized
        /// versions: with no latest and no managed version the result is "may be available";
        /// installed at or above both gives "Up to date"; latest at or above installed, which is at
        /// or above managed, gives an update-available text; anything else goes to the scheduling
        /// branch. A WUA error suffix is appended, and any exception gives an empty status.
        /// </summary>
        private string GetWindowsUpdateClientStatus(dradaria.agent.framework.PatchManagement.Objects.WUCMetadata installed, dradaria.agent.framework.PatchManagement.Objects.PatchPrerequisite managed, dradaria.agent.framework.PatchManagement.Objects.WUCMetadata latest)
        {
            try
            {
                if (!PatchManager.PatchManager.Instance.IsPatchManagementEnabled)
                {
                    return wucPatchManagementDisabled;
                }

                Logger.DebugFormat("GetWindowsUpdateClientStatus: installed [{0}] managed [{1}] latest [{2}]",
                    installed.Version, managed.Version, latest.Version);
                var installedVersion = new NormalizedVersion(installed.Version);
                var managedVersion = new NormalizedVersion();
                
                // Empty managed or latest versions stay as the default NormalizedVersion. The
                // first comparison below checks whether both are still default.
                if (!string.IsNullOrEmpty(managed.Version))
                    managedVersion = new NormalizedVersion(managed.Version);

                var latestVersion = new NormalizedVersion();
                if (!string.IsNullOrEmpty(latest.Version))
                    latestVersion = new NormalizedVersion(latest.Version);

                string result;
                var errorInfo = GetWuaErrorMessage();
                if (latestVersion == new NormalizedVersion() && managedVersion == new NormalizedVersion())
                {
                    result = wucNewerVersionMayBeAvailable;
                }
                else if (installedVersion >= latestVersion && installedVersion >= managedVersion)
                {
                    result = wucUpToDate;
                }
                else if (latestVersion >= installedVersion && installedVersion >= managedVersion)
                {
                    // With no current error text the result is "Functional, update available".
                    // With an error it is "Update available" followed by that error's text.
                    result = string.IsNullOrEmpty(errorInfo) ? wucFunctionalUpdateAvailable : wucUpdateAvailable;
                }
                else
                {
                    // Reached when the installed version is below the managed one, for example
                    // installed 10.0.2 and managed 10.0.3. The result depends on whether an
                    // install time exists and whether WUAMngr can install the managed package.
                    var wuaMngr = new WUAMngr();
                    var numTries = 0;
                    Logger.DebugFormat("GetWindowsUpdateClientStatus: NextInstallEvent has value [{0}]", PatchManager.PatchManager.Instance.NextInstallEvent.HasValue);
                    if (!PatchManager.PatchManager.Instance.NextInstallEvent.HasValue)
                    {
                        // have patches, but no install time
                        result = wucUpdateRequiredNoWindow;
                    }
                    else if (wuaMngr.CanBeInstalled(managed))
                    {
                        wuaMngr.CheckPreviousInstallationAttempts(managed, out numTries);
                        // More than one earlier attempt switches to the "last install attempt
                        // failed" text. The install time is added with the default DateTime
                        // formatting, not with Utility.FormatTimeString.
                        result = numTries > 1 ? String.Format("{0} {1}", wucLastAttemptFailedScheduled, PatchManager.PatchManager.Instance.NextInstallEvent.Value) : String.Format("{0} {1}", wucScheduledForUpdate, PatchManager.PatchManager.Instance.NextInstallEvent.Value);
                    }
                    else
                    {
                        Logger.Debug("GetWindowsUpdateClientStatus: Update cannot be installed");
                        result = wucUpdateFailed;
                    }
                }

                return result + errorInfo;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("GetWindowsUpdateClientStatus => Error gathering Windows Update Client status. {0}", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Turns the current WUA error into a suffix that starts with "&lt;br/&gt;" so it can
        /// follow a status text. HRESULT is checked first, so a message that also contains another
        /// marker is shown in the COM form. Unrecognised text is shown as it is, and during
        /// suppression the result is empty.
        /// </summary>
        private string GetWuaErrorMessage()
        {
            var errorString = ReadWuaErrorWithSuppression();
            if (String.IsNullOrEmpty(errorString))
            {
                return String.Empty;
            }
            if (errorString.Contains("HRESULT"))
            {
                return string.Format("<br/>WUA error ({0}): {1} - {2}",
                    PatchErrorCode.ErrorHandler.ExtractCOMException(errorString),
                    PatchErrorCode.ErrorHandler.ErrorLookup(errorString),
                    KbLinkMessage);
            }
            if (errorString.Contains("SEARCH_TIMEOUT"))
            {
                // Shows the configured WUA timeout in minutes from DiscoveryConfig.
                return string.Format("<br/>WUA detection was aborted by N-central Agent because the task did not complete within {0} minutes. {1}",
                    DiscoveryConfig.Instance.WUATimeOutInMins,
                    KbLinkMessage);
            }
            if (errorString.Contains("CONVERSION_ERROR"))
            {
                return string.Format("<br/>Insufficient memory to continue the execution of the program. {0}", KbLinkMessage);
            }
            if (errorString.Contains("NULL_RESULT"))
            {
                return string.Format("<br/>Empty result. {0}", KbLinkMessage);
            }
            return string.Format("<br/>Error in patch detection: {0}", errorString);
        }

        /// <summary>
        /// Hides the stored error while suppression is active. This affects both the status suffix
        /// and the threshold, which otherwise could fall to FAILED or WARNING because of a recent
        /// error.
        /// </summary>
        private string ReadWuaErrorWithSuppression()
        {
            if (IsErrorSuppressionInProgress())
            {
                return String.Empty;
            }
            return DiscoveryConfig.Instance.WuaError;
        }

        /// <summary>
        /// Reads WUServer under the Windows Update policies key. Registry.GetValue returns null
        /// when the key does not exist and the given default of empty when the value does not
        /// exist, so both cases give an empty string. A read exception is logged and also gives
        /// empty.
        /// </summary>
        private string GetWsusAddressAndPort()
        {
            var wsusServer = string.Empty;

            try
            {
                const string subKey = @"HKEY_LOCAL_MACHINE\Software\Policies\Microsoft\Windows\WindowsUpdate\";
                var value = Microsoft.Win32.Registry.GetValue(subKey, "WUServer", string.Empty);
                if (value != null)
                {
                    wsusServer = value.ToString();
                }                
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Utility::WUAElevateKeySet: Failed to set Elevate Key. Reason:{0}", ex.Message);
            }

            return wsusServer;
        }

        /// <summary>
        /// Reorders _missingByAge by day count, largest first, using repeated selection of the
        /// maximum. Example: entries with 90, 120 and 75 days come out as 120, 90, 75. Entries that
        /// do not split into exactly three parts, including titles that contain "&lt;*&gt;", or
        /// whose day part is not an integer, are left out of the new list.
        /// </summary>
        private void SortMissingPatches()
        {
            if (_missingByAge.Count <= 0)
            {
                return;
            }
            var days = new Dictionary<int, int>();

            for (var i = 0; i < _missingByAge.Count; i++)
            {
                // The separator is escaped because "*" has a meaning in regular expressions, so
                // the text is split on the literal three characters.
                var split = System.Text.RegularExpressions.Regex.Split(_missingByAge[i], System.Text.RegularExpressions.Regex.Escape("<*>"));

                if (split.Length != 3)
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.ErrorFormat("SortMissingPatches => Could not parse {0}", _missingByAge[i]);
                    }
                    continue;
                }

                try
                {
                    var day = int.Parse(split[2]);
                    // Keyed by the entry's position in the old list so the winning entry can be
                    // copied from there below.
                    days[i] = day;
                }
                catch (Exception ex)
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.ErrorFormat("SortMissingPatches => Couldn't convert string to int. {0}", ex);
                    }

                    continue;
                }
            }

            var invertMissing = new List<string>();

            while (days.Count > 0)
            {
                var longestIndex = 0;
                var high = 0;

                foreach (var entry in days)
                {
                    if (entry.Value > high)
                    {
                        high = entry.Value;
                        longestIndex = entry.Key;
                    }
                }

                invertMissing.Add(_missingByAge[longestIndex]);
                days.Remove(longestIndex);
            }

            // Replaces the list, so every entry skipped during parsing is gone from the merged age
            // details.
            _missingByAge = invertMissing;
        }

        /// <summary>
        /// True when the service is already running. When it is disabled and patch management is
        /// off, it returns false without trying a start. Otherwise it force-starts the service with
        /// a two-minute wait and returns whether it is running afterwards. Start exceptions are not
        /// caught here.
        /// </summary>
        private bool IsWuaServiceRunning()
        {
            var isServiceRunning = false;

            if (ServiceUtil.IsRunning(WuaService))
            {
                isServiceRunning = true;
            }
            else
            {
                // If the Windows Update service is "disabled", we treat it as a Manual service and allow the service to start.
                if (ServiceUtil.IsDisabled(WuaService) && PatchManager.PatchManager.Instance.IsPatchManagementEnabled == false)
                {
                    Logger.TraceFormat("IsWuaServiceRunning => Windows Update service is disabled by user And PatchManagement is not enabled; will not attempt restart.");
                }
                else
                {
                    Logger.TraceFormat("IsWuaServiceRunning => Restarting {0}...", WuaService);

                    ServiceUtil.StartServiceForceSetting(WuaService, true, new TimeSpan(0, 2, 0));

                    if (ServiceUtil.IsRunning(WuaService))
                    {
                        Logger.Trace("IsWuaServiceRunning => Windows Update service Started Successfuly.");
                        isServiceRunning = true;
                    }
                }
            }

            return isServiceRunning;
        }

        /// <summary>
        /// Entry format for category lists: id, title, an empty field, then the status text.
        /// Example: "id&lt;*&gt;Title&lt;*&gt;&lt;*&gt;Downloaded".
        /// </summary>
        private string BuildString(UpdateInfo updateinfo)
        {
            return updateinfo.UpdateId + "<*>" + updateinfo.Title + "<*><*>" + updateinfo.StatusString;
        }

        /// <summary>
        /// Values are reported as their numbers through ToString("d"): NORMAL "1", WARNING "0",
        /// FAILED "-1".
        /// </summary>
        public enum WUCThresholdStatus
        {
            NORMAL = 1,
            WARNING = 0,
            FAILED = -1
        }

        /// <summary>
        /// Feeds the numeric overload with the detector's up-to-date check, the suppressed WUA
        /// error, whether a next install time exists, and the maintenance-window completion flag as
        /// the missed-window input. The result is the enum's number as text.
        /// </summary>
        private string GetWindowsUpdateClientStatusThreshold()
        {
            var detector = new WindowsUpdateClientDetector(Logger);
            var status = GetWindowsUpdateClientStatus(detector.IsWUCUpToDate(),
                ReadWuaErrorWithSuppression(),
                (PatchManager.PatchManager.Instance.NextInstallEvent != null),
                PatchManager.MaintenanceWindowMngr.Instance.AgentCompletedInstalledMaintenanceWindow());
            return status.ToString("d");
        }

        /// <summary>
        /// Decision table. Up to date gives NORMAL without an error and FAILED with one. Not up to
        /// date with an error gives WARNING when an install window is coming, and FAILED otherwise.
        /// Not up to date without an error gives NORMAL when a window is coming, and WARNING
        /// otherwise. Every combination of inputs is matched by one of the branches.
        /// </summary>
        public WUCThresholdStatus GetWindowsUpdateClientStatus(
            bool upToDate,
            string wuaError,
            bool hasUpcomingInstallWindow,
            bool missedInstallWindow)
        {
            Logger.DebugFormat("GetWindowsUpdateClientStatus(): upToDate: {0} wuaError: {1} hasUpcomingInstallWindow: {2} missedInstallWindow: {3}",
                upToDate, wuaError, hasUpcomingInstallWindow, missedInstallWindow);
            var status = WUCThresholdStatus.FAILED;
            var noErrors = String.IsNullOrEmpty(wuaError);

            if (upToDate && (noErrors == true))
            {
                status = WUCThresholdStatus.NORMAL;
            }
            else if (upToDate && !noErrors)
            {
                status = WUCThresholdStatus.FAILED;
            }
            else if (!upToDate && !noErrors && (hasUpcomingInstallWindow == true))
            {
                status = WUCThresholdStatus.WARNING;
            }
            else if (!upToDate && !noErrors && (missedInstallWindow == true))
            {
                // Example: not up to date, error "x", no upcoming window, missed window true. The
                // third branch fails and this one gives FAILED.
                status = WUCThresholdStatus.FAILED;
            }
            else if (!upToDate && !noErrors && !hasUpcomingInstallWindow)
            {
                status = WUCThresholdStatus.FAILED;
            }
            else if (!upToDate && noErrors && (hasUpcomingInstallWindow == true))
            {
                status = WUCThresholdStatus.NORMAL;
            }
            else if (!upToDate && noErrors && (missedInstallWindow == true))
            {
                status = WUCThresholdStatus.WARNING;
            }
            else if (!upToDate)
            {
                if (noErrors && !hasUpcomingInstallWindow)
                    status = WUCThresholdStatus.WARNING;
            }

            return status;
        }

        /// <summary>
        /// Writes the next patch detection time into the Windows Update Auto Update key as UTC
        /// text, one day later than the chosen time. With no detection event, or one already in the
        /// past, the current UTC time is used instead. Example: next detection already passed and
        /// now 14:00 UTC gives a stored value of tomorrow at 14:00. Failures are only logged, and
        /// both registry keys are closed.
        /// </summary>
        public void UpdatePatchNextDetectionTimeRegistryEntry()
        {
            var nextDetectionTime = DateTime.Now;
            if (PatchManager.PatchManager.Instance.NextDetectionEvent != null)
            {
                nextDetectionTime = PatchManager.PatchManager.Instance.NextDetectionEvent.Value;
            }
            else
            {
                Logger.TraceFormat("PatchManager Instance NextDetectionEvent has no value");
            }


            var idx = 0;
            var keys = new[] { "NextDetectionTime" };
            var subKeys = new[] { @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\" };
            Microsoft.Win32.RegistryKey localKey = null;
            Microsoft.Win32.RegistryKey rkPatchUpdateTimeKey = null;

            try
            {
                //Ensure NextDetection time is defined in UTC as it will be send as UTC by NCC,
                //NCC can only process the UTC time correctly to Schedule it in the Agent Patch UI.
                var currentTimeUTC = DateTime.UtcNow;
                var nextDetectionTimeUTC = nextDetectionTime;

                Logger.TraceFormat("Patch NextDetectionTime {0} [{1}] ", nextDetectionTime.ToString("yyyy-MM-dd HH:mm:ss"), nextDetectionTime.Kind);

                if (nextDetectionTime.Kind != DateTimeKind.Utc)
                {
                    // A local or Unspecified Kind is converted from local time to UTC; a value
                    // already marked Utc is used as is.
                    nextDetectionTimeUTC = nextDetectionTime.ToUniversalTime();
                }

                Logger.TraceFormat("CurrentTimeUTC:{0} NextDetectionTimeUTC:{1} ", currentTimeUTC.ToString("yyyy-MM-dd HH:mm:ss"), nextDetectionTimeUTC.ToString("yyyy-MM-dd HH:mm:ss"));

                // A past or equal time is moved up to now, so the stored value is never earlier
                // than one day from now.
                if (nextDetectionTimeUTC > currentTimeUTC)
                {
                    Logger.DebugFormat("Patch NextDetectionTimeUTC > currentTimeUTC");
                }
                else
                {
                    nextDetectionTimeUTC = currentTimeUTC;

                    Logger.DebugFormat("Patch NextDetectionTimeUTC < currentTimeUTC");
                }

                //for 64bit and 32bit OS;
                localKey = System.Environment.Is64BitOperatingSystem
                        ? Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64)
                        : Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);

                rkPatchUpdateTimeKey = localKey.OpenSubKey(subKeys[idx], true);

                if (rkPatchUpdateTimeKey == null)
                {
                    // The key is created when it does not exist, so the value is written even on
                    // machines without the Auto Update subkey.
                    rkPatchUpdateTimeKey = localKey.CreateSubKey(subKeys[idx]);
                }
                else
                {
                    var oldRegDetectionTimeUTC = rkPatchUpdateTimeKey.GetValue(keys[0]);
                    Logger?.TraceFormat("Patch NextDetectionTime value in Registry (UTC) :{0}", oldRegDetectionTimeUTC?.ToString());
                }

                var currentCulture = Thread.CurrentThread.CurrentCulture;
                // The date is formatted with the thread's current culture. In a custom pattern ':'
                // stands for the culture's time separator, so the text can differ between
                // cultures.
                var newRegDetectionTimeUTC = nextDetectionTimeUTC.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss", currentCulture);

                Logger?.TraceFormat("Setting Patch NextDetectionTime to :{0} UTC at {1} [Culture:{2}]", newRegDetectionTimeUTC, subKeys[idx], currentCulture.DisplayName);

                rkPatchUpdateTimeKey.SetValue(keys[0], newRegDetectionTimeUTC);
            }
            catch (Exception e)
            {
                Logger?.WarnFormat("Setting Patch NextDetectionTime failed :{0}", e.Message);
            }
            finally
            {
                if (localKey != null)
                {
                    localKey.Close();
                    localKey.Dispose();
                }

                if (rkPatchUpdateTimeKey != null)
                {
                    rkPatchUpdateTimeKey.Close();
                    rkPatchUpdateTimeKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Parses the task-parameter table. The two offline flags default to false. The age limit
        /// defaults to 60 days and is read with Convert.ToInt64. The type list is required. Values
        /// that are not strings fail the casts, and invalid text fails the conversions, and these
        /// exceptions reach Execute's "102" handling.
        /// </summary>
        private class TaskParams
        {
            private const string PatchTypeList = "Patch_Type_List";
            private const string PatchAgeLimit = "age_limit";
            private const string PatchIncludeOffline = "include_offline";
            private const string PatchExclusiveOffline = "exclusive_offline";

            private readonly int _taskId;
            private readonly long _ageLimit;
            private readonly bool _includeOffline;
            private readonly bool _exlusiveOffline;
            private readonly string _patchTypeList;

            public TaskParams(int taskId, Hashtable t)
            {
                _taskId = taskId;
                // Convert.ToBoolean accepts "true" or "false" in any letter case; other text
                // throws FormatException.
                _includeOffline = t.ContainsKey(PatchIncludeOffline) && Convert.ToBoolean((string)t[PatchIncludeOffline]);
                _exlusiveOffline = t.ContainsKey(PatchExclusiveOffline) && Convert.ToBoolean((string)t[PatchExclusiveOffline]);
                // Example: age_limit "30" reports updates 30 or more days old; without the key,
                // the threshold is 60 days.
                _ageLimit = t.ContainsKey(PatchAgeLimit) ? Convert.ToInt64((string)t[PatchAgeLimit]) : 60;

                if (t.ContainsKey(PatchTypeList))
                {
                    _patchTypeList = (string)t[PatchTypeList];
                }
                else
                {
                    // Without a type list no update could match a category, so the constructor
                    // refuses to build the parameters.
                    throw new MissingFieldException("Missing patch type list parameter");
                }
            }

            public int TaskId
            {
                get
                {
                    return _taskId;
                }
            }

            public long AgeLimit
            {
                get
                {
                    return _ageLimit;
                }
            }

            public bool IncludeOffline
            {
                get
                {
                    return _includeOffline;
                }
            }

            public bool ExclusiveOffline
            {
                get
                {
                    return _exlusiveOffline;
                }
            }

            public string TypeList
            {
                get
                {
                    return _patchTypeList;
                }
            }
        }
    }
}
