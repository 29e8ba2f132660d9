/*
 * Declares a search for Windows updates that returns patch metadata in a list sorted by string
 * key.
 */
using System.Collections.Generic;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.Searchers
{
    public interface INUpdateSearcher
    {
        /// <summary>
        /// Search Windows Updates
        /// </summary>
        SortedList<string, PatchMetadata> SearchUpdates();
    }
}
