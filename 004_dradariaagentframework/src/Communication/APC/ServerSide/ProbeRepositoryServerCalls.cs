using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using dradaria.agent.framework.Communication.DataStructures;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.Communication.APC.ServerSide
{
    /// <summary>
    /// The probe's end of the contract. ProbeRepositoryMaintenance loads it into an app domain of its
    /// own and calls it by method name: SetProbeAppDomain creates the ProbeRepositoryCrossAppDomainCalls
    /// proxy in the probe's domain, and AllowBranovikChannel opens the TCP server channel behind
    /// BranovikServerSink (key check, connection cap) and registers the service type under the
    /// contract name. The registered instance forwards each IProbeRepository call to the probe's
    /// domain.
    /// </summary>
    public class ProbeRepositoryServerCalls : AppDomainFactory.MethodExecution, IProbeRepository
    {
        private static ProbeRepositoryCrossAppDomainCalls probe;

        public void SetProbeAppDomain(AppDomain probeAppDomain)
        {
            Type type = typeof(ProbeRepositoryCrossAppDomainCalls);
            probe = (ProbeRepositoryCrossAppDomainCalls)probeAppDomain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);
        }

        /// <summary>
        /// The server channel has no call timeout, so timeout is not used here.
        /// </summary>
        public void AllowBranovikChannel(int port, int timeout, int maxConnections, string authenticationKey, bool anonymous, string contractName, Type serviceType)
        {
            BranovikServerSink sink = new BranovikServerSink();
            sink.MaxConnections = maxConnections;
            sink.AuthenticationKey = authenticationKey;
            sink.Anonymous = anonymous;
            Hashtable properties = new Hashtable { { "name", "BranovikChannel" + port }, { "port", port } };
            ChannelServices.RegisterChannel(new TcpServerChannel(properties, SinkHelper.SetupServerSink(sink)), false);
            RemotingConfiguration.RegisterWellKnownServiceType(serviceType, contractName, WellKnownObjectMode.Singleton);
        }

        public string GetServerMessage()
        {
            return probe.GetServerMessage();
        }

        public byte[] GetRepositoryResourceDownloadInfo(FileDescription fileDescription, int offset, int size, out DownloadStatus probeDownloadStatus)
        {
            return probe.GetRepositoryResourceDownloadInfo(fileDescription, offset, size, out probeDownloadStatus);
        }

        public byte[] GetRepositoryResourceDownloadInfoThirdPartySIS(FileDescription fileDescription, int offset, int size, out DownloadStatus probeDownloadStatus)
        {
            return probe.GetRepositoryResourceDownloadInfoThirdPartySIS(fileDescription, offset, size, out probeDownloadStatus);
        }

        public bool DeleteRepositoryResource(FileDescription fileDescription)
        {
            return probe.DeleteRepositoryResource(fileDescription);
        }

        public byte[] GetQuavoTiaResourceDownloadInfo(FileDescription fd, int offset, int size, out DownloadStatus probeDownloadStatus)
        {
            return probe.GetQuavoTiaResourceDownloadInfo(fd, offset, size, out probeDownloadStatus);
        }

        public byte[] GetAssetImageInfo(FileDescription fd, out DownloadStatus probeDownloadStatus)
        {
            return probe.GetAssetImageInfo(fd, out probeDownloadStatus);
        }
    }
}
