using System;
using System.Collections.Generic;
using System.IO;
using dradaria.agent.framework.cache;
using dradaria.agent.framework.Communication.DataStructures;
using dradaria.agent.framework.Communication.SIS;
using dradaria.agent.framework.util;
using log4net;

namespace dradaria.agent.framework.Communication.APC.ServerSide
{
    /// <summary>
    /// The probe repository, in the probe's own domain (ProbeRepositoryCrossAppDomainCalls forwards
    /// the agents' calls here). It serves a file in blocks from its repository folder
    /// (FileDescription.LocalPath). When it lacks the file it downloads it first, from SIS
    /// (SISClient) or from its URL (ThirdPartySISClient), and answers Queued or Downloading until it
    /// has it. ProbeRepositoryUsage records the files it fetches and serves.
    /// </summary>
    public class ProbeRepositoryContractLocalImplementation
    {
        private static readonly ProbeRepositoryContractLocalImplementation instance = new ProbeRepositoryContractLocalImplementation();
        private AgentLog logger = new AgentLog(LogManager.GetLogger(typeof(ProbeRepositoryContractLocalImplementation)), null, null);

        /// <summary>
        /// The downloads this probe started, by ResourcePath, kept until a request sees how they ended.
        /// </summary>
        private Dictionary<string, DownloadStatusInfo> downloads = new Dictionary<string, DownloadStatusInfo>();

        private ProbeRepositoryContractLocalImplementation() { }

        public static ProbeRepositoryContractLocalImplementation Instance
        {
            get { return instance; }
        }

        public string GetServerMessage()
        {
            return "Probe repository of appliance " + ApplianceConfig.Instance.ApplianceID;
        }

        public byte[] GetRepositoryResourceDownloadInfo(FileDescription fileDescription, int offset, int size, out DownloadStatus probeDownloadStatus)
        {
            return GetResourceBlock(fileDescription, offset, size, false, out probeDownloadStatus);
        }

        public byte[] GetRepositoryResourceDownloadInfoThirdPartySIS(FileDescription fileDescription, int offset, int size, out DownloadStatus probeDownloadStatus)
        {
            return GetResourceBlock(fileDescription, offset, size, true, out probeDownloadStatus);
        }

        /// <summary>
        /// The agent installer from the probe's QuavoTia cache, quavotia/&lt;Version&gt;/&lt;file&gt; in the
        /// repository (QuavoTiaCacheManager's layout), when it is there and matches. Else, when the
        /// description says where to get it (QuavoTiaCache takes it), the cache starts that download
        /// and the answer is Queued; otherwise Failed.
        /// </summary>
        public byte[] GetQuavoTiaResourceDownloadInfo(FileDescription fd, int offset, int size, out DownloadStatus probeDownloadStatus)
        {
            byte[] block = GetCachedBlock(fd, offset, size, out probeDownloadStatus);
            if (block == null && QuavoTiaCache.Instance.ConvertFileDescriptorToQuavoTiaVersion(ref fd) != null)
            {
                QuavoTiaCache.Instance.InitWithParamAsync(fd);
                probeDownloadStatus = DownloadStatus.Queued;
            }
            return block;
        }

        /// <summary>
        /// A whole agent asset image from the same cache (AgentAssetImageCache keeps them there).
        /// </summary>
        public byte[] GetAssetImageInfo(FileDescription fd, out DownloadStatus probeDownloadStatus)
        {
            return GetCachedBlock(fd, 0, 0, out probeDownloadStatus);
        }

        private static byte[] GetCachedBlock(FileDescription fd, int offset, int size, out DownloadStatus probeDownloadStatus)
        {
            string path = new FileDescription(Path.Combine("quavotia", fd.Version ?? "", fd.ResourcePath)).LocalPath;
            if (fd.IsFileValid(path))
            {
                return ReadBlock(path, offset, size, out probeDownloadStatus);
            }
            probeDownloadStatus = DownloadStatus.Failed;
            return null;
        }

        public bool DeleteRepositoryResource(FileDescription fileDescription)
        {
            lock (downloads)
            {
                string path = fileDescription.LocalPath;
                if (!File.Exists(path))
                {
                    return false;
                }
                if (logger.IsInfoEnabled) logger.InfoFormat("Deleting {0} from the repository", path);
                File.Delete(path);
                ProbeRepositoryUsage.Instance.RemoveItem(Utility.SanitizePath(path));
                return true;
            }
        }

        private byte[] GetResourceBlock(FileDescription fd, int offset, int size, bool thirdParty, out DownloadStatus status)
        {
            lock (downloads)
            {
                DownloadStatusInfo dsi;
                downloads.TryGetValue(fd.ResourcePath, out dsi);
                if (dsi != null && (dsi.DownloadStatus == DownloadStatus.Queued || dsi.DownloadStatus == DownloadStatus.Downloading))
                {
                    status = dsi.DownloadStatus;
                    return null;
                }
                downloads.Remove(fd.ResourcePath);
                if (fd.IsValid)
                {
                    if (offset == 0)
                    {
                        ProbeRepositoryUsage.Instance.UpdateItem(Utility.SanitizePath(fd.LocalPath));
                    }
                    return ReadBlock(fd.LocalPath, offset, size, out status);
                }
                if (dsi != null)
                {
                    // The download made for this request ended without the file
                    status = DownloadStatus.Failed;
                    return null;
                }
                if (logger.IsInfoEnabled) logger.InfoFormat("The repository lacks {0}: downloading it", fd.ResourcePath);
                ProbeRepositoryUsage.Instance.AddItem(Utility.SanitizePath(fd.LocalPath));
                dsi = thirdParty ? ThirdPartySISClient.Instance.Download(fd, null, null, false) : SISClient.Instance.Download(fd, null);
                downloads[fd.ResourcePath] = dsi;
                status = dsi.DownloadStatus;
                return null;
            }
        }

        /// <summary>
        /// size bytes from offset, fewer at the end of the file. A size of 0 asks for the rest of the
        /// file: the agent asks so for a file whose size it does not know (a catalog).
        /// </summary>
        private static byte[] ReadBlock(string path, int offset, int size, out DownloadStatus status)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                long count = Math.Max(0, stream.Length - offset);
                byte[] block = new byte[size > 0 ? Math.Min(count, size) : count];
                stream.Seek(offset, SeekOrigin.Begin);
                stream.Read(block, 0, block.Length);
                status = DownloadStatus.Completed;
                return block;
            }
        }
    }
}
