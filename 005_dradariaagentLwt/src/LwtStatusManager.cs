using dradaria.agent.framework;
using dradaria.agent.framework.util;
using log4net;


namespace dradaria.agent.Lwt
{
    public class LwtStatusManager
    {
        /// <summary>
        /// The logger is keyed to ILwtStatusHandler, so base-class messages appear under that
        /// interface's name rather than this class's.
        /// </summary>
        protected static IAgentLog Logger = new AgentLog(LogManager.GetLogger(typeof(ILwtStatusHandler)));
        private IProcessLauncher _processLauncher;

        public LwtStatusManager()
        {
            _processLauncher = new ProcessLauncher();
        }

        /// <summary>
        /// Runs the helper command with a 300 second timeout and returns its standard output, or an
        /// empty string when the launch result is null; callers take an empty output (a failed
        /// launch, or a helper that did not run) as Unknown.
        /// </summary>
        public string ExecuteGolangCmd(string cmd, IAgentLog logger)
        {
            ProcessLauncher.ProcessExecutionResult result = _processLauncher.LaunchProcess(null, cmd, LwtKeys.DefaultExecutionTimeOutInSeconds, logger, true);

            if (result == null)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat(" *** ERROR *** Failing Execution task. Launch process failed for {0}.",
                                    cmd);
                }
                return string.Empty;
            }

            // The guard checks Info but the calls log at Trace, so output is traced only when Info
            // is enabled as well.
            if (logger.IsInfoEnabled)
            {
                logger.TraceFormat("Check LWT status: {0}, Exit code: {1}", cmd, result.ExitCode);
                logger.TraceFormat("Check LWT status: {0} ProcessOutput:{1}, ProcessErrorOutput:{2}", cmd, result.ProcessOutput, result.ProcessErrorOutput);
            }
            return result.ProcessOutput;
        }

        /// <summary>
        /// Logs every key and value, then sends them to the server; an exception from the server
        /// call reaches the caller after the end line is logged.
        /// </summary>
        public void SendComponentStatusUpdate(OneDeepComplexTConfig componentUpdateData, IAgentLog logger)
        {
            logger.InfoFormat("SendComponentStatusUpdate - begin");
            try
            {
                logger.InfoFormat("Component Status Update Data:");
                foreach (var keyValuePair in componentUpdateData.GetValues())
                {
                    logger.InfoFormat("    {0} = {1}", keyValuePair.Key, keyValuePair.Value);
                }

                // Update core, if the call fails here then an exception will be thrown
                framework.rpc.ServerProxy.Instance.ComponentStatusUpdate(componentUpdateData.ToArray());

                logger.InfoFormat("Component status update data sent.");
            }
            finally
            {
                logger.InfoFormat("SendComponentStatusUpdate - end");
            }
        }
    }
}
