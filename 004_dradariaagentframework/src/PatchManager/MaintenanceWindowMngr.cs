using dradaria.agent.framework.PatchManagement.Utilities;

namespace dradaria.agent.PatchManager
{
    /// <summary>
    /// The engine's maintenance windows, as it records them in PatchConfig.xml.
    /// </summary>
    public class MaintenanceWindowMngr
    {
        private static readonly MaintenanceWindowMngr _instance = new MaintenanceWindowMngr();

        public static MaintenanceWindowMngr Instance { get { return _instance; } }

        private MaintenanceWindowMngr()
        {
        }

        /// <summary>
        /// The agent has been through an install window (PatchConfig.xml
        /// &lt;AgentCompletedInstalledMaintenanceWindow&gt;).
        /// </summary>
        public bool AgentCompletedInstalledMaintenanceWindow()
        {
            return ConfigUtil.GetPatchConfigValue<bool>("AgentCompletedInstalledMaintenanceWindow");
        }
    }
}
