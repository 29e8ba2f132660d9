namespace dradaria.agent.XMPPReactiveInterface
{
    /// <summary>
    /// The remoting object of the reactive helper process (BrabeTo.exe), reached over IPC by
    /// XMPPReactiveManager. Each call names its action in the first argument.
    /// </summary>
    public interface IXMPPReactiveInterface
    {
        void XMPPRequest(string action, object request);
        void SendOngoingRequests(string action);
        void XMPPUserName(string action, string userName);
        void AgentConfigPath(string action, string configPath);
        void UpdateLogLevel(string action, object logLevel);
        void UpdateDirectSupportActionTimeout(string action, object timeout);
        void UpdateWebsocketProtocol(string action, object protocol);
        void UpdateServerConfig(string action, object serverConfig);
        void UpdateCredentialConfig(string action, object credentialConfig);
        void Stop(string action);
        bool InProgress(string action);
    }
}
