/*
 * Wraps one SSH session per instance on top of a single pipe handler process that every instance
 * shares through static fields. AcquireSSHProcess and ReleaseSSHProcess reference-count that
 * process under _globalLock, starting it on the first acquire and stopping it on the last release.
 * Connect creates or restarts the handler when needed, generates a fresh session id and asks the
 * handler to open the session by key or password. Later command, forwarding and upload calls pass
 * that id back to the handler. Dispose ends the session but leaves the shared process to the
 * release call.
 */
using log4net;
using log4net.Layout;
using Newtonsoft.Json;
using System;

namespace dradaria.agent.framework.ssh
{
    public class SshClient : IDisposable
    {
        /// <summary>
        /// Serializes access to the static handler and ref count across all instances and threads;
        /// Connect, Disconnect and IsConnected take it too.
        /// </summary>
        private static readonly object _globalLock = new object();
        /// <summary>
        /// One handler serves every session; the second constructor replaces it and the final
        /// release sets it to null.
        /// </summary>
        private static ISshPipeHandler _sharedHandler;
        private static IAgentLog _staticLogger = new AgentLog(LogManager.GetLogger(typeof(SshClient)), (ILayout)null, (ILayout)null);
        /// <summary>
        /// Number of AcquireSSHProcess calls not yet matched by ReleaseSSHProcess.
        /// </summary>
        private static int _refCount = 0;

        private readonly string _host;
        private readonly string _username;
        private readonly string _secret;
        private readonly SshConnectType _type;
        private bool _disposed;

        public static void AcquireSSHProcess()
        {
            lock (_globalLock)
            {
                _staticLogger.InfoFormat("AcquireSSHProcess called. Current ref count: {0}", _refCount);
                // Only the first acquirer starts the process, after stopping any pipe handler
                // processes already running from the same path; later callers only bump the count,
                // e.g. three acquires start it once and leave the count at 3.
                if (_refCount == 0)
                {
                    // A handler left by an earlier Connect or by the injecting constructor is
                    // reused rather than replaced.
                    if (_sharedHandler == null)
                    {
                        _staticLogger.Info("Creating new SshPipeHandler instance.");
                        _sharedHandler = new SshPipeHandler(_staticLogger);
                    }
                    _staticLogger.Info("Stopping the SSH pipe handler process, if any is running, before starting a new one.");
                    _sharedHandler.StopAllSshPipeHandlerProcessesByPath();
                    _staticLogger.Info("Starting SSH pipe handler process.");
                    _sharedHandler.StartSshPipeHandlerProcess();
                }
                _refCount++;
                _staticLogger.InfoFormat("SSH process acquired. New ref count: {0}", _refCount);
            }
        }

        public static void ReleaseSSHProcess()
        {
            lock (_globalLock)
            {
                _refCount--;
                _staticLogger.InfoFormat("ReleaseSSHProcess called. New ref count: {0}", _refCount);
                // Using <= also covers a release with no matching acquire; the count is then reset
                // to 0 so the next acquire starts the process again.
                if (_refCount <= 0)
                {
                    if (_sharedHandler != null)
                    {
                        _staticLogger.Info("Stopping SSH pipe handler process.");
                        _sharedHandler.StopSSHPipeHandlerProcess();
                        // With the handler nulled, the next Connect or acquire builds a new one.
                        _sharedHandler = null;
                    }
                    _refCount = 0;
                    _staticLogger.Info("SSH process fully released and handler disposed.");
                }
            }
        }


        /// <summary>
        /// Empty until Connect; Disconnect sets it to null, which IsConnected reads as not
        /// connected.
        /// </summary>
        private string _sessionId = string.Empty;

        public SshClient(string username, string secret, string host, SshConnectType type)
        {
            _username = username;
            _secret = secret;
            _host = host;
            _type = type;
        }


        /// <summary>
        /// Assigns the static fields, so the given handler and logger replace those used by every
        /// other SshClient instance as well.
        /// </summary>
        public SshClient(string username, string secret, string host, SshConnectType type, ISshPipeHandler handler, IAgentLog logger)
        {
            _username = username;
            _secret = secret;
            _host = host;
            _type = type;
            _sharedHandler = handler;
            _staticLogger = logger;
        }

        /// <summary>
        /// Runs under _globalLock from Connect. Creates the handler if none exists and, when its
        /// process is not running, stops old processes by path and starts a new one; returns false
        /// only when that start fails.
        /// </summary>
        private bool ValidatePipeHandlerProcess()
        {
            if (_sharedHandler == null)
            {
                _sharedHandler = new SshPipeHandler(_staticLogger);
            }
            var isRunning = _sharedHandler.IsSshPipeHandlerRunning();
            if (!isRunning)
            {
                _staticLogger.Warn("Checking whether any old processes are running.");
                _sharedHandler.StopAllSshPipeHandlerProcessesByPath();
                _staticLogger.Info("Starting SSH pipe handler process.");
                var started = _sharedHandler.StartSshPipeHandlerProcess();
                if (!started)
                {
                    _staticLogger.Error("Failed to start SSH pipe handler process.");
                    return false;
                }
            }
            return true;
        }

        public bool Connect()
        {
            // Connect throws once disposed, whereas Disconnect just returns.
            if (_disposed) throw new ObjectDisposedException("SshClient");

            bool result = false;
            lock (_globalLock)
            {
                if (!ValidatePipeHandlerProcess()) return false;

                // A new 32-character hex id on each Connect, so reconnecting the same client opens
                // a separate session on the handler.
                _sessionId = System.Guid.NewGuid().ToString("N");
                string hostPort;
                // A host that already carries a port is passed through; otherwise the SSH default
                // is appended, e.g. "server01" becomes "server01:22" while "server01:2222" stays
                // as is.
                if (_host.Contains(":"))
                {
                    hostPort = _host;
                }
                else
                {
                    hostPort = $"{_host}:22";
                }
                // _secret goes to ConnectWithKey for Key and to Connect for any other type.
                if (_type == SshConnectType.Key)
                {
                    result = _sharedHandler.ConnectWithKey(_sessionId, _username, _secret, hostPort);
                }
                else
                {
                    result = _sharedHandler.Connect(_sessionId, _username, _secret, hostPort);
                }
            }
            return result;
        }

        public void Disconnect()
        {
            if (_disposed) return;

            lock (_globalLock)
            {
                // Skips the handler call when no session was opened or it was already
                // disconnected.
                if (_sharedHandler != null && !string.IsNullOrEmpty(_sessionId))
                {
                    _sharedHandler.Disconnect(_sessionId);
                    _sessionId = null;
                }
            }
        }

        public string SessionId => _sessionId;

        public bool IsConnected
        {
            get
            {
                lock (_globalLock)
                {
                    // Asks the handler each time instead of caching state, so a session the
                    // handler has dropped reads as disconnected.
                    return _sharedHandler != null && _sessionId != null && _sharedHandler.IsConnected(_sessionId);
                }
            }
        }

        /// <summary>
        /// Runs at once with a fixed 300 second timeout and stores the raw handler output in Result
        /// without the JSON parsing of SshCommand.Execute, so Error and ExitStatus keep their
        /// defaults.
        /// </summary>
        public SshCommand RunCommand(string command, bool logCommand, bool requestPty)
        {
            if (!IsConnected) throw new InvalidOperationException("Not connected.");
            var output = _sharedHandler.RunCommand(_sessionId, command, System.TimeSpan.FromSeconds(300), logCommand, requestPty);
            return new SshCommand(_sharedHandler, _sessionId, command, _staticLogger, logCommand, requestPty) { Result = output };
        }

        /// <summary>
        /// Logs the command and requests no pseudo-terminal.
        /// </summary>
        public SshCommand RunCommand(string command) => RunCommand(command, true, false);

        /// <summary>
        /// Creates an SSH command object for execution.
        /// </summary>
        /// <param name="command">The command string to execute.</param>
        /// <param name="logCommand">Whether to log the command.</param>
        /// <param name="requestPty">Whether to request a pseudo-terminal.</param>
        /// <returns>An SshCommand instance for executing the command.</returns>
        public SshCommand CreateCommand(string command, bool logCommand, bool requestPty)
        {
            if (!IsConnected) throw new InvalidOperationException("Not connected.");
            // Nothing runs here; the caller can change CommandTimeout and then call Execute.
            return new SshCommand(_sharedHandler, _sessionId, command, _staticLogger, logCommand, requestPty);
        }

        /// <summary>
        /// Creates an SSH command object for execution.
        /// </summary>
        /// <param name="command">The command string to execute.</param>
        /// <returns>An SshCommand instance for executing the command.</returns>
        public SshCommand CreateCommand(string command) => CreateCommand(command, true, false);

        public bool RemotePortForward(int serverPort, string targetHost, int targetPort)
        {
            if (!IsConnected) throw new InvalidOperationException("Not connected.");
            return _sharedHandler.RemotePortForward(_sessionId, serverPort, targetHost, targetPort);
        }

        public bool Upload(string localPath, string remotePath)
        {
            if (!IsConnected) throw new InvalidOperationException("Not connected.");
            return _sharedHandler.CopyFileToRemote(_sessionId, localPath, remotePath);
        }

        /// <summary>
        /// Does not call ReleaseSSHProcess, so the shared process stays up until the count reaches
        /// zero; a second Dispose does nothing because Disconnect returns early once disposed.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            _disposed = true;
        }
    }
}
