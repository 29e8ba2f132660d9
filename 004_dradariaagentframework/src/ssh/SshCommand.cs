/*
 * Runs one command on an existing handler session and turns the reply into Result, Error and
 * ExitStatus. Execute sends the command with CommandTimeout, then reads the output as JSON with
 * result, error and code fields, falling back to plain text when that fails. Empty output and
 * exceptions from the handler call become exit status 1 with an error message, reported through
 * the properties rather than thrown.
 */
using Newtonsoft.Json;
using System;

namespace dradaria.agent.framework.ssh
{
    public class SshCommand
    {
        private readonly ISshPipeHandler _handler;
        private readonly string _command;
        private readonly IAgentLog _logger;
        private readonly string _sessionId;
        private readonly bool _logCommand;
        private readonly bool _requestPty;
        /// <summary>
        /// Holds either the JSON result field or the raw output, set by Execute or by
        /// SshClient.RunCommand.
        /// </summary>
        public string Result { get; set; }
        public string Error { get; set; }
        public int ExitStatus { get; set; }
        public TimeSpan CommandTimeout { get; set; }
        public SshCommand(ISshPipeHandler handler, string sessionId, string command, IAgentLog logger, bool logCommand, bool requestPty)
        {
            _handler = handler;
            _sessionId = sessionId;
            _command = command;
            _logger = logger;
            _logCommand = logCommand;
            _requestPty = requestPty;
            // Defaults to 300 seconds, the same as SshClient.RunCommand; may be changed before
            // Execute.
            CommandTimeout = TimeSpan.FromSeconds(300);
        }

        public void Execute()
        {
            try
            {
                // Only commands created with logCommand are logged, keeping other command text out
                // of the log.
                if (_logger != null && _logCommand)
                {
                    _logger.DebugFormat("Executing SSH command: {0} (Timeout: {1}s, RequestPty: {2})", _command, CommandTimeout.TotalSeconds, _requestPty);
                }
                var output = _handler.RunCommand(_sessionId, _command, CommandTimeout, _logCommand, _requestPty);
                
                if (!string.IsNullOrEmpty(output))
                {
                    // Try to unmarshal output as JSON
                    try
                    {
                        var response = JsonConvert.DeserializeObject<Response>(output);
                        // A string result becomes its text, a nested object or array its JSON text
                        // via ToString, and a missing result an empty string; e.g.
                        // {"result":"ok","code":0} gives Result "ok", ExitStatus 0 and Error null.
                        Result = response.Result != null ? response.Result.ToString() : string.Empty;
                        Error = response.Error;
                        ExitStatus = response.Code;
                        if (_logger != null && _logCommand)
                        {
                            _logger.DebugFormat("SSH command executed. ExitStatus: {0}, Error: {1}, Result: {2}", ExitStatus, Error, Result);
                        }
                    }
                    catch (Exception exJson)
                    {
                        // If parsing fails, treat the output as plain text
                        Result = output;
                        // Output that is not JSON counts as success with exit status 0, so a
                        // plain-text reply carries no failure code.
                        Error = string.Empty;
                        ExitStatus = 0;
                        if (_logger != null && _logCommand)
                        {
                            _logger.WarnFormat("SSH command response could not be parsed as JSON. Exception: {0}", exJson.Message);
                        }
                    }
                }
                else
                {
                    // Null or empty output is treated as a failure.
                    Result = string.Empty;
                    Error = "No response or error occurred during SSH command execution";
                    ExitStatus = 1;
                    if (_logger != null && _logCommand)
                    {
                        _logger.Error("No response or error occurred during SSH command execution");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the handler call are recorded in the properties instead of being
                // rethrown.
                Result = string.Empty;
                Error = ex.Message;
                ExitStatus = 1;
                if (_logger != null && _logCommand)
                {
                    _logger.ErrorFormat("Exception during SSH command execution: {0}", ex);
                }
            }
        }
    }
}
