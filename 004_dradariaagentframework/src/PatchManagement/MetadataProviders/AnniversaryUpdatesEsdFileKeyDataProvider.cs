/*
 * Supplies AnniversaryUpdateEsdFileKey records through AbstractMetadataProvider. The three
 * overrides only name the archive, the XML file inside it and its root element. How these are read
 * is left to the base class, which also receives the logger.
 */
using dradaria.agent.framework.PatchManagement.MetadataProviders;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    internal class AnniversaryUpdatesEsdFileKeyDataProvider : AbstractMetadataProvider<AnniversaryUpdateEsdFileKey>, IAnniversaryUpdatesEsdFileKeyDataProvider
    {
        protected override string ArchiveFileName { get { return "AnniversaryUpdates.zip"; } }
        protected override string InnerFileName { get { return "AnniversaryUpdates.xml"; } }
        protected override string XmlRoot { get { return "AnniversaryUpdates"; } }

        public AnniversaryUpdatesEsdFileKeyDataProvider(IAgentLog logger) : base(logger)
        {
        }
    }
}
