/*
 * Runs one executable hidden, with no shell and no redirected streams, waits up to a timeout and
 * reports its exit code. On timeout, LaunchProcess calls KillProcess, which ends the child's whole
 * tree with taskkill and polls for up to a minute. The Exited handler records the exit code when
 * the event fires. A failure to start, or any exception that escapes, gives ExitCode -1 with the
 * message in ProcessErrorOutput. The logger and current process live in instance fields, and
 * NASafeInvoke creates a new launcher for each launch.
 */
using System;
using System.Linq;

using System.Diagnostics;
using System.Threading;
using System.Security.Principal;

namespace dradaria.agent.framework.util
{
    public class NaSafeInvokeProcessLauncher
    {
        /// <summary>
        /// Stays an EmptyLogger unless LaunchProcess receives a non-null logger; once replaced, it
        /// keeps that logger for later calls on the same instance.
        /// </summary>
        ILogger logger = new EmptyLogger();
        /// <summary>
        /// ExitCode is -1 when the launch itself failed, and ProcessErrorOutput then carries the
        /// reason.
        /// </summary>
        public class ProcessExecutionResult
        {
            /// <summary>
            /// Output / Error stream from the process execution
            /// </summary>
            public string ProcessErrorOutput { get; set; }

            /// <summary>
            /// Output / Error stream from the process execution
            /// </summary>
            public string ProcessOutput { get; set; }

            /// <summary>
            /// Exit code from the process execution
            /// </summary>
            public int ExitCode { get; set; }
        }

        /// <summary>
        /// Set by process_Exited when the Exited event fires.
        /// </summary>
        private bool processExitEventHandlerCalled = false;

        private int exitedEventExitCode = 0;

        /// <summary>
        /// Held in a field so process_Exited can read the exit code of the process this launch
        /// started.
        /// </summary>
        private Process process = null;

        public ProcessExecutionResult LaunchProcess(string ApplicationName, string processArguments, int executionTimeOutInSeconds, ILogger theLogger)
        {
            if(theLogger != null)
            {
                logger = theLogger;
            }

            process = new Process();

            var result = new ProcessExecutionResult();
            try
            {
                logger.Log("LaunchProcess: begin");

                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                // Exited fires only with EnableRaisingEvents set. The handler is attached before
                // Start, so an immediate exit is not missed.
                process.EnableRaisingEvents = true;
                process.Exited += process_Exited;

                // A null application name runs cmd with the given arguments.
                processStartInfo.FileName = ApplicationName ?? "cmd";
                processStartInfo.Arguments = processArguments;

                // CreateNoWindow takes effect only when UseShellExecute is false. No streams are
                // redirected, so callers must get results through files or the exit code.
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.RedirectStandardOutput = false;
                processStartInfo.RedirectStandardError = false;
                processStartInfo.ErrorDialog = false;

                process.StartInfo = processStartInfo;
                result.ProcessErrorOutput= string.Empty;

                if (process.Start())
                {
                    try
                    {
                        logger.Log("LaunchProcess: ProcessID:[{0}], ProcessName:[{1}] Process started. ", process.Id, process.ProcessName);

                        // Seconds become milliseconds in long arithmetic and are clamped to
                        // int.MaxValue. For example, 60 gives 60000, and 3,000,000 gives
                        // 2147483647 instead of overflowing. Zero or negative values pass through
                        // unchanged.
                        int timeoutInMilliseconds = executionTimeOutInSeconds > 0
                            ? (int)Math.Min(executionTimeOutInSeconds * 1000L, int.MaxValue)
                            : executionTimeOutInSeconds;

                        // Refresh updates the cached state before HasExited, so a child that has
                        // already finished skips the wait.
                        process.Refresh();
                        if(!process.HasExited && !process.WaitForExit(timeoutInMilliseconds))
                        {
                            logger.Log("LaunchProcess: timed out after {0} secs. Killing", executionTimeOutInSeconds);
                            // KillProcess blocks while it polls, adding up to about a minute after
                            // the timeout.
                            KillProcess(process);
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        // The exception is logged, ProcessErrorOutput is set to the text "no
                        // error", and a one-second pause follows before ExitCode is read.
                        logger.Report("LaunchProcess:exception: invalidOp" ,ex);
                        result.ProcessErrorOutput = @"no error";
                        Thread.Sleep(1000);
                    }
                    catch(Exception ex)
                    {
                        logger.Report("LaunchProcess:exception", ex);
                        result.ProcessErrorOutput = ex.Message;
                    }

                    // Throws if the process is still running or has no exit code; the outer catch
                    // then sets ExitCode to -1.
                    result.ExitCode = process.ExitCode;
                }
                else
                {
                    // Start returned false, so there is no process to wait on; -1 marks the
                    // failure.
                    logger.Log("LaunchProcess: Process could not be started");
                    result.ExitCode = -1;
                    result.ProcessErrorOutput = @"LaunchProcess: Process could not be started";
                }

            }
            catch(Exception ex1)
            {
                // Catches failures in setup and Start as well as the ExitCode read above; each one
                // gives -1.
                logger.Report("LaunchProcess", ex1);
                result.ExitCode = -1;
                result.ProcessErrorOutput = ex1.Message;
            }
            finally
            {
                try
                {
                    // Close releases the Process resources whatever happened. Its own errors are
                    // ignored so the result is still returned.
                    if (process != null)
                        process.Close();
                }
                catch (Exception)
                {
                }
                logger.Log("Launch Process: end");
            }
            return result;
        }

        /// <summary>
        /// Runs taskkill with /F and /T, forcing the child and any processes it started to end. It
        /// then checks for the pid every 10 seconds, at most 6 times.
        /// </summary>
        private void KillProcess(Process process)
        {
            try
            {
                var pid = process.Id;
                // taskkill is started and not waited on; the polling below observes its effect.
                Process.Start(new ProcessStartInfo() {UseShellExecute = false, CreateNoWindow = true, FileName = @"taskkill.exe", Arguments = @"/F /PID " + pid.ToString() +" /T"});

                // recheck for exit every 10 secs
                int retry = 6;
                while (Process.GetProcessById(pid) != null && retry != 0)
                {
                    try
                    {
                        // Timeout of 10 seconds
                        Thread.Sleep(10000);
                    }
                    catch (Exception)
                    {
                    }
                    retry--;
                    logger.Log("KillProcess: {0} process has not exited after retry {1}", pid, retry);
                }

                // If the pid still resolves after the retries, the failure is only logged, and
                // LaunchProcess goes on to read ExitCode.
                Process checkProcess = Process.GetProcessById(pid);
                if (checkProcess != null)
                {
                    logger.Log("KillProcess: Unable to kill process");
                }
            }
            catch(Exception ex)
            {
                // Errors from taskkill or the lookups are reported, not thrown, so LaunchProcess
                // continues.
                logger.Report("KillProcess", ex);
            }
        }

        /// <summary>
        /// Records the exit code once the child exits. Exceptions, for example from a process
        /// object that is already closed, are only reported.
        /// </summary>
        void process_Exited(object sender, EventArgs e)
        {
            try
            {
                logger.Log("*************** process_Exited begin: {0}",process.Id);
                processExitEventHandlerCalled = true;
                exitedEventExitCode = process.ExitCode;

                logger.Log("*************** process_Exited exitCode: {0}",exitedEventExitCode);
            }
            catch(Exception ex)
            {
                logger.Report(@"******************* process_Exited", ex);
            }
        }
    }
}
