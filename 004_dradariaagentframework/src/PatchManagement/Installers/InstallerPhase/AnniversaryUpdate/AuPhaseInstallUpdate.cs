/*
 * Registers a startup action that carries the whole context, then runs setupprep.exe from the
 * sources directory as an unattended in-place upgrade. ProcessContext resolves the executable from
 * SourcesDir. PhaseExecute registers the action first, then starts the process with the long
 * timeout and returns the process call's result.
 */
using System;
using System.IO;
using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;
using dradaria.agent.framework.PatchManagement.StartupActions;
using dradaria.agent.framework.StartupActionsMngr;

namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate
{
    public class AuPhaseInstallUpdate : AbstractAnniversaryUpdatePhase
    {

        /// <summary>
        /// The arguments have no placeholders, so nothing from the context is passed on the command
        /// line.
        /// </summary>
        public const string ArgumentFormat = "/dynamicupdate disable /showoobe none /migchoice upgrade /action upgradenow /quiet /Eula Accept";

        public AuPhaseInstallUpdate(IInstallerPhaseFunctionProvider functionProvider, IAgentLog logger)
            : base(functionProvider, logger)
        {
        }

        protected override void ProcessContext(AnniversaryUpdateContext context)
        {
            if (context.SourcesDir == null)
            {
                throw new ArgumentNullException("SourcesDir");
            }
            context.SetupPrepExecutable = Path.Combine(context.SourcesDir, "setupprep.exe");
        }

        private void InitiatePostRebootCleanUp(AnniversaryUpdateContext context)
        {
            // The action is given the same context object, so it sees every path the earlier
            // phases stored.
            var action = new CleanupAnniversaryUpdatesInstallationStartupAction();
            action.Context = context;

            var mngr = new StartupActionsMngr.StartupActionsMngr(_logger);
            mngr.SetAction(action);
        }

        protected override bool PhaseExecute(AnniversaryUpdateContext context)
        {
            InitiatePostRebootCleanUp(context);
            return FunctionProvider.RunProcess(context.SetupPrepExecutable, LongTaskTimeout, ArgumentFormat);
        }

        protected override bool PhaseCleanUp(AnniversaryUpdateContext context)
        {
            // Nothing is undone here, and clean-up always reports success.
            return true;
        }
    }
}
