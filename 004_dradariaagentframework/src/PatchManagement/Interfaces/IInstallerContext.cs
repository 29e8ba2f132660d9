namespace dradaria.agent.framework.PatchManagement.Interfaces
{
    /// <summary>
    /// The state an installer workflow passes through its phases.
    /// </summary>
    public interface IInstallerContext
    {
    }
}
