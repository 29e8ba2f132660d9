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

        public AgentLog Logger { get; private set; }

        private InstallMngr()
        {
            Logger = new AgentLog(LogManager.GetLogger(typeof(InstallMngr)), null, null);
        }
    }
}
