// Stands in for the agent's reactive helper BrabeTo.exe (outside this tree), the process that
// XMPPReactiveManager drives over .NET Remoting IPC: it serves IXMPPReactiveInterface as
// ipc://XMPPReactiveManagerIpcChannel/RemotingObject and writes each call it gets to its output,
// one line per call, until Stop is called or it is killed.
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using dradaria.agent.XMPPReactiveInterface;

namespace ReactiveHelper
{
    public class RemotingObject : MarshalByRefObject, IXMPPReactiveInterface
    {
        internal static readonly ManualResetEvent Stopped = new ManualResetEvent(false);

        private static void Record(string method, string action, object argument)
        {
            Console.WriteLine("{0} {1} {2}", method, action, argument);
        }

        public void XMPPRequest(string action, object request) { Record("XMPPRequest", action, request); }
        public void SendOngoingRequests(string action) { Record("SendOngoingRequests", action, null); }
        public void XMPPUserName(string action, string userName) { Record("XMPPUserName", action, userName); }
        public void AgentConfigPath(string action, string configPath) { Record("AgentConfigPath", action, configPath); }
        public void UpdateLogLevel(string action, object logLevel) { Record("UpdateLogLevel", action, logLevel); }
        public void UpdateDirectSupportActionTimeout(string action, object timeout) { Record("UpdateDirectSupportActionTimeout", action, timeout); }
        public void UpdateWebsocketProtocol(string action, object protocol) { Record("UpdateWebsocketProtocol", action, protocol); }
        public void UpdateServerConfig(string action, object serverConfig) { Record("UpdateServerConfig", action, serverConfig); }
        public void UpdateCredentialConfig(string action, object credentialConfig) { Record("UpdateCredentialConfig", action, credentialConfig); }

        public void Stop(string action)
        {
            Record("Stop", action, null);
            Stopped.Set();
        }

        /// <summary>
        /// The stand-in runs no reactive request.
        /// </summary>
        public bool InProgress(string action)
        {
            Record("InProgress", action, null);
            return false;
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            IpcServerChannel channel = new IpcServerChannel("XMPPReactiveManagerIpcChannel");
            ChannelServices.RegisterChannel(channel, (object)channel is ISecurableChannel);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemotingObject), "RemotingObject", WellKnownObjectMode.Singleton);
            // XMPPReactiveManager waits for the helper's first line before it calls it.
            Console.WriteLine("Reactive helper on ipc://XMPPReactiveManagerIpcChannel/RemotingObject");
            RemotingObject.Stopped.WaitOne();
        }
    }
}
