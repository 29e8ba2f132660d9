/*
 * Runs two Windows Update Agent searches and merges their updates into one list sorted and keyed
 * by update ID. ProcessResults expects one search result per criterion, in the order
 * SetSearchCriteria returns them. The first result fills the list. The second adds only updates
 * that are absent from the first and not in the superseded set built from the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WUApiLib;

namespace dradaria.agent.framework.PatchManagement.Searchers
{
    public class TwoCriteriaWUASearcher : WUASearcher
    {
        public TwoCriteriaWUASearcher(IAgentLog logger) 
            : base(logger) 
        {
        }

        protected override IEnumerable<string> SetSearchCriteria()
        {
            // Order matters: ProcessResults reads the first criterion's result with First and the
            // second's with Last.
            return new List<string>() { "IsInstalled=0 or IsInstalled=1", "IsInstalled=0 AND AutoSelectOnWebSites=1" };
        }

        protected override SortedList<string, IUpdate> ProcessResults(IEnumerable<ISearchResult> searchResults)
        {
            // Any count other than two would break the First/Last mapping onto the two criteria.
            if (searchResults.Count() != 2)
            {
                throw new ArgumentOutOfRangeException("searchResults", "TwoCriteriaWUASearcher: unauthorized change in search criteria!");
            }

            var allAvailableUpdates = new SortedList<string, IUpdate>();
            var allUpdates = searchResults.First();
            var availableUpdates = searchResults.Last();
            // Superseded IDs come only from the first search and filter only what the second
            // search adds.
            var supersededUpdateIDs = GetSupersededUpdates(allUpdates.Updates.Cast<IUpdate>()).ToList();

            foreach (IUpdate update in allUpdates.Updates)
            {
                // SortedList.Add throws on a duplicate key, so a repeated ID keeps its first
                // occurrence and is logged instead.
                if (allAvailableUpdates.ContainsKey(update.Identity.UpdateID))
                {
                    try
                    {
                        _logger.ErrorFormat("ProcessResults => Duplicity detected: Guid [{0}], Title [{1}]", update.Identity.UpdateID, update.Title);
                    }
                    catch (Exception ex)
                    {
                        _logger.ErrorFormat(string.Format("ProcessResults => Couldn't parse IUpdate object (1): ") + update.Identity.UpdateID + ". " + ex);
                    }

                    continue;
                }

                allAvailableUpdates.Add(update.Identity.UpdateID, update);
            }

            foreach (IUpdate update in availableUpdates.Updates)
            {
                // For example, an update found only by the second search and not superseded is
                // added and logged as a difference.
                if (!allAvailableUpdates.ContainsKey(update.Identity.UpdateID) && !supersededUpdateIDs.Contains(update.Identity.UpdateID))
                {
                    try
                    {
                        allAvailableUpdates.Add(update.Identity.UpdateID, update);

                        var message = string.Format("ProcessResults ===>>> detected difference in 2nd search: Guid[{0}], Title[{1}], IsInstalled [{2}], AutoSelectOnWebSites[{3}]",
                            update.Identity.UpdateID, update.Title, update.IsInstalled, update.AutoSelectOnWebSites);
                        _logger.Error(message);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("ProcessResults ===>>> detected difference: Couldn't parse IUpdate object (2): " + update.Identity.UpdateID + ". " + ex);
                    }
                }
            }

            return allAvailableUpdates;
        }     
    }    
}
