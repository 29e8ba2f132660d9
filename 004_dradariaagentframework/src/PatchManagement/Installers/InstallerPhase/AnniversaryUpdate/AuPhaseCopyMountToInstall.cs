/*
 * Copies everything under the mount directory into the install directory by running xcopy with /s
 * through the function provider, bounded by the base class's short task timeout. ProcessContext
 * throws if either directory is null. Cleanup removes nothing and always reports success, so
 * copied files stay in the install directory after a later failure.
 */
using System;
using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;

namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate
{
    public class AuPhaseCopyMountToInstall : AbstractAnniversaryUpdatePhase
    {
        public const string Command = "xcopy";
        /// <summary>
        /// The /s switch copies subdirectories as well as files, and both paths are quoted so that
        /// paths containing spaces stay single arguments.
        /// </summary>
        public const string ArgumentFormat = "/s \"{0}\" \"{1}\"";

        public AuPhaseCopyMountToInstall(IInstallerPhaseFunctionProvider functionProvider, IAgentLog logger)
            : base(functionProvider, logger)
        { }

        protected override void ProcessContext(AnniversaryUpdateContext context)
        {
            if (context.MountDir == null)
            {
                throw new ArgumentNullException("MountDir");
            }

            if (context.InstallDir == null)
            {
                throw new ArgumentNullException("InstallDir");
            }
        }

        protected override bool PhaseExecute(AnniversaryUpdateContext context)
        {
            return FunctionProvider.RunProcess(Command, ShortTaskTimeout, ArgumentFormat, context.MountDir,
                context.InstallDir);
        }

        protected override bool PhaseCleanUp(AnniversaryUpdateContext context)
        {
            return true;
        }
    }
}
