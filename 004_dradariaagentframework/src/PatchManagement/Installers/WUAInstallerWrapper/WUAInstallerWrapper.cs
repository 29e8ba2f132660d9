using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dradaria.agent.framework.PatchManagement.Objects;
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

                var resultProvider = new WUAInstallerResultProvider(_logger);
                var wrapperResult = resultProvider.Load();

                return wrapperResult;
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
