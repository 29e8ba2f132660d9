/*
 * Runs DISM to mount image index 1 of the exported WIM read-only onto the mount directory, and on
 * clean-up unmounts it by running the unmount phase itself. It reads WimFile, MountDir and
 * DismExecutable, which earlier phases put in the context, and sets nothing new.
 */
using System;
using System.IO;
using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;

namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate
{
    public class AuPhaseMountImage : AbstractAnniversaryUpdatePhase
    {
        /// <summary>
        /// {0} is the WIM file and {1} the mount directory; /ReadOnly mounts the image without
        /// write access.
        /// </summary>
        public const string ArgumentFormat = "/Mount-Wim /WimFile:\"{0}\" /index:1 /MountDir:\"{1}\" /ReadOnly";

        public AuPhaseMountImage(IInstallerPhaseFunctionProvider functionProvider, IAgentLog logger)
            : base(functionProvider, logger)
        {
        }

        protected override void ProcessContext(AnniversaryUpdateContext context)
        {
            if (context.WimFile == null)
            {
                throw new ArgumentNullException("WimFilePath");
            }
            if (context.MountDir == null)
            {
                throw new ArgumentNullException("MountPath");
            }
            if (context.DismExecutable == null)
            {
                throw new ArgumentNullException("MountPath");
            }
        }

        protected override bool PhaseExecute(AnniversaryUpdateContext context)
        {
            return FunctionProvider.RunProcess(context.DismExecutable, ShortTaskTimeout, ArgumentFormat, context.WimFile, context.MountDir);
        }

        protected override bool PhaseCleanUp(AnniversaryUpdateContext context)
        {
            if (context.MountDir == null)
            {
                throw new ArgumentNullException("MountDir");
            }

            // If the mount directory is already gone there is nothing to unmount, so the clean-up
            // counts as done.
            if (!Directory.Exists(context.MountDir))
            {
                _logger.WarnFormat("CleanUp: Directory {0} does not exists. Skipping.", context.MountDir);
                return true;
            }

            try
            {
                // A fresh unmount phase, with the same provider and logger, runs on this context,
                // so the unmount goes the same way as in the normal workflow. Any exception it
                // throws is logged as a warning and turns the clean-up into a failure.
                var unmountWimPhase = new AuPhaseUnmountWim(FunctionProvider, _logger);
                unmountWimPhase.Execute(context);
            }
            catch (Exception ex)
            {
                _logger.WarnFormat("CleanUp failed on exception: {0}", ex);
                return false;
            }

            return true;
        }
    }
}
