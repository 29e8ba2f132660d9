/*
 * Contract for a probe repository that hands back resource bytes and sets a download status
 * through an out parameter. It can also delete a resource and return a server message.
 */
using dradaria.agent.framework.Communication.APC;
using dradaria.agent.framework.Communication.DataStructures;
namespace dradaria.agent.framework.Communication.APC
{
    public interface IProbeRepository
    {
        string GetServerMessage();
        /// <summary>
        /// Offset and size choose which block of the described file comes back.
        /// </summary>
        byte[] GetRepositoryResourceDownloadInfo(FileDescription fileDescription, int offset, int size, out DownloadStatus probeDownloadStatus);
        byte[] GetRepositoryResourceDownloadInfoThirdPartySIS(FileDescription fileDescription, int offset, int size, out DownloadStatus probeDownloadStatus);

        bool DeleteRepositoryResource(FileDescription fileDescription);

        byte[] GetQuavoTiaResourceDownloadInfo(FileDescription fd, int offset, int size, out DownloadStatus probeDownloadStatus);

        /// <summary>
        /// Unlike the other reads, this takes no offset or size.
        /// </summary>
        byte[] GetAssetImageInfo(FileDescription fd, out DownloadStatus probeDownloadStatus);
    }
}
