/*
 * Installs a patch by running its downloaded executable silently with "/q /norestart" and mapping
 * the exit code, read as an msiexec error code, onto the patch record. InstallerBase launches the
 * process and waits for it. This class supplies the start info and interprets each exit code.
 * Codes fall into a reboot set, a recache set and a success set, and any other code records an
 * unsupported-code error. "MsiExeInstaller" is passed to the base as the name that prefixes every
 * log line.
 */
namespace dradaria.agent.framework.PatchManagement.Installers
{
    using ErrorCodes;
    using System.Diagnostics;
    using Objects;
    using System.Collections.Generic;

    /// <remarks>
    /// Resource: 
    /// https://docs.microsoft.com/en-us/windows/win32/msi/error-codes
    /// </remarks>
    internal class ExeInstaller : InstallerBase
    {
        private readonly ICollection<int> _successExitCodes = new List<int> { MsiExecErrorCodes.ERROR_SUCCESS }; /** The installation ran to completion */
        private readonly ICollection<int> _rebootExitCodes = new List<int> { MsiExecErrorCodes.ERROR_SUCCESS_REBOOT_INITIATED, MsiExecErrorCodes.ERROR_SUCCESS_REBOOT_REQUIRED }; /** Reboot is required for the installation to continue. */
        private readonly ICollection<int> _rechacheExitCodes = new List<int> { MsiExecErrorCodes.ERROR_INVALID_DATA, MsiExecErrorCodes.ERROR_BAD_CONFIGURATION,
            MsiExecErrorCodes.ERROR_INSTALL_SOURCE_ABSENT, MsiExecErrorCodes.ERROR_INSTALL_PACKAGE_OPEN_FAILED, MsiExecErrorCodes.ERROR_INSTALL_PACKAGE_INVALID }; /** These errors may be solved by removing and redownloading the files to recache. */

        public ExeInstaller(IAgentLog logger) : 
            base(logger, "MsiExeInstaller")
        {
        }

        /// <summary>
        /// Logs a readable message for the code only when it is in the recache set, and otherwise
        /// stays silent.
        /// </summary>
        private bool ErrorRequiresRecache(int exitCode)
        {
            if (_rechacheExitCodes.Contains(exitCode))
            {
                _logger.WarnFormat("{0} => recache file required [{1}]", InstallerName, MsiExecErrorCodesHelper.GetErrorMessage(exitCode));
                return true;
            }
            return false;
        }

        protected override ProcessStartInfo GetInstallProcessStartInfo(string filePath)
        {
            // UseShellExecute is false so the file is started directly as a program, and
            // CreateNoWindow keeps any console hidden.
            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                FileName = filePath,
                Arguments = "/q /norestart",
                CreateNoWindow = true,
                UseShellExecute = false
            };
            return processStartInfo;
        }

        protected override void ProcessInstallationResult(Metric metric, int exitCode, out bool rebootRequired)
        {
            rebootRequired = false;

            // Reboot codes are checked first and return without touching Error, so the base still
            // marks the patch Complete but reports rebootRequired as true.
            if (_rebootExitCodes.Contains(exitCode))
            {
                rebootRequired = true;
                return;
            }

            // Setting a non-empty Error together with RecacheFiles makes the base put the patch
            // back to OnSchedule.
            if(ErrorRequiresRecache(exitCode))
            {
                metric.RecacheFiles = true;
                metric.Error = "Recache files required";
                return;
            }

            // A code that is in none of the three sets leaves RecacheFiles unchanged but fills
            // Error, so the patch also ends OnSchedule.
            if (!_successExitCodes.Contains(exitCode))
            {
                metric.Error = $"Installation finished with unsupported exit code [{exitCode}].";
                _logger.WarnFormat("{0} => Installation finished with unsupported exit code [{1}] for patch [{2}] {3}.",
                    InstallerName, exitCode, metric.Guid, metric.Title);
            }
        }
    }
}
