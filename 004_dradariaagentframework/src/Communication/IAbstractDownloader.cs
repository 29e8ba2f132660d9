/*
 * Contract for the agent's downloader. It fetches generic files and resources described by a
 * FileDescription, checks whether the probe list changed, saves probe history and refreshes the
 * generic-file catalog. Results come back as booleans, or as an AgentResourceStatus that tells
 * apart no probe, no agent and downloaded.
 */
using dradaria.agent.framework.Communication.APC;
using dradaria.agent.framework.Communication.DataStructures;
using System;
using System.Collections.Generic;

namespace dradaria.agent.framework.Communication
{
    public enum AgentResourceStatus
    {
        NoProbe,
        NoAgent,
        Downloaded
    }

    public enum DownloadType
    {
        GenericFiles,
        URL
    }

    public interface IAbstractDownloader
    {

        bool CheckProbesChanged(List<ProbeRepositoryEndpoint> probes);

        void GetGenericFile(FileDescription fd);
        void GetGenericFile(FileDescription fd,int retries);
        bool GetResource(WorkPayload payload, FileDescription fileDescription, DownloadType ArcServeOrGenericFiles, bool noCaching = false, bool downloadDirectlyFromSIS = false);
        /// <summary>
        /// Same as the overload above, plus a validate delegate that returns a bool.
        /// </summary>
        bool GetResource(WorkPayload payload, FileDescription fileDescription, Func<bool> validate, DownloadType ArcServeOrGenericFiles, bool noCaching = false, bool downloadDirectlyFromSIS = false);
        AgentResourceStatus GetResourceAgent(FileDescription fd, string downloadPath);
        bool GetResourceGeneric(FileDescription fileDescription);
        string SaveProbesHistory(List<ProbeRepositoryEndpoint> probes);
        void UpdateCatalogGenericFiles();

        /// <summary>
        /// Returns a success flag, and reports through the out parameter whether a new file was
        /// downloaded.
        /// </summary>
        bool UpdateCatalogGenericFilesNew(out bool IsNewFileDownloaded);
    }
}
