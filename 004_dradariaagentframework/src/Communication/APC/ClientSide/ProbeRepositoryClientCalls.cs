using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using dradaria.agent.framework.Communication.DataStructures;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.Communication.APC.ClientSide
{
    /// <summary>
    /// The agent's end of the probe contract. ProbeRepositoryContractRemotingAdapter loads it into an
    /// app domain of its own (AppDomainFactory) and calls it by method name: AllowBranovikChannel
    /// opens the domain's TCP client channel with BranovikClientSink, which sends the key on every
    /// call, and each call reaches IProbeRepository at tcp://host:port/contractName.
    /// </summary>
    public class ProbeRepositoryClientCalls : AppDomainFactory.MethodExecution
    {
        public void AllowBranovikChannel(int port, int timeout, string authenticationKey)
        {
            BranovikClientSink sink = new BranovikClientSink();
            sink.AuthenticationKey = authenticationKey;
            Hashtable properties = new Hashtable { { "name", "BranovikChannel" + port }, { "timeout", timeout } };
            ChannelServices.RegisterChannel(new TcpClientChannel(properties, SinkHelper.SetupClientSink(sink)), false);
        }

        private static IProbeRepository GetProbe(string host, int port, string contractName)
        {
            return (IProbeRepository)Activator.GetObject(typeof(IProbeRepository), string.Format("tcp://{0}:{1}/{2}", host, port, contractName));
        }

        public string GetServerMessage(string host, int port, string contractName)
        {
            return GetProbe(host, port, contractName).GetServerMessage();
        }

        /// <summary>
        /// The probe's self-test (ProbeRepositoryMaintenance): a call that reaches it.
        /// </summary>
        public void Test(string host, int port, string contractName)
        {
            GetProbe(host, port, contractName).GetServerMessage();
        }

        public bool DeleteRepositoryResource(string host, int port, string contractName, FileDescription fileDescription)
        {
            return GetProbe(host, port, contractName).DeleteRepositoryResource(fileDescription);
        }

        public RepositoryResourceDownloadInfo GetRepositoryResourceDownloadInfo(string host, int port, string contractName, FileDescription fileDescription, int offset, int size)
        {
            RepositoryResourceDownloadInfo info = new RepositoryResourceDownloadInfo();
            info.Block = GetProbe(host, port, contractName).GetRepositoryResourceDownloadInfo(fileDescription, offset, size, out info.Status);
            return info;
        }

        public RepositoryResourceDownloadInfo GetRepositoryResourceDownloadInfoThirdPartySIS(string host, int port, string contractName, FileDescription fileDescription, int offset, int size)
        {
            RepositoryResourceDownloadInfo info = new RepositoryResourceDownloadInfo();
            info.Block = GetProbe(host, port, contractName).GetRepositoryResourceDownloadInfoThirdPartySIS(fileDescription, offset, size, out info.Status);
            return info;
        }

        public RepositoryResourceDownloadInfo GetQuavoTiaResourceDownloadInfo(string host, int port, string contractName, FileDescription fileDescription, int offset, int size)
        {
            RepositoryResourceDownloadInfo info = new RepositoryResourceDownloadInfo();
            info.Block = GetProbe(host, port, contractName).GetQuavoTiaResourceDownloadInfo(fileDescription, offset, size, out info.Status);
            return info;
        }
    }
}
