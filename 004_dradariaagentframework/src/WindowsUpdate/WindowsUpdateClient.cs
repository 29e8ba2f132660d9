namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// Who asks for the updates; only the asset and patch modules keep their lists in step
    /// (SyncComponents).
    /// </summary>
    public enum WindowsUpdateClient
    {
        Microsoft,
        AssetModule,
        PatchModule
    }
}
