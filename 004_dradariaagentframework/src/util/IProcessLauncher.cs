/*
 * Launches external programs directly or through the command shell and monitors them. Each launch
 * returns a ProcessExecutionResult.
 */
namespace dradaria.agent.framework.util
{
	using System;
	using System.Diagnostics;

	public interface IProcessLauncher
	{
		ProcessLauncher.ProcessExecutionResult LaunchProcess(String options,
				String commandLine,
				String arguments,
				Int32 executionTimeOutInSeconds, Boolean useDoubleQuotes, AgentLog IN_logger);

		ProcessLauncher.ProcessExecutionResult LaunchProcessUsingCMD(String commandLine,
			String arguments,
			Int32 executionTimeOutInSeconds,
			Boolean useDoubleQuotesAroundCommandLine, IAgentLog IN_logger);

		ProcessLauncher.ProcessExecutionResult LaunchProcess(String applicationName,
				String processArguments,
				Int32 executionTimeOutInSeconds, IAgentLog inLogger, Boolean includeRunas=true);

		/// <summary>
		/// Default values here are compiled into each caller, so changing them requires rebuilding
		/// callers. An implementation's own defaults are not used when it is called through this
		/// interface.
		/// </summary>
		Boolean MonitorProcessStatus(Process process, int executionTimeOut, ref Int32 rc,
			Int32 SLEEP_AMOUNT = 10000, bool collectExitCode = true);
	}
}
