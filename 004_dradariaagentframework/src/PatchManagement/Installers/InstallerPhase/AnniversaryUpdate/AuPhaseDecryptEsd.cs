/*
 * Decrypts the context's ESD file through the function provider, and removes that file on cleanup.
 * A null EsdFile is rejected in ProcessContext, which the base Execute turns into false. Both
 * phase results come straight from the provider calls.
 */
namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate
{
    using System;
    using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;

    public class AuPhaseDecryptEsd : AbstractAnniversaryUpdatePhase
    {
        public AuPhaseDecryptEsd(IInstallerPhaseFunctionProvider functionProvider, IAgentLog logger) : 
            base(functionProvider, logger)
        {
        }

        protected override void ProcessContext(AnniversaryUpdateContext context)
        {
            if (context.EsdFile == null)
            {
                throw new ArgumentNullException("EsdFile");
            }
        }

        protected override bool PhaseExecute(AnniversaryUpdateContext context)
        {
            return FunctionProvider.DecryptEsd(context.EsdFile);
        }

        protected override bool PhaseCleanUp(AnniversaryUpdateContext context)
        {
            // Whether the provider manages to remove the file decides whether the base moves State
            // to CleanedUp.
            return FunctionProvider.RemoveFile(context.EsdFile);
        }
    }
}
