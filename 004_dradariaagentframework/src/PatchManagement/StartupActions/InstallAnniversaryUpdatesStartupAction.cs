using dradaria.agent.framework.StartupActionsMngr;

namespace dradaria.agent.framework.PatchManagement.StartupActions
{
    /// <summary>
    /// Resumes the feature upgrade of this patch after the reboot that its prerequisite check
    /// asked for.
    /// </summary>
    public class InstallAnniversaryUpdatesStartupAction : StartupAction
    {
        public string PatchGuid { get; set; }
    }
}
