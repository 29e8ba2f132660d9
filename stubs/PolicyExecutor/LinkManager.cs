// Stand-in for the policy engine's link store (outside this tree): only the members AutomationManager.Workflow calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PolicyExecutor
{
    /// <summary>
    /// Links between steps: (source "moniker.property", target moniker, "", target name).
    /// </summary>
    public class LinkManager
    {
        public HashSet<Tuple<string, string, string, string>> hashset = new HashSet<Tuple<string, string, string, string>>();

        public IEnumerable<Tuple<string, string, string, string>> Get(string moniker)
        {
            return hashset.Where(l => l.Item2 == moniker).ToList();
        }
    }
}
