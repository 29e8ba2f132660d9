/*
 * Binds the generic security-updates data provider to SecurityOnlyUpdatePattern records, adding
 * nothing beyond passing the logger to the base class.
 */
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    internal class SecurityOnlyUpdatePatternProvider : AbstractSecurityUpdatesDataProvider<SecurityOnlyUpdatePattern>, ISecurityOnlyUpdatePatternProvider
    {
        public SecurityOnlyUpdatePatternProvider(IAgentLog logger) : base(logger)
        { }
    }
}
