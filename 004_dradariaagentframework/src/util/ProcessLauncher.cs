using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Runs a program or a command line with its output and error streams captured, waits up to a
    /// time limit and kills it on timeout. A command line runs through the command shell: cmd.exe
    /// on Windows, /bin/sh elsewhere (cmd switches such as "/c" mean nothing to sh, which always
    /// takes the line after -c, so a line that opens with "/c" loses it; as cmd does, sh looks for
    /// a program in the current folder first).
    /// </summary>
    public class ProcessLauncher : IProcessLauncher
    {
        public class ProcessExecutionResult : NaSafeInvokeProcessLauncher.ProcessExecutionResult
        {
        }

        private const string CMD_RUN_SWITCH = "/c";

        private static ProcessStartInfo Shell(string options, string commandLine)
        {
            if (Path.DirectorySeparatorChar == '\\')
            {
                return new ProcessStartInfo("cmd.exe", options + " " + commandLine);
            }
            if (commandLine.StartsWith(CMD_RUN_SWITCH + " "))
            {
                commandLine = commandLine.Substring(CMD_RUN_SWITCH.Length + 1);
            }
            ProcessStartInfo startInfo = new ProcessStartInfo("/bin/sh", "-c \"" + commandLine.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
            startInfo.EnvironmentVariables["PATH"] = "." + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            return startInfo;
        }

        public ProcessExecutionResult LaunchProcess(String options, String commandLine, String arguments,
            Int32 executionTimeOutInSeconds, Boolean useDoubleQuotes, AgentLog IN_logger)
        {
            string line = (useDoubleQuotes ? "\"" + commandLine + "\"" : commandLine) + " " + arguments;
            return Run(Shell(options, line), executionTimeOutInSeconds, IN_logger);
        }

        public ProcessExecutionResult LaunchProcessUsingCMD(String commandLine, String arguments,
            Int32 executionTimeOutInSeconds, Boolean useDoubleQuotesAroundCommandLine, IAgentLog IN_logger)
        {
            string line = (useDoubleQuotesAroundCommandLine ? "\"" + commandLine + "\"" : commandLine) + " " + arguments;
            return Run(Shell(CMD_RUN_SWITCH, line), executionTimeOutInSeconds, IN_logger);
        }

        /// <summary>
        /// A null applicationName runs processArguments as a command line. Returns null when the
        /// process cannot be started.
        /// </summary>
        public ProcessExecutionResult LaunchProcess(String applicationName, String processArguments,
            Int32 executionTimeOutInSeconds, IAgentLog inLogger, Boolean includeRunas = true)
        {
            ProcessStartInfo startInfo = applicationName == null
                ? Shell(CMD_RUN_SWITCH, processArguments)
                : new ProcessStartInfo(applicationName, processArguments);
            if (includeRunas)
            {
                // Elevation through the verb applies to shell-executed starts only.
                startInfo.Verb = "runas";
            }
            return Run(startInfo, executionTimeOutInSeconds, inLogger);
        }

        private ProcessExecutionResult Run(ProcessStartInfo startInfo, int executionTimeOutInSeconds, IAgentLog logger)
        {
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    if (logger != null && logger.IsDebugEnabled)
                    {
                        logger.DebugFormat("LaunchProcess: [{0} {1}] started, ProcessID:[{2}]", startInfo.FileName, startInfo.Arguments, process.Id);
                    }
                    Task<string> output = process.StandardOutput.ReadToEndAsync();
                    Task<string> error = process.StandardError.ReadToEndAsync();

                    int rc = -1;
                    // Once the process has ended its streams close at once; a busy machine may
                    // still need a moment to deliver them, so they get the time limit.
                    int streamWait = executionTimeOutInSeconds * 1000;
                    if (!MonitorProcessStatus(process, executionTimeOutInSeconds * 1000, ref rc, 1000))
                    {
                        streamWait = 1000;
                        if (logger != null && logger.IsErrorEnabled)
                        {
                            logger.ErrorFormat("LaunchProcess: [{0}] timed out after {1} secs. Killing", startInfo.FileName, executionTimeOutInSeconds);
                        }
                        process.Kill();
                    }

                    // A child that outlives a killed process can hold the streams open: after a
                    // kill, wait for them no longer than one poll.
                    return new ProcessExecutionResult
                    {
                        ExitCode = rc,
                        ProcessOutput = output.Wait(streamWait) ? output.Result : string.Empty,
                        ProcessErrorOutput = error.Wait(streamWait) ? error.Result : string.Empty
                    };
                }
            }
            catch (Exception e)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("LaunchProcess: [{0}] could not be run: {1}", startInfo.FileName, e.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Polls every SLEEP_AMOUNT ms until the process exits (true, with its exit code in rc when
        /// collectExitCode) or executionTimeOut ms have passed (false).
        /// </summary>
        public Boolean MonitorProcessStatus(Process process, int executionTimeOut, ref Int32 rc,
            Int32 SLEEP_AMOUNT = 10000, bool collectExitCode = true)
        {
            Stopwatch elapsed = Stopwatch.StartNew();
            while (!process.WaitForExit((int)Math.Max(0, Math.Min(SLEEP_AMOUNT, executionTimeOut - elapsed.ElapsedMilliseconds))))
            {
                if (elapsed.ElapsedMilliseconds >= executionTimeOut)
                {
                    return false;
                }
            }
            if (collectExitCode)
            {
                rc = process.ExitCode;
            }
            return true;
        }
    }
}
