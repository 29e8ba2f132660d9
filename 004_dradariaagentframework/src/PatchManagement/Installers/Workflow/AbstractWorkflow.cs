/*
 * Runs an ordered list of installer phases against one shared context. When a phase fails, it
 * cleans up that phase and every earlier one in reverse order. Run first builds the phases and
 * then the context through overridable factories, so both are rebuilt on each call. The default
 * InitPhases returns an empty list, which makes Run succeed without doing anything. After a failed
 * run, PostCleaupCheck logs a warning for each phase whose state is not CleanedUp.
 */
using System;
using System.Collections.Generic;
using dradaria.agent.framework.PatchManagement.Installers.InstallerPhase;
using dradaria.agent.framework.PatchManagement.Interfaces;

namespace dradaria.agent.framework.PatchManagement.Installers.Workflow
{
    public abstract class AbstractWorkflow<T> where T : IInstallerContext
    {
        protected IAgentLog _logger;
        private T _context;
        private IList<IInstallerPhase<T>> _phases;

        protected abstract T InitContext();

        protected IList<IInstallerPhase<T>> Phases
        {
            get { return _phases; }
        }

        protected T Context
        {
            get { return _context; }
        }

        protected AbstractWorkflow(IAgentLog logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            _logger = logger;
        }

        private void Init()
        {
            _phases = InitPhases(); 
            _context = InitContext();
        }

        public virtual bool Run()
        {
            Init();

            if (Phases == null)
            {
                throw new ArgumentNullException("Phases");
            }

            if (Context == null)
            {
                throw new ArgumentNullException("Context");
            }

            bool success = true;
            // Phases run in list order and the loop stops at the first failure. For example, with
            // four phases where phase 2 fails, cleanup runs on phases 2, 1 and 0, and phase 3 is
            // never executed.
            for (int i = 0; i < Phases.Count; i++)
            {
                if (!Phases[i].Execute(Context))
                {
                    _logger.ErrorFormat("Anniversary Update Phase {0} failed. Initiating CleanUp.", i);
                    success = false;
                    CleanUpFrom(i);
                    break;
                }
            }

            if (!success)
            {
                PostCleaupCheck();
            }

            return success;
        }

        private void CleanUpFrom(int from)
        {
            // Cleanup includes the failed phase itself and moves backwards, undoing the later
            // phases first.
            for (int i = from; i >= 0; i--)
            {
                Phases[i].CleanUp(Context);
            }
        }

        protected virtual IList<IInstallerPhase<T>> InitPhases()
        {
            return new List<IInstallerPhase<T>>();
        }

        protected virtual void PostCleaupCheck()
        {
            // Every phase in the list is checked, including any after the failed one that never
            // ran.
            for (int i = 0; i < Phases.Count; i++)
            {
                if (Phases[i].GetState() != InstallerPhaseState.CleanedUp)
                {
                    _logger.WarnFormat("Phase {0} failed to CleanUp.", i);
                }
            }
        }
    }
}
