using System.Linq;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
	/// <summary>
	/// Metadata provider that fetches data from XML source.
	/// </summary>
	internal class SecurityUpdatesMetadataProvider : AbstractSecurityUpdatesDataProvider<PatchMetadata>, ISecurityUpdatesMetadataProvider, IMetadataProvider<PatchMetadata>
	{
		/// <summary>
		/// Constructor for dependency injection.
		/// </summary>
		/// <param name="logger">Instance of logger</param>
		public SecurityUpdatesMetadataProvider(IAgentLog logger) : base(logger)
		{ }
	}
}
