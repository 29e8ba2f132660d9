using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using dradaria.agent.framework.PatchManagement.Objects;
using static dradaria.agent.framework.PatchManagement.Searchers.WUAScannerWrapper.OomTroubleMakerPatternProvider;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.Searchers.WUAScannerWrapper
{
    /// <summary>
    /// Runs the scanner executable out of process: the parameters go in as its one argument, the
    /// result comes back through its result file.
    /// </summary>
    internal class WUAScannerWrapper
    {
        private const string FILENAME = "WUAScanner.exe";

        /// <summary>
        /// The process gets the search's own time limit and this much more to start and write.
        /// </summary>
        private const int StartAndWriteTimeInSeconds = 300;

        private readonly IAgentLog _logger;

        public WUAScannerWrapper(IAgentLog logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The updates the search found. Throws with the scanner's error text (a COM error's
        /// "HRESULT", SEARCH_TIMEOUT, NULL_RESULT), with its CONVERSION_ERROR text when it ran out
        /// of memory and no update it found is a known troublemaker, and when it gave no result.
        /// </summary>
        public List<PatchMetadata> Scan(WUAScannerParameters parameters)
        {
            var result = LaunchProcess(parameters, parameters.SearchTimeoutInMinutes * 60 + StartAndWriteTimeInSeconds);
            if (result == null)
            {
                throw new Exception("Patch detection failed: " + FILENAME + " gave no result.");
            }
            if (!string.IsNullOrEmpty(result.Error))
            {
                throw new Exception(result.Error);
            }
            if (!string.IsNullOrEmpty(result.OomException) && !HasOomTroublemaker(result.Metadata.Select(CreateOomCandidate), _logger))
            {
                throw new Exception(result.OomException);
            }
            return result.Metadata;
        }

        /// <summary>
        /// Returns null when the process wrote no result file. The result file is deleted in every
        /// case.
        /// </summary>
        private WUAScannerResult LaunchProcess(WUAScannerParameters parameters, int timeoutInSeconds)
        {
            var resultProvider = new WUAScannerResultProvider(_logger);
            try
            {
                // A result left from an earlier run must not be read as this run's.
                resultProvider.DeleteResult();
                var resourceFilePath = Path.Combine(Utility.GetBinFolder(), FILENAME);
                new ProcessLauncher().LaunchProcess(resourceFilePath, WUAScannerParametersProvider.SerializeToBase64(parameters), timeoutInSeconds, _logger);
                return resultProvider.DeserializeResultFromFile();
            }
            finally
            {
                resultProvider.DeleteResult();
            }
        }

        /// <summary>
        /// The scanner stops gathering file information at its first out-of-memory error. When an
        /// update it found matches a troublemaker pattern (title, and size where the pattern has
        /// one), that update is the known cause and the list itself is complete. The installer's
        /// out-of-memory result is judged the same way (WUAInstallerWrapper).
        /// </summary>
        internal static bool HasOomTroublemaker(IEnumerable<OomCandidate> candidates, IAgentLog logger)
        {
            List<OomTroublemakerPattern> patterns;
            try
            {
                patterns = new OomTroubleMakerPatternProvider(logger).GetMetadata().ToList();
            }
            catch (Exception ex)
            {
                logger.WarnFormat("HasOomTroublemaker => no troublemaker patterns. {0}", ex.Message);
                return false;
            }
            var troublemakers = candidates
                .Where(c => patterns.Any(p => Regex.IsMatch(c.Title ?? string.Empty, p.TitlePattern, RegexOptions.IgnoreCase) && (!p.Size.HasValue || p.Size == c.Size)))
                .ToList();
            foreach (var troublemaker in troublemakers)
            {
                logger.WarnFormat("HasOomTroublemaker => out of memory on known troublemaker [{0}] {1}", troublemaker.Guid, troublemaker.Title);
            }
            return troublemakers.Any();
        }

        private OomCandidate CreateOomCandidate(PatchMetadata row)
        {
            var result = new OomCandidate();
            result.Guid  = row.Guid;
            result.Title = row.Title;
            int size;
            int.TryParse(row.SizeNeededInBytes, out size);
            result.Size  = size;
            return result;
        }
    }
}
