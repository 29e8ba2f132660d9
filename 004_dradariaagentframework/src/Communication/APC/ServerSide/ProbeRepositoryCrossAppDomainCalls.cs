/*
 * Exposes probe repository operations to another application domain. Because the class derives
 * from MarshalByRefObject, a caller in another AppDomain holds a proxy and each call runs in this
 * object's domain. Each repository method forwards to the
 * ProbeRepositoryContractLocalImplementation singleton and hands back its result, including the
 * DownloadStatus out values.
 */
using dradaria.agent.framework.Communication.DataStructures;
using dradaria.agent.framework.Communication.APC;
using System;

namespace dradaria.agent.framework.Communication.APC.ServerSide
{
    public class ProbeRepositoryCrossAppDomainCalls : MarshalByRefObject
    {
        /// <summary>
        /// Returning null gives the remoting lease no expiry, so the proxy held by the other domain
        /// stays usable however long it sits idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public string GetServerMessage()
        {
            return ProbeRepositoryContractLocalImplementation.Instance.GetServerMessage();
        }

        /// <summary>
        /// Has no body; a call that returns shows only that the proxy reaches this object.
        /// </summary>
        public void Test()
        {
            
        }

        public bool DeleteRepositoryResource(FileDescription fileDescription)
        {
            return ProbeRepositoryContractLocalImplementation.Instance.DeleteRepositoryResource(fileDescription);
        }

        public byte[] GetRepositoryResourceDownloadInfo(FileDescription fileDescription, int offset, int size, out DownloadStatus probeDownloadStatus)
        {
            return ProbeRepositoryContractLocalImplementation.Instance.GetRepositoryResourceDownloadInfo(fileDescription, offset, size, out probeDownloadStatus);
        }
        /// <summary>
        /// Also expose for thirdparty sis
        /// </summary>
        /// <param name="fileDescription"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <param name="probeDownloadStatus"></param>
        /// <returns></returns>
        public byte[] GetRepositoryResourceDownloadInfoThirdPartySIS(FileDescription fileDescription, int offset, int size, out DownloadStatus probeDownloadStatus)
        {
            // Takes the same arguments as GetRepositoryResourceDownloadInfo but calls a separate
            // entry point of the local implementation.
            return ProbeRepositoryContractLocalImplementation.Instance.GetRepositoryResourceDownloadInfoThirdPartySIS(fileDescription, offset, size, out probeDownloadStatus);
        }

        public byte[] GetQuavoTiaResourceDownloadInfo(FileDescription fileDescription, int offset, int size, out DownloadStatus probeDownloadStatus)
        {
            return ProbeRepositoryContractLocalImplementation.Instance.GetQuavoTiaResourceDownloadInfo(fileDescription, offset, size, out probeDownloadStatus);
        }

        public byte[] GetAssetImageInfo(FileDescription fd, out DownloadStatus probeDownloadStatus)
        {
            return ProbeRepositoryContractLocalImplementation.Instance.GetAssetImageInfo(fd, out probeDownloadStatus);
        }
    }
}
