/*
 * Supplies superseding-update trees through the generic security-updates data provider, replacing
 * only the step that turns an XML stream into records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    internal class SupersedingSecurityUpdatesDataProvider : AbstractSecurityUpdatesDataProvider<SupersedingUpdateNode>, ISupersedingSecurityUpdatesDataProvider
    {
        public SupersedingSecurityUpdatesDataProvider(IAgentLog logger)
            : base(logger) { }

        internal override IEnumerable<SupersedingUpdateNode> ExtractMetadataFromStream(Stream stream, string xmlRoot)
        {
            // The serializer comes from XmlSerializerStore for this type and root name, so the
            // caller's xmlRoot decides which element name the stream must start with.
            var xmlSerializer = XmlSerializerStore.Get(typeof(List<SupersedingUpdateRoot>), new XmlRootAttribute(xmlRoot));
            var roots = xmlSerializer.Deserialize(stream) as List<SupersedingUpdateRoot>;

            // A missing or empty list yields an empty sequence rather than null.
            if (roots == null || !roots.Any())
            {
                return Enumerable.Empty<SupersedingUpdateNode>();
            }

            // Exactly one root is expected, since Single throws when the list holds two or more.
            // Its top-level Update nodes are copied into a new list, with their nested superseded
            // nodes still inside them.
            return roots.Single().Updates.ToList();
        }
    }
}
