using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;
using dradaria.agent.framework.StartupActionsMngr;

namespace dradaria.agent.framework.PatchManagement.StartupActions
{
    /// <summary>
    /// Removes what the feature upgrade left (the paths in its context) after the reboot that
    /// setup makes.
    /// </summary>
    public class CleanupAnniversaryUpdatesInstallationStartupAction : StartupAction
    {
        public AnniversaryUpdateContext Context { get; set; }
    }
}
