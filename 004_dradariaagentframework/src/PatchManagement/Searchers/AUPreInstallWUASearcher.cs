/*
 * Narrows the WUA search to one update, given by its ID, that is not installed yet. The
 * constructor stores the ID and turns history lookup off, so every result leaves GetPatchHistory
 * empty. The criterion is built only when the base class first reads SearchCriteria, so a bad ID
 * throws at search time, not at construction.
 */
using dradaria.agent.framework.WindowsUpdate;
using System;
using System.Collections.Generic;

namespace dradaria.agent.framework.PatchManagement.Searchers
{
    using WUApiLib;

    public class AUPreInstallWUASearcher : WUASearcher
    {
        string _patchGuid;

        public AUPreInstallWUASearcher(IAgentLog logger, string patchGuid) : base(logger)
        {
            _patchGuid = patchGuid;
            IgnoreHistory = true;
        }

        protected override IEnumerable<String> SetSearchCriteria()
        {
            if (string.IsNullOrEmpty(_patchGuid))
            {
                throw new System.ArgumentNullException("patchGuid");
            }
            Guid parsedGuid;
            // The ID is checked as a GUID before it is formatted into the query text; for example
            // "abc" throws ArgumentException here, and a null or empty ID throws
            // ArgumentNullException one step earlier.
            if (!Guid.TryParse(_patchGuid, out parsedGuid))
            {
                throw new System.ArgumentException("The update ID is not a valid GUID.", "patchGuid");
            }
            return new List<string> { string.Format("IsInstalled=0 AND UpdateID='{0}'", _patchGuid)};
        }
    }
}
