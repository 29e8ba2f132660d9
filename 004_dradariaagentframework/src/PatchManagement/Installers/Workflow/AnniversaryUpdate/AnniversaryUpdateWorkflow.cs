/*
 * Chains the anniversary update phases into one workflow over a single context supplied by the
 * caller. The constructor insists on a context with EsdFile set. InitPhases lists the phases in
 * the order their context fields depend on each other. InitContext hands back that same context
 * object, so every phase reads and writes one shared instance.
 */
using System;
using System.Collections.Generic;
using dradaria.agent.framework.PatchManagement.Installers.InstallerPhase;
using dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate;

namespace dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate
{
    public class AnniversaryUpdateWorkflow : AbstractWorkflow<AnniversaryUpdateContext>
    {
        private readonly AnniversaryUpdateContext _context;
        private readonly IInstallerPhaseFunctionProvider _functionProvider;

        /// <summary>
        /// Constructor for unit testing.
        /// </summary>
        /// <param name="context">Update install context</param>
        /// <param name="functionProvider">Function wrapper provider or mock</param>
        /// <param name="logger">Logger to write to</param>
        public AnniversaryUpdateWorkflow(AnniversaryUpdateContext context, IInstallerPhaseFunctionProvider functionProvider, IAgentLog logger)
            : base(logger)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            // EsdFile is the one input checked here; both the export and the move phases read it.
            if (context.EsdFile == null)
            {
                throw new ArgumentNullException("context.EsdFile");
            }
            _context = context;

            _functionProvider = functionProvider;
        }

        /// <summary>
        /// Production constructor: uses the real InstallerPhaseFunctionProvider with the same
        /// logger.
        /// </summary>
        public AnniversaryUpdateWorkflow(AnniversaryUpdateContext context, IAgentLog logger)
            : this(context, new InstallerPhaseFunctionProvider(logger), logger)
        {

        }

        protected override IList<IInstallerPhase<AnniversaryUpdateContext>> InitPhases()
        {
            // Order matters. ExportImage sets WimFile and DismExecutable, which MountImage and
            // UnmountWim need. CreateMountDir sets MountDir before MountImage, CreateInstallDir
            // sets InstallDir before CreateSourcesDir, and CreateSourcesDir sets SourcesDir before
            // MoveEsd and InstallUpdate. Moving a phase ahead of the one that sets its field makes
            // its ProcessContext throw ArgumentNullException.
            var phases = new List<IInstallerPhase<AnniversaryUpdateContext>>
                             {
                                 new AuPhasePrerequisityCheck(_functionProvider, _logger),
                                 new AuPhaseDecryptEsd(_functionProvider, _logger),
                                 new AuPhaseExportImage(_functionProvider, _logger),

                                 new AuPhaseCreateMountDir(_functionProvider, _logger),
                                 new AuPhaseMountImage(_functionProvider, _logger),

                                 new AuPhaseCreateInstallDir(_functionProvider, _logger),
                                 new AuPhaseCopyMountToInstall(_functionProvider, _logger),

                                 new AuPhaseUnmountWim(_functionProvider, _logger),

                                 new AuPhaseCreateSourcesDir(_functionProvider, _logger),
                                 new AuPhaseMoveEsd(_functionProvider, _logger),

                                 new AuPhaseInstallUpdate(_functionProvider, _logger),
                             };
            return phases;
        }

        protected override AnniversaryUpdateContext InitContext()
        {
            // Returns the constructor's instance itself, so the caller can read afterwards what
            // the phases stored in it.
            return _context;
        }
    }
}
