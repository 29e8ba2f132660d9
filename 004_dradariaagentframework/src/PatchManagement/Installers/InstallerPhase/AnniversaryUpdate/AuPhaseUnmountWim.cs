/*
 * Runs DISM to unmount the image at the mount directory, discarding any changes. It needs
 * DismExecutable and MountDir already in the context. It runs both as a workflow step after the
 * copy and from the mount phase's clean-up; its own clean-up has nothing to undo and always
 * succeeds.
 */
using System;
using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;

namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate
{
    public class AuPhaseUnmountWim : AbstractAnniversaryUpdatePhase
    {
        /// <summary>
        /// Only the mount directory fills {0}; unmounting needs no WIM path.
        /// </summary>
        public const string ArgumentFormat = "/unmount-wim /mountdir:\"{0}\" /discard";

        public AuPhaseUnmountWim(IInstallerPhaseFunctionProvider functionProvider, IAgentLog logger)
            : base(functionProvider, logger)
        {
        }

        protected override void ProcessContext(AnniversaryUpdateContext context)
        {
            if (context.DismExecutable == null)
            {
                throw new ArgumentNullException("WimFilePath");
            }
            if (context.MountDir == null)
            {
                throw new ArgumentNullException("MountPath");
            }
        }

        protected override bool PhaseExecute(AnniversaryUpdateContext context)
        {
            return FunctionProvider.RunProcess(context.DismExecutable, ShortTaskTimeout, ArgumentFormat, context.MountDir);
        }

        protected override bool PhaseCleanUp(AnniversaryUpdateContext context)
        {
            return true;
        }
    }
}
