/*
 * Fixes the security updates archive, inner file and WSUSScanResult root in one abstract base. Any
 * data type read from SecurityUpdates.xml then needs only a subclass that names its type.
 */
using System.Xml.Serialization;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    internal abstract class AbstractSecurityUpdatesDataProvider<T> : AbstractMetadataProvider<T>
    {
        protected override string ArchiveFileName
        {
            get { return "SecurityUpdates.zip"; }
        }

        protected override string InnerFileName
        {
            get { return "SecurityUpdates.xml"; }
        }

        protected override string XmlRoot
        {
            get { return "WSUSScanResult"; }
        }

        protected AbstractSecurityUpdatesDataProvider(IAgentLog logger)
            : base(logger)
        {
        }
    }

    /// <summary>
    /// Adds nothing but the type argument; all three names come from the shared base, so changing
    /// them there changes them for every such provider.
    /// </summary>
    internal class PreviewRollupForDotNetPatternProvider : AbstractSecurityUpdatesDataProvider<PreviewRollupForDotNetPattern>, IPreviewRollupForDotNetPatternProvider
    {
        public PreviewRollupForDotNetPatternProvider(IAgentLog logger) : base(logger)
        {
        }
    }
}
