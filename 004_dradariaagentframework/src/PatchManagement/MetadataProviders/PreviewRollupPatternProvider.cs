/*
 * Exposes the generic security-updates data provider for PreviewRollupPattern records; all
 * behaviour comes from the base class, which receives only the logger.
 */
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    internal class PreviewRollupPatternProvider : AbstractSecurityUpdatesDataProvider<PreviewRollupPattern>, IPreviewRollupPatternProvider
    {
        public PreviewRollupPatternProvider(IAgentLog logger)
            : base(logger) { }
    }
}
