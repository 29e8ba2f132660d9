/*
 * Contract that LwtModule uses after choosing an integration: check the status locally, check and
 * send it, run the helper, and send updates.
 */
using dradaria.agent.framework;
using dradaria.agent.framework.util;

namespace dradaria.agent.Lwt
{
    public interface ILwtStatusHandler
    {
        InstallStatus CurrentInstallStatus { get; set; }
        InstallStatus CheckInstallStatus();
        InstallStatus CheckAndSendStatusData(bool isDiscoverAction = true, bool checkStatus = false);
        void SendComponentStatusUpdate(OneDeepComplexTConfig componentUpdateData, IAgentLog logger);
        string ExecuteGolangCmd(string cmd, IAgentLog logger);
    }
}
