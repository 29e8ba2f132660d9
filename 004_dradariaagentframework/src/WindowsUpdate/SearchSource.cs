namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// Where an update was found: the Windows Update search, WMI or the registry.
    /// </summary>
    public enum SearchSource
    {
        Wua,
        Wmi,
        Registry
    }
}
