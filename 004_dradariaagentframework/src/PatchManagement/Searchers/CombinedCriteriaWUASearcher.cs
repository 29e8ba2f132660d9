/*
 * Returns one update-search criterion string that ORs all four 0/1 pairings of IsInstalled and
 * AutoSelectOnWebSites, so neither flag narrows the search.
 */
using System.Collections.Generic;

namespace dradaria.agent.framework.PatchManagement.Searchers
{
    public class CombinedCriteriaWUASearcher : WUASearcher
    {
        public CombinedCriteriaWUASearcher(IAgentLog logger) : base(logger)
        {
        }

        protected override IEnumerable<string> SetSearchCriteria()
        {
            // AND binds tighter than or here, so each clause is one flag pairing; the list holds
            // this single combined string.
            return new System.Collections.Generic.List<string> {
                "IsInstalled=0 AND AutoSelectOnWebSites=0 or IsInstalled=0 AND AutoSelectOnWebSites=1 or IsInstalled=1 AND AutoSelectOnWebSites=0 or IsInstalled=1 AND AutoSelectOnWebSites=1"
            };
        }
    }
}
