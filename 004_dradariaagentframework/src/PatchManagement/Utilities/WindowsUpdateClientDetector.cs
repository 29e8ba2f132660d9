using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    /// <summary>
    /// The Windows Update client (the Windows Update Agent): the version installed, from its engine
    /// in the Windows folder, and the latest and the managed versions, from the SIS server's
    /// metadata files WindowsUpdateClient/LatestWUC.xml (a WUCMetadata) and
    /// WindowsUpdateClient/WindowsUpdateAgents.xml (prerequisites, as PatchPrerequisite reads them).
    /// A version that cannot be found is empty.
    /// </summary>
    public class WindowsUpdateClientDetector
    {
        private const string LatestWUCFile = "WindowsUpdateClient/LatestWUC.xml";
        private const string ManagedWUCFile = "WindowsUpdateClient/WindowsUpdateAgents.xml";

        private readonly IAgentLog _logger;

        public WindowsUpdateClientDetector(IAgentLog logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The file version of System32\wuaueng.dll.
        /// </summary>
        public WUCMetadata GetInstalledWUCVersion()
        {
            var engine = Path.Combine(Utility.GetWindowsDirectory(), "System32", "wuaueng.dll");
            var version = FileIOHelper.FileVersion(engine);
            if (version == null)
            {
                _logger.WarnFormat("WindowsUpdateClientDetector => no installed version from [{0}]", engine);
            }
            return new WUCMetadata { Version = version ?? string.Empty };
        }

        public WUCMetadata GetLatestWUCMetadataFromSIS()
        {
            var file = DownloadFromSIS(LatestWUCFile);
            if (file == null)
            {
                return new WUCMetadata();
            }
            try
            {
                using (var reader = File.OpenText(file))
                {
                    return (WUCMetadata)new XmlSerializer(typeof(WUCMetadata)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("WindowsUpdateClientDetector => couldn't read [{0}]. {1}", LatestWUCFile, ex.Message);
                return new WUCMetadata();
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The prerequisite released last.
        /// </summary>
        public PatchPrerequisite GetManagedWUCMetadataFromSIS()
        {
            var file = DownloadFromSIS(ManagedWUCFile);
            if (file == null)
            {
                return new PatchPrerequisite();
            }
            var prerequisites = PatchPrerequisite.DeserializeFromFile(file, _logger);
            File.Delete(file);
            return prerequisites.OrderByDescending(p => p.ReleaseDate).FirstOrDefault() ?? new PatchPrerequisite();
        }

        /// <summary>
        /// The installed version is at least the latest and the managed one (one not known is met).
        /// </summary>
        public bool IsWUCUpToDate()
        {
            var installed = new NormalizedVersion(GetInstalledWUCVersion().Version);
            return installed >= new NormalizedVersion(GetLatestWUCMetadataFromSIS().Version)
                && installed >= new NormalizedVersion(GetManagedWUCMetadataFromSIS().Version);
        }

        /// <summary>
        /// The metadata file fetched into the temp folder; null without a SIS server or the file.
        /// </summary>
        private string DownloadFromSIS(string name)
        {
            if (!ApplianceConfig.Instance.SISServerURLValid)
            {
                _logger.DebugFormat("WindowsUpdateClientDetector => no SIS server for [{0}]", name);
                return null;
            }
            var local = Path.Combine(Utility.GetTempFolder(), Path.GetFileName(name));
            try
            {
                FileDownloader.DownloadFromServer(ApplianceConfig.Instance.SISServerURL + "/" + name, local);
            }
            catch (Exception e)
            {
                _logger.WarnFormat("WindowsUpdateClientDetector => [{0}] not downloaded: {1}", name, e.Message);
                return null;
            }
            return File.Exists(local) ? local : null;
        }
    }
}
