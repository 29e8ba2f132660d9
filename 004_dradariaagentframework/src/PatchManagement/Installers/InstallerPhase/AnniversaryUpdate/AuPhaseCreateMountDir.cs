/*
 * Derives a mount directory named "mnt" under the run directory, stores it in the context as
 * MountDir, creates it, and removes it on clean-up. The mount and unmount phases later read the
 * MountDir set here. With RunDir "C:\run" it is "C:\run\mnt".
 */
using System;
using System.IO;
using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;

namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate
{
    public class AuPhaseCreateMountDir : AbstractAnniversaryUpdatePhase
    {
        public AuPhaseCreateMountDir(IInstallerPhaseFunctionProvider functionProvider, IAgentLog logger)
            : base(functionProvider, logger)
        {
        }

        protected override void ProcessContext(AnniversaryUpdateContext context)
        {
            if (context.RunDir == null)
            {
                throw new ArgumentNullException("RunPath");
            }
            context.MountDir = Path.Combine(context.RunDir, "mnt");
        }

        protected override bool PhaseExecute(AnniversaryUpdateContext context)
        {
            return FunctionProvider.CreateDirectory(context.MountDir);
        }

        protected override bool PhaseCleanUp(AnniversaryUpdateContext context)
        {
            return FunctionProvider.RemoveDirectory(context.MountDir);
        }
    }
}
