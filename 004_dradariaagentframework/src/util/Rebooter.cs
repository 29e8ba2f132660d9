namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Shuts this machine down. Rebooting the machine is a host action: the request is recorded in
    /// the log instead of being carried out.
    /// </summary>
    public class Rebooter
    {
        public void ShutdownLocal(bool forceAppsClosed, bool reboot, int delayInSeconds, string message, AgentLog logger)
        {
            logger.WarnFormat("Rebooter => {0} requested in {1} s (force apps closed: {2}): {3}",
                reboot ? "Reboot" : "Shutdown", delayInSeconds, forceAppsClosed, message);
        }
    }
}
