/*
 * Starts and stops a helper executable and talks to it over a local named pipe, sending one JSON
 * request per pipe connection. The pipe name is chosen once in the constructor and handed to the
 * child through its environment, alongside FIPS flags, an OpenSSL override name and a PATH with
 * the OpenSSL folder first. StartSshPipeHandlerProcess must succeed before any request can work,
 * because it records the PID that SendRequestWithTimeoutAsync checks through
 * IsSshPipeHandlerRunning; until then every request returns null without touching the pipe. The
 * session methods build anonymous request objects holding a method name and parameters, send them
 * through SendRequestWithTimeoutAsync, and most reduce the reply to a bool by its Code field.
 * StopSSHPipeHandlerProcess sends SSH.Exit, waits, and kills the process if it lingers, while
 * StopAllSshPipeHandlerProcessesByPath kills every process running the same executable file.
 */
using System;

namespace dradaria.agent.framework.ssh
{
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using dradaria.agent.framework.util;

    public class SshPipeHandler : ISshPipeHandler
    {
        /// <summary>
        /// Set by StartSshPipeHandlerProcess and null until then; StopSSHPipeHandlerProcess checks
        /// for null, so stopping an instance that never started only sends the exit request attempt
        /// and logs.
        /// </summary>
        private IProcessWrapper _goProcess;
        private readonly ISshUtil _sshUtil;
        private readonly ISshUtilWrapper _sshUtilWrapper;
        private readonly IFileIOHelper _fileIoHelper;
        private readonly IAgentLog _logger;
        private readonly IProcessFactory _processFactory;
        private readonly IApplianceConfig _applianceConfig;
        /// <summary>
        /// Fixed for the life of the instance. The same string goes into the child's
        /// SSH_HANDLER_PIPE_NAME variable and into every NamedPipeClientStream here, which is how
        /// both sides find the same pipe.
        /// </summary>
        private string _pipeName;
        /// <summary>
        /// -1 is the sentinel for no started process. IsSshPipeHandlerRunning treats any value of
        /// zero or less as not running, so requests fail fast until a start succeeds.
        /// </summary>
        private int _processPid = -1;
        /// <summary>
        /// All collaborators are injected so they can be replaced. SetPipeName runs last because it
        /// reads _sshUtilWrapper, which must already be assigned.
        /// </summary>
        public SshPipeHandler(ISshUtil sshUtil, ISshUtilWrapper sshUtilWrapper, IFileIOHelper fileIoHelper, IProcessFactory processFactor, IApplianceConfig applianceConfig, IAgentLog inLogger)
        {
            _sshUtil = sshUtil;
            _sshUtilWrapper = sshUtilWrapper;
            _fileIoHelper = fileIoHelper;
            _processFactory = processFactor;
            _applianceConfig = applianceConfig;
            _logger = inLogger;
            SetPipeName();
        }
        /// <summary>
        /// Builds the default concrete helpers and takes the shared ApplianceConfig.Instance. As in
        /// the other constructor, the pipe name is set only after the wrapper exists.
        /// </summary>
        public SshPipeHandler(IAgentLog logger)
        {
            _sshUtil = new SshUtil(logger);
            _sshUtilWrapper = new SshUtilWrapper();
            _fileIoHelper = new FileIOHelper();
            _processFactory = new ProcessFactory();
            _applianceConfig = ApplianceConfig.Instance;
            _logger = logger;
            SetPipeName();
        }
        /// <summary>
        /// Set pipe name starting from "ncentral-ssh-agent-pipe-" or "ncentral-ssh-probe-pipe-" and append a unique identifier, so that
        /// we can have multiple SSH sessions running at the same time without conflicts.
        /// Windows cap the pipe name at 256 characters.
        /// </summary>
        private void SetPipeName()
        {
            // The "N" format gives 32 hex digits with no hyphens. Either prefix is 24 characters,
            // so every name is 24 + 32 = 56 characters, far below the length cap.
            var uuid = System.Guid.NewGuid().ToString("N");
            // The deploy type only selects the prefix; the random suffix keeps names unique per
            // instance either way.
            if (_sshUtilWrapper.IsAgentDeployType())
            {
                _pipeName = "ncentral-ssh-agent-pipe-" + uuid;
            }
            else
            {
                _pipeName = "ncentral-ssh-probe-pipe-" + uuid;
            }
        }

        /// <summary>
        /// Read-only view of the name chosen at construction; it never changes afterwards.
        /// </summary>
        public string PipeName => _pipeName;

        /// <summary>
        /// Returns the PID of the process if it's known, otherwise returns -1.
        /// This can be used to track the process after starting it for this SSH session.
        /// </summary>
        public int ProcessPid => _processPid;

        /// <summary>
        /// Checks if a child process (tracked by this instance) exists with the given ID.  
        /// </summary>
        public bool IsSshPipeHandlerRunning()
        {
            // Check if this instance is tracking a process, and if it is, check if it's still running.
            if (_processPid <= 0)
            {
                // Every log call in this class is guarded because the injected logger may be null;
                // the method's result never depends on logging.
                if(_logger != null) {

                    _logger.InfoFormat("IsSshPipeHandlerRunning: No tracked PID is set.");
                }
                return false;
            }

            try
            {
                // Starts as null so the exited check below also covers a wrapper that returns null
                // instead of throwing.
                Process process = null;
                try
                {
                    // Any exception from the lookup is taken to mean the PID no longer exists, and
                    // the method answers false rather than propagating.
                    process = _sshUtilWrapper.GetProcessById(_processPid);
                }
                catch (Exception)
                {
                    if(_logger != null) {

                        _logger.InfoFormat("IsSshPipeHandlerRunning: No process found with PID: {0}", _processPid);
                    }
                    return false;
                }

                // A PID can be reused by an unrelated process after the helper dies, so a live PID
                // alone is not enough; the process name must also match the helper's file name.
                if (process != null && !process.HasExited)
                {
                    // Process.ProcessName has no extension, so the expected name is cut the same
                    // way: a path ending in handler.exe gives "handler", which is then compared
                    // case-insensitively.
                    string expectedProcessName = Path.GetFileNameWithoutExtension(_sshUtil.GetSSHSessionHandlerPath());
                    if (string.Equals(process.ProcessName, expectedProcessName, StringComparison.OrdinalIgnoreCase))
                    {
                        if(_logger != null) {

                            _logger.InfoFormat("IsSshPipeHandlerRunning: Process with PID {0} and name '{1}' is running.", process.Id, process.ProcessName);
                        }
                        return true;
                    }
                    else
                    {
                        if(_logger != null) {

                            // A live process with a different name falls through to the final
                            // return, so a reused PID counts as not running.
                            _logger.WarnFormat("IsSshPipeHandlerRunning: PID {0} is running but process name '{1}' does not match expected '{2}'.", process.Id, process.ProcessName, expectedProcessName);
                        }
                    }
                }
                else if(_logger != null) {

                    _logger.InfoFormat("IsSshPipeHandlerRunning: Process with PID {0} is not running.", _processPid);
                }
            }
            catch (Exception ex)
            {
                if(_logger != null) {

                    // Errors such as reading HasExited on an inaccessible process are logged here
                    // and also end in false.
                    _logger.ErrorFormat("IsSshPipeHandlerRunning: Error checking process by PID: {0}", ex.Message);
                }
            }
            // Reached when the process exited, the name did not match, or an error occurred; only
            // the single matching case above returns true.
            return false;
        }

        /// <summary>
        /// Kills all processes with the name same as the SSH pipe handler executable.
        /// </summary>
        public void StopAllSshPipeHandlerProcessesByPath()
        {
            // Ignores _processPid entirely: this method targets every process started from the
            // helper's file, including those belonging to other instances and sessions.
            var sshExePath = _sshUtil.GetSSHSessionHandlerPath();
            // If the helper has not been cached to disk yet, there is no path to compare against,
            // so nothing is stopped.
            if (string.IsNullOrEmpty(sshExePath) || !_fileIoHelper.FileExists(sshExePath, _logger))
            {
                if(_logger != null) {

                    _logger.WarnFormat("StopAllSshPipeHandlerProcessesByPath: Executable in path has not been cached yet: {0}", sshExePath);
                }
                return;
            }
            // Counts only processes confirmed stopped; it feeds the summary log at the end.
            var killed = 0;
            try
            {
                var processName = Path.GetFileNameWithoutExtension(sshExePath);
                // The name search can return same-named processes from other folders. The path
                // comparison below narrows them to the exact executable, so a copy elsewhere is
                // left alone.
                var processes = _sshUtilWrapper.GetProcessesByName(processName);
                if(_logger != null) {

                    _logger.InfoFormat("StopAllSshPipeHandlerProcessesByPath: Found {0} process(es) with name {1}", processes.Length, processName);
                }
                foreach (var proc in processes)
                {
                    try
                    {
                        // An empty path, for example when the process cannot be inspected, fails
                        // the check and the process is skipped rather than killed.
                        var procPath = _sshUtilWrapper.GetProcessExecutablePath(proc, _logger);
                        if (!string.IsNullOrEmpty(procPath) && string.Equals(procPath, sshExePath, StringComparison.OrdinalIgnoreCase))
                        {
                            if(_logger != null) {

                                _logger.InfoFormat("StopAllSshPipeHandlerProcessesByPath: Stopping process at path: {0}", procPath);
                            }
                            // Each kill waits up to 10000 ms and processes are handled one after
                            // another, so three stubborn processes can block for about 30 seconds.
                            var result = _sshUtilWrapper.KillProcessAndWait(proc, 10000, _logger);
                            if (result)
                            {
                                if(_logger != null) {

                                    _logger.InfoFormat("StopAllSshPipeHandlerProcessesByPath: Successfully stopped process at path: {0}", procPath);
                                }
                                killed++;
                            }
                            else { 
                                if(_logger != null) {

                                    _logger.WarnFormat("StopAllSshPipeHandlerProcessesByPath: Failed to stop process at path: {0}", procPath);
                                }
                            }
                        }
                    }
                    catch (Exception procEx)
                    {
                        // Some processes may not be accessible, skip them
                        if(_logger != null) {

                            // A failure on one process is logged and the loop continues with the
                            // next, so one inaccessible process does not stop the rest.
                            _logger.WarnFormat("StopAllSshPipeHandlerProcessesByPath: Could not access process: {0}", procEx.Message);
                        }
                    }
                }

                // Distinguishes nothing found by name from found but none matched by path; when at
                // least one was killed, the per-process logs already tell the story.
                if (_logger != null) {
                    if (processes.Length == 0) {
                        _logger.Info("StopAllSshPipeHandlerProcessesByPath: No processes found with the expected name.");
                    } else if (killed == 0) {
                        _logger.Info("StopAllSshPipeHandlerProcessesByPath: Did not find any processes with the expected path to stop.");
                    }
                }
            }
            catch (Exception ex)
            {
                if(_logger != null) {

                    // Covers failures of the name lookup itself; nothing has been killed if the
                    // error came from there.
                    _logger.ErrorFormat("StopAllSshPipeHandlerProcessesByPath: Error during process enumeration: {0}", ex.Message);
                }
            }
        }
        ///<summary>
        /// Starts the SSH pipe handler process and sets up the necessary environment variables for OpenSSL to work properly.
        /// </summary>
        public bool StartSshPipeHandlerProcess()
        {
            try
            {
                // Caching runs before the path is read so the existence check below can find the
                // executable on disk.
                _sshUtilWrapper.LogDeviceFipsModeStatus(_logger);
                _sshUtil.CacheSSHToolsFiles();
                var sshHandlerPath = _sshUtil.GetSSHSessionHandlerPath();
                // A missing executable ends the start with false before any process or environment
                // is prepared.
                if (string.IsNullOrEmpty(sshHandlerPath) || !_fileIoHelper.FileExists(sshHandlerPath, _logger))
                {
                    if (_logger != null)
                    {
                        _logger.Error("SSH pipe handler executable not found.");
                    }
                    return false;
                }

                if ( _logger != null)
                {
                    _logger.InfoFormat("SSH handler path: {0}", sshHandlerPath);
                }
                // UseShellExecute must be false for both the output redirection and the custom
                // environment variables set next to take effect.
                var startInfo = new ProcessStartInfo
                {
                    FileName = sshHandlerPath,
                    Arguments = string.Empty,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = false,
                };
                
                // Must run before the factory and Start, because the environment is taken from
                // startInfo at the moment the process launches.
                SetOpenSSLEnvironmentVariables(startInfo);

                if (_logger != null)
                {
                    _logger.InfoFormat("Starting SSH pipe handler process with executable: {0}", sshHandlerPath);
                }
                // Going through the factory lets tests supply a fake process wrapper instead of
                // launching a real executable.
                _goProcess = _processFactory.Create(startInfo);

                var started = _goProcess.Start();
                if (started)
                {
                    // Recording the PID is what unlocks all pipe requests, since
                    // SendRequestWithTimeoutAsync checks it through IsSshPipeHandlerRunning.
                    _processPid = _goProcess.Id;
                    if(_logger != null)
                    {
                        _logger.InfoFormat("SSH pipe handler process started. Process ID (PID): {0} file path: {1}", _goProcess.Id, sshHandlerPath);
                    }

                }
                else if (_logger != null)
                {
                    _logger.Error("Failed to start SSH pipe handler process.");
                }

                // A false start leaves _processPid at its old value, which is -1 for a fresh
                // instance, so requests keep failing fast.
                return started;
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    // Exceptions from caching, the factory or Start are logged and turned into
                    // false, so callers only need to check the bool.
                    _logger.ErrorFormat("Error starting SSH pipe handler process: {0}", ex);
                }
                return false;
            }
        }
        /// <summary>
        /// Sets the necessary environment variables for the SSH pipe handler process
        /// </summary>
        public void SetOpenSSLEnvironmentVariables(ProcessStartInfo startInfo)
        {

            try {
                // The override name reaches the child only through this variable; this class never
                // inspects the value.
                var openSSLOverrideDll = _sshUtil.GetOpensslOverrideDllName();
                startInfo.EnvironmentVariables["GO_OPENSSL_VERSION_OVERRIDE"] = openSSLOverrideDll;
                // Only the string "true" in any casing enables FIPS; "1", "yes", or an empty value
                // all take the disabled branch.
                if (_applianceConfig.FipsEnabled.Equals("true", StringComparison.OrdinalIgnoreCase)) {
                    // Set FIPS mode for the SSH pipe handler process, which should tell it to load the FIPS validated OpenSSL provider.
                    startInfo.EnvironmentVariables["GOLANG_FIPS"] = "1";
                    // Both variables are always set together to the same value, so the child never
                    // sees one enabled and the other disabled.
                    startInfo.EnvironmentVariables["SSH_HANDLER_FIPS_ENABLED"] = "1";
                    if(_logger != null) {

                        _logger.Info("FIPS mode is enabled for SSH handler.");
                    }
                }
                else {
                    // Set FIPS mode to disabled for the SSH pipe handler process
                    startInfo.EnvironmentVariables["GOLANG_FIPS"] = "0";
                    // Setting explicit zeros, rather than leaving the variables out, overrides any
                    // value the child would otherwise inherit from this process's environment.
                    startInfo.EnvironmentVariables["SSH_HANDLER_FIPS_ENABLED"] = "0";
                    if(_logger != null) {

                        _logger.Info("FIPS mode is disabled for SSH handler.");
                    }
                }

                // Set the named pipe name for the SSH pipe handler process
                startInfo.EnvironmentVariables["SSH_HANDLER_PIPE_NAME"] = _pipeName;

                // PATH comes from this agent process. A missing PATH becomes empty, leaving just
                // the OpenSSL folder followed by the platform's separator (";" on Windows).
                var existingPath = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
                // Get OpenSSL binary folder
                var opensslBinFolder = _sshUtil.GetOpenSSLBinFolder();
                // Prepend the OpenSSL bin folder to the beginning of the PATH variable for the SSH session,
                // so it's found first when the SSH session executable is run.
                var updatedPath = opensslBinFolder + Path.PathSeparator + existingPath;
                // For example, an OpenSSL folder of C:\ssl\bin and a PATH of C:\Windows give
                // C:\ssl\bin;C:\Windows. Only the child's copy in startInfo changes; this
                // process's PATH is untouched.
                startInfo.EnvironmentVariables["PATH"] = updatedPath;
            }
            catch (Exception e) {

                // Errors are logged and swallowed. Variables after the failing step are not set,
                // and the start still goes ahead with whatever was already written.
                if(_logger != null) {

                    _logger.ErrorFormat("Error setting OpenSSL environment variables: {0}", e);
                }
            }
        }
        /// <summary>
        /// Shutdown escalates in steps: a polite exit request, a 5 second wait, then a kill with a
        /// 30 second wait.
        /// </summary>
        public void StopSSHPipeHandlerProcess()
        {
            try
            {
                // The exit request passes through the running check, so if the tracked PID is
                // already gone nothing is sent and the waits below decide the outcome.
                SendExitToSshProcess();
                var hasExited = false;
                if (_goProcess != null && !_goProcess.HasExited)
                {
                    // hasExited stays false when the process had already exited before this check,
                    // which routes the flow past both branches below.
                    hasExited = _goProcess.WaitForExit(5000);
                }
                // A kill happens only when the graceful wait timed out and the process is still
                // alive; a null process skips everything.
                if (!hasExited && _goProcess != null && !_goProcess.HasExited)
                {
                    if (_logger != null)
                    {
                        _logger.Warn("SSH pipe handler process did not exit gracefully, killing process.");
                    }
                    _goProcess.Kill();
                    // The kill signal alone is not trusted; up to 30000 ms more is allowed for the
                    // process to actually exit.
                    hasExited = _goProcess.WaitForExit(30000);
                    if (!hasExited) {
                        if (_logger != null)
                        {
                        // Process did not exit within the timeout period
                            _logger.Warn("The process did not exit within the 30-second timeout.");
                        }
                    } else {
                        if (_logger != null)
                        {
                            _logger.Info("The process exited successfully after kill.");
                        }
                    }

                } else if(hasExited) {
                    if (_logger != null)
                    {

                        _logger.Info("The process exited gracefully after SSH.Exit.");
                    }
                }
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat("Error while stopping SSH pipe handler process: {0}", ex);
                }
            }
            // Logged in all cases, including after errors or a kill that timed out, so it marks
            // the end of the attempt rather than confirmed exit.
            if (_logger != null)
            {
                _logger.Info("SSH pipe handler process stopped.");
            }
        }
        /// <summary>
        /// The password travels in plain JSON over the local pipe; only the log copy is masked, by
        /// LogMaskedJsonRequest.
        /// </summary>
        public bool Connect(string sessionId, string user, string password, string url)
        {
            
            var connectRequest = new
            {
                SessionId = sessionId,
                Method = "SSH.Connect",
                WaitForResponse = true, // Wait for the response to confirm connection success or failure, which allows us to handle connection errors (e.g., authentication failure) appropriately.
                Params = new
                {
                    user = user,
                    password = password,
                    url = url
                }
            };

            try
            {
                // Blocks on the async call with the default 300 second read timeout. If the
                // handler is not running the raw reply is null, which the deserializer rejects, so
                // the catch below returns false.
                var rawResponse = SendRequestWithTimeoutAsync(connectRequest, true).GetAwaiter().GetResult();
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(rawResponse);
                // Code 0 is the only success signal; a nonzero code or an empty parsed reply both
                // give false without logging the reason.
                if (response != null && response.Code == 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat("Failed to deserialize response: {0}", ex);
                }
                return false;
            }
        }
        /// <summary>
        /// Same flow as Connect with a key instead of a password; on success the helper's Result is
        /// logged as well.
        /// </summary>
        public bool ConnectWithKey(string sessionId, string user, string privateKey, string url)
        {
            
            var connectRequest = new
            {
                SessionId = sessionId,
                Method = "SSH.ConnectWithKey",
                WaitForResponse = true, // Wait for the response to confirm connection success or failure, which allows us to handle connection errors (e.g., authentication failure) appropriately.
                Params = new
                {
                    user = user,
                    privateKey = privateKey,
                    url = url
                }
            };

            try
            {
                var rawResponse = SendRequestWithTimeoutAsync(connectRequest, true).GetAwaiter().GetResult();
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(rawResponse);
                if (response != null && response.Code == 0)
                {
                    if (_logger != null)
                    {
                        _logger.InfoFormat("ConnectWithKey result: {0}", response.Result);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat("Failed to deserialize response: {0}", ex);
                }
                return false;
            }
        }
        /// <summary>
        /// Returns the helper's reply as raw JSON text for the caller to parse. It returns
        /// string.Empty on an exception, but null when the handler is not running, because that
        /// path returns without throwing.
        /// </summary>
        public string RunCommand(string sessionId, string command, TimeSpan timeout, bool logCommand = true, bool requestPty = false)
        {
            // The whole-second timeout goes both to the helper and to the local read wait, so both
            // sides give up at about the same time.
            var request = new
            {
                SessionId = sessionId,
                Method = "SSH.ExecuteCommand",
                WaitForResponse = true,
                Params = new
                {
                    command = command,
                    timeOutSec = (int)timeout.TotalSeconds,
                    log_command = logCommand,
                    request_pty = requestPty
                }
            };

            try
            {
                // The cast truncates: 90.9 seconds becomes 90. A timeout under one second becomes
                // 0, which makes the read wait expire at once and yields string.Empty.
                return SendRequestWithTimeoutAsync(request, true, (int)timeout.TotalSeconds).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat("RunCommand failed: {0}", ex);
                }
                return string.Empty;
            }
        }
        public bool CopyFileToRemote(string sessionId, string localPath, string remotePath)
        {
            // 20 minutes timeout for copy operation to accommodate large file transfers.
            var timeout = 1200;
            // The same 1200 seconds is sent to the helper and used as the local read wait, which
            // is 1200000 ms.
            var copyRequest = new
            {
                SessionId = sessionId,
                Method = "SSH.CopyFileToRemote",
                WaitForResponse = true, // We want a response from the copy operation, so that we can check its status and throw any errors that may have occurred.
                Params = new
                {
                    localPath = localPath,
                    remotePath = remotePath,
                    timeOutSec = timeout
                }
            };

            try
            {
                var rawResponse = SendRequestWithTimeoutAsync(copyRequest, true, timeout).GetAwaiter().GetResult();
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(rawResponse);
                if (response != null && response.Code == 0)
                {
                    return true;
                }
                if (_logger != null)
                {
                    // Unlike the connect methods, a nonzero code here logs the helper's Error
                    // field before returning false.
                    _logger.ErrorFormat("CopyFileToRemote failed: {0}", response != null ? response.Error : "Unknown error");
                }
                return false;
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat("CopyFileToRemote exception: {0}", ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Success requires Code 0, and then only a Result whose string form equals "false" in any
        /// casing, for example False, reports disconnected. A null or any other Result counts as
        /// connected.
        /// </summary>
        public bool IsConnected(string sessionId)
        {
            var isConnectedRequest = new
            {
                SessionId = sessionId,
                Method = "SSH.IsConnected",
                WaitForResponse = true,
                Params = (object)null
            };
            try
            {
                var rawResponse = SendRequestWithTimeoutAsync(isConnectedRequest, true).GetAwaiter().GetResult();
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(rawResponse);
                if (response != null && response.Code == 0)
                {
                    if (response.Result != null)
                    {
                        var resultStr = response.Result.ToString();
                        if (!string.IsNullOrEmpty(resultStr) && string.Equals(resultStr, "false", StringComparison.OrdinalIgnoreCase))
                        {
                            if (_logger != null)
                            {
                                _logger.Warn("SSH session is not connected.");
                            }
                            return false;
                        }
                    }
                    if (_logger != null)
                    {
                        _logger.Info("SSH session is connected.");
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat("Failed to process IsConnected: {0}", ex);
                }
                return false;
            }
        }
        /// <summary>
        /// Any nonzero code or exception falls through to the single false at the end.
        /// </summary>
        public bool Disconnect(string sessionId)
        {
            var disconnectRequest = new
            {
                SessionId = sessionId,
                Method = "SSH.Disconnect",
                WaitForResponse = true,
                Params = (object)null
            };
            try
            {
                var rawResponse = SendRequestWithTimeoutAsync(disconnectRequest, true).GetAwaiter().GetResult();
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(rawResponse);
                if (response != null && response.Code == 0)
                {
                    if (_logger != null)
                    {
                        _logger.Info("SSH pipe handler disconnected successfully.");
                    }
                    return true;
                }

            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat("Failed to process disconnect: {0}", ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the helper to forward serverPort on the remote side to targetHost:targetPort; the
        /// bool reflects only the reply's Code.
        /// </summary>
        public bool RemotePortForward(string sessionId, int serverPort, string targetHost, int targetPort)
        {
            var request = new
            {
                SessionId = sessionId,
                Method = "SSH.RemotePortForward",
                WaitForResponse = true,
                Params = new
                {
                    serverPort = serverPort,
                    targetHost = targetHost,
                    targetPort = targetPort
                }
            };
            try
            {
                var rawResponse = SendRequestWithTimeoutAsync(request, true).GetAwaiter().GetResult();
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(rawResponse);
                if (response != null && response.Code == 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat("Failed to deserialize response: {0}", ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Send an exit request to the SSH process, indicating that it should shut down gracefully and that a response is not required.
        /// We don't wait for a response since the process is expected to exit after receiving this request, and waiting for a response could cause a timeout if the process exits too quickly to send a response.
        /// </summary>
        public void SendExitToSshProcess()
        {
            // The empty SessionId means the request is not tied to any session; it addresses the
            // helper process as a whole.
            var request = new
            {
                SessionId = string.Empty,
                Method = "SSH.Exit",
                WaitForResponse = false,
                Params = (object)null
            };
            try
            {
                // Just send the exit request
                SendRequestWithTimeoutAsync(request, false).GetAwaiter().GetResult();
                if (_logger != null)
                {
                    _logger.Info("Sent SSH.Exit request (did not wait for response).");
                }
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.ErrorFormat("Failed to send SSH.Exit request: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Builds a log-only copy of the request with secrets replaced. The anonymous request
        /// objects cannot be edited, so they are turned into a JObject first.
        /// </summary>
        private void LogMaskedJsonRequest(object request, string[] keysToMask)
        {
            try
            {
                var json = JsonConvert.SerializeObject(request);
                var jobj = JObject.Parse(json);

                // Deep clone to avoid mutating the original object
                var jobjClone = (JObject)jobj.DeepClone();

                // Special handling for "command" masking based on "log_command"
                var paramsToken = jobjClone["Params"];
                if (paramsToken != null && paramsToken.Type == JTokenType.Object)
                {
                    var paramsObj = (JObject)paramsToken;

                    // Only an explicit boolean false hides the command. A missing flag, true, or a
                    // non-boolean value leaves the command text visible in the log.
                    if (paramsObj.TryGetValue("log_command", out var logCommandToken) &&
                        logCommandToken.Type == JTokenType.Boolean &&
                        logCommandToken.Value<bool>() == false)
                    {
                        var commandProp = paramsObj.Property("command");
                        if (commandProp != null)
                        {
                            commandProp.Value = "***";
                        }
                    }

                    // Mask specific keys in "Params"
                    foreach (var key in keysToMask)
                    {
                        // Property lookup is an exact, case-sensitive name match, so "privateKey"
                        // is masked but a differently cased key would not be.
                        var prop = paramsObj.Property(key);
                        if (prop != null)
                        {
                            prop.Value = "******";
                        }
                    }
                }

                // Mask specific keys at the top level too
                foreach (var key in keysToMask)
                {
                    // The same list is applied to the request's own top-level properties, not just
                    // those inside Params.
                    var prop = jobjClone.Property(key);
                    if (prop != null)
                    {
                        prop.Value = "******";
                    }
                }

                if (_logger != null)
                {
                    // Formatting.None keeps the whole request on a single log line.
                    _logger.InfoFormat("Request being sent: {0}", jobjClone.ToString(Formatting.None));
                }
            }
            catch (Exception ex)
            {
                // A logging failure is reported but never stops the request, which has already
                // been written by the time this runs.
                if (_logger != null)
                {
                    _logger.ErrorFormat("Failed to log masked JSON request: {0}", ex);
                }
            }
        }

        /// <summary>
        /// SendRequestWithTimeoutAsync method sends a request to the SSH pipe handler process and waits for a response, 
        /// with a configurable timeout. 
        /// If waitForResponse is false, it will not wait for a response and will return immediately. 
        /// The method also includes logging for both the request being sent and the response received, with certain
        /// sensitive information in the request masked for security.
        /// </summary>
        protected virtual async Task<string> SendRequestWithTimeoutAsync(object request, bool waitForResponse, int timeoutSeconds = 300)
        {
            // Checked first so that requests made before a successful start, or after the helper
            // died, return null without waiting on the 5 second connect timeout.
            if (!IsSshPipeHandlerRunning())
            {
                if (_logger != null)
                {
                    _logger.Warn("SSH pipe handler is not running. Cannot send request.");
                }
                return null;
            }

            // For example, the default 300 seconds becomes 300000 ms and RunCommand's 90 seconds
            // becomes 90000 ms.
            var readTimeoutMs = (timeoutSeconds) * 1000; // Convert to milliseconds
            // "." means the local machine. A new connection is opened and disposed for every
            // request, so the helper has to accept a fresh client each time.
            using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                try
                {
                    // Connect to the named pipe
                    client.Connect(5000); // Set a timeout for the connection attempt
                    if(_logger != null) {

                        _logger.Info("Connected to the named pipe");
                    }


                    // --- Write request with timeout ---
                    var jsonRequest = JsonConvert.SerializeObject(request);
                    // The false argument suppresses the byte order mark, so the first byte the
                    // helper reads is the JSON itself.
                    var encoding = new System.Text.UTF8Encoding(false);
                    // AutoFlush pushes the text into the pipe as soon as it is written; without it
                    // the request could sit in the writer's buffer while the read below waits.
                    var writer = new StreamWriter(client, encoding) { AutoFlush = true };
                    // Nothing marks the end of the request except the JSON's own closing brace; no
                    // newline or length prefix is added.
                    var writeTask = writer.WriteAsync(jsonRequest);
                    // If the 10 second delay wins, the exception ends the method and the using
                    // block disposes the pipe.
                    var writeCompleted = await Task.WhenAny(writeTask, Task.Delay(10000));
                    if (writeCompleted != writeTask) {
                        throw new System.TimeoutException("The operation timed out while sending the request to the server.");
                    }
                    // Awaiting the finished task surfaces any write exception to the catch below.
                    await writeTask;
                    // Blocks until the helper has read everything written, so for SSH.Exit the
                    // request has been taken before this method returns and the caller starts
                    // waiting for the process to exit.
                    // Mono's named pipe has no WaitForPipeDrain (PlatformNotSupportedException).
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                        client.WaitForPipeDrain();

                    // Logged only after the write succeeded, so the log shows requests that
                    // actually reached the pipe.
                    LogMaskedJsonRequest(request, new[] { "password", "privateKey", "user" });
                    // Fire-and-forget requests such as SSH.Exit stop here and return null.
                    if (!waitForResponse)
                    {
                        return null;
                    }
                    // --- Read response with timeout ---
                    var reader = new StreamReader(client, System.Text.Encoding.UTF8);

                    // JObject.Load blocks until exactly one complete JSON object has been read.
                    // Running it on a worker task lets WhenAny race it against the timeout.
                    var readTask = Task.Run(() => JObject.Load(new JsonTextReader(reader)));
                    var readCompleted = await Task.WhenAny(readTask, Task.Delay(readTimeoutMs));
                    // On timeout the blocked read is abandoned; disposing the pipe when the using
                    // block exits ends it.
                    if (readCompleted != readTask)
                    {
                        throw new System.TimeoutException("The operation timed out while waiting for a response from the server.");
                    }
                    var jsonResponse = await readTask;
                    // The reply is re-serialized on one line, so callers receive normalized JSON
                    // rather than the helper's exact bytes.
                    var responseStr = jsonResponse.ToString(Formatting.None);
                    if(_logger != null)
                    {
                        _logger.InfoFormat("Response from server: {0}", responseStr);
                    }
                    return responseStr;
                }
                catch (Exception ex)
                {
                    if( _logger != null)
                    {
                        _logger.ErrorFormat("Error in SendRequestWithTimeoutAsync: {0}", ex);
                    }
                    // Rethrown after logging so each caller's own catch picks the return value,
                    // such as false or string.Empty.
                    throw;
                }
            }
        }
    }
}
