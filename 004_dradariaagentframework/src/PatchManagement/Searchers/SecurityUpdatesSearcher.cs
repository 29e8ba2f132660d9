/*
 * Builds the list of security updates that apply to this device. The parameterless SearchUpdates
 * collects the device facts (OS bitness, WSUS product id, installed .NET versions) and passes them
 * to the overload. The overload runs the metadata provider's patches through ApplicabilityFilter,
 * then marks each survivor installed or not through WMI by its KB and sets its classification.
 * Results are keyed by patch Guid, and when a Guid repeats the first patch is kept. The second
 * constructor wires in the default reader and providers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dradaria.agent.framework.PatchManagement.MetadataProviders;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.PatchManagement.Utilities;
using dradaria.agent.framework.WindowsUpdate;
using dradaria.agent.framework.WindowsUpdate.LocalUpdates;

namespace dradaria.agent.framework.PatchManagement.Searchers
{
    public partial class SecurityUpdatesSearcher : INUpdateSearcher
    {
        private readonly IAgentLog _logger;
        private readonly IWmiUpdateReader _wmiReader;
        private readonly ISecurityUpdatesMetadataProvider _metadataProvider;
        private readonly IDotNetFrameworkMetadataProvider _dotNetMetadataProvider;

        /// <summary>
        /// The searcher keeps only these four collaborators and no state between searches.
        /// </summary>
        public SecurityUpdatesSearcher(
            IAgentLog logger,
            IWmiUpdateReader wmiReader,
            ISecurityUpdatesMetadataProvider metadataProvider,
            IDotNetFrameworkMetadataProvider dotNetMetadataProvider)
        {
            _logger = logger;
            _wmiReader = wmiReader;
            _metadataProvider = metadataProvider;
            _dotNetMetadataProvider = dotNetMetadataProvider;
        }

        /// <summary>
        /// Default wiring: a new WMI reader plus both metadata providers, all sharing the given
        /// logger.
        /// </summary>
        public SecurityUpdatesSearcher(IAgentLog logger) : 
            this(logger, 
            new WmiUpdateReader(), 
            new SecurityUpdatesMetadataProvider(logger), 
            new DotNetFrameworkMetadataProvider(logger))
        {
        }

        public SortedList<string, PatchMetadata> SearchUpdates()
        {
            // ApplicabilityFilter tests this text with a substring check against each patch's
            // Architecture, so the exact spelling "x64"/"x86" matters.
            string architecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";
            Guid? wsusProductGuid = WSUSProductsLookup.GetDeviceProductId();
            var installedDotNetVersions = DotNetDetector.InstalledDotNetVersions(_logger, _dotNetMetadataProvider);

            return SearchUpdates(architecture, wsusProductGuid, installedDotNetVersions);
        }

        /// <summary>
        /// The security updates of the metadata package that apply to this device (see
        /// ApplicabilityFilter), each marked installed, with its date, when WMI lists its KB.
        /// </summary>
        public SortedList<string, PatchMetadata> SearchUpdates(string architecture, Guid? wsusProductGuid, List<DotNetRegistry> installedDotNetVersions)
        {
            // Captures the device facts once, so the Where predicate can test every patch against
            // the same values.
            var filter = new ApplicabilityFilter
            {
                searcher = this,
                architecture = architecture,
                wsusProductGuid = wsusProductGuid,
                installedDotNetVersions = installedDotNetVersions
            };
            var updates = new SortedList<string, PatchMetadata>();
            foreach (var patch in _metadataProvider.GetMetadata().Where(filter.IsApplicable))
            {
                patch.Origin = Metadata.MetadataOrigin.SecurityUpdates;
                patch.IsInstalled = _wmiReader.IsKbInstalled(patch.Kbid);
                // The installation date is asked of WMI only for installed KBs and is null
                // otherwise.
                patch.InstalledDate = patch.IsInstalled ? _wmiReader.GetInstallationDate(patch.Kbid) : null;
                FillClassification(patch);
                // Keeps the first patch seen for a Guid and drops later ones, which also stops
                // SortedList.Add from throwing on a duplicate key.
                if (!updates.ContainsKey(patch.Guid))
                {
                    updates.Add(patch.Guid, patch);
                }
            }
            _logger.DebugFormat("SUS::SearchUpdates => {0} applicable security updates", updates.Count);
            return updates;
        }

        /// <summary>
        /// Maps one classification GUID to the Security category string; every other GUID is logged
        /// and leaves Classification as it came from the metadata.
        /// </summary>
        private void FillClassification(PatchMetadata patch)
        {
            var utils = new dradaria.agent.framework.WindowsUpdate.Utilities(_logger);

            switch (patch.ClassificationGuid)
            {
                case "0fa1201d-4330-4fa8-8ae9-b877473b6441":
                    patch.Classification = utils.ConvertCategoryToString(Category.Security);
                    break;
                default:
                    _logger.WarnFormat("SUS::FillClassification => Unexpected patch ClassificationGuid: {0}", patch.ClassificationGuid);
                    break;
            }
        }

        private static bool IsUnsupportedNet46Patch(PatchMetadata x)
        {
            return ("3205406").Equals(x.Kbid)
                   && x.IndexedFileInfo.Any()
                   && x.IndexedFileInfo.First().DownloadUrl != null
                   && x.IndexedFileInfo.First().DownloadUrl.Contains("ndp46-kb3204805");
        }

        private static string NormalizeValue(string x)
        {
            return x.Trim().ToLower();
        }

        private sealed class ApplicabilityFilter
        {
            public SecurityUpdatesSearcher searcher;
            public string architecture;
            public Guid? wsusProductGuid;
            public List<DotNetRegistry> installedDotNetVersions;

            public bool IsApplicable(PatchMetadata x)
            {
                // All four conditions must hold. Example: on an "x86" device, a patch whose
                // Architecture is "x64" fails here because "x86" does not contain "x64". The last
                // clause rejects only KB 3205406 whose first file URL contains "ndp46-kb3204805";
                // the same KB with no files, a null URL or another URL passes.
                return x.ProductGuid.Contains(wsusProductGuid.ToString())
                       && architecture.Contains(x.Architecture)

                       // Filter out the .net patches that are not applicable
                       && DotNetDetector.AppliesToInstalledDotNet(x.Title, installedDotNetVersions, searcher._logger)
                       && (!("3205406".Equals(x.Kbid))
                           || (!x.IndexedFileInfo.Any()
                               || x.IndexedFileInfo.First().DownloadUrl == null
                               || !x.IndexedFileInfo.First().DownloadUrl.Contains("ndp46-kb3204805"))
                        );
            }
        }
    }
}
