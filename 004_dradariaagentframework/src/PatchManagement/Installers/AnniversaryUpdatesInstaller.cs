/*
 * Runs an Anniversary Update install for a patch record by building a context and a workflow from
 * it, running the workflow, and writing the outcome back onto the patch. Install and ResumeInstall
 * differ only in their log line and the resume flag, which is passed through to the context. A
 * true result sets the patch to Complete. A false result or any caught exception puts it back to
 * OnSchedule with a message in Error.
 */
namespace dradaria.agent.framework.PatchManagement.Installers
{
    using System;
    using dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate;
    using dradaria.agent.framework.PatchManagement.Objects;

    public class AnniversaryUpdatesInstaller
    {
        private readonly IAgentLog _logger;

        public AnniversaryUpdatesInstaller(IAgentLog logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            _logger = logger;
        }

        public void Install(Metric patch)
        {
            _logger.InfoFormat("AnniversaryUpdatesInstaller => Initiating Anniversary Update install ([{0}], {1}).", patch.Guid, patch.Title);
            InstallImpl(patch, false);
        }

        public void ResumeInstall(Metric patch)
        {
            _logger.TraceFormat("AnniversaryUpdatesInstaller => Resume installation ([{0}], {1})", patch.Guid, patch.Title);
            InstallImpl(patch, true);
        }

        private void InstallImpl(Metric patch, bool resumeInstall)
        {
            if (patch == null)
            {
                throw new ArgumentNullException("patch");
            }

            try
            {
                // Error is cleared first so that a message from an earlier attempt does not
                // survive a successful run.
                patch.Error = string.Empty; 
                // Context and workflow are created fresh on every call, so no state is carried
                // between attempts.
                var context = new AnniversaryUpdateContext(patch, _logger, resumeInstall);
                var workflow = new AnniversaryUpdateWorkflow(context, _logger);
                if (!workflow.Run())
                {
                    _logger.Error("Anniversary Update Failed");
                    patch.CurrentState = Metric.State.OnSchedule;
                    patch.Error = "Anniversary Update Failed";
                    return;
                }

                _logger.Trace("Anniversary Update Successful");
                patch.CurrentState = Metric.State.Complete;
            }
            catch (Exception ex)
            {
                // Exceptions from building the context or workflow are caught here as well as
                // those from Run, and the whole exception text is copied into patch.Error.
                _logger.ErrorFormat("Failed to install Anniversary Update with exception: {0}", ex);
                patch.CurrentState = Metric.State.OnSchedule;
                patch.Error = $"Failed to install Anniversary Update with exception: {ex}";
            }
        }
    }
}
