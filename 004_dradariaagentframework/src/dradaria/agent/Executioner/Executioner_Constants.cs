/*
 * Enumerations that describe an execution job. They cover what the job does, how its command line
 * is formed, where its content comes from, how the download ended, its overall status and its
 * current action.
 */
namespace dradaria.agent.Executioner
{
    /// <summary>
    /// Every enum in this file except ExecutionerAction starts with Invalid or Unknown, so an unset
    /// field, whose default is zero, reads as that value.
    /// </summary>
    public enum ExecutionerContext
    {
        Invalid,
        Execute,
        ArchiveExtract,
        FileCopy
    }

    public enum CommandLineSwitchesType
    {
        Invalid,
        Execute,
        MSI
    }

    public enum DownloadContentType
    {
        Invalid,
        None,
        SIS,
        URL,
        NetworkShare
    }

    public enum ExecutionerDownloadStatus
    {
        Unknown,
        Success,
        FailedRetry,
        Failed,
        NotRequired
    }

    /// <summary>
    /// Download stages come before execution stages, and each stage has will-retry and
    /// will-not-retry failure states.
    /// </summary>
    public enum ExecutionerStatus
    {
        Unknown,
        NotExecuted,
        DownloadInProgress,
        DownloadFailedWillRetry,
        DownloadCompleted,
        DownloadFailedWillNotRetry,
        ExecutionPending,
        ExecutionInProgress,
        ExecutionComplete,
        ExecutionFailedWillRetry,
        ExecutionFailedWillNotRetry,
        ExecutionWaitingForMaintenanceWindow,
        InvalidConfiguration
    }

    public enum ExecutionerAction
    {
        None,
        InitialValidation,
        Download,
        Execute,
        Extract,
        Copy
    }
}
