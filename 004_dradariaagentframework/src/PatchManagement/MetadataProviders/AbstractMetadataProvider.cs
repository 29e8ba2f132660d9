using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using dradaria.agent.framework.PatchManagement.Managers;
using dradaria.agent.framework.util;
using Ionic.Zip;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    /// <summary>
    /// Reads a metadata package: the zip ArchiveFileName in the patch management folder, whose
    /// entry InnerFileName is an XML list of T under the root element XmlRoot. Read afresh on
    /// every call; a missing package or entry throws.
    /// </summary>
    public abstract class AbstractMetadataProvider<T> : IMetadataProvider<T>
    {
        protected readonly IAgentLog _logger;

        protected abstract string ArchiveFileName { get; }
        protected abstract string InnerFileName { get; }
        protected abstract string XmlRoot { get; }

        protected AbstractMetadataProvider(IAgentLog logger)
        {
            _logger = logger;
        }

        public IEnumerable<T> GetMetadata()
        {
            string archive = Path.Combine(Mngr.PatchManagementDir, ArchiveFileName);
            using (ZipFile zip = ZipFile.Read(archive))
            using (Stream stream = zip[InnerFileName].OpenReader())
            {
                List<T> metadata = ExtractMetadataFromStream(stream, XmlRoot).ToList();
                _logger.DebugFormat("MetadataProvider => {0} {1} read from {2}/{3}", metadata.Count, typeof(T).Name, archive, InnerFileName);
                return metadata;
            }
        }

        /// <summary>
        /// The T elements directly under xmlRoot; other elements there are skipped.
        /// </summary>
        internal virtual IEnumerable<T> ExtractMetadataFromStream(Stream stream, string xmlRoot)
        {
            return (List<T>)XmlSerializerStore.Get(typeof(List<T>), new XmlRootAttribute(xmlRoot)).Deserialize(stream);
        }
    }
}
