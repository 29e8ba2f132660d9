/*
 * Enumerations for network path maintenance: the actions the maintenance code can take and the
 * installation states it tracks.
 */
namespace dradaria.agent.NetPathMaintenance
{
    public enum MaintenanceAction
    {
        ScheduleNotification,
        NetPathMaintTimerAction,
        Install,
        Uninstall
    }

    /// <summary>
    /// NOT_INSTALLED is first, so it is the default value of an unset status.
    /// </summary>
    public enum NetPathInstallationStatus
    {
        NOT_INSTALLED,
        INSTALL_INPROGRESS,
        INSTALLED,
        INSTALL_FAILED,
        DOWNLOAD_COMPLETED,
        DOWNLOAD_FAILED,
        INSTALL_SCHEDULED,
        UNINSTALL_FAILED
    }
}
