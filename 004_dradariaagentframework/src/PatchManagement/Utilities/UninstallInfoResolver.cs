/*
 * Chooses the uninstall strategy from the OS version. A major version below 6 gets the spuninst
 * strategy. Otherwise the DISM strategy is used when Utility.IsWin10AndAbove returns true, and the
 * WUSA strategy when it does not. Each call returns a new instance.
 */
using System;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    internal class UninstallInfoResolver
    {
        public static IUninstallInfo Resolve(IAgentLog logger)
        {
            if (Environment.OSVersion.Version.Major < 6)
            {
                logger.Debug("UninstallInfoResolver => Resolved 'SPUninstUninstallInfo'.");
                return new SPUninstUninstallInfo(logger);
            }
            else if (Environment.OSVersion.Version.Major >= 6)
            {
                // This check alone separates the DISM strategy from the WUSA strategy once the
                // major version is 6 or higher.
                if (Utility.IsWin10AndAbove(logger))
                {
                    logger.Debug("UninstallInfoResolver => Resolved 'DismUninstallInfo'.");
                    return new DismUninstallInfo(logger);
                }
                else
                {
                    logger.Debug("UninstallInfoResolver => Resolved 'WusaUninstallInfo'.");
                    return new WusaUninstallInfo(logger);
                }
            }
            else
            {
                throw new ArgumentException("UninstallInfoResolver => Couldn't resolve 'IUninstallInfo'. Version.Major: " + Environment.OSVersion.Version.Major);
            }
        }
    }
}
