using dradaria.agent.framework.PatchManagement.Utilities;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    /// <summary>
    /// Reads the .NET Framework versions (DotNetFramework elements) the security updates are
    /// checked against, from SecurityUpdates.xml inside SecurityUpdates.zip.
    /// </summary>
    internal class DotNetFrameworkMetadataProvider : AbstractSecurityUpdatesDataProvider<DotNetRegistry>, IDotNetFrameworkMetadataProvider
    {
        public DotNetFrameworkMetadataProvider(IAgentLog logger) : base(logger)
        {
        }
    }
}
