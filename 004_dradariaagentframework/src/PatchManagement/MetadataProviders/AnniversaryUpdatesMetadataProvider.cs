using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    /// <summary>
    /// Reads the feature-update packages (AnniversaryUpdate elements) from AnniversaryUpdates.xml
    /// inside AnniversaryUpdates.zip.
    /// </summary>
    internal class AnniversaryUpdatesMetadataProvider : AbstractMetadataProvider<AnniversaryUpdateMetadata>, IAnniversaryUpdatesMetadataProvider
    {
        protected override string ArchiveFileName { get { return "AnniversaryUpdates.zip"; } }
        protected override string InnerFileName { get { return "AnniversaryUpdates.xml"; } }
        protected override string XmlRoot { get { return "AnniversaryUpdates"; } }

        public AnniversaryUpdatesMetadataProvider(IAgentLog logger) : base(logger)
        {
        }
    }

    /// <summary>
    /// Reads the title patterns of feature updates (Pattern elements) from the same file.
    /// </summary>
    internal class AnniversaryUpdatesPatternsMetadataProvider : AbstractMetadataProvider<AnniversaryUpdatePatternsMetadata>, IAnniversaryUpdatesPatternsMetadataProvider
    {
        protected override string ArchiveFileName { get { return "AnniversaryUpdates.zip"; } }
        protected override string InnerFileName { get { return "AnniversaryUpdates.xml"; } }
        protected override string XmlRoot { get { return "AnniversaryUpdates"; } }

        public AnniversaryUpdatesPatternsMetadataProvider(IAgentLog logger) : base(logger)
        {
        }
    }
}
