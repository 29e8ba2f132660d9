/*
 * Holds the logger, OS wrapper and filter-directive provider that a patch filter works with.
 */
using dradaria.agent.framework.PatchManagement.Managers;
using dradaria.agent.framework.PatchManagement.MetadataProviders;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.PatchManagement.Utilities;

namespace dradaria.agent.framework.PatchManagement.Searchers
{
    internal class PatchFilter
    {
        private readonly IAgentLog _logger;

        private readonly IOSWrapper _osWrapper;
        private readonly IFilterPatchDirectiveProvider _filterPatchDirectiveProvider;

        /// <summary>
        /// Takes every dependency from the caller, so other code in the assembly can supply its own
        /// wrapper and directive provider.
        /// </summary>
        internal PatchFilter(IAgentLog logger, IOSWrapper osWrapper, IFilterPatchDirectiveProvider filterPatchDirectiveProvider)
        {
            _logger = logger;
            _osWrapper = osWrapper;
            _filterPatchDirectiveProvider = filterPatchDirectiveProvider;
        }

        /// <summary>
        /// Public entry point that builds a default OSWrapper and FilterPatchDirectiveProvider,
        /// both from the same logger.
        /// </summary>
        public PatchFilter(IAgentLog logger)
            : this(logger, new OSWrapper(logger), new FilterPatchDirectiveProvider(logger))
        { }
    }
}
