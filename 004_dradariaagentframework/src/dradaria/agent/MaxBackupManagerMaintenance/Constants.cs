/*
 * Enumerations for backup manager maintenance: install switch kinds, the maintenance context,
 * install versus upgrade downloads, installation status, the current action and the download
 * result.
 */
namespace dradaria.agent.MaxBackupManagerMaintenance
{
    public enum InstallSwitchesType
    {
        Invalid,
        InstallTakeover,
        Reinstall,
        InvalidReinstallParameters
    }

    public enum MaintenanceExecutionContext
    {
        Maintenance,
        TakeoverInstall,
        Uninstall
    }

    /// <summary>
    /// Shares its name with the DownloadContentType in dradaria.agent.Executioner but has different
    /// members. Code that imports both namespaces must qualify the name.
    /// </summary>
    public enum DownloadContentType
    {
        Install,
        Upgrade
    }

    /// <summary>
    /// The explicit numbers 0 through 19 fix each status's integer value. Reordering members
    /// therefore leaves casts to and from int unchanged, and any new member needs an unused number.
    /// </summary>
    public enum MaxBmInstallationStatus
    {
        Unknown = 0,
        NotInstalled = 1,

        UninstallFailed = 2,

        Installing = 3,
        InstallationScheduled = 4,
        BackupInProgress = 5,
        InstallingDownloadInProgress = 6,
        DownloadFailed = 7,
        InstallingDownloadCompleted = 8,
        Installed = 9,
        InstallationFailed = 10,
        InstallationPending = 11,
        InitialValidationFailed = 12,
        UpgradingDownloadInProgress = 13,
        UpgradingDownloadCompleted = 14,
        Upgrading = 15,
        UpgradeFailed = 16,
        UpgradeScheduled = 17,
        TakeoverFailed = 18,
        ReinstallFailed = 19
    }

    public enum MaxBmInstallationCurrentAction
    {
        None,
        Downloading,
        Uninstalling,
        InitialValidation,
        Installing,
        Upgrading
    }

    /// <summary>
    /// Success is the first member, so it is the default value of an unset field.
    /// </summary>
    public enum MaxBmDownloadStatus
    {
        Success,
        Failed,
        Required,
        NotRequired
    }
}
