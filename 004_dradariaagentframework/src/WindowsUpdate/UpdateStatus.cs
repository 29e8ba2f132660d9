namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// State of an update: from the search and its install history (PatchMetadata, the searchers),
    /// the local install records and the patch monitor.
    /// </summary>
    public enum UpdateStatus
    {
        Unknown,
        NotInstalled,
        Installed,
        InstalledWithError,
        Aborted,
        Failed,
        InProgress,
        Offline,
        Detected,
        Downloaded,
        Error,
        KnownBadUpdate
    }
}
