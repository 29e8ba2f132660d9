/*
 * Points the base metadata provider at PatchDirectives.xml inside PatchDirectives.zip, with
 * PatchDirectives as the XML root, for FilterPatchDirective data. The constructor only passes the
 * logger on.
 */
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    internal class FilterPatchDirectiveProvider : AbstractMetadataProvider<FilterPatchDirective>, IFilterPatchDirectiveProvider
    {
        public FilterPatchDirectiveProvider(IAgentLog logger) : base(logger)
        {
        }

        protected override string ArchiveFileName
        {
            get { return "PatchDirectives.zip"; }
        }

        protected override string InnerFileName
        {
            get { return "PatchDirectives.xml"; }
        }

        protected override string XmlRoot
        {
            get { return "PatchDirectives"; }
        }
    }
}
