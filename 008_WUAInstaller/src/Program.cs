using System;
using dradaria.agent.framework;
using dradaria.agent.framework.PatchManagement.Installers.WUAInstallerWrapper;

namespace WUAInstaller
{
    /// <summary>
    /// Started by WUAInstallerWrapper with the parameters file it wrote (WUAInstallerParameters.xml in
    /// the patch-management folder, where WUAInstallerParametersProvider reads it) as its argument.
    /// The approvals go back, with each one's results, in WUAInstallerResult.xml.
    /// </summary>
    class Program
    {
        private static readonly IAgentLog _logger = new AgentLog(log4net.LogManager.GetLogger("WUAInstaller"), true);

        static void Main()
        {
            var parameters = new WUAInstallerParametersProvider(_logger).Load();
            var result = new WUAInstallerResult { Approvals = parameters.Approvals };
            try
            {
                new Installer(_logger, parameters.OnlyUseWsus, parameters.IsAllowedToGoDirect, parameters.IgnoreSucceededWithErrorsResultCode).Execute(parameters.Approvals);
            }
            catch (OutOfMemoryException ex)
            {
                _logger.ErrorFormat("WUAInstaller => out of memory. {0}", ex);
                result.OomExceptionOccured = true;
            }
            new WUAInstallerResultProvider(_logger).Save(result);
        }
    }
}
