/*
 * Builds SourcesDir as "sources" inside InstallDir, creates that directory, and removes it on
 * clean-up. InstallDir must already be in the context, so this phase has to follow the one that
 * sets it. "C:\run\install" gives "C:\run\install\sources", where later phases look for
 * Install.esd and setupprep.exe.
 */
using System;
using System.IO;
using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;

namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate
{
    public class AuPhaseCreateSourcesDir : AbstractAnniversaryUpdatePhase
    {
        public AuPhaseCreateSourcesDir(IInstallerPhaseFunctionProvider functionProvider, IAgentLog logger)
            : base(functionProvider, logger)
        {
        }

        protected override void ProcessContext(AnniversaryUpdateContext context)
        {
            if (context.InstallDir == null)
            {
                throw new ArgumentNullException("InstallDir");
            }
            context.SourcesDir = Path.Combine(context.InstallDir, "sources");
        }

        protected override bool PhaseExecute(AnniversaryUpdateContext context)
        {
            return FunctionProvider.CreateDirectory(context.SourcesDir);
        }

        protected override bool PhaseCleanUp(AnniversaryUpdateContext context)
        {
            return FunctionProvider.RemoveDirectory(context.SourcesDir);
        }
    }
} 
