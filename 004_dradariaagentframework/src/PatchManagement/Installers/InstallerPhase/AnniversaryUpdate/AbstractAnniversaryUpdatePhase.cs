/*
 * Serves as the template for one phase of the Anniversary Update workflow. Execute checks the
 * context for null, lets the subclass validate its inputs in ProcessContext, then runs
 * PhaseExecute. CleanUp runs PhaseCleanUp. Exceptions on either path are logged and swallowed, so
 * Execute reports failure as false and CleanUp does not throw. State moves from Created to
 * ExecuteCompleted only on a true execute result, and to CleanedUp only on a true cleanup result,
 * which GetState exposes.
 */
namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate
{
    using System;
    using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;

    public abstract class AbstractAnniversaryUpdatePhase : IInstallerPhase<AnniversaryUpdateContext>
    {
        /// <summary>
        /// Both values are in milliseconds: 30 * 60 * 1000 = 1,800,000 and 360 * 60 * 1000 =
        /// 21,600,000, which fit in an int.
        /// </summary>
        protected const int ShortTaskTimeout = 30 * 60 * 1000; /** 30 minutes */
        protected const int LongTaskTimeout = 360 * 60 * 1000; /** 6 hours */
        protected readonly IAgentLog _logger;
        protected IInstallerPhaseFunctionProvider FunctionProvider;

        protected InstallerPhaseState State { get; private set; }

        protected AbstractAnniversaryUpdatePhase(IInstallerPhaseFunctionProvider functionProvider, IAgentLog logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            _logger = logger;
            FunctionProvider = functionProvider;
            State = InstallerPhaseState.Created;
        }

        public bool Execute(AnniversaryUpdateContext context)
        {
            try
            {
                // A null context or a failed subclass check throws here, and the catch below turns
                // it into a false result.
                CheckContext(context);
                ProcessContext(context);
                bool result = PhaseExecute(context);
                // A false result leaves State at its previous value rather than marking a failure.
                if (result)
                {
                    State = InstallerPhaseState.ExecuteCompleted;
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.Error("Caught exception during phase execution: {0}", ex);
                return false;
            }
        }

        public void CleanUp(AnniversaryUpdateContext context)
        {
            try
            {
                // A false result from cleanup leaves State unchanged, and no exception is raised.
                if (PhaseCleanUp(context))
                {
                    State = InstallerPhaseState.CleanedUp;
                }
            }
            catch(Exception ex)
            {
                _logger.WarnFormat("Cleanup failed with exception: {0}", ex);
            }
        }

        public InstallerPhaseState GetState()
        {
            return State;
        }

        protected void CheckContext(AnniversaryUpdateContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
        }

        protected abstract void ProcessContext(AnniversaryUpdateContext context);
        protected abstract bool PhaseExecute(AnniversaryUpdateContext context);
        protected abstract bool PhaseCleanUp(AnniversaryUpdateContext context);
    }
}
