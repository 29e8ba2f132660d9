using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.PatchManagement.Searchers.WUAScannerWrapper;
using dradaria.agent.framework.PatchManagement.Utilities;
using dradaria.agent.framework.WindowsUpdate.LocalUpdates;
using dradaria.agent.framework.util;
using Microsoft.Win32;
using Scanner = dradaria.agent.framework.PatchManagement.Searchers.WUAScannerWrapper.WUAScannerWrapper;

namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// Searches Windows Update through the scanner program (WUAScanner.exe), adds what the machine
    /// records as installed (LocalUpdate) and keeps the asset and patch modules in step
    /// (SyncComponents). The error of the last search is kept in DiscoveryConfig.WuaError.
    /// </summary>
    public class WindowsUpdate : IWindowsUpdate
    {
        private static readonly WindowsUpdate _instance = new WindowsUpdate();

        public static WindowsUpdate Instance { get { return _instance; } }

        private readonly AgentLog _logger = AgentLog.GetLogger(AgentLog.LoggerType.WindowsUpdate);
        private readonly Utilities _ut = new Utilities();

        private WindowsUpdate()
        {
        }

        /// <summary>
        /// The updates not installed. Throws with the scanner's error text, which is also kept as
        /// DiscoveryConfig.WuaError (emptied by a search that succeeds).
        /// </summary>
        public UpdateResult Updates(WindowsUpdateClient client, bool waitingClient)
        {
            var parameters = new WUAScannerParameters
            {
                SearchTimeoutInMinutes = (int)DiscoveryConfig.Instance.WUATimeOutInMins,
                IsPmDisabled = !InstallUtil.IsPatchManagementEnabled(),
                OnlyUseWsus = InstallUtil.Instance.OnlyUseWSUS()
            };
            List<PatchMetadata> metadata;
            try
            {
                metadata = new Scanner(_logger).Scan(parameters);
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("WU::Updates => {0}", ex.Message);
                SetWuaError(ex.Message);
                throw;
            }
            SetWuaError(string.Empty);

            List<UpdateInfo> updates = metadata.Select(ConvertToUpdateInfo).ToList();
            new LocalUpdate().GetInstalledUpdates(ref updates);
            string wsus = _ut.IsUsingWSUS() ? (string)Registry.GetValue(Utilities.WindowsUpdatePolicyKey, "WUServer", string.Empty) : string.Empty;
            var result = new UpdateResult { Updates = updates.ToArray(), Url = wsus };
            new SyncComponents().Sync(client, ref result, waitingClient);
            result.Updates = result.Updates.Where(u => !u.IsInstalled).ToArray();
            _logger.DebugFormat("WU::Updates => {0} of {1} updates not installed", result.Updates.Length, updates.Count);
            return result;
        }

        /// <summary>
        /// The list the asset or patch module saved last.
        /// </summary>
        public UpdateResult SerializedUpdates(WindowsUpdateClient client)
        {
            return new SyncComponents().GetSerializedUpdates();
        }

        public bool IsRebootAfterLastInstall()
        {
            return new WindowsUpdateLogMonitor(_logger).IsRebootAfterLastInstall();
        }

        private void SetWuaError(string error)
        {
            if (DiscoveryConfig.Instance.WuaError == error)
            {
                return;
            }
            DiscoveryConfig.Instance.WuaError = error;
            DiscoveryConfig.Instance.WuaErrorUpdateTime = Utility.GetCurrentTimeString();
            DiscoveryConfig.Instance.Save();
        }

        /// <summary>
        /// The category is the update's classification ("Security Updates" is Security), Unknown
        /// for any other; the status and date come from the update's install history.
        /// </summary>
        private UpdateInfo ConvertToUpdateInfo(PatchMetadata patch)
        {
            var category = Category.Unknown;
            foreach (Category c in Enum.GetValues(typeof(Category)))
            {
                if (_ut.ConvertCategoryToString(c) == patch.Classification)
                {
                    category = c;
                }
            }
            return new UpdateInfo
            {
                UpdateId = patch.Guid,
                Title = patch.Title,
                Description = patch.Description,
                KbArticleIDs = patch.Kbid == null ? new string[0] : new[] { patch.Kbid },
                MoreInfoUrLs = string.IsNullOrEmpty(patch.InfoUrls) ? new string[0] : patch.InfoUrls.Split(','),
                Category = category,
                CategoryString = _ut.ConvertCategoryToString(category),
                Status = patch.HistoricalUpdateStatus,
                SearchSource = SearchSource.Wua,
                IsInstalled = patch.IsInstalled,
                IsThirdParty = patch.IsThirdParty,
                ReleaseDate = DateTime.Parse(patch.CreationDate, CultureInfo.InvariantCulture),
                Date = patch.HistoricalDate
            };
        }
    }
}
