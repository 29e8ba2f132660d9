/*
 * Runs DISM to export the first image of the ESD file into a maximally compressed Install.wim in
 * the run directory, and deletes that WIM on clean-up. ProcessContext checks RunDir and EsdFile,
 * records WimFile and resolves the DISM path into the shared context. The mount and unmount phases
 * later find DismExecutable and WimFile there.
 */
using System;
using System.IO;
using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;

namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate
{
    public class AuPhaseExportImage : AbstractAnniversaryUpdatePhase
    {
        /// <summary>
        /// Placeholder {0} takes the source ESD and {1} the destination WIM. Only index 1 is
        /// exported, and /CheckIntegrity asks DISM to verify the image.
        /// </summary>
        public const string ArgumentFormat = "/Export-Image /SourceImageFile:\"{0}\" /SourceIndex:1 /DestinationImageFile:\"{1}\" /Compress:max /CheckIntegrity";

        public AuPhaseExportImage(IInstallerPhaseFunctionProvider functionProvider, IAgentLog logger)
            : base(functionProvider, logger)
        {
        }

        protected override void ProcessContext(AnniversaryUpdateContext context)
        {
            if (context.RunDir == null)
            {
                throw new ArgumentNullException("RunPath");
            }
            if (context.EsdFile == null)
            {
                throw new ArgumentNullException("EsdFile");
            }
            context.WimFile = Path.Combine(context.RunDir, "Install.wim");
            // A missing dism.exe throws here, before any process is started.
            context.DismExecutable = GetDismExecutable();
        }

        protected override bool PhaseExecute(AnniversaryUpdateContext context)
        {
            return FunctionProvider.RunProcess(context.DismExecutable, ShortTaskTimeout, ArgumentFormat, context.EsdFile, context.WimFile);
        }

        protected override bool PhaseCleanUp(AnniversaryUpdateContext context)
        {
            return FunctionProvider.RemoveFile(context.WimFile);
        }

        private static string GetDismExecutable()
        {
            // On 64-bit Windows this uses the Sysnative alias, which lets a 32-bit process reach
            // the real System32 instead of the redirected SysWOW64. On 32-bit Windows it uses
            // System32 directly.
            var situationSpecificFolder = Environment.Is64BitOperatingSystem
                                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative")
                                    : Environment.GetFolderPath(Environment.SpecialFolder.System); //System32

            var path = Path.Combine(situationSpecificFolder, "dism.exe");
            if (!File.Exists(path))
            {
                throw new SystemException(path + " does not exist.");
            }
            return path;
        }
    }
}
