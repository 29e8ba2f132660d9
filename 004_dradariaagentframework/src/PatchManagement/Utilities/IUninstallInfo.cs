using System.Diagnostics;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    /// <summary>
    /// Represens an interface to get command and related custom exit codes
    /// during Uninstall a patch.
    /// </summary>
    internal interface IUninstallInfo
    {

        /// <summary>
        /// Get Command and its argument to invoke an un-install patch.
        /// </summary>
        /// <param name="metric">needed if argument is dynamically evaluating from the given metric.</param>
        /// <returns> Command and its argument</returns>
        ProcessStartInfo GetProcessStartInfo(Metric metric);

        /// <summary>
        /// If patch do not support silent installing it needs
        /// showing dialog to user.
        /// </summary>
        /// <param name="metric">if has expressive abstraction
        /// useslog url to read *na_log.txt from the log-url</param>
        /// <returns>message or empty</returns>
        string ReadEventLogMessage(Metric metric);

        /// <summary>
        /// Check if Exit code represents a Restart request of the patch
        /// </summary>
        /// <param name="exitCode">Exit Code</param>
        /// <returns>True if device need to Restart</returns>
        bool CheckExitCodeForRestart(int exitCode);

        /// <summary>
        /// Check if Exit code represents an existing installation
        /// </summary>
        /// <param name="exitCode">Exit Code</param>
        /// <returns>True if installation detected for the patch.</returns>
        bool CheckExitCodeForExistingInstallation(int exitCode);
    }
}
