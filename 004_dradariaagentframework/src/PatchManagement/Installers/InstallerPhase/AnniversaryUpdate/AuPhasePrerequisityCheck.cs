/*
 * Decides whether the upgrade may proceed. It warns about a leftover setup directory, requires the
 * ESD file to exist and at least 20 GB to be free, and stops when the reboot-required flag is set.
 * On a first attempt with the flag set, it asks the provider for a pre-install reboot and returns
 * false. On a resumed attempt the same flag is logged as an error and the upgrade is cancelled.
 * Cleanup has nothing to undo and always reports success.
 */
namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate
{
    using System;
    using System.IO;

    using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;

    public class AuPhasePrerequisityCheck : AbstractAnniversaryUpdatePhase
    {
        public AuPhasePrerequisityCheck(IInstallerPhaseFunctionProvider functionProvider, IAgentLog logger)
            : base(functionProvider, logger)
        {
        }

        protected override void ProcessContext(AnniversaryUpdateContext context)
        {
            // PatchGuid is needed for the log lines and the reboot request. Both null checks
            // throw, which the base turns into a false result.
            if (context.PatchGuid == null)
            {
                throw new ArgumentNullException("PatchGuid");
            }
            if (context.EsdFile == null)
            {
                throw new ArgumentNullException("EsdFile");
            }
        }

        protected override bool PhaseExecute(AnniversaryUpdateContext context)
        {
            // This check only logs warnings and never fails the phase.
            CheckPreviousAttempt();

            // A missing file throws rather than returning false, and the base catches it. The disk
            // check is skipped in that case because of the short-circuit.
            if (!InstallationFilesExist(context.EsdFile) || !DiskSpaceCheck())
            {
                return false;
            }

            if (FunctionProvider.GetRebootRequiredFlag())
            {
                // A resumed install requests no second reboot, and the phase simply fails.
                if (context.IsInstallationResumed)
                {
                    _logger.ErrorFormat("AuPhasePrerequisityCheck => device was rebooted, but 'Reboot Required' flag is still set. Cancelling upgrade [{0}].", context.PatchGuid);
                }
                else
                {
                    _logger.WarnFormat("AuPhasePrerequisityCheck => !!! 'Reboot Required' flag detected. Restart is required to proceed with the upgrade [{0}]. !!!", context.PatchGuid);
                    // The phase still returns false after requesting the reboot, so the workflow
                    // stops at this phase.
                    FunctionProvider.InitiatePreInstallReboot(context.PatchGuid);
                }
                return false;
            }
            return true;
        }

        protected override bool PhaseCleanUp(AnniversaryUpdateContext context)
        {
            // No need to clean up anything.
            return true;
        }

        private void CheckPreviousAttempt()
        {
            // The path is fixed to drive C, whatever the system drive is.
            const string c_AnniversaryUpdateTempDirectory = "C:\\$WINDOWS.~BT\\";
            if (Directory.Exists(c_AnniversaryUpdateTempDirectory))
            {
                _logger.WarnFormat("AnniversaryUpdatesInstaller => Detected existing directory [{0}]. Installation may fail.", c_AnniversaryUpdateTempDirectory);
                _logger.WarnFormat("    Check registry: [HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\WIMMount\\Mounted Images] - existing mount to [{0}] can cause failing upgrade with exit code 50.", c_AnniversaryUpdateTempDirectory);
            }
        }

        /// <summary>
        /// Returns true or throws, and never returns false.
        /// </summary>
        private bool InstallationFilesExist(string esdFile)
        {
            if (!FunctionProvider.CheckFile(esdFile))
            {
                throw new ArgumentException($"Missing installation file: {esdFile}");            
            }
            return true;
        }

        private bool DiskSpaceCheck()
        {
            // The value is in gigabytes and is passed unchanged to the provider's disk check.
            const int requiredSpaceForUpgradeInGb = 20;
            if (!FunctionProvider.CheckAvailableDiskSize(requiredSpaceForUpgradeInGb))
            {
                _logger.ErrorFormat("AuPhasePrerequisityCheck => not enough space to upgrade (required:{0} [GB])", requiredSpaceForUpgradeInGb);
                return false;
            }
            return true;
        }
    }
}
