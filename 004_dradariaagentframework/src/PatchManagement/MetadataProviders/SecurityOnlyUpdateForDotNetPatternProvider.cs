/*
 * Binds the generic security-updates data provider to SecurityOnlyUpdateForDotNetPattern records;
 * the class adds no logic of its own and only passes the logger to the base constructor.
 */
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    internal class SecurityOnlyUpdateForDotNetPatternProvider : AbstractSecurityUpdatesDataProvider<SecurityOnlyUpdateForDotNetPattern>, ISecurityOnlyUpdateForDotNetPatternProvider
    {
        public SecurityOnlyUpdateForDotNetPatternProvider(IAgentLog logger) : base(logger)
        { }
    }
}
