/*
 * Tells the base metadata provider where AnniversaryUpdatesEula data lives: the inner file
 * AnniversaryUpdates.xml inside the archive AnniversaryUpdates.zip, with AnniversaryUpdates as the
 * XML root. Only these three names and the logger passed to the base are added.
 */
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    internal class AnniversaryUpdatesEulaProvider : AbstractMetadataProvider<AnniversaryUpdatesEula>, IAnniversaryUpdatesEulaProvider
    {
        protected override string ArchiveFileName
        {
            get { return "AnniversaryUpdates.zip"; }
        }

        protected override string InnerFileName
        {
            get { return "AnniversaryUpdates.xml"; }
        }

        protected override string XmlRoot
        {
            get { return "AnniversaryUpdates"; }
        }

        public AnniversaryUpdatesEulaProvider(IAgentLog logger)
            : base(logger)
        {
        }
    }
}
