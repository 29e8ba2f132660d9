/*
 * Tracks the install state of the EDR component by running a helper executable and reports that
 * state upstream. Callers either push a known state through UpdateAndSendStatusData, which
 * persists and sends it, or request a check. A check builds a command with GetCheckStatusCmd and
 * runs it through ExecuteGolangCmd. It then reads the discovery JSON from the temp folder and maps
 * the helper's output and the JSON to an InstallStatus. The state is stored in
 * ApplianceConfig.LwtS1Status, and a static SHA-256 of the discovery file lets
 * IsChangedDiscoveryFile detect a change since the last SaveDiscoveryData.
 */
using System;
using dradaria.agent.framework;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;
using dradaria.agent.framework.util;

namespace dradaria.agent.Lwt
{
    public class EDRStatusHandler : LwtStatusManager, ILwtStatusHandler, ILwtEDRStatusHandler
    {
        /// <summary>
        /// Static, so this lock serializes UpdateAndSendStatusData across every EDRStatusHandler
        /// instance, not only this one.
        /// </summary>
        private static object _statusLock = new object();
        /// <summary>
        /// Static hash of the discovery file as last saved, shared by all instances. It starts
        /// empty, and while it is empty IsChangedDiscoveryFile compares no bytes and reports false.
        /// </summary>
        private static byte[] _discoveryDataHash = new byte[0];
        /// <summary>
        /// Static but reassigned by every constructor, so all instances log through the most
        /// recently created logger.
        /// </summary>
        private static AgentLog _logger;

        private InstallStatus _installStatus;
        /// <summary>
        /// Gate for status checks. It is false while an install or uninstall is in progress, and
        /// then the check methods return the persisted state instead of running the helper. It
        /// starts true, so a new instance can check at once.
        /// </summary>
        private bool _newInstallationInfoAvailable = true;
        private object lockNewInstallationInfoAvailable = new object();

        public EDRStatusHandler() : base()
        {
            _logger = new AgentLog(log4net.LogManager.GetLogger(typeof(EDRStatusHandler)));
        }

        public InstallStatus CurrentInstallStatus
        {
            get
            {
                // The state is persisted as the enum name, so the getter shows whatever any
                // instance last stored. Enum.Parse throws if the stored text is null or is not a
                // valid InstallStatus.
                return (InstallStatus)Enum.Parse(typeof(InstallStatus), ApplianceConfig.Instance.LwtS1Status);
            }
            set
            {
                _installStatus = value;
                ApplianceConfig.Instance.LwtS1Status = _installStatus.ToString();
            }
        }
        public byte[] DiscoveryDataHash
        {
            get
            {
                return _discoveryDataHash;
            }
            set
            {
                // Compares array references, not contents, so every newly computed hash array
                // replaces the stored one.
                if (value != _discoveryDataHash)
                {
                    _discoveryDataHash = value;
                }
            }
        }

        public bool NewInstallationInfoAvailable
        {
            get
            {
                return _newInstallationInfoAvailable;
            }
            set
            {
                lock (lockNewInstallationInfoAvailable)
                {
                    _newInstallationInfoAvailable = value;
                }
            }
        }
        #region ILwtStatusHandler

        /// <summary>
        /// Hashes the current discovery file and compares it with the hash from the last
        /// SaveDiscoveryData, returning true at the first differing byte. Any failure, such as a
        /// missing file, is logged and yields false.
        /// </summary>
        public bool IsChangedDiscoveryFile()
        {
            try
            {
                using (FileStream openFileFS = File.OpenRead(Path.Combine(Utility.GetTempFolder(), "msp_lwt_edr_discovery.json")))
                {
                    SHA256 sha256 = SHA256.Create("System.Security.Cryptography.SHA256CryptoServiceProvider");
                    byte[] readDiscoveryDataHash = sha256.ComputeHash(openFileFS);

                    int length = DiscoveryDataHash.Length;
                    // The loop stops at the shorter array, so the initial empty hash compares
                    // nothing. Once both hashes are 32-byte SHA-256 values, every byte is checked.
                    for (int index = 0; index < length && index < readDiscoveryDataHash.Length; index++)
                    {
                        if (DiscoveryDataHash[index] != readDiscoveryDataHash[index])
                        {
                            if (_logger.IsDebugEnabled)
                                _logger.DebugFormat("IsChangedDiscoveryFile: true");
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat(" *** ERROR *** Failed to compare discovery file. Error: {0}", e.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Applies a state pushed by the caller. Under the static lock it first sets the gate, then
        /// either persists and sends the pushed state or runs a full check and send. Example:
        /// PendingInstallation closes the gate and is stored and sent with statusDetails; a later
        /// InstallationFailed reopens the gate and replaces it. Exceptions are logged and return
        /// Unknown without storing it.
        /// </summary>
        public InstallStatus UpdateAndSendStatusData(InstallStatus newStatusValue = InstallStatus.CheckStatus, string statusDetails = "", bool isDiscoverAction = true)
        {
            try
            {
                lock (_statusLock)
                {
                    // The gate must be set before the switch. The default path calls
                    // CheckAndSendStatusData, which would skip the check if the gate were still
                    // closed from an earlier pending state.
                    if (newStatusValue == InstallStatus.PendingInstallation || newStatusValue == InstallStatus.Uninstalling)
                        NewInstallationInfoAvailable = false;
                    else
                        NewInstallationInfoAvailable = true;

                    switch (newStatusValue)
                    {
                        case InstallStatus.Unknown:
                        case InstallStatus.PendingInstallation:
                        case InstallStatus.InstallationFailed:
                        case InstallStatus.Uninstalling:
                            _logger.InfoFormat("Current installation status set to [ {0} ] from [ {1} ]", newStatusValue, CurrentInstallStatus);
                            CurrentInstallStatus = newStatusValue;
                            OneDeepComplexTConfig statusUpdate = new OneDeepComplexTConfig("MSP_LWT_S1");
                            statusUpdate.AddComplexValue("install_status", CurrentInstallStatus);
                            statusUpdate.AddComplexValue("status_details", statusDetails);
                            SendComponentStatusUpdate(statusUpdate, _logger);
                            return CurrentInstallStatus;
                        // Installed, NotInstalled, RebootRequired and CheckStatus are not stored
                        // as given. The state is derived from the helper instead, with checkStatus
                        // false, so discovery fields are sent only for a reboot-required install.
                        default:
                            return CheckAndSendStatusData(isDiscoverAction);
                    }
                }
            }
            catch(Exception ex)
            {
                if (_logger != null)
                    _logger.ErrorFormat(
                         "UpdateAndSendStatusData(): Failed to get s1 agent status: {0}",
                         ex.ToString());

                return InstallStatus.Unknown;
            }
        }

        /// <summary>
        /// Runs the same check as CheckAndSendStatusData but sends nothing; it only persists and
        /// returns the derived state. It passes isDiscoverAction as false, so it uses the
        /// isinstalled action once a discovery file exists and the discover action before that.
        /// </summary>
        public InstallStatus CheckInstallStatus()
        {
            try
            {
                // While an install or uninstall is pending, the helper is not run and the
                // persisted state is returned.
                if (NewInstallationInfoAvailable == false)
                {
                    _logger.TraceFormat("CheckStatus process cannot be initiated. The Lwt EDR is currently in the process of being installed/uninstalled. The S1 installation status currently is: {0}", CurrentInstallStatus);
                    return CurrentInstallStatus;  
                }
                string golangLocation;
                string cmd = GetCheckStatusCmd(out golangLocation, false);
                if (string.IsNullOrEmpty(cmd))
                {
                    CurrentInstallStatus = InstallStatus.Unknown;
                    return CurrentInstallStatus;
                }

                string output = ExecuteGolangCmd(cmd, _logger);
                // ExecuteGolangCmd returns an empty string on launch failure.
                if (string.IsNullOrEmpty(output))
                {
                    CurrentInstallStatus = InstallStatus.Unknown;
                    return CurrentInstallStatus;
                }

                // golangLocation is the same temp folder that SaveDiscoveryData hashes. A missing
                // or unreadable file yields an empty DiscoveryJson, whose null fields lead to
                // NotInstalled.
                DiscoveryJson obj = GetDiscoveryData(golangLocation);
                SaveDiscoveryData();
                // Both the installed phrase and a non-empty agent id are required. The
                // not-installed message does not contain the installed phrase, so it cannot match.
                bool isInstalled = output.Contains(LwtEDRKeys.ProcessOutputLWTInstalled) && !string.IsNullOrEmpty(obj.third_party_agent_id);
                // A reboot_required of exactly "true" takes precedence. Example: installed output
                // with an agent id gives Installed with "false" and RebootRequired with "true".
                // Installed output without an agent id gives NotInstalled.
                CurrentInstallStatus = obj.reboot_required == "true" ? InstallStatus.RebootRequired : (isInstalled ? InstallStatus.Installed : InstallStatus.NotInstalled);
            }
            catch (Exception ex)
            {
                if (_logger != null)
                    _logger.ErrorFormat(
                         "*** ERROR *** Failed to get s1 agent status: {0}",
                         ex.ToString());
                CurrentInstallStatus = InstallStatus.Unknown;
            }

            return CurrentInstallStatus;
        }

        /// <summary>
        /// Derives the state like CheckInstallStatus, persists it and sends it with details.
        /// isDiscoverAction picks the helper action, and checkStatus true sends the discovery
        /// fields even when no reboot is pending.
        /// </summary>
        public InstallStatus CheckAndSendStatusData(bool isDiscoverAction = true, bool checkStatus = false)
        {
            string golangLocation;
            OneDeepComplexTConfig statusUpdate = new OneDeepComplexTConfig("MSP_LWT_S1");
            try
            {
                // A closed gate still sends the persisted state, so the receiver learns why no
                // check ran.
                if (NewInstallationInfoAvailable == false)
                {
                    _logger.TraceFormat("CheckStatus process cannot be initiated. The Lwt EDR is currently in the process of being installed/uninstalled. The S1 installation status currently is: {0}", CurrentInstallStatus);
                    statusUpdate.AddComplexValue("install_status", CurrentInstallStatus);
                    statusUpdate.AddComplexValue("status_details", "CheckStatus process cannot be initiated. The Lwt EDR is currently in the process of being installed/uninstalled.");
                    // Update core, if the call fails here then an exception will be thrown
                    SendComponentStatusUpdate(statusUpdate, _logger);
                    return CurrentInstallStatus;
                }
                string cmd = GetCheckStatusCmd(out golangLocation, isDiscoverAction);
                if (string.IsNullOrEmpty(cmd))
                {
                    CurrentInstallStatus = InstallStatus.Unknown;
                    statusUpdate.AddComplexValue("install_status", CurrentInstallStatus);
                    statusUpdate.AddComplexValue("status_details", "Failed to get command line to check S1 status.");
                    // Update core, if the call fails here then an exception will be thrown
                    SendComponentStatusUpdate(statusUpdate, _logger);
                    return CurrentInstallStatus;
                }

                string output = ExecuteGolangCmd(cmd, _logger);
                // This branch fills statusUpdate but returns before sending it, so only the
                // persisted state becomes Unknown.
                if (string.IsNullOrEmpty(output))
                {
                    CurrentInstallStatus = InstallStatus.Unknown;
                    statusUpdate.AddComplexValue("install_status", CurrentInstallStatus);
                    statusUpdate.AddComplexValue("status_details", "Launch process failed for S1 installation status. Failing Execution task.");
                    return CurrentInstallStatus;
                }

                DiscoveryJson obj = GetDiscoveryData(golangLocation);
                SaveDiscoveryData();
                bool isInstalled = output.Contains(LwtEDRKeys.ProcessOutputLWTInstalled) && !string.IsNullOrEmpty(obj.third_party_agent_id);
                CurrentInstallStatus = obj.reboot_required == "true" ? InstallStatus.RebootRequired : (isInstalled ? InstallStatus.Installed : InstallStatus.NotInstalled);
                statusUpdate.AddComplexValue("install_status", CurrentInstallStatus);

                // Example: reboot_required "true" with an installed agent adds the install note
                // and all five fields. "true" without an installed agent adds only the uninstall
                // note. An installed agent without a pending reboot adds the fields only when
                // checkStatus is true.
                if (isInstalled && (CurrentInstallStatus == InstallStatus.RebootRequired || checkStatus))
                {
                    if (CurrentInstallStatus == InstallStatus.RebootRequired)
                    {
                        statusUpdate.AddComplexValue("status_details", "Reboot required after install");
                    }
                    statusUpdate.AddComplexValue("third_party_version", obj.third_party_version);
                    statusUpdate.AddComplexValue("third_party_agent_id", obj.third_party_agent_id);
                    statusUpdate.AddComplexValue("go_module_version", obj.go_module_version);
                    statusUpdate.AddComplexValue("reboot_required", obj.reboot_required);
                    statusUpdate.AddComplexValue("console_url", obj.console_url);
                }
                else
                {
                    // Reaching here with RebootRequired means the agent is not installed, so the
                    // reboot is attributed to an uninstall.
                    if (CurrentInstallStatus == InstallStatus.RebootRequired)
                    {
                        statusUpdate.AddComplexValue("status_details", "Reboot required after uninstall");
                    }
                }
                // Update core, if the call fails here then an exception will be thrown
                SendComponentStatusUpdate(statusUpdate, _logger);
            }
            catch (Exception ex)
            {
                if (_logger != null)
                    _logger.ErrorFormat(
                         "*** ERROR *** Failed to get s1 agent status: {0}",
                         ex.ToString());

                // Failures are still reported as Unknown with the exception text. If this send
                // also throws, the exception leaves the method.
                CurrentInstallStatus = InstallStatus.Unknown;
                statusUpdate.AddComplexValue("install_status", InstallStatus.Unknown);
                statusUpdate.AddComplexValue("status_details", "Failed to get s1 agent status: " + ex.ToString());
                // Update core, if the call fails here then an exception will be thrown
                SendComponentStatusUpdate(statusUpdate, _logger);
                }
            return CurrentInstallStatus;
        }

        /// <summary>
        /// Stores the SHA-256 of the temp-folder discovery file as the baseline for
        /// IsChangedDiscoveryFile. On failure, the previous hash stays.
        /// </summary>
        public void SaveDiscoveryData()
        {
            try
            {
                string discoveryFilePath = Path.Combine(Utility.GetTempFolder(), "msp_lwt_edr_discovery.json");
                SHA256 sha256 = SHA256.Create("System.Security.Cryptography.SHA256CryptoServiceProvider");
                using (FileStream discoveryFile = File.OpenRead(discoveryFilePath))
                {
                    DiscoveryDataHash = sha256.ComputeHash(discoveryFile);
                }
            }
            catch (Exception e)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat(" *** ERROR *** Failed to read discovery file: {0}", e.ToString());
                }
            }
        }

        /// <summary>
        /// Parses the discovery file with Json.NET. Any read or parse error is logged and returns
        /// the initial DiscoveryJson with null fields.
        /// </summary>
        public DiscoveryJson GetDiscoveryData(string golangLocation)
        {
            DiscoveryJson result_obj = new DiscoveryJson();
            try
            {
                string discoveryFilePath = Path.Combine(golangLocation, "msp_lwt_edr_discovery.json");
                using (StreamReader stream = new StreamReader(discoveryFilePath))
                {
                    string discoveryFileContent = stream.ReadToEnd();

                    stream.Close();
                    result_obj = JsonConvert.DeserializeObject<DiscoveryJson>(discoveryFileContent);
                }
            }
            catch (Exception e)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat(" *** ERROR *** Failed to read discovery file: {0}", e.ToString());
                }
            }
            return result_obj;
        }

        /// <summary>
        /// Builds the argument string for the helper and sets golangLocation to the temp folder.
        /// Example: with isDiscoverAction false and a discovery file present, it returns "/c cd
        /// &lt;temp&gt; &amp;&amp; msp-lwt-edr-module.exe status --action=isinstalled"; otherwise
        /// it uses the discover action.
        /// </summary>
        public string GetCheckStatusCmd(out string golangLocation, bool isDiscoverAction = true)
        {
            try
            {
                golangLocation = Utility.GetTempFolder();
                bool isActionCheckStatus = ((File.Exists(Path.Combine(golangLocation, "msp_lwt_edr_discovery.json")) && !isDiscoverAction));
                return
                    string.Join(" ",
                                "/c cd", golangLocation, "&&",
                                isActionCheckStatus ? LwtEDRKeys.CHECK_STATUS_CMD : LwtEDRKeys.STATUS_DISCOVER_CMD);
            }
            catch (Exception ex)
            {
                // The out value must be assigned on every path. Callers treat the empty command as
                // Unknown before they use golangLocation.
                golangLocation = "";
                if (_logger != null)
                    _logger.ErrorFormat(
                       " *** ERROR *** Failed to get cmd string: {0}",
                       ex.ToString());
                return string.Empty;
            }
        }
        #endregion
    }
}
