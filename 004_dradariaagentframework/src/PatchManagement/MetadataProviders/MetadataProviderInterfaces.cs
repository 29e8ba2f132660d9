using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.PatchManagement.Utilities;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    /// <summary>
    /// The metadata each provider serves, by what it serves it for.
    /// </summary>
    public interface IAnniversaryUpdatesMetadataProvider : IMetadataProvider<AnniversaryUpdateMetadata> { }

    public interface IAnniversaryUpdatesPatternsMetadataProvider : IMetadataProvider<AnniversaryUpdatePatternsMetadata> { }

    public interface IAnniversaryUpdatesEulaProvider : IMetadataProvider<AnniversaryUpdatesEula> { }

    public interface IAnniversaryUpdatesEsdFileKeyDataProvider : IMetadataProvider<AnniversaryUpdateEsdFileKey> { }

    public interface IFilterPatchDirectiveProvider : IMetadataProvider<FilterPatchDirective> { }

    public interface IPreviewRollupForDotNetPatternProvider : IMetadataProvider<PreviewRollupForDotNetPattern> { }

    public interface IPreviewRollupPatternProvider : IMetadataProvider<PreviewRollupPattern> { }

    public interface ISecurityOnlyUpdateForDotNetPatternProvider : IMetadataProvider<SecurityOnlyUpdateForDotNetPattern> { }

    public interface ISecurityOnlyUpdatePatternProvider : IMetadataProvider<SecurityOnlyUpdatePattern> { }

    public interface ISecurityUpdatesMetadataProvider : IMetadataProvider<PatchMetadata> { }

    public interface ISupersedingSecurityUpdatesDataProvider : IMetadataProvider<SupersedingUpdateNode> { }

    public interface IDotNetFrameworkMetadataProvider : IMetadataProvider<DotNetRegistry> { }
}
