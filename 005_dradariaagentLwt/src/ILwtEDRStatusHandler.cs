/*
 * Defines the EDR install states and the status operations that EDRStatusHandler exposes: pushing
 * a state, checking and sending, and tracking discovery-file changes.
 */
namespace dradaria.agent.Lwt
{
    /// <summary>
    /// CheckStatus, the default request value, makes UpdateAndSendStatusData run a check instead of
    /// storing a state.
    /// </summary>
    public enum InstallStatus { Unknown, NotInstalled, PendingInstallation, Installed, InstallationFailed, Uninstalling, RebootRequired, CheckStatus };
    public interface ILwtEDRStatusHandler
    {
        InstallStatus CurrentInstallStatus { get; set; }
        InstallStatus UpdateAndSendStatusData(InstallStatus newStatusValue = InstallStatus.CheckStatus, string statusDetails = "", bool isDiscoverAction = true);
        InstallStatus CheckAndSendStatusData(bool isDiscoverAction = true, bool checkStatus = false);
        InstallStatus CheckInstallStatus();
        bool IsChangedDiscoveryFile();
        void SaveDiscoveryData();
    }
}
