/*
 * Defines the serializable download status values and a struct that pairs one status with one
 * block of bytes.
 */
using System;

namespace dradaria.agent.framework.Communication.DataStructures
{
    [Serializable]
    public enum DownloadStatus
    {
        Unknown,
        Queued,
        Downloading,
        Completed,
        Failed
    }

    [Serializable]
    public struct RepositoryResourceDownloadInfo
    {
        public DownloadStatus Status;
        public byte[] Block;
    }
}
