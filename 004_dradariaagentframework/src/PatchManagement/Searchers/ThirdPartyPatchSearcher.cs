/*
 * Merges third-party patch metadata from the ThirdPartyMngr singleton into one sorted list and
 * tags every entry with the TPP origin. Installed patches are added first, so when an available
 * patch has the same key the installed entry is kept and the clash is logged as an error. A
 * failure while fetching the metadata gives an empty list rather than an exception.
 */
using System;
using System.Collections.Generic;
using dradaria.agent.framework.PatchManagement.Managers;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.Searchers
{
    public class ThirdPartyPatchSearcher : INUpdateSearcher
    {
        protected IAgentLog _logger;

        public ThirdPartyPatchSearcher(IAgentLog logger)
        {
            _logger = logger;
        }

        public SortedList<string, PatchMetadata> SearchUpdates()
        {
            Dictionary<string, PatchMetadata> installedPatches;
            Dictionary<string, PatchMetadata> availablePatches;

            try
            {
                ThirdPartyMngr.Instance.GetThirdPartyMetadata(out installedPatches, out availablePatches);
                _logger.TraceFormat("ThirdPartyPatchSearcher::SearchUpdates => installedPatches={0}, availablePatches={1}", installedPatches.Count, availablePatches.Count);
            }
            catch (Exception error)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("TPS::SearchUpdates => Couldn't get installed third party patch metadata. {0}", error);
                }

                // To callers this looks the same as having no third-party patches; the cause
                // appears only in the log.
                return new SortedList<string, PatchMetadata>();
            }

            var resultSet = new SortedList<string, PatchMetadata>();
            foreach (var item in installedPatches)
            {
                item.Value.Origin = Metadata.MetadataOrigin.TPP;
                // Keys from one Dictionary are unique, so this Add cannot throw on a duplicate.
                resultSet.Add(item.Key, item.Value);
            }

            foreach (var item in availablePatches)
            {
                // Add would throw on a key already taken by an installed patch, so such entries
                // are skipped.
                if (resultSet.ContainsKey(item.Key))
                {
                    _logger.ErrorFormat("TPS::SearchUpdates => Patch {0} [{1}] previous marked as installed",
                        item.Key, item.Value.Title);
                    continue;
                }

                item.Value.Origin = Metadata.MetadataOrigin.TPP;
                resultSet.Add(item.Key, item.Value);
            }

            return resultSet;
        }
    }
}
