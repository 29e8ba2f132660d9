using System;
using dradaria.agent.framework.PatchManagement.Managers;
using dradaria.agent.framework.PatchManagement.Utilities;

namespace dradaria.agent.PatchManager
{
    /// <summary>
    /// The agent's patch engine as the patch monitor sees it: the settings, state and schedule the
    /// engine keeps in PatchConfig.xml (config folder; one element under the root per value, read
    /// afresh each time) and the approvals manager's install schedule:
    /// &lt;PatchConfig&gt;&lt;PatchManagementEnabled&gt;true&lt;/PatchManagementEnabled&gt;
    /// &lt;ThirdPartyPatchManagementEnabled&gt; &lt;InstallingUpdates&gt; &lt;DownloadingUpdates&gt;
    /// &lt;ProbeCacheTimeoutInMins&gt; &lt;DownloadSource&gt; (a probe) &lt;NextDetection&gt;
    /// &lt;NextAssetDetection&gt; &lt;NextInstall&gt; (times, 2024-05-01 22:00:00) ...&lt;/PatchConfig&gt;.
    /// A value not set is false, 0 or none.
    /// </summary>
    public class PatchManager
    {
        private static readonly PatchManager _instance = new PatchManager();

        public static PatchManager Instance { get { return _instance; } }

        private PatchManager()
        {
        }

        public bool IsPatchManagementEnabled
        {
            get { return InstallUtil.IsPatchManagementEnabled(); }
        }

        public bool IsThirdPartyPatchManagementEnabled
        {
            get { return ConfigUtil.GetPatchConfigValue<bool>("ThirdPartyPatchManagementEnabled"); }
        }

        /// <summary>
        /// An install window is installing approved patches.
        /// </summary>
        public bool InstallingUpdates
        {
            get { return ConfigUtil.GetPatchConfigValue<bool>("InstallingUpdates"); }
        }

        public bool DownloadingUpdates
        {
            get { return ConfigUtil.GetPatchConfigValue<bool>("DownloadingUpdates"); }
        }

        /// <summary>
        /// A patch the probe has not cached within ProbeCacheTimeoutInMins minutes (above 0) is
        /// downloaded from its vendor (Windows Update) instead.
        /// </summary>
        public bool IsProbeCacheTimeoutEnabled
        {
            get { return ConfigUtil.GetPatchConfigValue<int>("ProbeCacheTimeoutInMins") > 0; }
        }

        /// <summary>
        /// The probe patches are downloaded from; null when there is none.
        /// </summary>
        public string DownloadSource
        {
            get
            {
                string probe = ConfigUtil.GetPatchConfigValue<string>("DownloadSource");
                return string.IsNullOrEmpty(probe) ? null : probe;
            }
        }

        /// <summary>
        /// The next patch detection (scan) of the engine.
        /// </summary>
        public DateTime? NextDetectionEvent
        {
            get { return ConfigUtil.GetPatchConfigValue<DateTime?>("NextDetection"); }
        }

        /// <summary>
        /// The next asset discovery, which also detects patches while patch management is off.
        /// </summary>
        public DateTime? NextAssetDetectionEvent
        {
            get { return ConfigUtil.GetPatchConfigValue<DateTime?>("NextAssetDetection"); }
        }

        /// <summary>
        /// The start of the next install window.
        /// </summary>
        public DateTime? NextInstallEvent
        {
            get { return ConfigUtil.GetPatchConfigValue<DateTime?>("NextInstall"); }
        }

        /// <summary>
        /// Approved patches are installed at once rather than in an install window.
        /// </summary>
        public bool WillInstallPatchesImmediately()
        {
            return ApprovalsMngr.Instance.InstallSchedule;
        }
    }
}
