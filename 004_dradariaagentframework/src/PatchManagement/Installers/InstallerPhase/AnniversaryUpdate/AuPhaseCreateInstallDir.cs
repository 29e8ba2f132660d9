/*
 * Derives the install directory as "install" under the context's run directory, creates it, and
 * removes it again on clean-up. ProcessContext writes InstallDir into the shared context, and
 * PhaseExecute and PhaseCleanUp then read it from there. With RunDir "C:\run" the directory
 * becomes "C:\run\install".
 */
using System;
using System.IO;
using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;

namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate
{
    public class AuPhaseCreateInstallDir : AbstractAnniversaryUpdatePhase
    {
        public AuPhaseCreateInstallDir(IInstallerPhaseFunctionProvider functionProvider, IAgentLog logger)
            : base(functionProvider, logger)
        {
        }

        protected override void ProcessContext(AnniversaryUpdateContext context)
        {
            // RunDir has to be in the context already; without it no path can be built, and this
            // phase fails before anything is created.
            if (context.RunDir == null)
            {
                throw new ArgumentNullException("RunPath");
            }
            context.InstallDir = Path.Combine(context.RunDir, "install");
        }

        protected override bool PhaseExecute(AnniversaryUpdateContext context)
        {
            return FunctionProvider.CreateDirectory(context.InstallDir);
        }

        protected override bool PhaseCleanUp(AnniversaryUpdateContext context)
        {
            return FunctionProvider.RemoveDirectory(context.InstallDir);
        }
    }
}
