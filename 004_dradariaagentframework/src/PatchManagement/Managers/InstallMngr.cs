using log4net;

namespace dradaria.agent.framework.PatchManagement.Managers
{
    /// <summary>
    /// The patch-install manager. Every manager logs through its Logger (the patch log).
    /// </summary>
    public class InstallMngr : Mngr
    {
        private static readonly InstallMngr _instance = new InstallMngr();

        public static InstallMngr Instance { get { return _instance; } }

        /// <summary>
        /// Set before Mngr's constructor runs, so that constructor can log through the instance
        /// being built (Instance is still null then).
        /// </summary>
        public AgentLog Logger { get; } = new AgentLog(LogManager.GetLogger(typeof(InstallMngr)), null, null);

        /// <summary>
        /// An install of this process left the machine needing a reboot.
        /// </summary>
        public bool RebootRequired { get; set; }

        private InstallMngr()
        {
        }
    }
}
