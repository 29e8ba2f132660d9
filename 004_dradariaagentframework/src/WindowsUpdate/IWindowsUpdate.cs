namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// The updates of this machine for the patch monitor and the asset side.
    /// </summary>
    public interface IWindowsUpdate
    {
        UpdateResult Updates(WindowsUpdateClient client, bool waitingClient);
        UpdateResult SerializedUpdates(WindowsUpdateClient client);
        bool IsRebootAfterLastInstall();
    }
}
