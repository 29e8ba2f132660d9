using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dradaria.agent.framework.PatchManagement.Managers;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.PatchManagement.Utilities;
using static dradaria.agent.framework.PatchManagement.Searchers.WUAScannerWrapper.OomTroubleMakerPatternProvider;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.Installers.WUAInstallerWrapper
{
    /// <summary>
    /// Runs the installer executable out of process: parameters go in through one XML file, results
    /// come back through another.
    /// </summary>
    internal class WUAInstallerWrapper
    {
        #region constants & static

        private const string FILENAME = "WUAInstaller.exe";
        private static readonly string PatchManagementDir = Utility.GetPatchManagementFolder();
        private static readonly string PatchMetadataDir = PatchManagementDir + @"\metadata\";

        #endregion

        private readonly IAgentLog _logger;

        public WUAInstallerWrapper(IAgentLog logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Installs the approvals in one run of the installer, with the agent's settings: WSUS only,
        /// Windows Update as a source where the probe is skipped (cache timeout 0) or may time out,
        /// PatchIgnoreSucceededWithErrorsResultCode, and the install time limit. Gives them back with
        /// each one's Error, RecacheFiles, RebootRequired and IsLanguagePack, Complete when it was
        /// installed and OnSchedule otherwise, as the other installers leave a patch. Throws with the
        /// run's error, when it gave no result, and when it ran out of memory and no approval is a
        /// known troublemaker (WUAScannerWrapper's rule, over the approvals' metadata).
        /// </summary>
        public List<Metric> Install(List<Metric> approvals)
        {
            bool isAllowedToGoDirect = PatchManager.PatchManager.Instance.IsProbeCacheTimeoutEnabled || ConfigUtil.GetPatchConfigValue<int?>("ProbeCacheTimeoutInMins") == 0;
            var result = LaunchProcess(approvals, InstallUtil.Instance.OnlyUseWSUS(), isAllowedToGoDirect, ApplianceConfig.Instance.PatchIgnoreSucceededWithErrorsResultCode,
                InstallerBase.GetInstallTimeout() * 60);
            if (result == null)
            {
                throw new Exception("Patch installation failed: " + FILENAME + " gave no result.");
            }
            if (!string.IsNullOrEmpty(result.Error))
            {
                throw new Exception(result.Error);
            }
            var metadata = result.OomExceptionOccured ? ThirdPartyMngr.Instance.ReadPatchMetadata() : null;
            if (metadata != null && !Searchers.WUAScannerWrapper.WUAScannerWrapper.HasOomTroublemaker(
                approvals.Where(a => metadata.ContainsKey(a.Guid)).Select(a => CreateOomCandidate(metadata[a.Guid])), _logger))
            {
                throw new Exception("Patch installation failed: " + FILENAME + " ran out of memory.");
            }
            foreach (var approval in result.Approvals.Where(a => a.CurrentState != Metric.State.Complete || !string.IsNullOrEmpty(a.Error)))
            {
                approval.CurrentState = Metric.State.OnSchedule;
            }
            return result.Approvals;
        }

        /// <summary>
        /// Returns null when the process wrote no result file, and a result holding only Error when
        /// anything throws. The result file is deleted in every case.
        /// </summary>
        private WUAInstallerResult LaunchProcess(IEnumerable<Metric> approvals, bool onlyUseWsus, bool isAllowedToGoDirect, bool ignoreSucceededWithErrorsResultCode, int timeoutInSeconds)
        {
            try
            {
                var parameters = new WUAInstallerParameters();
                parameters.OnlyUseWsus                        = onlyUseWsus;
                parameters.IsAllowedToGoDirect                = isAllowedToGoDirect;
                parameters.IgnoreSucceededWithErrorsResultCode = ignoreSucceededWithErrorsResultCode;
                // Enumerates approvals once into a list so XmlSerializer can write them.
                parameters.Approvals = approvals.ToList();

                var provider = new WUAInstallerParametersProvider(_logger);
                provider.Save(parameters);
                _logger.Debug("LaunchProcess => saved parameters, launching process");

                var resourceFilePath = Path.Combine(Utility.GetBinFolder(), FILENAME);
                var processLauncher = new ProcessLauncher();
                // The parameters file path is the process's only argument.
                processLauncher.LaunchProcess(resourceFilePath, provider.FilePath, timeoutInSeconds, _logger);

                return new WUAInstallerResultProvider(_logger).Load();
            }
            catch (System.Exception ex)
            {
                var errorMsg = string.Format("Error in launching process. {0}", ex.Message);
                var result = new WUAInstallerResult();
                result.Error = errorMsg;

                _logger.ErrorFormat("LaunchProcess => {0}. {1}", errorMsg, ex.ToString());
                return result;
            }
            finally
            {
                // Clean up. We don't need the result file anymore.
                var resultProvider = new WUAInstallerResultProvider(_logger);
                // Deleting in finally keeps a result left from an earlier run from being read as
                // this run's outcome.
                resultProvider.Delete();
            }
        }

        private OomCandidate CreateOomCandidate(PatchMetadata row)
        {
            var result = new OomCandidate();
            result.Guid    = row.Guid;
            result.Title   = row.Title;

            try
            {
                // DateTime.Parse uses the current culture; an unparsable date leaves ReleaseDate
                // at its default and is only logged.
                result.ReleaseDate = DateTime.Parse(row.CreationDate);
            }
            catch (System.Exception ex)
            {
                _logger.WarnFormat("CreateOomCandidate => couldn't parse creation date {0}. {1}", row.CreationDate, ex.ToString());
            }

            result.IsSuperseded = row.IsSuperseded;
            // Size is always zero here.
            result.Size         = 0;
            return result;
        }
    }
}
