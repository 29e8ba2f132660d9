/*
 * Moves the ESD file into the sources directory under the name Install.esd, and moves it back on
 * clean-up. ProcessContext stores the new path as NewEsdFile and leaves EsdFile unchanged, so both
 * ends of the move stay known. "C:\dl\x.esd" with SourcesDir "C:\run\install\sources" goes to
 * "C:\run\install\sources\Install.esd".
 */
using System;
using System.IO;
using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;

namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate
{
    public class AuPhaseMoveEsd : AbstractAnniversaryUpdatePhase
    {
        public AuPhaseMoveEsd(IInstallerPhaseFunctionProvider functionProvider, IAgentLog logger)
            : base(functionProvider, logger)
        {
        }

        protected override void ProcessContext(AnniversaryUpdateContext context)
        {
            if (context.SourcesDir == null)
            {
                throw new ArgumentNullException("SourcesDir");
            }
            if (context.EsdFile == null)
            {
                throw new ArgumentNullException("EsdFilePath");
            }
            context.NewEsdFile = Path.Combine(context.SourcesDir, "Install.esd");
        }

        protected override bool PhaseExecute(AnniversaryUpdateContext context)
        {
            return FunctionProvider.MoveFile(context.EsdFile, context.NewEsdFile);
        }

        protected override bool PhaseCleanUp(AnniversaryUpdateContext context)
        {
            // Reversing the move depends on EsdFile still holding the original path; this phase
            // only ever writes NewEsdFile.
            return FunctionProvider.MoveFile(context.NewEsdFile, context.EsdFile);
        }
    }
}
